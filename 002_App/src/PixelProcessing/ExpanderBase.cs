using FormatPlugins;
using ImageGear.Core;
using FormatCodecs;

namespace PixelProcessing
{
    /// <summary>
    /// Processor for pixels with alpha: WriteSpan scales the samples of one pixel to bytes in
    /// m_RGBA, red, green, blue and alpha first and the extra channels from byte 4, and the
    /// colour is then laid over the background by the alpha.
    /// </summary>
    abstract class ExpanderBase : PixelProcessor
    {
        protected byte[] m_RGBA;
        protected uint[] m_HighestColors;
        protected uint[] m_MiddleColors;
        protected int m_ExtrasCount;

        /// <summary>
        /// Set for the 32-bit gray expander, whose samples keep their order: gray, alpha, extras.
        /// </summary>
        bool m_GrayInOrder;
        bool m_Premultiplied;
        byte[] m_Background = new byte[3];

        protected ExpanderBase(ColorDib dib, ImGearLUT lut, ImGearMultichannelLUT multiLut, IImGearRGBQuad background, ImGearDisplayChannels channels) : base(dib, lut, multiLut, channels, null)
        {
            m_ExtrasCount = dib.ColorSpace.GetExtraChannelCount(dib.ChannelDepths);
            m_RGBA = new byte[System.Math.Max(m_PixelLegth, 4 + m_ExtrasCount)];
            m_HighestColors = new uint[m_PixelLegth];
            m_MiddleColors = new uint[m_PixelLegth];
            for (int i = 0; i < m_PixelLegth; i++)
            {
                m_HighestColors[i] = BitDepthUtil.GetBitMask(dib.ChannelDepths[i]);
                m_MiddleColors[i] = m_HighestColors[i] / 2;
            }
            m_Premultiplied = dib.ColorSpace.IsPremultiplied;
            if (background != null)
            {
                m_Background[0] = background.Blue;
                m_Background[1] = background.Green;
                m_Background[2] = background.Red;
            }
        }

        /// <summary>
        /// Fills m_RGBA from the pixel whose first sample is at index.
        /// </summary>
        protected abstract void WriteSpan(int index);

        /// <summary>
        /// Picks the expander for the storage depth of the DIB: gray with alpha goes to the gray
        /// expanders, RGB with alpha to the span writers.
        /// </summary>
        public static ExpanderBase Create(ColorDib dib, ImGearLUT lut, ImGearMultichannelLUT multiLut, IImGearRGBQuad background, ImGearDisplayChannels channels)
        {
            bool gray = dib.ColorSpace.ColorChannelCount == 1;
            switch (BitDepthUtil.GetStorageDepth(BitDepthUtil.GetMaxChannelDepth(dib.ChannelDepths)))
            {
                case 8:
                    return gray ? (ExpanderBase)new ByteRgbaExpander(dib, lut, multiLut, background, channels) : new App.Compositing.Writers.ByteSpanWriter(dib, lut, multiLut, background, channels);
                case 16:
                    return gray ? (ExpanderBase)new Int16RgbaExpander(dib, lut, multiLut, background, channels) : new App.Compositing.Writers.Int16SpanWriter(dib, lut, multiLut, background, channels);
                default:
                    ExpanderBase expander = new App.Compositing.Writers.Int32SpanWriter(dib, lut, multiLut, background, channels);
                    expander.m_GrayInOrder = gray;
                    return expander;
            }
        }

        /// <summary>
        /// Writes blue, green, red: a plain colour c with alpha a over background b gives
        /// (c a + b (255 - a)) / 255, a premultiplied one c + b (255 - a) / 255. Extra channels
        /// are blended after, then the contrast tables run.
        /// </summary>
        public override void ProcessPixels(byte[] dest, int destOffset, int row, int column)
        {
            WriteSpan(row * m_RasterLength + column * m_PixelLegth);

            int alpha = m_GrayInOrder ? m_RGBA[1] : m_RGBA[3];
            int rest = 255 - alpha;
            for (int i = 0; i < 3; i++)
            {
                // Destination byte i is blue, green, red: source channel 2 - i.
                int color = m_GrayInOrder ? m_RGBA[0] : m_RGBA[2 - i];
                int value = m_Premultiplied ? color * 255 + m_Background[i] * rest : color * alpha + m_Background[i] * rest;
                dest[destOffset + i] = (byte)System.Math.Min(255, (value + 127) / 255);
            }

            if (m_Blender != null)
            {
                // The blender reads the extra channels at the colour space's extra start index.
                m_Blender.Blend(m_RGBA, m_GrayInOrder ? 0 : 4 - m_ColorsQty - 1, dest, destOffset);
            }

            if (m_ContrastLUT != null)
            {
                dest[destOffset] = (byte)m_ContrastLUT.BlueLUT[dest[destOffset]];
                dest[destOffset + 1] = (byte)m_ContrastLUT.GreenLUT[dest[destOffset + 1]];
                dest[destOffset + 2] = (byte)m_ContrastLUT.RedLUT[dest[destOffset + 2]];
            }
        }
    }
}
