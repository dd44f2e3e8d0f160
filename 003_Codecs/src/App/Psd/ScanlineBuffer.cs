namespace App.Psd
{
    using ToolkitModules;
    using FormatCapabilities;

    /// <summary>
    /// A read position of its own on a stream shared with other buffers: the SGI codec keeps one
    /// for each channel plane of an uncompressed file and reads the planes row by row in turn.
    /// </summary>
    internal sealed class ScanlineBuffer
    {
        private readonly FileHandle m_Stream;
        private long m_Position;

        /// <summary>
        /// A buffer that starts reading at the stream's present position.
        /// </summary>
        public ScanlineBuffer(FileHandle stream)
        {
            m_Stream = stream;
            m_Position = stream.Position;
        }

        /// <summary>
        /// Moves the stream to this buffer's read position.
        /// </summary>
        public void SeekToPosition()
        {
            m_Stream.Seek(m_Position, StreamPosition.BEGIN);
        }

        /// <summary>
        /// The shared stream, for reading at this buffer's position (after SeekToPosition).
        /// </summary>
        public FileHandle GetStream()
        {
            return m_Stream;
        }

        /// <summary>
        /// Keeps the stream's present position as this buffer's read position.
        /// </summary>
        public void KeepPosition()
        {
            m_Position = m_Stream.Position;
        }
    }
}
