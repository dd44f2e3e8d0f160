/*
 * Reads and writes a 32-bit integer pixel array and adds weighted samples from a chosen row buffer
 * into per-column sums. SelectBuffer must be called first, because Accumulate reads from the
 * buffer it selects.
 */
namespace App.Imaging.Accumulation {
    using ImageGear.Core;

    internal class Int32Row : ScanlineBuffers.PixelAccessorBase {
        private int[] tempRow;
        private int[] pixels;
        
        public Int32Row(ScanlineBuffers.KernelRowProcessor processor) : base(processor) {
            this.pixels = (int[])m_Opt.m_pixels;
        }

        public override void SelectBuffer(int row) {
            this.tempRow = (int[])m_Opt.RowBuffers[row];
        }

        /// <summary>
        /// Sums are indexed by absolute column from the rectangle's left edge, so sums must be
        /// longer than m_rectleft + m_rectwidth - 1. Example: a weight of 3 and a sample of 10 add
        /// 30. The index advances one pixel at a time.
        /// </summary>
        public override void Accumulate(int index, int weight, int[] sums) {
            int x, last;

            for (x = m_Opt.m_rectleft,
                 last = m_Opt.m_rectleft + m_Opt.m_rectwidth - 1
                      ; x <= last
                      ; x++, index += m_Opt.m_actchannelcount) {
                sums[x] += this.tempRow[index] * weight;
            }
        }

        public override int GetPixel(int index) {
            return this.pixels[index];
        }

        public override void SetPixel(int index, int value) {
            this.pixels[index] = value;
        }
    }
}
