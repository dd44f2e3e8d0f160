/*
 * Gives KernelRowProcessor access to 8-bit samples read as signed values from −128 to 127.
 * Accumulate adds one weighted buffered row into per-column sums, and GetPixel and SetPixel reach
 * the processor's source pixel array.
 */
using ImageGear.Core;

namespace ScanlineBuffers
{
	internal class ByteRowAccumulator : PixelAccessorBase
	{
		public ByteRowAccumulator(KernelRowProcessor processor) : base(processor)
		{
			this.pixels = (byte[])this.m_Opt.m_pixels;
		}

		public override void SelectBuffer(int row)
		{
			this.currentRow = (byte[])this.m_Opt.RowBuffers[row];
		}

		public override void Accumulate(int offset, int weight, int[] sums)
		{
			int num = this.m_Opt.m_rectleft + this.m_Opt.m_rectwidth - 1;
			int num2 = this.m_Opt.m_actchannelcount;
			// Starts one stride before offset because the loop advances before each read, so the
			// first sample is at offset and each column moves by the channel count.
			int num3 = offset - num2;
			for (int i = this.m_Opt.m_rectleft; i <= num; i++)
			{
				// sums is indexed by absolute column from m_rectleft, so it must hold at least
				// m_rectleft + m_rectwidth entries.
				sums[i] += (int)(sbyte)this.currentRow[num3 += num2] * weight;
			}
		}

		public override int GetPixel(int offset)
		{
			return (int)((sbyte)this.pixels[offset]);
		}

		public override void SetPixel(int offset, int value)
		{
			this.pixels[offset] = (byte)((sbyte)value);
		}

		private byte[] currentRow;

		private byte[] pixels;
	}
}
