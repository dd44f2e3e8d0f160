using ColorConversion;
using ImageGear.Core;
using ImageTransforms;
using PixelProcessing;
using FormatCodecs;

namespace App.Compositing.Writers
{
    /// <summary>
    /// Attribute maker that takes byte data and 2 LUTs, an MLUT and a contrast LUT. For this kind
    /// of maker, the converter can be null.
    /// </summary>
    class BytePixelPipe : PixelProcessor
    {
        /// <summary>
        /// Converter for the source pixels.
        /// </summary>
        private ColorConverter m_SourceConverter;

        /// <summary>
        /// Holds the raster byte data.
        /// </summary>
        private byte[] m_SourcePixels;

        /// <summary>
        /// Initialize the attribute maker from the passed parameters.
        /// </summary>
        /// <param name="sourceRaster">Raster to take pixels from</param>
        /// <param name="profile">Profile for source pixels</param>
        /// <param name="lut">LUT to apply after brightness and contrast adjustment</param>
        /// <param name="mlut">LUT to apply to each pixel channel after brightness and contrast adjustment</param>
        /// <param name="dispchan">Channels to copy</param>
        /// <param name="converter">Set of converters to use for conversion calls</param>
        public BytePixelPipe(ColorDib sourceRaster, ImGearColorProfile profile, ImGearLUT lut, ImGearMultichannelLUT mlut, ImGearDisplayChannels dispchan, DibCacheFactory.CacheSource converter)
            : base(sourceRaster, lut, mlut, dispchan, converter)
        {
            // The raster must hold a byte array. Other storage throws InvalidCastException.
            m_SourcePixels = (byte[])sourceRaster.m_Pixels;

            // The profile converter is used unless the raster is signed and there is no LUT. In
            // that one case only a type converter is built, and the profile is ignored.
            if (!sourceRaster.Signed || m_LUT != null)
            {
                // When no cache source is given, null is passed for the converter set.
                m_SourceConverter = ColorConverter.CreateProfileConverter(sourceRaster.ColorSpace.Value, profile, sourceRaster.Width, sourceRaster.ChannelCount, converter == null ? null : converter.Converters);
            }
            else
            {
                m_SourceConverter = ColorConverter.CreateTypeConverter(sourceRaster.ColorSpace.Value, converter == null ? null : converter.Converters);
            }
        }

        /// <summary>
        /// Pass the value on to the converter.
        /// </summary>
        /// <param name="rows">Value passed to the converter</param>
        public override void SkipRows(int rows)
        {
            m_SourceConverter.SkipRows(rows);
        }

        /// <summary>
        /// Take the source pixels the maker is preconfigured to handle.
        /// </summary>
        /// <param name="destination">Buffer to put pixel to</param>
        /// <param name="offset">Offset in buffer to put values</param>
        /// <param name="row">Raster row to take pixels from</param>
        /// <param name="column">Raster column to start reading pixels from</param>
        public override void ProcessPixels(byte[] destination, int offset, int row, int column)
        {
            // The offset is the row start plus whole pixels. With a raster length of 300, a pixel
            // length of 3, row 2 and column 5, it is 600 + 15 = 615.
            int sourceOffset = row * m_RasterLength + column * m_PixelLegth;
            // The pixels must be loaded before ConvertPixel reads them.
            m_SourceConverter.SetPosition(m_SourcePixels, sourceOffset, row, column);
            m_SourceConverter.ConvertPixel(m_SourcePixels, sourceOffset, destination, offset);

            if (m_Blender != null)
            {
                // Blending runs after conversion, so it works on converted destination bytes, with
                // the same source offset.
                m_Blender.Blend(m_SourcePixels, row * m_RasterLength + column * m_PixelLegth, destination, offset);
            }

            // The LUT is applied after blending and touches only the first three destination
            // bytes. Any further byte is left as is.
            if (m_LUT != null)
            {
                destination[offset] = (byte)m_LUT[destination[offset]];
                destination[offset + 1] = (byte)m_LUT[destination[offset + 1]];
                destination[offset + 2] = (byte)m_LUT[destination[offset + 2]];
            }

            if (m_ContrastLUT != null)
            {
                // The contrast tables run last. Destination byte order is blue, green, red.
                destination[offset] = (byte)m_ContrastLUT.BlueLUT[destination[offset]];
                destination[offset + 1] = (byte)m_ContrastLUT.GreenLUT[destination[offset + 1]];
                destination[offset + 2] = (byte)m_ContrastLUT.RedLUT[destination[offset + 2]];
            }
        }
    }
}
