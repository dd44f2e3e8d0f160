/*
 * Reads and writes one channel of interleaved byte samples by moving a carriage through the array.
 * LoadFrom must run first: it stores the array and the start offset, and puts the carriage on this
 * channel's sample. Each later read or write steps by the pixel length, which is the channel
 * count, so repeated calls visit pixels in order. ReadPixels jumps to a chosen pixel first.
 */
using System;

namespace ToolkitModules
{
    // 
    // Pixel accessor that reads and writes one channel of
    // interleaved pixels held in a byte array
    // 
    internal class BytePixelAccessor : PixelAccessor
    {
        private byte[] m_Data;
        protected int m_Offset;
        protected int m_PixelLength;

        public BytePixelAccessor(int[] channelDepths, int channel)
            : base(channelDepths, channel)
        {
            m_PixelLength = channelDepths.Length;
        }

        public override void LoadFrom(object data, int offset, int length)
        {
            m_Data = (byte[])data;
            m_Carriage = m_Offset = offset;
            m_Carriage += Number;
        }

        public override void Initialize()
        {
        }
        public override uint[] GetPixels()
        {
            Pixel[0] = m_Data[m_Carriage];
            m_Carriage += m_PixelLength;
            return Pixel;
        }
        public override uint[] ReadPixels(int index)
        {
            // Example: offset 0, three channels, channel 1 and index 2 give a carriage of 0 + 2 *
            // 3 + 1 = 7.
            m_Carriage = m_Offset + index * m_PixelLength + Number;
            Pixel[0] = m_Data[m_Carriage];
            m_Carriage += m_PixelLength;
            return Pixel;
        }
        public override void Release()
        {
            // The value is clamped to the channel's highest value before the byte cast.
            m_Data[m_Carriage] = (byte)Math.Min(Pixel[0], HighestColor);
            m_Carriage += m_PixelLength;
        }
        public override void WritePixels(uint[] pixel)
        {
            m_Data[m_Carriage] = (byte)Math.Min(pixel[0], HighestColor);
            m_Carriage += m_PixelLength;
        }
    }
}
