using System;
using App.Contrast;
using FormatCodecs;
using ImageGear.Core;
using ImageScaling;

namespace BinaryFilters
{
    /// <summary>
    /// The geometric despeckle, which compares groups of samples with those around them: it needs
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
        /// Removes the specks inside the rectangle (null for the whole image), channel by channel:
        /// a speck is a connected group of at most size samples of one level whose neighbours are
        /// all brighter or all darker; it takes the nearest level around it, and groups are looked
        /// at again until none is left. Samples outside the rectangle stay. Returns the image,
        /// changed in place.
        /// </summary>
        public static ImGearDIB DetectEdges(ImGearDIB dib, int size, IImGearRectangle rect)
        {
            if (!IsSupported(dib))
                ImGearException.ThrowError(ImGearErrorCodes.IP_FUNCTION_NOT_APPLICABLE_TO_DIB);
            ImGearRectangle region = ImageRegions.ClipToImage(dib, rect);
            if (region.Width <= 0 || region.Height <= 0)
                return dib;
            ImGearPixelArray area = dib.GetAreaCopy(region.Left, region.Top, region.Right, region.Bottom);
            byte[] samples = (byte[])area.Data;
            int[] zones = new int[region.Width * region.Height];
            int[] members = new int[zones.Length];
            for (int channel = 0; channel < dib.ChannelCount; channel++)
            {
                while (RemoveSpecks(samples, region.Width, region.Height, dib.ChannelCount, channel, size, zones, members))
                {
                }
            }
            dib.UpdateAreaFrom(region.Left, region.Top, region.Right, region.Bottom, area);
            return dib;
        }

        /// <summary>
        /// One pass over the groups of 8-connected samples of one level. A group that meets a group
        /// flattened earlier in the pass is left for the next pass. True when a group was flattened.
        /// </summary>
        private static bool RemoveSpecks(byte[] samples, int width, int height, int channels, int channel, int size, int[] zones, int[] members)
        {
            Array.Clear(zones, 0, zones.Length);
            bool changed = false;
            int zone = 0;
            for (int start = 0; start < zones.Length; start++)
            {
                if (zones[start] != 0)
                    continue;
                zone++;
                byte level = samples[start * channels + channel];
                int count = 0;
                members[count++] = start;
                zones[start] = zone;
                int lower = -1;
                int higher = 256;
                bool met = false;
                for (int i = 0; i < count; i++)
                {
                    int x = members[i] % width;
                    int y = members[i] / width;
                    for (int ny = Math.Max(0, y - 1); ny <= Math.Min(height - 1, y + 1); ny++)
                    {
                        for (int nx = Math.Max(0, x - 1); nx <= Math.Min(width - 1, x + 1); nx++)
                        {
                            int n = ny * width + nx;
                            byte value = samples[n * channels + channel];
                            if (value < level)
                                lower = Math.Max(lower, value);
                            else if (value > level)
                                higher = Math.Min(higher, value);
                            else if (zones[n] == 0)
                            {
                                zones[n] = zone;
                                members[count++] = n;
                            }
                            else if (zones[n] != zone)
                                met = true;
                        }
                    }
                }
                if (met || count > size || (lower >= 0) == (higher <= 255))
                    continue;
                byte fill = (byte)((lower >= 0) ? lower : higher);
                for (int i = 0; i < count; i++)
                    samples[members[i] * channels + channel] = fill;
                changed = true;
            }
            return changed;
        }
    }
}
