/*
 * Processes byte pixels for compositing. For each pixel it reads the alpha sample, passes every
 * channel before it with that alpha to alphaManipulator_.ScaleAndAdd, and writes the result to the
 * composition buffer. The source and composition arrays are walked in step from their offsets, for
 * compositionLength_ pixels.
 */
using Compositing;

namespace PixelCompositing
{
    internal sealed class ByteCompositionStep : ByteCompositionBase
    {
        public ByteCompositionStep(int first, int second, int third, int fourth, int colorDepth)
            : base(first, second, third, fourth, colorDepth)
        {
        }

        protected override void PrepareSource()
        {
            byte[] source = (byte[])source_.Content;
            byte[] composition = (byte[])composition_.Content;
            // skip is the number of slots from the alpha index to the end of the pixel. For a
            // 4-slot pixel with alpha at 3 it is 1, which moves both indexes past alpha to the
            // next pixel, so the composition buffer must share the source's pixel layout.
            int skip = sourcePixelSize_ - sourceAlphaIndex_;
            int sourceIndex = source_.Offset;
            int compositionIndex = composition_.Offset;
            int remaining = compositionLength_;
            uint alpha = default(uint);
            while (remaining-- != 0)
            {
                // Alpha is read by its offset from the pixel start before the inner loop advances
                // sourceIndex.
                alpha = source[sourceIndex + sourceAlphaIndex_];
                // The counter only sets how many channels run, here sourceAlphaIndex_; the
                // channels are still written in ascending slot order.
                for (int channel = sourceAlphaIndex_ - 1; channel >= 0; channel--)
                {
                    composition[compositionIndex++] = (byte)alphaManipulator_.ScaleAndAdd(source[sourceIndex++], alpha);
                }
                compositionIndex += skip;
                sourceIndex += skip;
            }
        }
    }
}
