using App.Compositing.Writers;
using App.Flags;
using ImageGear.Core;
using ImageTransforms;

namespace PixelCompositing
{
    /// <summary>
    /// Turns premultiplied colours back into plain ones: each colour channel becomes value *
    /// highest / alpha, and a zero alpha gives 0. Byte samples use ByteAlphaCompositionStep; this
    /// class serves 16- and 32-bit samples.
    /// </summary>
    internal sealed class UnpremultiplyCompositor : global::Compositing.AlphaCompositeKernel
    {
        private UnpremultiplyCompositor(int first, int second, int third, int fourth, int colorDepth)
            : base(first, second, third, fourth, colorDepth)
        {
        }

        /// <summary>
        /// Picks the step for the sample storage of the source. Any other storage kind returns
        /// null, so callers must check the result.
        /// </summary>
        public static CompositionStep Create(App.Flags.ColorConverter.ImageSource source, int first, int second, int third, int fourth)
        {
            SourceValidator.Validate(source);
            switch (source.ValueStore)
            {
                case RasterHelper.ValueStoreKind.BYTE:
                    return new ByteAlphaCompositionStep(first, second, third, fourth, source.ColorDepth);
                case RasterHelper.ValueStoreKind.SHORT:
                case RasterHelper.ValueStoreKind.INT:
                    return new UnpremultiplyCompositor(first, second, third, fourth, source.ColorDepth);
                default:
                    return null;
            }
        }

        protected override void PrepareSource()
        {
            System.Array source = source_.Content;
            System.Array composition = composition_.Content;
            int skip = sourcePixelSize_ - sourceAlphaIndex_;
            int sourceIndex = source_.Offset;
            int compositionIndex = composition_.Offset;
            int remaining = compositionLength_;
            while (remaining-- != 0)
            {
                uint alpha = ImageResampling.ColorTransform.ReadSample(source, sourceIndex + sourceAlphaIndex_);
                for (int channel = sourceAlphaIndex_ - 1; channel >= 0; channel--)
                {
                    ImageResampling.ColorTransform.WriteSample(composition, compositionIndex++, alphaManipulator_.ScaleRounded(ImageResampling.ColorTransform.ReadSample(source, sourceIndex++), alpha));
                }
                compositionIndex += skip;
                sourceIndex += skip;
            }
        }

        /// <summary>
        /// Copies the alpha of at most compositionLength_ pixels into the destination.
        /// </summary>
        public override void ConvertToSource(ImGearArrayRef destination, int count)
        {
            System.Array source = source_.Content;
            int sourceIndex = source_.Offset + sourceAlphaIndex_;
            int destinationIndex = destination.Offset + destinationAlphaIndex_;
            for (int i = System.Math.Min(compositionLength_, count); i > 0; i--)
            {
                ImageResampling.ColorTransform.WriteSample(destination.Content, destinationIndex, ImageResampling.ColorTransform.ReadSample(source, sourceIndex));
                sourceIndex += sourcePixelSize_;
                destinationIndex += destinationPixelSize_;
            }
        }
    }
}
