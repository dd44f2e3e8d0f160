/*
 * Blends the colour channels of each 32-bit integer pixel over a fixed background colour, weighted
 * by that pixel's alpha, into the composition buffer.
 */
namespace Compositing
{
    using ImageGear.Core;

    internal class Int32AlphaCompositor : CompositorBase
    {
        public Int32AlphaCompositor(int pixelSize, int alphaIndex, int colorDepth, ImGearPixel background) : base(pixelSize, alphaIndex, colorDepth, background)
        {
        }

        protected override void ProcessRow(ImGearArrayRef row)
        {
            int[] composition = (int[]) base.composition_.Content;
            int[] source = (int[]) row.Content;
            int skip = base.sourcePixelSize_ - base.sourceAlphaIndex_;
            int destinationIndex = base.composition_.Offset;
            int sourceIndex = row.Offset;
            for (int i = 0; i < base.compositionLength_; i++)
            {
                // Signed samples are cast to uint for the interpolator and cast back, so their bit
                // patterns survive the round trip. The alpha and any channels after it are skipped
                // in both buffers.
                uint alpha = (uint) source[sourceIndex + base.sourceAlphaIndex_];
                for (int j = 0; j < base.sourceAlphaIndex_; j++)
                {
                    composition[destinationIndex++] = (int) base.alphaManipulator_.Interpolate((uint) source[sourceIndex++], base.background_[j], alpha);
                }
                sourceIndex += skip;
                destinationIndex += skip;
            }
        }
    }
}
