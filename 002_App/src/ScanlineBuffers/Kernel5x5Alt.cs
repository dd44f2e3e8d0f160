using System;
using ImageGear.Core;

namespace ScanlineBuffers
{
	/// <summary>
	/// The 5x5 Laplacian of Gaussian: 16 in the middle, falling through -2 and -1 to 0 in the
	/// corners, the weights summing to zero.
	/// </summary>
	internal class Kernel5x5Alt : FilterKernel
	{
		/// <summary>
		/// width and height must be 5.
		/// </summary>
		public Kernel5x5Alt(int width, int height, double normalizer, ImGearDIB dib)
			: base(BuildWeights(width, height), normalizer)
		{
		}

		private static int[,] BuildWeights(int width, int height)
		{
			if (width != 5 || height != 5)
			{
				ImGearException.ThrowError(ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE, "kernel size");
			}
			return new int[5, 5] {
				{ 0, 0, -1, 0, 0 },
				{ 0, -1, -2, -1, 0 },
				{ -1, -2, 16, -2, -1 },
				{ 0, -1, -2, -1, 0 },
				{ 0, 0, -1, 0, 0 } };
		}
	}
}
