/*
 * Copies composited pixels out to a destination array with ByteCopyKernel, converting between the
 * source and destination pixel layouts.
 */
namespace Compositing
{

    using App.Compositing.Kernels;
    using ImageGear.Core;
    using System;

    internal abstract class ByteCompositionBase : AlphaCompositeKernel
    {
        public ByteCompositionBase(int pixelSize, int alphaIndex, int destinationPixelSize, int destinationAlphaIndex, int length) : base(pixelSize, alphaIndex, destinationPixelSize, destinationAlphaIndex, length)
        {
        }

        public override void ConvertToSource(ImGearArrayRef destination, int count)
        {
            // At most compositionLength_ pixels are copied, so a count larger than the composed
            // row is cut down to the row length.
            ByteCopyKernel.CopyBytes(base.source_, base.sourcePixelSize_, base.sourceAlphaIndex_, destination, base.destinationPixelSize_, base.destinationAlphaIndex_, Math.Min(base.compositionLength_, count));
        }
    }
}
