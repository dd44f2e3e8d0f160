using ColorConversion;
using ImageGear.Core;
using FormatCodecs;

namespace App.Compositing.Writers
{

    /// <summary>
    /// Attribute maker that takes a byte buffer as the raster, 2 LUTs and a color profile converter.
    /// </summary>
    class BytePixelWriter : PixelWriterBase
    {
        /// <summary>
        /// Buffer containing the raster pixels.
        /// </summary>
        private byte[] m_SourcePixels;

        /// <summary>
        /// Initialize the attribute maker from the passed parameters.
        /// </summary>
        /// <param name="sourceRaster">Raster to take pixels from</param>
        /// <param name="profile">color profile of source raster</param>
        /// <param name="lut">LUT to apply after brightness and contrast adjustment</param>
        /// <param name="mlut">LUT to apply to each pixel channel after brightness and contrast adjustment</param>
        /// <param name="dispchan">Channels to copy</param>
        /// <param name="converter">converter to use for color space conversion</param>
        public BytePixelWriter(ColorDib sourceRaster, ImGearColorProfile profile, ImGearLUT lut, ImGearMultichannelLUT mlut, ImGearDisplayChannels dispchan, DibCacheFactory.CacheSource converter)
            : base(sourceRaster, profile, lut, mlut, dispchan, converter)
        {
            // The raster must hold a byte array. Other storage throws InvalidCastException.
            this.m_SourcePixels = (byte[])sourceRaster.m_Pixels;
        }

        /// <summary>
        /// Take the source pixels the maker is preconfigured to handle.
        /// </summary>
        /// <param name="column">Position in the raster to take pixels from</param>
        public override void WritePixels(int column)
        {
            // This fills m_Pixel with one byte per channel. ProcessPixels then converts, blends
            // and applies contrast to it.
            for (int i = 0; i < m_PixelLegth; ++i)
            {
                if (m_LUT != null)
                {
                    // Byte samples index the LUT only in the range 0 to 255.
                    m_Pixel[i] = (byte)m_LUT[this.m_SourcePixels[column++]];
                }
                else
                {
                    // 255 * v fits in int. With highest 255 and middle 127, v = 128 gives 32767 /
                    // 255 = 128.
                    m_Pixel[i] = ClampToByte((uint)(255 * this.m_SourcePixels[column++] + (int)m_MiddleColors[i]) / m_HighestColors[i]);
                }
            }
        }
    }
}
