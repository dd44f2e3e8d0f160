using ColorConversion;
using FormatPlugins;
using ImageGear.Core;
using ImageTransforms;
using PixelProcessing;
using FormatCodecs;
using StringDecoding;

namespace App.Compositing.Writers
{
    /// <summary>
    /// Represents the base class for classes that take pixel color information out of an Imaging rasters.
    /// </summary>
    internal abstract partial class PixelWriterBase : PixelProcessor
    {

        /// <summary>
        /// Converter that just handles source type.
        /// </summary>
        protected ColorConverter m_Converter;

        /// <summary>
        /// Largest possible color value for each pixel.
        /// </summary>
        protected uint[] m_HighestColors;

        /// <summary>
        /// Values used for rounding when highest color is the same as middle color.
        /// </summary>
        protected uint[] m_MiddleColors;

        /// <summary>
        /// Pixel buffer.
        /// </summary> 
        protected byte[] m_Pixel;

        /// <summary>
        /// Take the source pixels starting at the passed position into the pixel buffer.
        /// </summary>
        /// <param name="column">Position in the raster to take pixels from</param>
        public abstract void WritePixels(int column);

        /// <summary>
        /// Gets the buffer with the pixel colors.
        /// </summary>
        public byte[] Pixels
        {
            get
            {
                return m_Pixel;
            }
        }

        /// <summary>
        /// Pass the value on to the converter, if there is one.
        /// </summary>
        /// <param name="rows">Value passed to the converter</param>
        public override void SkipRows(int rows)
        {
            // ProcessPixels calls m_Converter without this check, so it needs a converter to be
            // set.
            if (m_Converter != null)
            {
                m_Converter.SkipRows(rows);
            }
        }

        /// <summary>
        /// Take the source pixels the maker is pre-configured to handle.
        /// </summary>
        /// <param name="destination">Attribute array to append color to</param>
        /// <param name="offset">Offset in destination to put color values</param>
        /// <param name="row">Row to take pixels from</param>
        /// <param name="column">Column to take pixels from</param>
        public override void ProcessPixels(byte[] destination, int offset, int row, int column)
        {
            // This passes the writer itself with the row start offset, row * m_RasterLength, and
            // the pixel length.
            m_Converter.LoadFromWriter(this, row * m_RasterLength, m_PixelLegth, row, column);
            // Conversion reads m_Pixel from index 0, so the load above must come first.
            m_Converter.ConvertPixel(m_Pixel, 0, destination, offset);

            if (m_Blender != null)
            {
                // Blending runs after conversion and reads the loaded pixel buffer, not the raw
                // raster.
                m_Blender.Blend(m_Pixel, 0, destination, offset);
            }

            // The contrast tables run last, on bytes in blue, green, red order. LUTs are not
            // applied here, because each subclass applies its LUT while filling m_Pixel.
            if (m_ContrastLUT != null)
            {
                destination[offset] = (byte)m_ContrastLUT.BlueLUT[destination[offset]];
                destination[offset + 1] = (byte)m_ContrastLUT.GreenLUT[destination[offset + 1]];
                destination[offset + 2] = (byte)m_ContrastLUT.RedLUT[destination[offset + 2]];
            }
        }

        /// <summary>
        /// Create an attribute maker for the passed parameters.
        /// </summary>
        /// <param name="sourceRaster">Raster object</param>
        /// <param name="profile">Source raster profile</param>
        /// <param name="lut">Lut that performs level manipulation</param>
        /// <param name="mlut">Multichannel LUT for channel mapping</param>
        /// <param name="dispchan">Display type</param>
        /// <param name="converter">Set of converters to use for conversion calls</param>
        /// <returns>PixelWriterBase object to do color conversions or composition against the passed parameters</returns>
        public static PixelWriterBase Create(ColorDib sourceRaster, ImGearColorProfile profile, ImGearLUT lut, ImGearMultichannelLUT mlut, ImGearDisplayChannels dispchan, DibCacheFactory.CacheSource converter)
        {
            // The storage depth comes from the channel depths, and only 8-, 16- and 32-bit storage
            // has a writer.
            int depth = BitDepthUtil.GetStorageDepth(BitDepthUtil.GetMaxChannelDepth(sourceRaster.ChannelDepths));
            switch (depth)
            {
                case 8:
                    return new BytePixelWriter(sourceRaster, profile, lut, mlut, dispchan, converter);
                case 16:
                    return new Int16PixelWriter(sourceRaster, profile, lut, mlut, dispchan, converter);
                case 32:
                    return new Int32PixelWriter(sourceRaster, profile, lut, mlut, dispchan, converter);
            }

            // Any other storage depth is reported as an invalid parameter value, with the bit
            // depth as argument.
            ImGearException.ThrowError(ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE, StringDecryptor2.GetDecodedString(492986937), BitDepthUtil.GetMaxChannelDepth(sourceRaster.ChannelDepths));
            // This line is reached only if ThrowError returns.
            return null;
        }

    }
}
