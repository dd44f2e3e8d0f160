/*
 * Presents a stream as a read-only, seekable handle whose bytes are fetched ahead on a background
 * thread. The constructor starts a PrefetchWorker that copies the wrapped stream in chunks into a
 * PipeBuffer. The PipeBuffer holds bytes in memory and has a temporary spill file. Seek blocks on
 * the pipe's events until the wanted offset has arrived, and Length blocks until the pipe is
 * marked complete.
 */
namespace ToolkitModules
{

    using FormatCapabilities;
    using ImageGear.Core;
    using StringDecoding;
    using System;
    using System.IO;
    using System.Threading;

    internal partial class ReadAheadStream : FileHandle
    {
        /// <summary>
        /// Field initializers run before this body, so bufferSize and chunkSize already hold their
        /// defaults here. Prefetching begins as soon as the handle is built.
        /// </summary>
        public ReadAheadStream(Stream stream, ImageDataDescriptors.ByteOrder order, bool ownsStream) : base(order)
        {
            this.pipe = new PipeBuffer(this.bufferSize);
            this.innerStream = stream;
            this.worker = new PrefetchWorker(this.innerStream, this.pipe, this.chunkSize);
            this.worker.Start();
            this.singleByte = new byte[1];
            this.ownsStream = ownsStream;
        }

        ~ReadAheadStream()
        {
        }

        /// <summary>
        /// The cleanup runs only once. The inner stream is closed only when the handle owns it and
        /// the call is an explicit dispose. The finally block passes the call to the base class
        /// even if closing the stream or the pipe throws.
        /// </summary>
        protected override void ReleaseResources(bool disposing)
        {
            if (!this.disposed)
            {
                try
                {
                    if (disposing)
                    {
                        if (this.ownsStream && (this.innerStream != null))
                        {
                            this.innerStream.Close();
                        }
                        this.innerStream = null;
                        if (this.pipe != null)
                        {
                            this.pipe.Dispose();
                        }
                    }
                    this.disposed = true;
                }
                finally
                {
                    base.ReleaseResources(disposing);
                }
            }
        }

        private void SyncBuffer()
        {
            this.pipe.Sync();
        }

        internal override void BinaryIO()
        {
            // Rewinds through Seek, which waits until offset 0 is available, and then truncates
            // the wrapped stream to zero bytes.
            this.Seek(0L, StreamPosition.BEGIN);
            this.innerStream.SetLength(0L);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            ImGearException.ThrowError(ImGearErrorCodes.INVALID_TYPE, App.Strings.StringDecoder.Decode(0x1D626233));
        }

        public override void ReadFully(byte[] buffer, int offset, int count)
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException(base.GetType().ToString());
            }
            // Any shortfall from Read becomes an EndOfStreamException, so a normal return means
            // all count bytes were filled.
            if (this.Read(buffer, offset, count) < count)
            {
                throw new EndOfStreamException();
            }
        }

        public override void Flush()
        {
        }

        /// <summary>
        /// Rejects a negative offset. Otherwise it blocks, waking after each Append signal, until
        /// IsAvailable accepts the offset, and then ClampToAvailable gives the final value.
        /// </summary>
        private long ResolvePosition(long position)
        {
            if (position < 0L)
            {
                ImGearException.ThrowError(ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE);
            }
            bool flag = this.IsAvailable(position);
            while (!flag)
            {
                this.pipe.WaitForData();
                flag = this.IsAvailable(position);
            }
            return this.ClampToAvailable(position);
        }

        public override long Seek(long offset, StreamPosition origin)
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException(base.GetType().ToString());
            }
            // The base offset is 0 for BEGIN, the current position for CURRENT and the full length
            // for END. For example, at position 100, Seek(-20, CURRENT) resolves 80. END waits for
            // the worker to finish, because Length does.
            long num = 0L;
            if (origin == StreamPosition.END)
            {
                num = this.Length;
            }
            else if (origin == StreamPosition.CURRENT)
            {
                num = this.position;
            }
            num = num + offset;
            // The stored position changes only after ResolvePosition returns, so a blocked seek
            // leaves the old value in place.
            this.position = this.ResolvePosition(num);
            return this.position;
        }

        public override long Position
        {
            get
            {
                return this.position;
            }
            set
            {
                this.Seek(value, StreamPosition.BEGIN);
            }
        }

        public override long Length
        {
            get
            {
                // The length is known only once the worker has read the stream to its end.
                this.pipe.WaitForClose();
                // TotalWritten sums every count passed to Append, so once the pipe is complete it
                // is the number of prefetched bytes.
                return this.pipe.TotalWritten;
            }
            set
            {
                ImGearException.ThrowError(ImGearErrorCodes.INVALID_TYPE, StringDecryptor2.GetDecodedString(0x1D626233));
            }
        }

        public override Stream BaseStream
        {
            get
            {
                if (this.disposed)
                {
                    throw new ObjectDisposedException(base.GetType().ToString());
                }
                this.Flush();
                return this.innerStream;
            }
        }

        private Stream innerStream;
        private long position;
        /// <summary>
        /// Chunk size handed to the worker: 0x2000 is 8192 bytes.
        /// </summary>
        private int chunkSize = 0x2000;
        /// <summary>
        /// Capacity of the in-memory buffer: 0x100000 is 1,048,576 bytes.
        /// </summary>
        private int bufferSize = 0x100000;
        private PipeBuffer pipe;
        private PrefetchWorker worker;
        private byte[] singleByte;
        private bool disposed;
        /// <summary>
        /// When this is false, disposal leaves the wrapped stream open for its owner.
        /// </summary>
        private bool ownsStream;

        private partial class PipeBuffer : IDisposable
        {
            public PipeBuffer(int size)
            {
                this.memory = new MemoryRingBuffer(size);
                this.spill = new SpillFile();
                this.dataAvailable = new AutoResetEvent(false);
                this.completedEvent = new ManualResetEvent(false);
            }

            ~PipeBuffer()
            {
                this.DisposeBuffers(false);
            }

            public void Dispose()
            {
                this.DisposeBuffers(true);
                GC.SuppressFinalize(this);
            }

            /// <summary>
            /// Only an explicit Dispose releases the spill file here. On the finalizer path the
            /// spill file's own finalizer does that work.
            /// </summary>
            private void DisposeBuffers(bool disposing)
            {
                if (!this.disposed)
                {
                    if (disposing)
                    {
                        if (this.spill != null)
                        {
                            this.spill.Dispose();
                        }
                        this.spill = null;
                    }
                }
                this.disposed = true;
            }

            public void WaitForData()
            {
                // Blocks until the next Append. An AutoResetEvent lets one waiter through for each
                // signal and then resets.
                this.dataAvailable.WaitOne();
            }

            public void WaitForClose()
            {
                // Returns at once when completion is already recorded. Otherwise it waits on the
                // manual event, which stays set once signalled and so releases every waiter.
                if (!this.completed)
                {
                    this.completedEvent.WaitOne();
                }
            }

            public bool Completed
            {
                get
                {
                    return this.completed;
                }
                set
                {
                    this.completed = value;
                    this.completedEvent.Set();
                }
            }

            public long TotalWritten
            {
                get
                {
                    return this.totalWritten;
                }
            }

            /// <summary>
            /// Records count more valid bytes in the memory buffer, adds them to the running total
            /// and then wakes a waiting reader. The counts are updated before the signal, so the
            /// woken reader sees the new data.
            /// </summary>
            public void Append(int count)
            {
                this.memory.Advance(count);
                this.totalWritten += count;
                this.dataAvailable.Set();
            }

            public bool IsFaulted { get; }

            public void Sync()
            {
            }

            private MemoryRingBuffer memory;
            private SpillFile spill;
            private AutoResetEvent dataAvailable;
            private ManualResetEvent completedEvent;
            private bool completed;
            private long totalWritten;
            private bool disposed;

            /// <summary>
            /// Disk overflow for the pipe: a temporary file written through one stream and read
            /// through a second.
            /// </summary>
            private class SpillFile : IDisposable
            {
                public SpillFile()
                {
                }

                ~SpillFile()
                {
                    this.DisposeCore(false);
                }

                public void Dispose()
                {
                    this.DisposeCore(true);
                    GC.SuppressFinalize(this);
                }

                /// <summary>
                /// Closes both streams and deletes the temporary file on either path, finalization
                /// included. Later calls do nothing.
                /// </summary>
                protected void DisposeCore(bool disposing)
                {
                    if (!this.disposed)
                    {
                        if (this.writer != null)
                        {
                            this.writer.Close();
                        }
                        this.writer = null;
                        if (this.reader != null)
                        {
                            this.reader.Close();
                        }
                        this.reader = null;
                        if (this.tempPath != null)
                        {
                            File.Delete(this.tempPath);
                        }
                        this.tempPath = null;
                    }
                    this.disposed = true;
                }

                public void FlushWrites()
                {
                    if (this.disposed)
                    {
                        throw new ObjectDisposedException(base.GetType().ToString());
                    }
                    if (this.writer != null)
                    {
                        this.writer.Flush();
                    }
                }

                /// <summary>
                /// Returns false until the file exists. Otherwise it compares the written length
                /// with length, so 5000 bytes written against 4096 gives true.
                /// </summary>
                public bool HasDataBeyond(int length)
                {
                    if (this.disposed)
                    {
                        throw new ObjectDisposedException(base.GetType().ToString());
                    }
                    if (this.writer == null)
                    {
                        return false;
                    }
                    return (this.writer.Length > length);
                }

                public int ReadAt(long position, byte[] buffer, int offset, int count)
                {
                    if (this.disposed)
                    {
                        throw new ObjectDisposedException(base.GetType().ToString());
                    }
                    if (this.reader == null)
                    {
                        // Opened on first use with FileShare.ReadWrite, because the writer already
                        // holds write access to the same file.
                        this.reader = new FileStream(this.tempPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    }
                    // If the reader's view ends before position + count, buffered writes are
                    // flushed first. For example, position 1000 and count 500 against a length of
                    // 1200 trigger a flush. Read may still return fewer than count bytes.
                    if (this.reader.Length < (position + count))
                    {
                        this.FlushWrites();
                    }
                    this.reader.Seek(position, SeekOrigin.Begin);
                    return this.reader.Read(buffer, offset, count);
                }

                public Stream WriteStream
                {
                    get
                    {
                        if (this.disposed)
                        {
                            throw new ObjectDisposedException(base.GetType().ToString());
                        }
                        if (this.writer == null)
                        {
                            // The temporary file is created on first access. FileShare.Read lets
                            // the separate reader stream open it.
                            this.tempPath = Path.GetTempFileName();
                            this.writer = new FileStream(this.tempPath, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
                        }
                        return this.writer;
                    }
                }

                private string tempPath;
                private Stream writer;
                private Stream reader;
                private bool disposed;
            }

            /// <summary>
            /// Linear byte buffer whose first byte sits at stream offset baseOffset. Flushing drops
            /// bytes from the front and shifts the rest down.
            /// </summary>
            private class MemoryRingBuffer
            {
                public MemoryRingBuffer(int size)
                {
                    this.data = new byte[size];
                }

                public void FlushTo(Stream destination, int count)
                {
                    // With 1000 bytes held, FlushTo(dest, 400) writes bytes 0 to 399, moves the
                    // remaining 600 bytes to index 0, leaves count at 600 and raises baseOffset by
                    // 400.
                    destination.Write(this.data, 0, count);
                    Array.Copy(this.data, count, this.data, 0, this.count - count);
                    this.count -= count;
                    this.baseOffset += count;
                }

                public bool HasSpace(int count)
                {
                    return ((this.count + count) <= this.data.Length);
                }

                public void Advance(int count)
                {
                    this.count += count;
                }

                public int CopyOut(long position, byte[] buffer, int offset, int count)
                {
                    // Turns a stream offset into an array index and copies up to count bytes. With
                    // baseOffset 4096, 2000 bytes held and position 5000, the index is 904 and
                    // min(1096, count) bytes are copied. At or past the end it returns 0.
                    long num = position - this.baseOffset;
                    int num2 = (int) Math.Min(((long) this.count) - num, (long) count);
                    if (num2 <= 0)
                    {
                        return 0;
                    }
                    Array.Copy(this.data, (int) num, buffer, offset, num2);
                    return num2;
                }

                public byte[] Data
                {
                    get
                    {
                        return this.data;
                    }
                }

                public int Count
                {
                    get
                    {
                        return this.count;
                    }
                }

                public long BaseOffset
                {
                    get
                    {
                        return this.baseOffset;
                    }
                }

                private byte[] data;
                private int count;
                private long baseOffset;
            }
        }

        private partial class PrefetchWorker
        {
            /// <summary>
            /// The thread is created here but runs Run only after Start is called.
            /// </summary>
            public PrefetchWorker(Stream source, PipeBuffer pipe, int chunkSize)
            {
                this.source = source;
                this.pipe = pipe;
                this.chunkSize = chunkSize;
                this.thread = new Thread(new ThreadStart(this.Run));
            }

            public void Start()
            {
                this.thread.Start();
            }

            private Stream source;

            private int chunkSize;

            /// <summary>
            /// The worker's own offset in the source, kept separate from the reader's position.
            /// </summary>
            private long position;

            private Thread thread;
            private PipeBuffer pipe;
        }
    }
}
