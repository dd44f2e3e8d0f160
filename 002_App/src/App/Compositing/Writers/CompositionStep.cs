/*
 * Picks which pixel conversion step to build from two facts about the source and destination color
 * spaces: whether each carries alpha, and whether that alpha is premultiplied. Every step has the
 * same shape. A subclass exposes its working Buffer and SourceIndex, and converts pixel data at an
 * index toward the destination layout or back toward the source layout. The base class only stores
 * both pixel sizes and both alpha positions for the subclass to use.
 */
using System;

namespace App.Compositing.Writers
{
    internal abstract class CompositionStep
    {
        /// <summary>
        /// Alpha channel positions inside a source and a destination pixel, as Create reads them
        /// from each color space's AlphaIndex.
        /// </summary>
        protected readonly int sourceAlphaIndex_;
        protected readonly int destinationAlphaIndex_;
        protected readonly int sourcePixelSize_;
        protected readonly int destinationPixelSize_;

        public abstract ImageGear.Core.ImGearArrayRef Buffer { get; }
        public abstract int SourceIndex { get; }

        public abstract void ConvertToDestination(ImageGear.Core.ImGearArrayRef buffer, int index);
        public abstract void ConvertToSource(ImageGear.Core.ImGearArrayRef buffer, int index);

        protected CompositionStep(int sourcePixelSize, int sourceAlphaIndex, int destinationPixelSize, int destinationAlphaIndex)
        {
            sourceAlphaIndex_ = sourceAlphaIndex;
            sourcePixelSize_ = sourcePixelSize;
            destinationAlphaIndex_ = destinationAlphaIndex;
            destinationPixelSize_ = destinationPixelSize;
        }

        protected static readonly int invalidIndex_ = -1;

        /// <summary>
        /// Matching premultiplication on both sides goes to the copy kernel. A straight source into
        /// a premultiplied destination goes to the compositor factory. A premultiplied source into
        /// a straight destination goes to the unpremultiply compositor.
        /// </summary>
        public static CompositionStep Create(App.Flags.ColorConverter.ImageSource source, ImageGear.Core.ImGearColorSpace sourceColorSpace, int sourcePixelSize, ImageGear.Core.ImGearColorSpace destinationColorSpace, int destinationPixelSize, ImageGear.Core.ImGearPixel background)
        {
            int sourceAlphaIndex = sourceColorSpace.AlphaIndex;
            int destinationAlphaIndex = destinationColorSpace.AlphaIndex;

            if (sourceColorSpace.ContainsAlpha)
            {
                if (destinationColorSpace.ContainsAlpha)
                {
                    if (destinationColorSpace.IsPremultiplied)
                    {
                        if (sourceColorSpace.IsPremultiplied)
                        {
                            return App.Compositing.Kernels.CopyKernel.Create(source, sourcePixelSize, sourceAlphaIndex, destinationPixelSize, destinationAlphaIndex);
                        }
                        else
                        {
                            return PixelCompositing.CompositorFactory.Create(source, sourcePixelSize, sourceAlphaIndex, destinationPixelSize, destinationAlphaIndex);
                        }
                    }
                    else
                    {
                        if (sourceColorSpace.IsPremultiplied)
                        {
                            return PixelCompositing.UnpremultiplyCompositor.Create(source, sourcePixelSize, sourceAlphaIndex, destinationPixelSize, destinationAlphaIndex);
                        }
                        else
                        {
                            return App.Compositing.Kernels.CopyKernel.Create(source, sourcePixelSize, sourceAlphaIndex, destinationPixelSize, destinationAlphaIndex);
                        }
                    }
                }
                else
                {
                    // The destination has no alpha, so the source is composited against
                    // background. Only the source size and alpha position are passed on, and a
                    // premultiplied source takes the by-depth variant.
                    if (sourceColorSpace.IsPremultiplied)
                    {
                        return global::Compositing.CompositorBase.CreateByDepth(source, sourcePixelSize, sourceAlphaIndex, background);
                    }
                    else
                    {
                        return global::Compositing.CompositorBase.Create(source, sourcePixelSize, sourceAlphaIndex, background);
                    }
                }
            }
            else
            {
                // With no source alpha, a destination that has alpha gets a constant kernel filled
                // with the highest value for the source color depth. With alpha on neither side, a
                // NullKernel is returned.
                if (destinationColorSpace.ContainsAlpha)
                {
                    return App.Compositing.Kernels.ConstantKernel.CreateConstant(source, destinationPixelSize, destinationAlphaIndex, ImageDataDescriptors.ColorLimits.HighestValues[source.ColorDepth]);
                }
                else
                {
                    return new App.Compositing.Kernels.NullKernel();
                }
            }
        }
    }
}
