namespace ImageDataDescriptors
{
    using System;

    /// <summary>
    /// Reads and writes integers in a byte array in either byte order. Floating-point values are
    /// kept in the machine's own order.
    /// </summary>
    internal static class EndianConverter
    {
        public static short ToInt16(byte[] buffer, int offset, ByteOrder order)
        {
            return (short)ReadBits(buffer, offset, 2, order);
        }

        public static int ToInt32(byte[] buffer, int offset, ByteOrder order)
        {
            return (int)ReadBits(buffer, offset, 4, order);
        }

        public static long ToInt64(byte[] buffer, int offset, ByteOrder order)
        {
            return (long)ReadBits(buffer, offset, 8, order);
        }

        public static float ToSingle(byte[] buffer, int offset)
        {
            return BitConverter.ToSingle(buffer, offset);
        }

        public static double ToDouble(byte[] buffer, int offset)
        {
            return BitConverter.ToDouble(buffer, offset);
        }

        public static void WriteInt16(short value, byte[] buffer, int offset, ByteOrder order)
        {
            WriteBits((ushort)value, buffer, offset, 2, order);
        }

        public static void WriteUInt16(ushort value, byte[] buffer, int offset, ByteOrder order)
        {
            WriteBits(value, buffer, offset, 2, order);
        }

        public static void WriteInt32(int value, byte[] buffer, int offset, ByteOrder order)
        {
            WriteBits((uint)value, buffer, offset, 4, order);
        }

        public static void WriteUInt32(uint value, byte[] buffer, int offset, ByteOrder order)
        {
            WriteBits(value, buffer, offset, 4, order);
        }

        public static void WriteInt64(long value, byte[] buffer, int offset, ByteOrder order)
        {
            WriteBits((ulong)value, buffer, offset, 8, order);
        }

        public static void WriteSingle(float value, byte[] buffer, int offset)
        {
            Buffer.BlockCopy(BitConverter.GetBytes(value), 0, buffer, offset, 4);
        }

        public static void WriteDouble(double value, byte[] buffer, int offset)
        {
            Buffer.BlockCopy(BitConverter.GetBytes(value), 0, buffer, offset, 8);
        }

        /// <summary>
        /// Assembles size bytes into the low bits of the result: for 0x12 0x34, BIG_ENDIAN gives
        /// 0x1234 and LITTLE_ENDIAN 0x3412.
        /// </summary>
        private static ulong ReadBits(byte[] buffer, int offset, int size, ByteOrder order)
        {
            ulong value = 0;
            for (int i = 0; i < size; i++)
            {
                int index = order == ByteOrder.BIG_ENDIAN ? offset + i : offset + size - 1 - i;
                value = (value << 8) | buffer[index];
            }
            return value;
        }

        private static void WriteBits(ulong value, byte[] buffer, int offset, int size, ByteOrder order)
        {
            for (int i = 0; i < size; i++)
            {
                int index = order == ByteOrder.BIG_ENDIAN ? offset + size - 1 - i : offset + i;
                buffer[index] = (byte)value;
                value >>= 8;
            }
        }
    }
}
