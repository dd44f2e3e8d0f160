using System;

namespace App.Imaging
{
    /// <summary>
    /// Filling and comparing of arrays.
    /// </summary>
    internal sealed class ArrayHelper
    {
        private ArrayHelper()
        {
        }

        /// <summary>
        /// Sets count elements from start on to value.
        /// </summary>
        public static void Fill<T>(T[] array, int start, int count, T value)
        {
            for (int i = start, end = start + count; i < end; i++)
            {
                array[i] = value;
            }
        }

        /// <summary>
        /// Fills count elements from start with the pattern repeated; count need not be a
        /// multiple of its length.
        /// </summary>
        public static void Fill<T>(T[] array, int start, int count, T[] pattern)
        {
            for (int i = 0; i < count; i++)
            {
                array[start + i] = pattern[i % pattern.Length];
            }
        }

        /// <summary>
        /// The first byteCount bytes of the shorts from offset on, each short split in the given
        /// byte order.
        /// </summary>
        public static byte[] ToBytes(int byteCount, short[] samples, int offset, ImageDataDescriptors.ByteOrder order)
        {
            byte[] bytes = new byte[byteCount];
            for (int i = 0; i + 1 < byteCount; i += 2)
            {
                short sample = samples[offset + i / 2];
                byte high = (byte)(sample >> 8);
                byte low = (byte)sample;
                bytes[i] = order == ImageDataDescriptors.ByteOrder.BIG_ENDIAN ? high : low;
                bytes[i + 1] = order == ImageDataDescriptors.ByteOrder.BIG_ENDIAN ? low : high;
            }
            return bytes;
        }

        /// <summary>
        /// count shorts built from the byte pairs from offset on, in the given byte order.
        /// </summary>
        public static short[] ToShorts(int count, byte[] bytes, int offset, ImageDataDescriptors.ByteOrder order)
        {
            short[] samples = new short[count];
            for (int i = 0; i < count; i++)
            {
                byte first = bytes[offset + 2 * i];
                byte second = bytes[offset + 2 * i + 1];
                samples[i] = order == ImageDataDescriptors.ByteOrder.BIG_ENDIAN ? (short)((first << 8) | second) : (short)((second << 8) | first);
            }
            return samples;
        }

        /// <summary>
        /// Sets every element to value.
        /// </summary>
        public static void Fill<T>(T[] array, T value)
        {
            Fill(array, 0, array.Length, value);
        }

        /// <summary>
        /// Compares two arrays element by element: the first differing element decides, then the
        /// length; 0 means equal.
        /// </summary>
        public static int Compare(int[] first, int[] second)
        {
            int result = Compare(first, second, Math.Min(first.Length, second.Length));
            return (result != 0) ? result : first.Length.CompareTo(second.Length);
        }

        /// <summary>
        /// Compares the first count elements of two arrays; 0 means they are equal.
        /// </summary>
        public static int Compare(int[] first, int[] second, int count)
        {
            for (int i = 0; i < count; i++)
            {
                if (first[i] != second[i])
                {
                    return first[i].CompareTo(second[i]);
                }
            }
            return 0;
        }
    }
}
