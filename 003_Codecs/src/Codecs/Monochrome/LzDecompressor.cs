namespace Codecs.Monochrome
{
    /// <summary>
    /// Class for compression method
    /// </summary>
    internal sealed class LzDecompressor : ToolkitModules.CompressionDecoder
    {
        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        public LzDecompressor()
        {
        }
        #endregion
        #region Methods
        /// <summary>
        /// Performs the packbits compression method
        /// </summary>
        ///<param name="stream">Information stream</param>
        ///<param name="data">Data of the image row</param>
        ///<param name="offset">Offset into <paramref name="data"/> where the row data begins.</param>
        ///<param name="count">Number of bytes in the image row</param>
        public override void Decode(ToolkitModules.FileHandle stream, byte[] data, int offset, int count)
        {
            // A run or literal block never exceeds 128 bytes, the most one count byte can express.
            const int MAX_BUFFER_SIZE = 128;
            int i= 0;
            byte[] temp_buffer = new byte[2];
            int init = 0;
            int iEnd=count;
            byte[] buffer = data;

            while (init < iEnd)
            {
                // look for a run of equal bytes
                i = init + 1;
                while (i < iEnd && buffer[offset + i] == buffer[offset + init] && (i - init) < MAX_BUFFER_SIZE)
                    i++;

                if ((i - init) > 1)
                {
                    // The count byte holds 1 minus the run length, so a run of 5 equal bytes is
                    // written as -4 (0xFC) followed by the byte.
                    temp_buffer[0] = (byte)(-(i - init - 1));
                    temp_buffer[1] = buffer[offset + init];
                    stream.Write(temp_buffer,0,temp_buffer.Length);
                }
                else
                {
                    // collect literal bytes up to the next run
                    while (i < iEnd && buffer[offset + i] != buffer[offset + i - 1] && (i - init) < MAX_BUFFER_SIZE)
                        i++;
                    // Step back one so the first byte of the next run is not swallowed by this
                    // literal block.
                    if (i < iEnd && buffer[offset + i] == buffer[offset + i - 1])
                        i--;
                    // A literal block starts with its length minus 1, so 3 literal bytes are
                    // preceded by 2.
                    stream.WriteByte((byte)(i - init - 1));
                    stream.Write(buffer,offset+init,i - init);
                }
                // An empty row (count of zero) writes nothing.
                init = i;
            }
            return;
        }
        #endregion
    };
}
