using ColorConversion;
using ImageGear.Core;
using FormatCodecs;

namespace App.Compositing.Writers
{

    /// <summary>
    /// Attribute maker that takes a 16-bit SHORT buffer as the raster, 2 LUTs and a color profile converter.
    /// </summary>
    class Int16PixelWriter : PixelWriterBase
    {
        /// <summary>
        /// Buffer containing the raster pixels.
        /// </summary>
        private short[] m_SourcePixels;

        /// <summary>
        /// Unsigned samples index the LUT from 0 to 65535; signed ones keep their sign.
        /// </summary>
        private int m_SampleMask;

        /// <summary>
        /// Initialize the attribute maker from the passed parameters.
        /// </summary>
        /// <param name="sourceRaster">Raster to take pixels from</param>
        /// <param name="profile">color profile of source raster</param>
        /// <param name="lut">LUT to apply after brightness and contrast adjustment</param>
        /// <param name="mlut">LUT to apply to each pixel channel after brightness and contrast adjustment</param>
        /// <param name="dispchan">Channels to copy</param>
        /// <param name="converter">converter to use for color space conversion</param>
        public Int16PixelWriter(ColorDib sourceRaster, ImGearColorProfile profile, ImGearLUT lut, ImGearMultichannelLUT mlut, ImGearDisplayChannels dispchan, DibCacheFactory.CacheSource converter)
            : base(sourceRaster, profile, lut, mlut, dispchan, converter)
        {
            // The raster must hold a short array. Other storage throws InvalidCastException.
            this.m_SourcePixels = (short[])sourceRaster.m_Pixels;
            this.m_SampleMask = sourceRaster.Signed ? -1 : 0xFFFF;
        }

        /// <summary>
        /// Take the source pixels the maker is pre-configured to handle.
        /// </summary>
        /// <param name="column">Position in the raster to take pixels from</param>
        public override void WritePixels(int column)
        {
            // This fills m_Pixel with one byte per channel. column advances per sample.
            for (int i = 0; i < m_PixelLegth; ++i)
            {
                if (m_LUT == null)
                {
                    // The ushort cast reads samples as 0 to 65535, so a stored -1 scales as 65535.
                    // 255 * 65535 fits in int.
                    m_Pixel[i] = ClampToByte((uint)(255 * (ushort)this.m_SourcePixels[column++] + (int)m_MiddleColors[i]) / m_HighestColors[i]);
                }
                else
                {
                    // The LUT is indexed with the sample as unsigned, or as signed for a signed
                    // raster.
                    m_Pixel[i] = (byte)m_LUT[this.m_SourcePixels[column++] & m_SampleMask];
                }
            }
        }
    }
}
