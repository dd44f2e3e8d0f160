using System;
using System.IO;
using FormatCapabilities;

namespace App.Imaging.Resampling
{
    /// <summary>
    /// The FileHandle over a stream that can seek: every call goes straight to the stream, so
    /// the handle's position is always the stream's position.
    /// </summary>
    internal class SeekableStreamReader : ToolkitModules.FileHandle
    {
        private Stream m_Stream;
        private bool m_OwnsStream;

        public SeekableStreamReader(Stream stream, ImageDataDescriptors.ByteOrder byteOrder, bool ownsStream)
            : base(byteOrder)
        {
            m_Stream = stream;
            m_OwnsStream = ownsStream;
        }

        internal override void BinaryIO()
        {
            // Rewinds first, then truncates the stream to zero length.
            m_Stream.Seek(0L, SeekOrigin.Begin);
            m_Stream.SetLength(0L);
        }

        public override Stream BaseStream
        {
            get { return m_Stream; }
        }

        public override long Position
        {
            get { return m_Stream.Position; }
            set { m_Stream.Position = value; }
        }

        public override long Length
        {
            get { return m_Stream.Length; }
            set { m_Stream.SetLength(value); }
        }

        /// <summary>
        /// True for 0 up to the stream's length: a position at the very end can be reached, one
        /// byte further cannot.
        /// </summary>
        public override bool CanReachPosition(long position)
        {
            return position >= 0L && position <= m_Stream.Length;
        }

        public override long Seek(long lNewFilePointer, StreamPosition moveMethod)
        {
            return m_Stream.Seek(lNewFilePointer, (SeekOrigin)moveMethod);
        }

        public override void Flush()
        {
            m_Stream.Flush();
        }

        /// <summary>
        /// Reads until count bytes have come, raising EndOfStreamException when the stream ends
        /// first.
        /// </summary>
        public override void ReadFully(byte[] buffer, int offset, int count)
        {
            while (count > 0)
            {
                int read = m_Stream.Read(buffer, offset, count);
                if (read <= 0)
                    throw new EndOfStreamException();
                offset += read;
                count -= read;
            }
        }

        public override int Read(byte[] buffer, int offset, int count_read)
        {
            return m_Stream.Read(buffer, offset, count_read);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            m_Stream.Write(buffer, offset, count);
        }

        protected override void ReleaseResources(bool disposing)
        {
            try
            {
                if (disposing && m_OwnsStream && m_Stream != null)
                    m_Stream.Close();
                if (disposing)
                    m_Stream = null;
            }
            finally
            {
                base.ReleaseResources(disposing);
            }
        }
    }
}
