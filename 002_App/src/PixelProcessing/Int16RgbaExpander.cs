/*
 * Expands one pixel of 16-bit samples, laid out as a gray value, then alpha, then m_ExtrasCount
 * extras, into m_RGBA. It either indexes a LUT or scales each sample against that channel's
 * highest value.
 */
using ImageGear.Core;
using FormatCodecs;

namespace PixelProcessing
{
    class Int16RgbaExpander : ExpanderBase
    {
        short[] samples;
        int sampleMask;

        public Int16RgbaExpander(ColorDib dib, ImGearLUT lut, ImGearMultichannelLUT multiLut, IImGearRGBQuad background, ImGearDisplayChannels channels) : base(dib, lut, multiLut, background, channels)
        {
            this.samples = (short[])dib.m_Pixels;
            // Unsigned samples index the LUT from 0 to 65535; signed ones keep their sign.
            this.sampleMask = dib.Signed ? -1 : 0xFFFF;
        }


        protected override void WriteSpan(int index)
        {
            int extra;

            if (m_LUT != null)
            {
                // Masking before indexing means that, for an unsigned image, a stored -1 reads LUT
                // entry 65535.
                m_RGBA[0] = m_RGBA[1] = m_RGBA[2] = (byte)m_LUT[this.samples[index] & this.sampleMask];
                m_RGBA[3] = (byte)m_LUT[this.samples[index + 1] & this.sampleMask];

                for (int k = 0; k < m_ExtrasCount; k++)
                {
                    m_RGBA[4 + k] = (byte) m_LUT[ this.samples[index + 2 + k] & this.sampleMask ];
                }

                return;
            }

            // The ushort cast reads the bits as unsigned, and 65535 * 255 still fits in an int.
            // For example, with highest 4095 and middle 2047, sample 4095 gives (1044225 + 2047) /
            // 4095 = 255.
            m_RGBA[2] = ClampToByte(((uint)((ushort) this.samples[index] *255 + (int) m_MiddleColors[0]) / m_HighestColors[0]));
            m_RGBA[1] = m_RGBA[2];
            m_RGBA[0] = m_RGBA[2];

            m_RGBA[3] = ClampToByte (((uint)((ushort) this.samples[1 + index] *255 + (int) m_MiddleColors[1]) / m_HighestColors[1]));

            for ( extra = 0; extra < m_ExtrasCount; extra++ )
            {
                // Extra k uses scale entry k + 2, after gray and alpha.
                m_RGBA[4 + extra] = ClampToByte (((uint)((ushort) this.samples[2 + extra + index] *255 + (int)(m_MiddleColors[extra + 2])) / m_HighestColors[extra + 2]));     
            }
        }
    }
}
