using System;
using ImageGear.Core;
using ImageGear.Processing;

namespace ImageScaling
{
    /// <summary>
    /// Tells beforehand whether <see cref="Resampler.Interpolate"/> can scale a 1-bit image to a
    /// size with given options, by the same rules under which it refuses.
    /// </summary>
    internal sealed class BinaryResizeCheck
    {
        private BinaryResizeCheck()
        {
        }

        /// <summary>
        /// True for a positive size and no options (a plain copy), or for a method the binary
        /// scaler has: average and bilinear only enlarge or keep the size, grayscale and the
        /// preserve modes only shrink or keep it, none and nearest neighbour take any size.
        /// Bicubic and unknown methods give false.
        /// </summary>
        public static bool CanResize(BinaryDib source, int width, int height, ImGearInterpolationOptions options)
        {
            if (source == null || width < 1 || height < 1)
                return false;
            if (options == null)
                return true;

            switch (options.Interpolation)
            {
                case ImGearInterpolations.NONE:
                case ImGearInterpolations.NEAREST_NEIGHBOR:
                case ImGearInterpolations.AVERAGE:
                case ImGearInterpolations.BILINEAR:
                case ImGearInterpolations.GRAYSCALE:
                case ImGearInterpolations.PRESERVE_WHITE:
                case ImGearInterpolations.PRESERVE_BLACK:
                    break;
                default:
                    return false;
            }

            if (options is ImGearAverageInterpolationOptions || options is ImGearBilinearInterpolationOptions)
            {
                if (width < source.Width || height < source.Height)
                    return false;
            }

            if (options is ImGearGrayScaleInterpolationOptions ||
                options is ImGearPreserveBlackInterpolationOptions ||
                options is ImGearPreserveWhiteInterpolationOptions)
            {
                if (width > source.Width || height > source.Height)
                    return false;
            }
            return true;
        }
    }
}
