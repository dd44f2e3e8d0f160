namespace PixelCompositing
{
    using App.Compositing.Kernels;
    using ImageGear.Core;
    using System;

    /// <summary>
    /// Alpha step over 16-bit samples; the alpha channel goes to the target as it is.
    /// </summary>
    internal abstract class CompositionBase : global::Compositing.AlphaCompositeKernel
    {
        public CompositionBase(int pixelSize, int alphaIndex, int destinationPixelSize, int destinationAlphaIndex, int colorDepth) : base(pixelSize, alphaIndex, destinationPixelSize, destinationAlphaIndex, colorDepth)
        {
        }

        /// <summary>
        /// Copies the alpha of at most compositionLength_ pixels into the destination.
        /// </summary>
        public override void ConvertToSource(ImGearArrayRef destination, int count)
        {
            ShortCopyKernel.CopyShorts(base.source_, base.sourcePixelSize_, base.sourceAlphaIndex_, destination, base.destinationPixelSize_, base.destinationAlphaIndex_, Math.Min(base.compositionLength_, count));
        }
    }
}
