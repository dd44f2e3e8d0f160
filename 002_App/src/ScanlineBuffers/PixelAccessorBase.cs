using ImageGear.Core;

namespace ScanlineBuffers
{
	/// <summary>
	/// Reads and writes the samples of one sample type for a filter driven by a
	/// <see cref="KernelRowProcessor"/>: the prepared row buffers for the weighted sums, the
	/// image's pixel array for the results.
	/// </summary>
	internal abstract class PixelAccessorBase
	{
		protected KernelRowProcessor m_Opt;

		protected PixelAccessorBase(KernelRowProcessor processor)
		{
			m_Opt = processor;
		}

		/// <summary>
		/// Makes prepared row buffer index the row that <see cref="Accumulate"/> reads.
		/// </summary>
		public abstract void SelectBuffer(int index);

		/// <summary>
		/// Adds weight times the sample at offset of the selected row into sums, for each column
		/// of the rectangle, stepping one pixel a column.
		/// </summary>
		public abstract void Accumulate(int offset, int weight, int[] sums);

		/// <summary>
		/// The sample at index of the image's pixel array.
		/// </summary>
		public abstract int GetPixel(int index);

		/// <summary>
		/// Writes the sample at index of the image's pixel array.
		/// </summary>
		public abstract void SetPixel(int index, int value);
	}
}
