using System;
using System.Globalization;
using ToolkitModules;

namespace AfpPtoca
{
	/// <summary>
	/// The fields of a Scitex header that are kept as text: whole numbers as 12 characters with a
	/// sign ("+00000000640"), real numbers as 14 characters of the form "+.dddddddde+dd".
	/// </summary>
	internal static class FileNameHelper
	{
		/// <summary>
		/// The file type, the two characters at offset 0x50 read as a big-endian number.
		/// </summary>
		internal enum ScitexType : short
		{
			/// <summary>
			/// "CT": a continuous tone picture.
			/// </summary>
			SCITEXTYPE_CT = 0x4354
		}

		private const int IntegerLength = 12;
		private const int RealLength = 14;
		private const int MantissaDigits = 8;

		/// <summary>
		/// The bits of the separations the format defines: cyan, magenta, yellow and black, one bit
		/// each from the lowest; the bits of the reserved separations 5 to 16 are dropped.
		/// </summary>
		public static ushort DefinedSeparations(ushort mask)
		{
			return (ushort)(mask & 0x000F);
		}

		/// <summary>
		/// Writes a whole number as 12 characters: its sign and 11 digits.
		/// </summary>
		public static void WriteInteger(FileHandle stream, int value)
		{
			string text = (value < 0 ? "-" : "+") + Math.Abs((long)value).ToString(CultureInfo.InvariantCulture).PadLeft(IntegerLength - 1, '0');
			stream.WriteBytes(TextBytes.ByteEncoding.GetBytes(text));
		}

		/// <summary>
		/// Reads a whole number of 12 characters; text that is not a number gives 0.
		/// </summary>
		public static int ReadInteger(FileHandle stream)
		{
			string text = ReadText(stream, IntegerLength);
			int value;
			if (!int.TryParse(text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out value))
			{
				value = 0;
			}
			return value;
		}

		/// <summary>
		/// Writes a real number as 14 characters: its sign, a point, eight digits, and the power of
		/// ten with its sign and two digits. 0 is written "+.00000000e+00".
		/// </summary>
		public static void WriteReal(FileHandle stream, double value)
		{
			double magnitude = Math.Abs(value);
			long digits = 0;
			int exponent = 0;
			if (magnitude > 0.0)
			{
				exponent = (int)Math.Floor(Math.Log10(magnitude)) + 1;
				digits = (long)Math.Round(magnitude / Math.Pow(10.0, exponent - MantissaDigits));
				if (digits >= 100000000L)
				{
					digits /= 10;
					exponent++;
				}
				else if (digits < 10000000L)
				{
					digits *= 10;
					exponent--;
				}
			}
			string text = (value < 0.0 ? "-" : "+") + "." + digits.ToString(CultureInfo.InvariantCulture).PadLeft(MantissaDigits, '0')
				+ "e" + (exponent < 0 ? "-" : "+") + Math.Abs(exponent).ToString(CultureInfo.InvariantCulture).PadLeft(2, '0');
			stream.WriteBytes(TextBytes.ByteEncoding.GetBytes(text));
		}

		/// <summary>
		/// Reads a real number of 14 characters; text that is not a number gives 0.
		/// </summary>
		public static double ReadReal(FileHandle stream)
		{
			string text = ReadText(stream, RealLength);
			double value;
			if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
			{
				value = 0.0;
			}
			return value;
		}

		private static string ReadText(FileHandle stream, int length)
		{
			return TextBytes.ByteEncoding.GetString(length, stream.ReadBytes(length), 0).Trim(' ', '\0');
		}
	}
}
