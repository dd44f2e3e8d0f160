using System;
using ImageGear.Core;
using ImageGear.Processing;

namespace ScanlineBuffers
{
	/// <summary>
	/// A 3x3 line detector for one direction: the weights along the line are 2, the others -1,
	/// so they sum to zero and a flat area gives no response. The normalizer is 1.
	/// </summary>
	internal class Kernel3x3 : FilterKernel
	{
		/// <summary>
		/// width and height must be 3. method picks the direction: HORIZONTAL, VERTICAL,
		/// DIAG_POS_45 (rising to the right) or DIAG_NEG_45 (falling to the right).
		/// </summary>
		public Kernel3x3(int width, int height, ImGearDIB dib, ImGearEdgeMapMethods method)
			: base(BuildWeights(width, height, method), 1d)
		{
		}

		private static int[,] BuildWeights(int width, int height, ImGearEdgeMapMethods method)
		{
			if (width != 3 || height != 3)
			{
				ImGearException.ThrowError(ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE, "kernel size");
			}
			switch (method)
			{
				case ImGearEdgeMapMethods.HORIZONTAL:
					return new int[3, 3] { { -1, -1, -1 }, { 2, 2, 2 }, { -1, -1, -1 } };
				case ImGearEdgeMapMethods.VERTICAL:
					return new int[3, 3] { { -1, 2, -1 }, { -1, 2, -1 }, { -1, 2, -1 } };
				case ImGearEdgeMapMethods.DIAG_POS_45:
					return new int[3, 3] { { -1, -1, 2 }, { -1, 2, -1 }, { 2, -1, -1 } };
				case ImGearEdgeMapMethods.DIAG_NEG_45:
					return new int[3, 3] { { 2, -1, -1 }, { -1, 2, -1 }, { -1, -1, 2 } };
			}
			ImGearException.ThrowError(ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE, "edge map method");
			return null;
		}
	}
}
