/*
 * Blends the colour channels of each byte pixel over a fixed background colour, weighted by that
 * pixel's alpha, and writes the result into the composition buffer.
 */
namespace Compositing
{
    using ImageGear.Core;

    internal class ByteCompositor : CompositorBase
    {
        public ByteCompositor(int pixelSize, int alphaIndex, int colorDepth, ImGearPixel background) : base(pixelSize, alphaIndex, colorDepth, background)
        {
        }

        protected override void ProcessRow(ImGearArrayRef row)
        {
            byte[] composition = (byte[]) base.composition_.Content;
            byte[] source = (byte[]) row.Content;
            // Channels before sourceAlphaIndex_ are blended, and skip steps over the alpha and any
            // later channels. With pixelSize 4 and alphaIndex 3, skip is 1, so three bytes are
            // blended and then the alpha byte is passed over in both buffers.
            int skip = base.sourcePixelSize_ - base.sourceAlphaIndex_;
            int destinationIndex = base.composition_.Offset;
            int sourceIndex = row.Offset;
            for (int i = 0; i < base.compositionLength_; i++)
            {
                uint alpha = source[sourceIndex + base.sourceAlphaIndex_];
                for (int j = 0; j < base.sourceAlphaIndex_; j++)
                {
                    composition[destinationIndex++] = (byte) base.alphaManipulator_.Interpolate(source[sourceIndex++], base.background_[j], alpha);
                }
                sourceIndex += skip;
                destinationIndex += skip;
            }
        }
    }
}
