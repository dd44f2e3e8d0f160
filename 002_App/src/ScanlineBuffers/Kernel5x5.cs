using System;
using ImageGear.Core;

namespace ScanlineBuffers
{
	/// <summary>
	/// The 5x5 Laplacian: 24 in the middle and -1 everywhere else, so the weights sum to zero.
	/// </summary>
	internal class Kernel5x5 : FilterKernel
	{
		/// <summary>
		/// width and height must be 5.
		/// </summary>
		public Kernel5x5(int width, int height, double normalizer, ImGearDIB dib)
			: base(BuildWeights(width, height), normalizer)
		{
		}

		private static int[,] BuildWeights(int width, int height)
		{
			if (width != 5 || height != 5)
			{
				ImGearException.ThrowError(ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE, "kernel size");
			}
			int[,] weights = new int[5, 5];
			for (int y = 0; y < 5; y++)
				for (int x = 0; x < 5; x++)
					weights[y, x] = -1;
			weights[2, 2] = 24;
			return weights;
		}
	}
}
