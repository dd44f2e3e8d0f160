using System;
using ImageGear.Core;

namespace ImageScaling
{
	/// <summary>
	/// A position in an array of bytes, shorts, ints or doubles, read and written as bytes,
	/// shorts, ints or doubles whatever the array holds, as a pointer would: Offset counts
	/// elements of the array, the index of a read or write counts values of the type read or
	/// written, taken in little-endian order.
	/// </summary>
	internal sealed class BufferCursor
	{
		private Array data;
		private int offset;
		private int elementSize;

		private BufferCursor(Array data, int offset)
		{
			this.data = data;
			this.offset = offset;
			elementSize = data.Length == 0 ? 1 : Buffer.ByteLength(data) / data.Length;
		}

		/// <summary>
		/// The array pointed into.
		/// </summary>
		public Array Data
		{
			get { return data; }
		}

		/// <summary>
		/// The position, in elements of the array.
		/// </summary>
		public int Offset
		{
			get { return offset; }
			set { offset = value; }
		}

		/// <summary>
		/// A cursor at the position an array reference names.
		/// </summary>
		public static BufferCursor FromArrayRef(ImGearArrayRef reference)
		{
			return new BufferCursor(reference.Content, reference.Offset);
		}

		/// <summary>
		/// A cursor at element offset of an int array.
		/// </summary>
		public static BufferCursor FromInts(int[] values, int offset)
		{
			return new BufferCursor(values, offset);
		}

		/// <summary>
		/// A cursor at the start of an array.
		/// </summary>
		public static BufferCursor FromArray(Array values)
		{
			return new BufferCursor(values, 0);
		}

		/// <summary>
		/// A cursor at byte offset of a byte array.
		/// </summary>
		public static BufferCursor FromBytes(byte[] bytes, int offset)
		{
			return new BufferCursor(bytes, offset);
		}

		/// <summary>
		/// A second cursor at the same position.
		/// </summary>
		public static BufferCursor Copy(BufferCursor cursor)
		{
			return new BufferCursor(cursor.data, cursor.offset);
		}

		/// <summary>
		/// A cursor moved by delta elements from another.
		/// </summary>
		public static BufferCursor MovedBy(BufferCursor cursor, int delta)
		{
			return new BufferCursor(cursor.data, cursor.offset + delta);
		}

		private int BytePosition(int index, int size)
		{
			return offset * elementSize + index * size;
		}

		private long ReadBytes(int index, int size)
		{
			int position = BytePosition(index, size);
			long value = 0;
			for (int i = size - 1; i >= 0; i--)
				value = (value << 8) | Buffer.GetByte(data, position + i);
			return value;
		}

		private void WriteBytes(int index, int size, long value)
		{
			int position = BytePosition(index, size);
			for (int i = 0; i < size; i++)
			{
				Buffer.SetByte(data, position + i, (byte)value);
				value >>= 8;
			}
		}

		/// <summary>
		/// The byte at index; the second argument picks the type.
		/// </summary>
		public byte Read(int index, byte type)
		{
			byte[] bytes = data as byte[];
			if (bytes != null)
				return bytes[offset + index];
			return (byte)ReadBytes(index, 1);
		}

		/// <summary>
		/// The short at index.
		/// </summary>
		public short Read(int index, short type)
		{
			short[] shorts = data as short[];
			if (shorts != null)
				return shorts[offset + index];
			return (short)ReadBytes(index, 2);
		}

		/// <summary>
		/// The unsigned short at index.
		/// </summary>
		public ushort Read(int index, ushort type)
		{
			return (ushort)Read(index, (short)0);
		}

		/// <summary>
		/// The unsigned int at index.
		/// </summary>
		public uint Read(int index, uint type)
		{
			return (uint)GetInt(index);
		}

		/// <summary>
		/// The byte at index as an int.
		/// </summary>
		public int GetByte(int index)
		{
			return Read(index, (byte)0);
		}

		public int GetInt(int index)
		{
			int[] ints = data as int[];
			if (ints != null)
				return ints[offset + index];
			return (int)ReadBytes(index, 4);
		}

		public uint GetUInt(int index)
		{
			return (uint)GetInt(index);
		}

		public void Write(int index, byte value)
		{
			byte[] bytes = data as byte[];
			if (bytes != null)
				bytes[offset + index] = value;
			else
				WriteBytes(index, 1, value);
		}

		public void Write(int index, ushort value)
		{
			SetShort(index, (short)value);
		}

		public void Write(int index, uint value)
		{
			SetInt(index, (int)value);
		}

		/// <summary>
		/// Writes a short at index.
		/// </summary>
		public void SetShort(int index, short value)
		{
			short[] shorts = data as short[];
			if (shorts != null)
				shorts[offset + index] = value;
			else
				WriteBytes(index, 2, value);
		}

		public void SetInt(int index, int value)
		{
			int[] ints = data as int[];
			if (ints != null)
				ints[offset + index] = value;
			else
				WriteBytes(index, 4, value);
		}

		/// <summary>
		/// Writes a double at index.
		/// </summary>
		public void SetDouble(int index, double value)
		{
			double[] doubles = data as double[];
			if (doubles != null)
				doubles[offset + index] = value;
			else
				WriteBytes(index, 8, BitConverter.DoubleToInt64Bits(value));
		}
	}
}
