/*
 * Gives KernelRowProcessor access to 16-bit samples read as unsigned values from 0 to 65535.
 * Accumulate adds one weighted buffered row into per-column sums, and GetPixel and SetPixel reach
 * the source pixel array.
 */
using ImageGear.Core;

namespace ScanlineBuffers
{
	internal class ShortRowAccumulator : PixelAccessorBase
	{
		public ShortRowAccumulator(KernelRowProcessor processor) : base(processor)
		{
			this.pixels = (short[])this.m_Opt.m_pixels;
		}

		public override void SelectBuffer(int row)
		{
			this.currentRow = (short[])this.m_Opt.RowBuffers[row];
		}

		public override void Accumulate(int offset, int weight, int[] sums)
		{
			int num = this.m_Opt.m_rectleft + this.m_Opt.m_rectwidth - 1;
			for (int i = this.m_Opt.m_rectleft; i <= num; i++)
			{
				// Each column steps offset by the channel count; sums is indexed by absolute
				// column from m_rectleft.
				sums[i] += (int)(ushort)this.currentRow[offset] * weight;
				offset += this.m_Opt.m_actchannelcount;
			}
		}

		public override int GetPixel(int offset)
		{
			return (int)(ushort)this.pixels[offset];
		}

		public override void SetPixel(int offset, int value)
		{
			// Only the low 16 bits are kept, so 70000 is stored as 4464.
			ushort num = (ushort)value;
			this.pixels[offset] = (short)num;
		}

		private short[] currentRow;

		private short[] pixels;
	}
}
