namespace ToolkitModules
{
	/// <summary>
	/// Fills arrays, or parts of them, with one value.
	/// </summary>
	internal static class ByteArrayHelper
	{
		/// <summary>
		/// Sets every element of the array to value.
		/// </summary>
		public static void Fill(byte[] array, byte value)
		{
			Fill(array, 0, array.Length, value);
		}

		/// <summary>
		/// Sets every element of the array to value.
		/// </summary>
		public static void Fill(int[] array, int value)
		{
			for (int i = 0; i < array.Length; i++)
			{
				array[i] = value;
			}
		}

		/// <summary>
		/// Sets count elements from offset to value.
		/// </summary>
		public static void Fill(byte[] array, int offset, int count, byte value)
		{
			for (int i = 0; i < count; i++)
			{
				array[offset + i] = value;
			}
		}
	}
}
