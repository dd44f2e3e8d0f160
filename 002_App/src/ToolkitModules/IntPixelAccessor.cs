/*
 * Reads and writes one channel of interleaved int samples through a carriage. LoadFrom must be
 * called before any read or write to set the array, the start offset and the first sample of this
 * channel. Reads and writes then step by one pixel's worth of channels. ReadPixels moves the
 * carriage to a pixel index first, and Release stores the value held in Pixel.
 */
using System;

namespace ToolkitModules
{
    // 
    // Pixel accessor that reads and writes one channel of
    // interleaved pixels held in an int array
    // 
    internal class IntPixelAccessor : PixelAccessor
    {
        private int[] m_Data;
        protected int m_Offset;
        protected int m_PixelLength;

        public IntPixelAccessor(int[] channelDepths, int channel)
            : base(channelDepths, channel)
        {
            m_PixelLength = channelDepths.Length;
        }

        public override void LoadFrom(object data, int offset, int length)
        {
            m_Data = (int[])data;
            m_Carriage = m_Offset = offset;
            m_Carriage += Number;
        }

        public override void Initialize()
        {
        }
        public override uint[] GetPixels()
        {
            // The signed int is cast to uint, so its bits are kept unchanged.
            Pixel[0] = (uint)m_Data[m_Carriage];
            m_Carriage += m_PixelLength;
            return Pixel;
        }
        public override uint[] ReadPixels(int index)
        {
            // Example: offset 4, two channels, channel 0 and index 3 give a carriage of 4 + 3 * 2
            // + 0 = 10.
            m_Carriage = m_Offset + index * m_PixelLength + Number;
            Pixel[0] = (uint)m_Data[m_Carriage];
            m_Carriage += m_PixelLength;
            return Pixel;
        }
        public override void Release()
        {
            m_Data[m_Carriage] = (int)Math.Min(Pixel[0], HighestColor);
            m_Carriage += m_PixelLength;
        }
        public override void WritePixels(uint[] pixel)
        {
            // The value is clamped to HighestColor before it is stored.
            m_Data[m_Carriage] = (int)Math.Min(pixel[0], HighestColor);
            m_Carriage += m_PixelLength;
        }
    }
}
