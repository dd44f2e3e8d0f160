using System;
using App.Contrast;
using App.Imaging.Accumulation;
using FormatCodecs;
using ImageGear.Core;
using ImageGear.Processing;
using ImageScaling;

namespace BinaryFilters
{
    /// <summary>
    /// The neighbourhood filters that compare a pixel's samples with those around it: they need
    /// unsigned 8-bit samples whose values are levels, so a palette, if any, must be gray.
    /// </summary>
    internal sealed class GeometryChecker
    {
        private GeometryChecker()
        {
        }

        /// <summary>
        /// True for an image of packed rows with unsigned 8-bit channels, and no palette or a
        /// gray one.
        /// </summary>
        public static bool IsSupported(ImGearDIB dib)
        {
            if (!(dib is ColorDib) || dib.Signed)
                return false;
            foreach (int depth in dib.ChannelDepths)
            {
                if (depth != 8)
                    return false;
            }
            return dib.Palette == null || PaletteUtil.IsGrayscale(dib.Palette);
        }

        /// <summary>
        /// Marks the edges inside the rectangle (null for the whole image): every sample whose
        /// Sobel gradient, |Gx| + |Gy|, reaches threshold becomes 255 and every other sample 0.
        /// Samples outside the rectangle stay. Returns the image, changed in place.
        /// </summary>
        public static ImGearDIB DetectEdges(ImGearDIB dib, int threshold, IImGearRectangle rect)
        {
            if (!IsSupported(dib))
                ImGearException.ThrowError(ImGearErrorCodes.IP_FUNCTION_NOT_APPLICABLE_TO_DIB);
            ImGearRectangle region = ImageRegions.ClipToImage(dib, rect);
            if (region.Width <= 0 || region.Height <= 0)
                return dib;
            GradientEdgeMap.Apply(dib, ImGearEdgeMapMethods.SOBEL, 0, dib.ChannelCount, region);
            ImGearPixelArray area = dib.GetAreaCopy(region.Left, region.Top, region.Right, region.Bottom);
            byte[] samples = (byte[])area.Data;
            for (int i = 0; i < samples.Length; i++)
                samples[i] = (byte)((samples[i] >= threshold) ? 255 : 0);
            dib.UpdateAreaFrom(region.Left, region.Top, region.Right, region.Bottom, area);
            return dib;
        }
    }
}
