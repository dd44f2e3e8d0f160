using System;
using System.Globalization;

namespace TextBytes
{
	/// <summary>
	/// Turns text into the bytes a file stores and back: one byte a character (the character codes
	/// 0 to 255), or two bytes a character in a given byte order.
	/// </summary>
	internal static class ByteEncoding
	{
		/// <summary>
		/// One byte a character; a character above 255 keeps its low byte.
		/// </summary>
		public static byte[] GetBytes(string text)
		{
			byte[] bytes = new byte[text.Length];
			for (int i = 0; i < text.Length; i++)
			{
				bytes[i] = (byte)text[i];
			}
			return bytes;
		}

		/// <summary>
		/// Two bytes a character, in the byte order given.
		/// </summary>
		public static byte[] GetUnicodeBytes(string text, ImageDataDescriptors.ByteOrder order)
		{
			byte[] bytes = new byte[text.Length * 2];
			for (int i = 0; i < text.Length; i++)
			{
				ImageDataDescriptors.EndianConverter.WriteUInt16(text[i], bytes, i * 2, order);
			}
			return bytes;
		}

		/// <summary>
		/// The decimal digits of a number, one byte a digit, with a minus sign if it is negative.
		/// </summary>
		public static byte[] GetDecimalBytes(int value)
		{
			return GetBytes(value.ToString(CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// The text of length bytes from offset, one character a byte.
		/// </summary>
		public static string GetString(int length, byte[] data, int offset)
		{
			char[] text = new char[length];
			for (int i = 0; i < length; i++)
			{
				text[i] = (char)data[offset + i];
			}
			return new string(text);
		}

		/// <summary>
		/// The text of all the bytes, one character a byte.
		/// </summary>
		public static string GetString(byte[] data)
		{
			return GetString(data.Length, data, 0);
		}
	}
}
