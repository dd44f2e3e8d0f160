using FormatCapabilities;
using ImageGear.Core;
using ImageGear.Processing;

namespace ImageResampling
{
    /// <summary>
    /// Base of the resampling contexts: the source image and the three areas of the last
    /// Resample call (source image area, device area it is scaled to, and the clip of the device
    /// area that is produced). The areas start empty (width and height 0), so the first call
    /// always differs from them.
    /// </summary>
    internal abstract class InterpolatorFactory
    {
        public ImGearDIB DIB;

        public ImGearRectangle Image = new ImGearRectangle(0, 0, 0, 0);

        public ImGearRectangle Device = new ImGearRectangle(0, 0, 0, 0);

        public ImGearRectangle Clip = new ImGearRectangle(0, 0, 0, 0);

        /// <summary>
        /// interpolation, scaleKind and mode name the kind of context; each subclass passes
        /// fixed values, so only the image is kept.
        /// </summary>
        protected InterpolatorFactory(ImGearDIB dib, ImGearInterpolations interpolation, ScaleKind scaleKind, InterpolationMode mode)
        {
            DIB = dib;
        }

        protected InterpolatorFactory(ImGearDIB dib, ImGearInterpolations interpolation) : this(dib, interpolation, ScaleKind.NONE, InterpolationMode.NONE)
        {
        }

        /// <summary>
        /// Prepares the context for scaling image onto device, producing the clip part of device.
        /// </summary>
        public abstract void Resample(IImGearRectangle image, IImGearRectangle device, IImGearRectangle clip, ImGearInterpolationOptions options);

        /// <summary>
        /// The context of a method. The 1-bit methods that shrink by neighbourhood counts
        /// (grayscale, preserve white, preserve black) share the threshold infill context, which
        /// reads the threshold of each of their option types; every other method picks source
        /// pixels through the index maps. Callers pass mode NONE: no context here blends colours.
        /// </summary>
        public static InterpolatorFactory Create(ImGearDIB source, ImGearInterpolationOptions options, InterpolationMode mode)
        {
            switch (options.Interpolation)
            {
                case ImGearInterpolations.GRAYSCALE:
                case ImGearInterpolations.PRESERVE_WHITE:
                case ImGearInterpolations.PRESERVE_BLACK:
                    return new ThresholdInfillDither(source);
                default:
                    return new IndexMapper(source);
            }
        }
    }
}
