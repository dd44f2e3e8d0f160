using System;
using ImageGear.Core;
using ImageGear.Processing;

namespace App.Imaging.Accumulation
{
    /// <summary>
    /// Gradient edge maps: each sample of the region becomes |Gx| + |Gy|, the sum of the
    /// magnitudes of the horizontal and vertical differences, clamped to the channel maximum.
    /// Samples are read from a copy of the image taken first, so results never feed later ones;
    /// neighbours outside the image repeat the edge pixel.
    /// </summary>
    internal sealed class GradientEdgeMap
    {
        private GradientEdgeMap()
        {
        }

        /// <summary>
        /// PREWITT and SOBEL use the 3x3 operators (Sobel weights the middle row and column by 2);
        /// ROBERTS uses the 2x2 cross: p(x, y) - p(x+1, y+1) and p(x+1, y) - p(x, y+1). Channels
        /// startChannel to startChannel + channelCount - 1 are mapped; a channelCount below 1 maps
        /// every channel from startChannel on.
        /// </summary>
        public static void Apply(ImGearDIB dib, ImGearEdgeMapMethods method, int startChannel, int channelCount, ImGearRectangle region)
        {
            if (region.Width <= 0 || region.Height <= 0)
                return;
            int width = dib.Width;
            int height = dib.Height;
            int channels = dib.ChannelCount;
            int endChannel = (channelCount < 1) ? channels - 1 : Math.Min(channels - 1, startChannel + channelCount - 1);
            Array source = dib.GetAreaCopy(0, 0, width - 1, height - 1).Data;
            ImGearPixelArray target = dib.GetAreaCopy(region.Left, region.Top, region.Right, region.Bottom);
            Array output = target.Data;
            int side = (method == ImGearEdgeMapMethods.SOBEL) ? 2 : 1;

            for (int channel = Math.Max(0, startChannel); channel <= endChannel; channel++)
            {
                int max = (int)((1L << dib.ChannelDepths[channel]) - 1);
                for (int y = region.Top; y <= region.Bottom; y++)
                {
                    for (int x = region.Left; x <= region.Right; x++)
                    {
                        int gx;
                        int gy;
                        if (method == ImGearEdgeMapMethods.ROBERTS)
                        {
                            gx = Sample(source, dib, x, y, channel) - Sample(source, dib, x + 1, y + 1, channel);
                            gy = Sample(source, dib, x + 1, y, channel) - Sample(source, dib, x, y + 1, channel);
                        }
                        else
                        {
                            gx = Sample(source, dib, x + 1, y - 1, channel) + side * Sample(source, dib, x + 1, y, channel) + Sample(source, dib, x + 1, y + 1, channel)
                                - Sample(source, dib, x - 1, y - 1, channel) - side * Sample(source, dib, x - 1, y, channel) - Sample(source, dib, x - 1, y + 1, channel);
                            gy = Sample(source, dib, x - 1, y + 1, channel) + side * Sample(source, dib, x, y + 1, channel) + Sample(source, dib, x + 1, y + 1, channel)
                                - Sample(source, dib, x - 1, y - 1, channel) - side * Sample(source, dib, x, y - 1, channel) - Sample(source, dib, x + 1, y - 1, channel);
                        }
                        long value = Math.Abs((long)gx) + Math.Abs((long)gy);
                        int index = ((y - region.Top) * region.Width + (x - region.Left)) * channels + channel;
                        ImageResampling.ColorTransform.WriteSample(output, index, (uint)Math.Min(value, max));
                    }
                }
            }
            dib.UpdateAreaFrom(region.Left, region.Top, region.Right, region.Bottom, target);
        }

        private static int Sample(Array data, ImGearDIB dib, int x, int y, int channel)
        {
            x = Math.Min(Math.Max(x, 0), dib.Width - 1);
            y = Math.Min(Math.Max(y, 0), dib.Height - 1);
            return (int)ImageResampling.ColorTransform.ReadSample(data, (y * dib.Width + x) * dib.ChannelCount + channel);
        }
    }
}
