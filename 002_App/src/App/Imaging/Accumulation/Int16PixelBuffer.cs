/*
 * Gives a row processor's row buffers and pixel array a 16-bit view. SelectBuffer picks the
 * current row, and Accumulate adds that row's weighted samples into per-column sums. GetPixel and
 * SetPixel read and write the processor's pixel array.
 */
using ImageGear.Core;

namespace App.Imaging.Accumulation
{
    internal class Int16PixelBuffer : ScanlineBuffers.PixelAccessorBase
    {
        private short[] m_row;
        private short[] m_pixels;

        //===================================
        public Int16PixelBuffer(ScanlineBuffers.KernelRowProcessor opt)
            : base(opt)
        {
            m_pixels = (short[])m_Opt.m_pixels;
        }

        public override void SelectBuffer(int index)
        {
            m_row = (short[])m_Opt.RowBuffers[index];
        }

        /// <summary>
        /// SelectBuffer must be called first, because m_row starts null. Offset moves by the
        /// channel count per column, so only one channel of interleaved pixels is read. For
        /// example, with 3 channels and offset 1 it reads samples 1, 4 and 7.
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
            // The cast keeps only the low 16 bits, so a value outside the short range wraps
            // instead of clamping.
            m_pixels[index] = (short)value;
        }
    }
}
