/*
 * Turns a byte-sample source pixel into three destination bytes with a profile-based color
 * converter, passing the image's background color to that converter. After conversion, extra
 * channels may be composited, a lookup table applied to all three bytes, and a separate contrast
 * table applied per channel. Everything is set up in the constructor, and ProcessPixels then
 * handles one pixel per call.
 */
using ImageGear.Core;
using FormatCodecs;
using ImageTransforms;

namespace PixelProcessing
{
    /// <summary>
    /// Holds its own converter and a reference to the image's byte samples for the life of the
    /// processor.
    /// </summary>
    class RgbPixelProcessor : PixelProcessor
    {
        ColorConverter converter;
        byte[] pixels;

        public RgbPixelProcessor(ColorDib dib, ImGearColorProfile profile, ImGearLUT lut, ImGearMultichannelLUT multiLut, IImGearRGBQuad background, ImGearDisplayChannels channels, ColorConversion.DibCacheFactory.CacheSource cache) : base(dib, lut, multiLut, channels, cache)
        {
            pixels = (byte[])dib.m_Pixels;
            this.converter = ColorConverter.CreateProfileConverter (dib.ColorSpace.Value, profile, dib.Width, dib.ChannelCount, (cache == null)? null: cache.Converters);
            this.converter.Background = background;
        }

        #region PixelProcessor Members

        public override void ProcessPixels(byte[] dest, int destOffset, int row, int column)
        {
            // Row stride plus pixel stride. For example, row 1 and column 4 with m_RasterLength
            // 120 and m_PixelLegth 3 gives 132.
            int offset = row * m_RasterLength + column * m_PixelLegth;
            // The position must be set before ConvertPixel runs for this pixel.
            this.converter.SetPosition(pixels, offset, row, column);
            this.converter.ConvertPixel(pixels, offset, dest, destOffset);

            if (m_Blender != null)
            {
                // The blender uses the same source offset and writes over the converted
                // destination bytes.
                m_Blender.Blend(pixels, row * m_RasterLength + column * m_PixelLegth, dest, destOffset);
            }

            if ( m_LUT != null)
            {
                // Remaps each of the three bytes before the contrast step, so the two tables
                // compose in this order.
                dest[destOffset] = (byte) m_LUT[ dest[destOffset] ];
                dest[destOffset+1] = (byte) m_LUT[ dest[destOffset+1] ];
                dest[destOffset+2] = (byte) m_LUT[ dest[destOffset+2] ];
            }

            if ( m_ContrastLUT != null)
            {
                // The table order shows the destination bytes are blue, green, red.
                dest[destOffset] = (byte) m_ContrastLUT.BlueLUT[ dest[destOffset] ];
                dest[destOffset+1] = (byte) m_ContrastLUT.GreenLUT[ dest[destOffset+1] ];
                dest[destOffset+2] = (byte) m_ContrastLUT.RedLUT[ dest[destOffset+2] ];
            }
        }
  
        #endregion
    }
}
