/*
 * Expands one pixel of byte samples, laid out as a gray value, then alpha, then m_ExtrasCount
 * extra channels, into m_RGBA. The gray value is copied into the first three entries.
 */
using ImageGear.Core;
using FormatCodecs;

namespace PixelProcessing
{
    class ByteRgbaExpander : ExpanderBase
    {
        byte[] samples;

        public ByteRgbaExpander(ColorDib dib, ImGearLUT lut, ImGearMultichannelLUT multiLut, IImGearRGBQuad background, ImGearDisplayChannels channels) : base(dib, lut, multiLut, background, channels)
        {
            this.samples = (byte[])dib.m_Pixels;
        }


        /// <summary>
        /// The index points at the pixel's gray sample, and each pixel spans 2 + m_ExtrasCount
        /// samples.
        /// </summary>
        protected override void WriteSpan(int index)
        {
            int extra;

            // With a LUT, every sample is remapped directly and the scaling below is skipped.
            if (m_LUT != null)
            {
                m_RGBA[0] = m_RGBA[1] = m_RGBA[2] = (byte)m_LUT[ this.samples[index] ];
                m_RGBA[3] = (byte)m_LUT[ this.samples[index+1] ];

                for (int k = 0; k < m_ExtrasCount; k++)
                {
                    m_RGBA[4 + k] = (byte)m_LUT[ this.samples[index + 2 + k] ];
                }

                return;
            }

            // Scales against the channel's highest value with a middle-value offset for rounding.
            // For example, with highest 15 and middle 7, sample 8 gives (2040 + 7) / 15 = 136.
            m_RGBA[2] = ClampToByte(((uint)(this.samples[index] * 255 + (int)m_MiddleColors[0]) / m_HighestColors[0]));
            m_RGBA[1] = m_RGBA[2];
            m_RGBA[0] = m_RGBA[2];

            m_RGBA[3] = ClampToByte (((uint)(this.samples[1 + index] * 255 + (int) m_MiddleColors[1]) / m_HighestColors[1]));

            for ( extra = 0; extra < m_ExtrasCount; extra++ )
            {
                // Extra channels use the scale entries after gray and alpha, so extra k uses index
                // k + 2.
                m_RGBA[4 + extra] = ClampToByte(((uint)(this.samples[2 + extra + index] * 255 + (int)(m_MiddleColors[extra + 2])) / m_HighestColors[extra + 2]));
            }
        }
    }
}
