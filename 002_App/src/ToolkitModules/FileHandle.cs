using System;
using System.IO;

namespace ToolkitModules
{
    // 
    // The abstract class that declares the methods for functions used in 
    // either reading or writing binary data
    // 
    internal abstract class FileHandle : IDisposable
    {
        /// <summary>
        /// The byte order of the running machine. The Wrap, WrapNative and WrapStream factories use
        /// it, so their handles read and write without swapping until Order is changed.
        /// </summary>
        protected static readonly ImageDataDescriptors.ByteOrder s_SystemByteOrder = 
            BitConverter.IsLittleEndian == true ? 
            ImageDataDescriptors.ByteOrder.LITTLE_ENDIAN : ImageDataDescriptors.ByteOrder.BIG_ENDIAN;

        /// <summary>
        /// Large enough for the widest scalar, an 8-byte Int64 or double. Every scalar read and
        /// write reuses this one buffer, so two calls on the same handle must not overlap.
        /// </summary>
        private const int ScratchSize = 10;
        /// <summary>
        /// Used both as the FileStream buffer size and as the initial capacity of an empty memory
        /// handle.
        /// </summary>
        private const int BufferSize = 4096;

        private ImageDataDescriptors.ByteOrder m_ByteOrder;
        private byte[] m_Scratch;

        #region Abstract Methods

        internal abstract void BinaryIO();

        public abstract Stream BaseStream { get; }

        public abstract long Position { get; set; }
        public abstract long Length { get; set; }

        public abstract bool CanReachPosition(long position);
        public abstract long Seek(long lNewFilePointer, FormatCapabilities.StreamPosition moveMethod);

        public abstract void Flush();

        public abstract void ReadFully(byte[] buffer, int offset, int count);
        public abstract int Read(byte[] buffer, int offset, int count_read);
        public abstract void Write(byte[] buffer, int offset, int count);

        #endregion // Abstract methods

        protected FileHandle(ImageDataDescriptors.ByteOrder desiredByteOrder)
        {
            m_ByteOrder = desiredByteOrder;
            m_Scratch = new byte[ScratchSize];
        }

        #region Static Initializers

        //
        // Method to create the FileHandle class for a given stream.
        //
        public static FileHandle Wrap(Stream stream)
        {
            return WrapNative(stream);
        }

        //
        // Method to create the FileHandle class for a given stream using the 
        // system byte order for reading.
        //
        public static FileHandle WrapNative(Stream stream)
        {
            // Passes false for ownsStream, unlike WrapStream calls from the factories below.
            return Create(stream, s_SystemByteOrder, false);
        }

        public static FileHandle WrapStream(Stream stream, bool ownsStream)
        {
            return Create(stream, s_SystemByteOrder, ownsStream);
        }

        //
        // Method to create the FileHandle class for a given stream using 
        // the specified byte order for reading and writing.
        //
        public static FileHandle Create(Stream stream, ImageDataDescriptors.ByteOrder eDesiredByteOrder, bool ownsStream)
        {
            // Seekable streams get SeekableStreamReader; all others get ReadAheadStream.
            if (true == stream.CanSeek)
                return new App.Imaging.Resampling.SeekableStreamReader(stream, eDesiredByteOrder, ownsStream);

            return new ReadAheadStream(stream, eDesiredByteOrder, ownsStream);
        }

        //
        // Method to create the FileHandle class for a given filename
        //
        public static FileHandle OpenFile(string path, BinaryFilters.OpenDisposition mode, BinaryFilters.OpenAccess access, BinaryFilters.ShareAccess share)
        {
            // The casts map by numeric value, so the BinaryFilters members must keep the same
            // values as FileMode, FileAccess and FileShare.
            Stream stream = new FileStream(path, (FileMode)mode, 
                (FileAccess)access, (FileShare)share, BufferSize);

            return WrapStream(stream, true);
        }

        //
        // Method to create the FileHandle class for a given byte array
        //
        public static FileHandle FromByteSegment(byte[] buffer, int index, int count, BinaryFilters.OpenAccess access)
        {
            Stream stream;
            // READ gives a read-only stream and any other access a writable one. Neither can grow
            // past count bytes, so writing beyond the segment throws NotSupportedException.
            if (access == BinaryFilters.OpenAccess.READ)
                stream = new MemoryStream(buffer, index, count, false);
            else
                stream = new MemoryStream(buffer, index, count, true);

            return WrapStream(stream, true);
        }

        public static FileHandle FromBytes(byte[] buffer)
        {
            // Writable but fixed at buffer.Length bytes.
            return WrapStream(new MemoryStream(buffer), true);
        }

        public static FileHandle CreateEmptyMemory()
        {
            // Grows on demand, starting at 4096 bytes.
            return WrapStream(new MemoryStream(BufferSize), true);
        }

        #endregion // Static Initializers

        ~FileHandle()
        {
            ReleaseResources(false);
        }

        /// <summary>
        /// Copies the whole content from the start. This handle ends at its end, and target ends
        /// after the written bytes. Size is taken as an int, so the content must fit in one array.
        /// </summary>
        internal void CopyTo(FileHandle target)
        {
            Seek(0, FormatCapabilities.StreamPosition.END);
            int size = (int)this.Position;
            Seek(0, FormatCapabilities.StreamPosition.BEGIN);
            byte[] data = ReadBytes(size);
            target.Flush();
            target.WriteBytes(data);
            target.Flush();
        }

        #region Reading Methods

        public ImageDataDescriptors.ByteOrder Order
        {
            set { m_ByteOrder = value; }
            get { return m_ByteOrder; }
        }

        public virtual byte ReadByte()
        {
            ReadFully(m_Scratch, 0, 1);
            return m_Scratch[0];
        }

        public short ReadInt16()
        {
            ReadFully(m_Scratch, 0, 2);
            return ImageDataDescriptors.EndianConverter.ToInt16(m_Scratch, 0, m_ByteOrder);
        }

        public int ReadInt32()
        {
            ReadFully(m_Scratch, 0, 4);
            return ImageDataDescriptors.EndianConverter.ToInt32(m_Scratch, 0, m_ByteOrder);
        }

        public long ReadInt64()
        {
            ReadFully(m_Scratch, 0, 8);
            return ImageDataDescriptors.EndianConverter.ToInt64(m_Scratch, 0, m_ByteOrder);
        }

        public float ReadSingle()
        {
            ReadFully(m_Scratch, 0, 4);
            // Floats and doubles are converted without m_ByteOrder, so Order does not affect them.
            return ImageDataDescriptors.EndianConverter.ToSingle(m_Scratch, 0);
        }

        public double ReadDouble()
        {
            ReadFully(m_Scratch, 0, 8);
            return ImageDataDescriptors.EndianConverter.ToDouble(m_Scratch, 0);
        }

        /// <summary>
        /// When Position + numBytesToRead cannot be reached, nothing is read and the position stays
        /// put. The caller then gets an all-zero array of the requested length.
        /// </summary>
        public byte[] ReadBytes(int numBytesToRead)
        {
            byte[] buffer = new byte[numBytesToRead];

            if (CanReachPosition(Position + numBytesToRead))
                ReadFully(buffer, 0, numBytesToRead);

            return (buffer);
        }

        /// <summary>
        /// Reads count values one by one in the current Order. offset + count must not exceed
        /// values.Length, and a count of 0 reads nothing.
        /// </summary>
        public void ReadInt16Array(short[] values, int offset, int count)
        {
            int i;
            for (i = 0; i < count; i++)
                values[offset + i] = ReadInt16();
        }

        public void ReadInt32Array(int[] values, int offset, int count)
        {
            for (int i = 0; i < count; i++)
                values[offset + i] = ReadInt32();
        }

        /// <summary>
        /// Skips the separators of a plotter command text (tab, line feed, carriage return, space
        /// and comma) and stops before the first other byte, or at the end of the data.
        /// </summary>
        public void SkipSeparators()
        {
            while (CanReachPosition(Position + 1))
            {
                byte value = ReadByte();
                if (value != '\t' && value != '\n' && value != '\r' && value != ' ' && value != ',')
                {
                    Seek(-1, FormatCapabilities.StreamPosition.CURRENT);
                    break;
                }
            }
        }
        #endregion // Reading methods

        #region Writing Methods

        //
        // Write one byte to the file
        //
        public void WriteByte(byte value)
        {
            m_Scratch[0] = value;
            Write(m_Scratch, 0, 1);
        }

        //
        // Write one byte to the file
        //
        public void WriteSByte(sbyte value)
        {
            // The cast keeps the bit pattern, so -1 is written as 0xFF.
            m_Scratch[0] = (byte)value;
            Write(m_Scratch, 0, 1);
        }

        //
        // Write a 16-bit signed integer to the file
        //
        public void WriteInt16(short value)
        {
            ImageDataDescriptors.EndianConverter.WriteInt16(value, m_Scratch, 0, m_ByteOrder);
            Write(m_Scratch, 0, 2);
        }

        //
        // Write a 16-bit unsigned integer to the file
        //
        public void WriteUInt16(ushort value)
        {
            ImageDataDescriptors.EndianConverter.WriteUInt16(value, m_Scratch, 0, m_ByteOrder);
            Write(m_Scratch, 0, 2);
        }

        //
        // Write a 32-bit signed integer to the file
        //
        public void WriteInt32(int value)
        {
            ImageDataDescriptors.EndianConverter.WriteInt32(value, m_Scratch, 0, m_ByteOrder);
            Write(m_Scratch, 0, 4);
        }

        //
        // Write a 32-bit unsigned integer to the file
        //
        public void WriteUInt32(uint value)
        {
            ImageDataDescriptors.EndianConverter.WriteUInt32(value, m_Scratch, 0, m_ByteOrder);
            Write(m_Scratch, 0, 4);
        }

        //
        // Write a 64-bit signed integer to the file
        //
        public void WriteInt64(long value)
        {
            ImageDataDescriptors.EndianConverter.WriteInt64(value, m_Scratch, 0, m_ByteOrder);
            Write(m_Scratch, 0, 8);
        }

        //
        // Write a single precision value to the file
        //
        public void WriteSingle(float value)
        {
            // No byte order is applied, matching ReadSingle and ReadDouble.
            ImageDataDescriptors.EndianConverter.WriteSingle(value, m_Scratch, 0);
            Write(m_Scratch, 0, 4);
        }

        //
        // Write a double precision value to the file
        //
        public void WriteDouble(double value)
        {
            ImageDataDescriptors.EndianConverter.WriteDouble(value, m_Scratch, 0);
            Write(m_Scratch, 0, 8);
        }

        //
        // Write a byte array to the file
        //
        public void WriteBytes(byte[] data)
        {
            Write(data, 0, data.Length);
        }

        /// <summary>
        /// Each element costs a 2-byte write. For example, count 3 writes 6 bytes.
        /// </summary>
        public void WriteInt16Array(short[] values, int offset, int count)
        {
            for (int i = 0; i < count; i++)
            {
                ImageDataDescriptors.EndianConverter.WriteInt16(values[offset + i], m_Scratch, 0, m_ByteOrder);
                Write(m_Scratch, 0, 2);
            }
        }

        public void WriteInt32Array(int[] values, int offset, int count)
        {
            for (int i = 0; i < count; i++)
            {
                ImageDataDescriptors.EndianConverter.WriteInt32(values[offset + i], m_Scratch, 0, m_ByteOrder);
                Write(m_Scratch, 0, 4);
            }
        }
        #endregion // Writing methods

        /// <summary>
        /// After an explicit release the finalizer is suppressed, so ReleaseResources runs only
        /// once.
        /// </summary>
        public void Dispose()
        {
            ReleaseResources(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void ReleaseResources(bool disposing)
        {
            // After this, scalar writes throw NullReferenceException at the scratch buffer.
            m_Scratch = null;
        }
    }
}
