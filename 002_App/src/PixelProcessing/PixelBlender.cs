using ImageGear.Core;

namespace ႳႭႭ
{
    /// <summary>
    /// Lays the colour and spot extra channels of a pixel over its display colour. An extra
    /// sample s marks how much of the colour shows: 255 none, 0 all. Channels go from last to
    /// first; each mixes d s + c (255 - s) and blends that into d by the channel opacity.
    /// </summary>
    internal sealed class PixelBlender
    {
        private readonly int m_ExtraStart;
        private readonly int[] m_Channels;
        private readonly byte[][] m_Colors;
        private readonly uint[] m_Opacities;
        private readonly Blending.InterpolatorBase m_Interpolator = Blending.InterpolatorBase.ForDepth(8);

        /// <summary>
        /// Takes the first extraCount of infos; masks and channels whose colour is not known are
        /// left out.
        /// </summary>
        public PixelBlender(ImGearColorSpace colorSpace, ImGearExtraChannelInfo[] infos, int extraCount)
        {
            m_ExtraStart = colorSpace.ExtraStartIndex;
            System.Collections.Generic.List<int> channels = new System.Collections.Generic.List<int>();
            System.Collections.Generic.List<byte[]> colors = new System.Collections.Generic.List<byte[]>();
            System.Collections.Generic.List<uint> opacities = new System.Collections.Generic.List<uint>();
            for (int i = 0; i < System.Math.Min(extraCount, infos.Length); i++)
            {
                byte[] color = FindColor(infos[i]);
                if (color != null)
                {
                    channels.Add(i);
                    colors.Add(color);
                    // Opacity is given in percent.
                    opacities.Add((uint)(infos[i].Opacity * 255 / 100));
                }
            }
            m_Channels = channels.ToArray();
            m_Colors = colors.ToArray();
            m_Opacities = opacities.ToArray();
        }

        /// <summary>
        /// Blends the extra channels of the source pixel at sourceOffset into the blue, green,
        /// red bytes at destOffset.
        /// </summary>
        public void Blend(byte[] source, int sourceOffset, byte[] dest, int destOffset)
        {
            for (int k = m_Channels.Length - 1; k >= 0; k--)
            {
                uint sample = source[sourceOffset + m_ExtraStart + m_Channels[k]];
                for (int c = 0; c < 3; c++)
                {
                    uint current = dest[destOffset + c];
                    uint mixed = m_Interpolator.Interpolate(current, m_Colors[k][c], sample);
                    dest[destOffset + c] = (byte)m_Interpolator.Interpolate(current, mixed, 255 - m_Opacities[k]);
                }
            }
        }

        /// <summary>
        /// Blue, green, red of the channel colour, or null.
        /// </summary>
        private static byte[] FindColor(ImGearExtraChannelInfo info)
        {
            if (info is ImGearColorChannelInfo && !(info is ImGearMaskColorChannelInfo))
            {
                ImGearColorChannelInfo channel = (ImGearColorChannelInfo)info;
                return ToDisplay(channel.ColorSpace, channel.GetColorValueCopy());
            }
            ImGearSpotChannelInfo spot = info as ImGearSpotChannelInfo;
            if (spot == null || spot is ImGearMaskSpotChannelInfo)
            {
                return null;
            }
            ImGearColorBook book = ImGearColorBooks.Get(spot.VendorID);
            foreach (ImGearSpotColorVendorID synonym in ImGearColorBooks.GetSynonyms(spot.VendorID))
            {
                if (book != null)
                {
                    break;
                }
                book = ImGearColorBooks.Get(synonym);
            }
            ImGearColorBookColor color = book == null ? null : book.Get(spot.ColorID);
            return color == null ? null : ToDisplay(color.ColorSpace, color.GetColorValueCopy());
        }

        private static byte[] ToDisplay(ImGearColorSpace colorSpace, ImGearPixel value)
        {
            if (colorSpace == null || value == null)
            {
                return null;
            }
            byte[] samples = new byte[System.Math.Max(1, colorSpace.ColorChannelCount)];
            for (int i = 0; i < colorSpace.ColorChannelCount; i++)
            {
                samples[i] = (byte)value[i];
            }
            byte[] display = new byte[3];
            ImageTransforms.ColorConverter converter = ImageTransforms.ColorConverter.CreateTypeConverter(colorSpace.Color, null);
            converter.SetPosition(samples, 0, 0, 0);
            converter.ConvertPixel(samples, 0, display, 0);
            return display;
        }
    }
}
