namespace ToolkitModules
{

    using System;
    using System.IO;
    using System.Threading;

    internal partial class ReadAheadStream
    {
        /// <summary>
        /// Reads up to count bytes from the current position. It waits until the worker has
        /// fetched them or the stream has ended, so fewer bytes come back only at the end.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException(base.GetType().ToString());
            }
            if (count <= 0)
            {
                return 0;
            }
            int available = (int)(this.ResolvePosition(this.position + count) - this.position);
            if (available <= 0)
            {
                return 0;
            }
            int read = this.pipe.ReadAt(this.position, buffer, offset, available);
            this.position += read;
            return read;
        }

        public override byte ReadByte()
        {
            this.ReadFully(this.singleByte, 0, 1);
            return this.singleByte[0];
        }

        /// <summary>
        /// Waits until the position is fetched or the stream has ended. A position past the end
        /// cannot be reached.
        /// </summary>
        public override bool CanReachPosition(long position)
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException(base.GetType().ToString());
            }
            if (position < 0L)
            {
                return false;
            }
            return (this.ResolvePosition(position) == position);
        }

        /// <summary>
        /// A position is available once that many bytes have been fetched, and every position is
        /// once the worker has finished.
        /// </summary>
        private bool IsAvailable(long position)
        {
            return (this.pipe.Completed || (position <= this.pipe.TotalWritten));
        }

        /// <summary>
        /// Past the end of a finished stream the position stops at the end.
        /// </summary>
        private long ClampToAvailable(long position)
        {
            return Math.Min(position, this.pipe.TotalWritten);
        }

        private partial class PipeBuffer
        {
            /// <summary>
            /// The worker appends and moves bytes to the file while the reader copies them out, so
            /// both take this lock.
            /// </summary>
            private readonly object sync = new object();

            /// <summary>
            /// Reads one chunk of the source into memory behind the bytes already held and returns
            /// its size, 0 at the end of the source. When memory is full the oldest bytes, at least
            /// half of memory, go to the temporary file first.
            /// </summary>
            public int Fill(Stream source, int count)
            {
                int offset;
                lock (this.sync)
                {
                    if (this.disposed)
                    {
                        throw new ObjectDisposedException(base.GetType().ToString());
                    }
                    if (!this.memory.HasSpace(count))
                    {
                        int excess = this.memory.Count + count - this.memory.Data.Length;
                        int moved = Math.Min(this.memory.Count, Math.Max(excess, this.memory.Data.Length / 2));
                        this.memory.FlushTo(this.spill.WriteStream, moved);
                    }
                    offset = this.memory.Count;
                }
                // Only the worker moves bytes, so the free end of memory stays put during the read.
                int read = source.Read(this.memory.Data, offset, count);
                if (read > 0)
                {
                    lock (this.sync)
                    {
                        this.Append(read);
                    }
                }
                return read;
            }

            /// <summary>
            /// Copies bytes from the absolute position: those moved out of memory from the
            /// temporary file, which holds the stream from its start, the rest from memory.
            /// </summary>
            public int ReadAt(long position, byte[] buffer, int offset, int count)
            {
                lock (this.sync)
                {
                    if (this.disposed)
                    {
                        throw new ObjectDisposedException(base.GetType().ToString());
                    }
                    int total = 0;
                    if (position < this.memory.BaseOffset)
                    {
                        int fromFile = (int)Math.Min(this.memory.BaseOffset - position, (long)count);
                        while (total < fromFile)
                        {
                            int read = this.spill.ReadAt(position + total, buffer, offset + total, fromFile - total);
                            if (read <= 0)
                            {
                                return total;
                            }
                            total += read;
                        }
                    }
                    total += this.memory.CopyOut(position + total, buffer, offset + total, count - total);
                    return total;
                }
            }
        }

        private partial class PrefetchWorker
        {
            /// <summary>
            /// Fetches chunks until the source ends. A source that fails or is closed ends the data
            /// where it stopped. The pipe is always marked completed, and the empty append wakes a
            /// reader that waits for data.
            /// </summary>
            private void Run()
            {
                // The worker must not keep the process alive when a source never ends.
                Thread.CurrentThread.IsBackground = true;
                try
                {
                    int read = this.pipe.Fill(this.source, this.chunkSize);
                    while (read > 0)
                    {
                        this.position += read;
                        read = this.pipe.Fill(this.source, this.chunkSize);
                    }
                }
                catch (IOException)
                {
                }
                catch (ObjectDisposedException)
                {
                }
                catch (NotSupportedException)
                {
                }
                finally
                {
                    this.pipe.Completed = true;
                    this.pipe.Append(0);
                }
            }
        }
    }
}
