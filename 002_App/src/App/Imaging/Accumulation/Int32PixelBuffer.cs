/*
 * Gives the same row and pixel access as the 16-bit accessor, but over int arrays, so SetPixel
 * stores values without narrowing.
 */
using ImageGear.Formats;
using ImageGear.Core;

namespace App.Imaging.Accumulation
{
    internal class Int32PixelBuffer : ScanlineBuffers.PixelAccessorBase
    {
        int[] m_row;
        int[] m_pixels;

        //===================================
        public Int32PixelBuffer(ScanlineBuffers.KernelRowProcessor opt)
            : base(opt)
        {
            m_pixels = (int[])m_Opt.m_pixels;
        }

        public override void SelectBuffer(int index)
        {
            // The cast throws if the processor's row buffers do not hold int arrays.
            m_row = (int[])m_Opt.RowBuffers[index];
        }

        /// <summary>
        /// Call SelectBuffer first. Sums is indexed by absolute column, starting at m_rectleft,
        /// while offset moves by the channel count for each column.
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
            m_pixels[index] = value;
        }
    }
}
