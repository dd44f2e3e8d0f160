using System;
using ImageGear.Core;

namespace ScanlineBuffers
{
	/// <summary>
	/// A kernel made from caller-given weights, for convolution and for erosion and dilation
	/// (where the nonzero cells are the structuring element).
	/// </summary>
	internal class ConvolutionKernel : FilterKernel
	{
		/// <summary>
		/// Takes a copy of kernVals ([row, column]) so later changes to the array leave the kernel
		/// as it is. The kernel is centred on its middle cell, so both sides should be odd; dib is
		/// the image it will run over, whose channels every weight applies to alike.
		/// </summary>
		public ConvolutionKernel(int[,] kernVals, double kernNorm, ImGearDIB dib)
			: base(kernVals == null ? null : (int[,])kernVals.Clone(), kernNorm)
		{
		}
	}
}
