using System;

namespace ToolkitModules
{
    // 
    // Pixel accessor that reads and writes one channel of
    // interleaved pixels held in a short array.
    // Both signed and unsigned shorts are handled by the same code.
    // 
    internal class ShortPixelAccessor : PixelAccessor
    {
        private short[] m_Data;
        protected int m_Offset;
        protected int m_PixelLength;

        /// <summary>
        /// Always overwritten by the constructor.
        /// </summary>
        private bool m_IsSigned = true;     // true for signed short. False for unsigned short.

        public ShortPixelAccessor(int[] channelDepths, int channel, bool isSigned)
            : base(channelDepths, channel)
        {
            m_PixelLength = channelDepths.Length;
            m_IsSigned = isSigned;
        }

        public override void LoadFrom(object data, int offset, int length)
        {
            this.m_Data = (short[])data;
            m_Carriage = m_Offset = offset;
            m_Carriage += Number;
        }

        public override void Initialize()
        {
        }

        public override uint[] GetPixels()
        {
            // Signed -1 widens to 4294967295, while unsigned 0xFFFF reads as 65535.
            Pixel[0] = (uint)(m_IsSigned ? (int)m_Data[m_Carriage] : (ushort) m_Data[m_Carriage]);
            m_Carriage += m_PixelLength;
            return Pixel;
        }

        public override uint[] ReadPixels(int index)
        {
            // Random access: offset + index * channel count + channel, after which sequential
            // calls continue from there.
            m_Carriage = m_Offset + index * m_PixelLength + Number;
            Pixel[0] = (uint)(m_IsSigned ? (int)m_Data[m_Carriage] : (ushort) m_Data[m_Carriage]);
            m_Carriage += m_PixelLength;
            return Pixel;
        }
        public override void Release()
        {
            // After clamping, the cast keeps the low 16 bits. For example, 65535 is stored as -1
            // and reads back as 65535 when unsigned.
            m_Data[m_Carriage] = (short)Math.Min(Pixel[0], HighestColor);
            m_Carriage += m_PixelLength;
        }
        public override void WritePixels(uint[] pixel)
        {
            // Same clamping and 16-bit narrowing as Release, but the value comes from the pixel
            // argument.
            m_Data[m_Carriage] = (short)Math.Min(pixel[0], HighestColor);
            m_Carriage += m_PixelLength;
        }
    }
}
