/*
 * Blends the colour channels of each 32-bit integer pixel against a fixed background with the
 * interpolator's InterpolateDelta. CompositorBase.CreateByDepth returns this class for INT
 * storage.
 */
namespace Compositing
{
    using ImageGear.Core;

    internal class Int32Compositor : CompositorBase
    {
        public Int32Compositor(int pixelSize, int alphaIndex, int colorDepth, ImGearPixel background) : base(pixelSize, alphaIndex, colorDepth, background)
        {
        }

        protected override void ProcessRow(ImGearArrayRef row)
        {
            int[] composition = (int[]) base.composition_.Content;
            int[] source = (int[]) row.Content;
            // Layout handling matches the other compositors. With pixelSize 4 and alphaIndex 3,
            // skip is 1, so three channels go through InterpolateDelta and the alpha slot is
            // stepped over in the source and the composition alike.
            int skip = base.sourcePixelSize_ - base.sourceAlphaIndex_;
            int destinationIndex = base.composition_.Offset;
            int sourceIndex = row.Offset;
            for (int i = 0; i < base.compositionLength_; i++)
            {
                uint alpha = (uint) source[sourceIndex + base.sourceAlphaIndex_];
                for (int j = 0; j < base.sourceAlphaIndex_; j++)
                {
                    composition[destinationIndex++] = (int) base.alphaManipulator_.InterpolateDelta((uint) source[sourceIndex++], base.background_[j], alpha);
                }
                sourceIndex += skip;
                destinationIndex += skip;
            }
        }
    }
}
