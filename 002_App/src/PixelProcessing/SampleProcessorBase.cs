using ToolkitModules;

namespace PixelProcessing
{
    /// <summary>
    /// Expands PackBits-style run-length data: a header byte of 0 or more starts a literal run,
    /// a negative one repeats the next byte. The lengths, and which headers count at all, are
    /// left to the subclass. A run that passes the requested count is finished at the start of
    /// the next call, so rows can be asked for one at a time.
    /// </summary>
    abstract class SampleProcessorBase
    {
        /// <summary>
        /// Whether the subclass converts the samples it decodes.
        /// </summary>
        protected bool m_xlat;

        // Bytes still owed by the run of the previous call: literal bytes to read, or copies of
        // pendingValue.
        private int pendingCount;
        private bool pendingLiteral;
        private byte pendingValue;

        /// <summary>
        /// False for a header that is skipped; position is where the header was read.
        /// </summary>
        public abstract bool CanProcess(sbyte header, long position);

        /// <summary>
        /// The length of the repeat run of a negative header.
        /// </summary>
        public abstract int GetDecodeLength(sbyte header);

        public abstract void Reset();

        /// <summary>
        /// The length of the literal run of a header of 0 or more.
        /// </summary>
        public abstract int GetPositiveOffset(sbyte header);

        /// <summary>
        /// Decodes count samples into samples from offset.
        /// </summary>
        public abstract void ConvertSamples(FileHandle stream, short[] samples, int offset, int count);

        /// <summary>
        /// Reads run-length data from stream until count bytes are expanded into buffer from
        /// offset.
        /// </summary>
        public void DecodeRows(FileHandle stream, byte[] buffer, int offset, int count)
        {
            int position = 0;
            while (position < count)
            {
                if (pendingCount == 0)
                {
                    long headerPosition = stream.Position;
                    sbyte header = (sbyte)stream.ReadByte();
                    if (!CanProcess(header, headerPosition))
                    {
                        continue;
                    }
                    pendingLiteral = header >= 0;
                    pendingCount = pendingLiteral ? GetPositiveOffset(header) : GetDecodeLength(header);
                    if (!pendingLiteral)
                    {
                        pendingValue = stream.ReadByte();
                    }
                }
                int length = System.Math.Min(pendingCount, count - position);
                if (pendingLiteral)
                {
                    stream.ReadFully(buffer, offset + position, length);
                }
                else
                {
                    App.Imaging.ArrayHelper.Fill(buffer, offset + position, length, pendingValue);
                }
                pendingCount -= length;
                position += length;
            }
        }
    }
}
