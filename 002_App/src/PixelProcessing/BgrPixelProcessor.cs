/*
 * Converts one byte-sample source pixel into three destination bytes through a profile-based color
 * converter. It can then composite extra channels and remap the result through a lookup table and
 * a per-channel contrast table. The constructor builds the converter once for the image and hands
 * it the background color, and ProcessPixels is then called for each pixel.
 */
using ImageGear.Core;
using FormatCodecs;
using ImageTransforms;

namespace PixelProcessing
{
    class BgrPixelProcessor : PixelProcessor
    {
        ColorConverter converter;
        byte[] pixels;

        public BgrPixelProcessor(ColorDib dib, ImGearColorProfile profile, ImGearLUT lut, ImGearMultichannelLUT multiLut, IImGearRGBQuad background, ImGearDisplayChannels channels, ColorConversion.DibCacheFactory.CacheSource cache) : base(dib, lut, multiLut, channels, cache)
        {
            pixels = (byte[])dib.m_Pixels;
            this.converter = ColorConverter.CreateProfileConverter (dib.ColorSpace.Value, profile, dib.Width, dib.ChannelCount, (cache == null)? null: cache.Converters);
            this.converter.Background = background;
        }

        #region PixelProcessor Members

        public override void ProcessPixels(byte[] dest, int destOffset, int row, int column)
        {
            // Source byte offset of the pixel. For example, row 2 and column 5 with m_RasterLength
            // 300 and m_PixelLegth 3 gives 615.
            int offset = row * m_RasterLength + column * m_PixelLegth;
            // The converter is given the pixel's position before ConvertPixel writes the converted
            // bytes at destOffset.
            this.converter.SetPosition(pixels, offset, row, column);
            this.converter.ConvertPixel(pixels, offset, dest, destOffset);

            if( m_Blender != null)
            {
                // The blender reads the same source offset and writes into the bytes just
                // converted.
                m_Blender.Blend(pixels, row * m_RasterLength + column * m_PixelLegth, dest, destOffset);
            }

            if ( m_LUT != null)
            {
                // The general table runs before the contrast table, so the contrast table maps
                // values that are already remapped.
                dest[destOffset] = (byte) m_LUT[ dest[destOffset] ];
                dest[destOffset+1] = (byte) m_LUT[ dest[destOffset+1] ];
                dest[destOffset+2] = (byte) m_LUT[ dest[destOffset+2] ];
            }

            if ( m_ContrastLUT != null)
            {
                // The blue, green and red tables index destination bytes 0, 1 and 2, so the
                // destination pixel is laid out blue first.
                dest[destOffset] = (byte) m_ContrastLUT.BlueLUT[ dest[destOffset] ];
                dest[destOffset+1] = (byte) m_ContrastLUT.GreenLUT[ dest[destOffset+1] ];
                dest[destOffset+2] = (byte) m_ContrastLUT.RedLUT[ dest[destOffset+2] ];
            }
        }

        #endregion
    }
}
