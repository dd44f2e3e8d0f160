using System;
using System.Text;

namespace Dwf
{
	/// <summary>
	/// Text the native engines hand back: a byte buffer holding a null-terminated ANSI string.
	/// </summary>
	internal struct NativeText
	{
		/// <summary>
		/// The text of the buffer up to its first zero byte, or all of it when it has none; empty
		/// for a null buffer.
		/// </summary>
		internal static string GetText(byte[] buffer)
		{
			if (buffer == null)
				return String.Empty;
			int length = Array.IndexOf(buffer, (byte)0);
			if (length < 0)
				length = buffer.Length;
			return Encoding.Default.GetString(buffer, 0, length);
		}
	}
}
