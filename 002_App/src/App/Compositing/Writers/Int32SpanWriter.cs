using ImageGear.Core;
using PixelProcessing;
using FormatCodecs;

namespace App.Compositing.Writers
{
    /// <summary>
    /// Attribute maker that takes a 32 bit INT and 2 LUTs. For this kind
    /// of maker, the converter can not be used.
    /// </summary>
    class Int32SpanWriter : ExpanderBase
    {
        /// <summary>
        /// Buffer containing the raster pixels.
        /// </summary>
        private int[] m_SourcePixels;

        /// <summary>
        /// Initialize the attribute maker from the passed parameters.
        /// </summary>
        /// <param name="sourceRaster">Raster to take pixels from</param>
        /// <param name="lut">LUT to apply after brightness and contrast adjustment</param>
        /// <param name="mlut">LUT to apply to each pixel channel after brightness and contrast adjustment</param>
        /// <param name="background">background color to use with transparency</param>
        /// <param name="dispchan">Channels to copy</param>
        public Int32SpanWriter(ColorDib sourceRaster, ImGearLUT lut, ImGearMultichannelLUT mlut, IImGearRGBQuad background, ImGearDisplayChannels dispchan)
            : base(sourceRaster, lut, mlut, background, dispchan)
        {
            // The raster must hold an int array. Other storage throws InvalidCastException.
            this.m_SourcePixels = (int[])sourceRaster.m_Pixels;
        }

        /// <summary>
        /// Take the source pixels the maker is preconfigured to handle.
        /// </summary>
        /// <param name="column">Position in the raster to take pixels from</param>
        protected override void WriteSpan(int column)
        {
            // column advances once per channel, so it indexes samples, not pixels.
            for (int i = 0; i < m_PixelLegth; ++i)
            {
                if (m_LUT == null)
                {
                    // The sample is read unsigned and multiplied in 64 bits, so 255 * v cannot
                    // overflow. With highest 65535 and middle 32767, v = 65535 gives (16711425 +
                    // 32767) / 65535 = 255.
                    m_RGBA[i] = ClampToByteWide((ulong)(255L * (uint)this.m_SourcePixels[column++] + m_MiddleColors[i]) / m_HighestColors[i]);
                    continue;
                }

                // The LUT is indexed with the signed sample as stored.
                m_RGBA[i] = (byte)m_LUT[this.m_SourcePixels[column++]];
            }
        }
    }
}
