using ImageGear.Core;
using PixelProcessing;
using FormatCodecs;

namespace App.Compositing.Writers
{

    /// <summary>
    /// Attribute maker that takes raster bytes and 2 LUTs. For this kind
    /// of maker, the converter can not be used.
    /// </summary>
    class ByteSpanWriter : ExpanderBase
    {
        /// <summary>
        /// Holds a buffer containing the raster pixels.
        /// </summary>
        private byte[] m_SourcePixels;

        /// <summary>
        /// Initialize the attribute maker from the passed parameters.
        /// </summary>
        /// <param name="sourceRaster">Raster to take pixels from</param>
        /// <param name="lut">LUT to apply after brightness and contrast adjustment</param>
        /// <param name="mlut">LUT to apply to each pixel channel after brightness and contrast adjustment</param>
        /// <param name="background">background color to use with transparency</param>
        /// <param name="dispchan">Channels to copy</param>
        public ByteSpanWriter(ColorDib sourceRaster, ImGearLUT lut, ImGearMultichannelLUT mlut, IImGearRGBQuad background, ImGearDisplayChannels dispchan)
            : base(sourceRaster, lut, mlut, background, dispchan)
        {
            // The raster must hold a byte array. Other storage throws InvalidCastException.
            m_SourcePixels = (byte[])sourceRaster.m_Pixels;
        }

        /// <summary>
        /// Take the source pixels the maker is pre-configured to handle.
        /// </summary>
        /// <param name="column">Position in the raster to take pixels from</param>
        protected override void WriteSpan(int column)
        {
            // column advances once per channel, so it indexes samples, not pixels.
            for (int i = 0; i < m_PixelLegth; i++)
            {
                if (m_LUT == null)
                {
                    // 255 * v is at most 65025 and fits in int. With highest 255 and middle 127, v
                    // = 128 gives (32640 + 127) / 255 = 128.
                    m_RGBA[i] = ClampToByte((uint)(255 * this.m_SourcePixels[column++] + (int)m_MiddleColors[i]) / m_HighestColors[i]);
                    continue;
                }

                // Byte samples index the LUT only in the range 0 to 255.
                m_RGBA[i] = (byte)m_LUT[this.m_SourcePixels[column++]];
            }
        }
    }
}
