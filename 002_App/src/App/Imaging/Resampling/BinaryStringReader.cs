/*
 * Reads length-prefixed strings of 16-bit characters from a seekable stream that was opened with a
 * given byte order.
 */
using ImageGear.Formats;

namespace App.Imaging.Resampling
{
    internal class BinaryStringReader : SeekableStreamReader
    {
        public BinaryStringReader(System.IO.Stream stream, ImageDataDescriptors.ByteOrder byteOrder, bool keepOpen)
            : base(stream, byteOrder, keepOpen)
        {
        }

        /// <summary>
        /// Reads a 32-bit count as unsigned, then reads that many two-byte pairs, taking the first
        /// byte as the high half whatever the byte order. For example, a count of 2 followed by
        /// bytes 00 41 00 42 gives "AB".
        /// </summary>
        public string ReadString()
        {
            uint remaining;
            System.Text.StringBuilder builder;
            remaining = (uint)ReadInt32();
            builder = new System.Text.StringBuilder();

            while (remaining > 0)
            {
                byte[] pair = ReadBytes(2);
                builder.Append((char)(pair[0] << 8 | pair[1]));
                remaining--;
            }

            return builder.ToString();
        }
    }


}
