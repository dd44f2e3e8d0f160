using ImageGear.Core;
using PixelProcessing;
using FormatCodecs;

namespace App.Compositing.Writers
{

    /// <summary>
    /// Attribute maker that takes a 16-bit short and 2 LUTs. For this kind
    /// of maker, the converter can not be used.
    /// </summary>
    class Int16SpanWriter : ExpanderBase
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
        /// <param name="lut">LUT to apply after brightness and contrast adjustment</param>
        /// <param name="mlut">LUT to apply to each pixel channel after brightness and contrast adjustment</param>
        /// <param name="background">background color to use with transparency</param>
        /// <param name="dispchan">Channels to copy</param>
        public Int16SpanWriter(ColorDib sourceRaster, ImGearLUT lut, ImGearMultichannelLUT mlut, IImGearRGBQuad background, ImGearDisplayChannels dispchan)
            : base(sourceRaster, lut, mlut, background, dispchan)
        {
            // The raster must hold a short array. Other storage throws InvalidCastException.
            this.m_SourcePixels = (short[])sourceRaster.m_Pixels;
            this.m_SampleMask = sourceRaster.Signed ? -1 : 0xFFFF;
        }

        /// <summary>
        /// Take the source pixels the maker is preconfigured to handle.
        /// </summary>
        /// <param name="column">Position in the raster to take pixels from</param>
        protected override void WriteSpan(int column)
        {
            for (int i = 0; i < m_PixelLegth; ++i)
            {
                if (m_LUT == null)
                {
                    // The ushort cast reads samples as 0 to 65535, so a stored -1 scales as 65535.
                    // 255 * 65535 = 16711425 still fits in int.
                    m_RGBA[i] = ClampToByte((uint)(255 * (ushort)this.m_SourcePixels[column++] + (int)m_MiddleColors[i]) / m_HighestColors[i]);
                }
                else
                {
                    // The LUT is indexed with the sample as unsigned, or as signed for a signed
                    // raster.
                    m_RGBA[i] = (byte)m_LUT[this.m_SourcePixels[column++] & m_SampleMask];
                }
            }
        }
    }
}
