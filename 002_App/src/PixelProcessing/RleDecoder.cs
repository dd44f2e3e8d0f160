/*
 * Decodes run-length packets from a stream into a byte buffer, reading one header byte per packet,
 * with the packet layout chosen by the format given to the constructor. A header selects either a
 * raw packet, whose bytes are copied from the stream, or a repeat packet, whose single pixel of
 * pixelSize bytes fills a span. When a packet runs past the requested count, its remainder is
 * saved in the uncomplete state and written first on the next Decode call, so one packet can span
 * successive calls.
 */
using ImageGear.Formats;
using ToolkitModules;

namespace PixelProcessing
{
    class RleDecoder : CompressionDecoder
    {
        private ImGearFormats format;
        private UncompleteInfo uncomplete;
        /// <summary>
        /// Header high-bit value that marks a raw packet. It is 0x80 for SGI and zero otherwise, so
        /// for other formats a raw packet has the high bit clear.
        /// </summary>
        private byte rawPacketFlag;
        /// <summary>
        /// Counted in bytes; all packet lengths are multiplied by it.
        /// </summary>
        private int pixelSize = 1;

        public RleDecoder()
        {
            InitUncomplete();
        }

        public RleDecoder( ImGearFormats format, int pixelSize )
        {
            this.format = format;

            if (this.format == ImGearFormats.SGI)
            {
                this.rawPacketFlag = 0x80;
            }

            // A pixel size of zero becomes 1. InitUncomplete must follow this assignment because
            // it sizes the carry-over pixel buffer from pixelSize.
            this.pixelSize = ( pixelSize == 0 )? 1: pixelSize;
            InitUncomplete();
        }

        void InitUncomplete()
        {
            this.uncomplete.UncompleteRLEType = UncompleteState.NoUncomplete;
            this.uncomplete.UncompleteCount = 0;
            this.uncomplete.UncompletePacked = new byte[this.pixelSize];
        }

        public override void Decode(FileHandle stream, byte[] buffer, int offset, int count)
        {
            sbyte header;
            int length;
            int position;
            int k;

            // Finishes a packet cut off by the previous call before any new header is read. If the
            // remainder still exceeds count, count drops to zero and no header is read.
            if ( (this.uncomplete.UncompleteRLEType != UncompleteState.NoUncomplete) )
            {
                if (this.uncomplete.UncompleteCount > count)
                {
                    length = count;
                }
                else
                {
                    length = this.uncomplete.UncompleteCount;
                }

                // What is left after this call stays in UncompleteCount for the next one.
                this.uncomplete.UncompleteCount -= length;

                if (this.uncomplete.UncompleteRLEType == UncompleteState.ReadUncomressed)
                {
                    stream.ReadFully(buffer, offset, length);
                }
                else if (this.uncomplete.UncompleteRLEType == UncompleteState.FillFromPacked)
                {
                    App.Imaging.ArrayHelper.Fill(buffer, offset, length, this.uncomplete.UncompletePacked);
                }

                if (this.uncomplete.UncompleteCount == 0)
                {
                    this.uncomplete.UncompleteRLEType = UncompleteState.NoUncomplete;
                }

                count -= length;
                offset += length;
            }

            // The position counts bytes written in this call, relative to the already advanced
            // offset.
            for (position = 0; position < count; )
            {
                header = (sbyte)stream.ReadByte();

                // Raw packet: header + 1 pixels are copied straight from the stream, or for SGI the low
                // seven header bits. For example, header 2 with pixelSize 3 reads 9 bytes.
                if ((header & 0x80) == rawPacketFlag)
                {
                    length = (this.format == ImGearFormats.SGI) ? (header & 0x7F) : header + 1;
                    length *= this.pixelSize;

                    // For example, with pixelSize 3 and count 10, a 9-byte raw packet at position
                    // 4 reads 6 bytes now and leaves UncompleteCount at 3.
                    if (position + length > count)
                    {
                        this.uncomplete.UncompleteRLEType = UncompleteState.ReadUncomressed;
                        this.uncomplete.UncompleteCount = length - (count - position);
                        length = count - position;
                    }

                    stream.ReadFully(buffer, offset + position, length);
                }
                else
                {
                    if ( (this.format == ImGearFormats.TGA) )
                    {
                        // This yields the low seven bits plus one, so header byte 0x82 gives 3
                        // pixels.
                        length = 256 + ((header ^ 128) + 1);
                    }
                    else if (this.format == ImGearFormats.SGI)
                    {
                        // SGI repeat count is the header itself, 1 to 127.
                        length = header;
                    }
                    else
                    {
                        // A negative header repeats the pixel -header + 1 times, so -3 gives 4.
                        length = -header + 1;
                    }

                    length *= this.pixelSize;
                    // The repeated pixel is read once, even when only part of the span is written
                    // in this call.
                    byte[] packed = stream.ReadBytes(this.pixelSize);

                    if (position + length > count)
                    {
                        this.uncomplete.UncompleteRLEType = UncompleteState.FillFromPacked;
                        this.uncomplete.UncompleteCount = length - (count - position);
                        length = count - position;

                        // The pixel is copied into the carry-over buffer so the next call can
                        // finish the fill.
                        for (k = 0; k < this.pixelSize; k++)
                        {
                            this.uncomplete.UncompletePacked[k] = packed[k];
                        }
                    }

                    App.Imaging.ArrayHelper.Fill(buffer, offset + position, length, packed);
                }

                position += length;
            }
        }

        /// <summary>
        /// Kind of packet left unfinished when a Decode call reaches count.
        /// </summary>
        enum UncompleteState
        {
            NoUncomplete = 0,
            ReadUncomressed = 1,
            FillFromPacked = 2
        };

        /// <summary>
        /// Carry-over state kept between Decode calls. It is a struct field updated in place
        /// through this.uncomplete.
        /// </summary>
        struct UncompleteInfo
        {
            public UncompleteState UncompleteRLEType;

            public int UncompleteCount;

            public byte[] UncompletePacked;
        }
    }
}
