using System;

namespace ScanlineBuffers
{
	/// <summary>
	/// A separable kernel: the weight at [row, column] is m_KernY[row] * m_KernX[column], so a
	/// filter can apply it as a vertical pass with m_KernY and a horizontal pass with m_KernX.
	/// </summary>
	internal abstract class IKernel : FilterKernel
	{
		/// <summary>
		/// The horizontal weights, one per kernel column.
		/// </summary>
		public int[] m_KernX;

		/// <summary>
		/// The vertical weights, one per kernel row.
		/// </summary>
		public int[] m_KernY;

		protected IKernel(int[] kernX, int[] kernY, double normalizer)
			: base(OuterProduct(kernX, kernY), normalizer)
		{
			m_KernX = kernX;
			m_KernY = kernY;
		}

		private static int[,] OuterProduct(int[] kernX, int[] kernY)
		{
			if (kernX == null || kernY == null)
				return null;
			int[,] weights = new int[kernY.Length, kernX.Length];
			for (int y = 0; y < kernY.Length; y++)
				for (int x = 0; x < kernX.Length; x++)
					weights[y, x] = kernY[y] * kernX[x];
			return weights;
		}
	}
}
