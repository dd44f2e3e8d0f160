using ImageGear.Core;

namespace App.Imaging.Accumulation
{
    /// <summary>
    /// Unsigned 8-bit samples, 0 to 255.
    /// </summary>
    internal class ByteAccessor : ScanlineBuffers.PixelAccessorBase
    {
        private byte[] m_row;
        private byte[] m_pixels;

        public ByteAccessor(ScanlineBuffers.KernelRowProcessor opt)
            : base(opt)
        {
            m_pixels = (byte[])m_Opt.m_pixels;
        }

        public override void SelectBuffer(int index)
        {
            m_row = (byte[])m_Opt.RowBuffers[index];
        }

        /// <summary>
        /// Adds one channel per column of the rectangle, stepping offset by the channel count.
        /// </summary>
        public override void Accumulate(int offset, int weight, int[] sums)
        {
            int last = m_Opt.m_rectleft + m_Opt.m_rectwidth - 1;
            for (int j = m_Opt.m_rectleft; j <= last; j++)
            {
                sums[j] += m_row[offset] * weight;
                offset += m_Opt.m_actchannelcount;
            }
        }

        public override int GetPixel(int index)
        {
            return m_pixels[index];
        }

        public override void SetPixel(int index, int value)
        {
            // Only the low 8 bits of value are kept.
            m_pixels[index] = (byte)value;
        }
    }
}
