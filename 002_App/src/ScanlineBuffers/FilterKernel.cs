using System;
using ImageGear.Core;

namespace ScanlineBuffers
{
	/// <summary>
	/// A rectangular filter kernel: m_Height rows of m_Width integer weights in m_Kern, and a
	/// normalizer that the filter using the kernel applies to the weighted sums.
	/// </summary>
	internal class FilterKernel
	{
		public int m_Width;

		public int m_Height;

		/// <summary>
		/// The weights, indexed [row, column].
		/// </summary>
		public int[,] m_Kern;

		/// <summary>
		/// The scale of the weighted sums. Each filter reads it its own way: Convolve multiplies by
		/// it, the separable filter divides by its square.
		/// </summary>
		public double m_Normalizer;

		/// <summary>
		/// A box kernel: width by height weights of 1.
		/// </summary>
		public FilterKernel(int width, int height, double normalizer)
		{
			if (width < 1 || height < 1)
			{
				ImGearException.ThrowError(ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE, "kernel size");
			}
			int[,] weights = new int[height, width];
			for (int y = 0; y < height; y++)
				for (int x = 0; x < width; x++)
					weights[y, x] = 1;
			Init(weights, normalizer);
		}

		/// <summary>
		/// A kernel with the given weights, indexed [row, column].
		/// </summary>
		protected FilterKernel(int[,] weights, double normalizer)
		{
			if (weights == null || weights.GetLength(0) < 1 || weights.GetLength(1) < 1)
			{
				ImGearException.ThrowError(ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE, "kernel values");
			}
			Init(weights, normalizer);
		}

		private void Init(int[,] weights, double normalizer)
		{
			m_Kern = weights;
			m_Height = weights.GetLength(0);
			m_Width = weights.GetLength(1);
			m_Normalizer = normalizer;
		}
	}
}
