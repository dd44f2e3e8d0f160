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
