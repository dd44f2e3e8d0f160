/*
 * Sets up row compositors that flatten alpha pixels onto a background colour, and provides two
 * factories that choose a subclass by the source's value storage. The constructor builds one
 * background value per colour channel and an interpolator for the colour depth.
 * ConvertToDestination runs the base conversion and then the subclass's ProcessRow on the same
 * row. ConvertToSource does nothing.
 */
namespace Compositing
{
    using App.Compositing.Kernels;
    using App.Compositing.Writers;
    using App.Flags;
    using Blending;
    using ImageGear.Core;
    using ImageTransforms;

    internal abstract class CompositorBase : CompositeKernel
    {

        protected abstract void ProcessRow(ImGearArrayRef row);
        /// <summary>
        /// Destination pixel size 0 and CompositionStep.invalidIndex_ are passed as the destination
        /// layout. The subclasses' ProcessRow steps through both buffers using only the source
        /// layout.
        /// </summary>
        protected CompositorBase(int pixelSize, int alphaIndex, int colorDepth, ImGearPixel background) : base(pixelSize, alphaIndex, 0, CompositionStep.invalidIndex_)
        {
            // There is one entry per colour channel. When background is null, every entry stays
            // zero.
            this.background_ = new uint[this.sourceAlphaIndex_];
            if (background != null)
            {
                for (int i = 0; i < this.background_.Length; i++)
                {
                    this.background_[i] = (uint) background[i];
                }
            }
            this.alphaManipulator_ = InterpolatorBase.ForDepth(colorDepth);
        }

        public override void ConvertToDestination(ImGearArrayRef row, int count)
        {
            base.ConvertToDestination(row, count);
            this.ProcessRow(row);
        }

        public override void ConvertToSource(ImGearArrayRef row, int count)
        {
        }

        protected readonly uint[] background_;
        protected InterpolatorBase alphaManipulator_;

        /// <summary>
        /// Validates the source first. Returns null for any ValueStore other than BYTE, SHORT or
        /// INT.
        /// </summary>
        public static CompositorBase Create(App.Flags.ColorConverter.ImageSource source, int pixelSize, int alphaIndex, ImGearPixel background)
        {
            SourceValidator.Validate(source);
            switch (source.ValueStore)
            {
                case RasterHelper.ValueStoreKind.BYTE:
                return new ByteCompositor(pixelSize, alphaIndex, source.ColorDepth, background);

                case RasterHelper.ValueStoreKind.SHORT:
                return new Int16AlphaCompositor(pixelSize, alphaIndex, source.ColorDepth, background);

                case RasterHelper.ValueStoreKind.INT:
                return new Int32AlphaCompositor(pixelSize, alphaIndex, source.ColorDepth, background);
            }
            return null;
        }

        /// <summary>
        /// Selects the same way as Create but returns a different subclass for each store. For INT
        /// it returns Int32Compositor, which blends with InterpolateDelta instead of Interpolate.
        /// </summary>
        public static CompositorBase CreateByDepth(App.Flags.ColorConverter.ImageSource source, int pixelSize, int alphaIndex, ImGearPixel background)
        {
            SourceValidator.Validate(source);
            switch (source.ValueStore)
            {
                case RasterHelper.ValueStoreKind.BYTE:
                return new ByteAlphaCompositor(pixelSize, alphaIndex, source.ColorDepth, background);

                case RasterHelper.ValueStoreKind.SHORT:
                return new Int16DeltaAlphaCompositor(pixelSize, alphaIndex, source.ColorDepth, background);

                case RasterHelper.ValueStoreKind.INT:
                return new Int32Compositor(pixelSize, alphaIndex, source.ColorDepth, background);
            }
            return null;
        }
    }
}
