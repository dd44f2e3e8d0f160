/*
 * Converts a byte-sample source pixel through a profile-based color converter into three
 * destination bytes, with no background color given to the converter. It may then composite extra
 * channels and remap the bytes through a lookup table and then a contrast table. Unlike the base
 * class, it forwards skipped rows to the converter, so the converter is told about rows the caller
 * does not process.
 */
using ImageGear.Core;
using FormatCodecs;
using ImageTransforms;

namespace PixelProcessing
{
    class RgbaPixelProcessor : PixelProcessor
    {
        ColorConverter converter;
        byte[] pixels;

        /// <summary>
        /// The converter is created once per image, with the converter cache used only when cache
        /// is non-null.
        /// </summary>
        public RgbaPixelProcessor(ColorDib dib, ImGearColorProfile profile, ImGearLUT lut, ImGearMultichannelLUT multiLut, ImGearDisplayChannels channels, ColorConversion.DibCacheFactory.CacheSource cache) : base(dib, lut, multiLut, channels, cache)
        {
            pixels = (byte[])dib.m_Pixels;
            this.converter = ColorConverter.CreateProfileConverter (dib.ColorSpace.Value, profile, dib.Width, dib.ChannelCount, (cache == null)? null: cache.Converters);
        }

        #region PixelProcessor Members

        public override void SkipRows(int rows)
        {
            // Lets the converter account for rows the caller passes over without calling
            // ProcessPixels.
            this.converter.SkipRows(rows);
        }
        
        public override void ProcessPixels(byte[] dest, int destOffset, int row, int column)
        {
            // For example, row 3 and column 2 with m_RasterLength 400 and m_PixelLegth 4 gives
            // 1208.
            int offset = row * m_RasterLength + column * m_PixelLegth;
            this.converter.SetPosition(pixels, offset, row, column);
            this.converter.ConvertPixel(pixels, offset, dest, destOffset);

            if( m_Blender != null)
            {
                // The blender writes extra-channel results over the destination bytes just
                // converted.
                m_Blender.Blend(pixels, row * m_RasterLength + column * m_PixelLegth, dest, destOffset);
            }

            if ( m_LUT != null)
            {
                // The general table runs first, and the contrast table below maps its output.
                dest[destOffset] = (byte) m_LUT[ dest[destOffset] ];
                dest[destOffset+1] = (byte) m_LUT[ dest[destOffset+1] ];
                dest[destOffset+2] = (byte) m_LUT[ dest[destOffset+2] ];
            }

            if ( m_ContrastLUT != null)
            {
                // Blue, green and red tables map destination bytes 0, 1 and 2 respectively.
                dest[destOffset] = (byte) m_ContrastLUT.BlueLUT[ dest[destOffset] ];
                dest[destOffset+1] = (byte) m_ContrastLUT.GreenLUT[ dest[destOffset+1] ];
                dest[destOffset+2] = (byte) m_ContrastLUT.RedLUT[ dest[destOffset+2] ];
            }
        }
  
        #endregion
    }
}
