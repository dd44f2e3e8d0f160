using System;
using ToolkitModules;

namespace AfpPtoca
{
	/// <summary>
	/// Expands one CUT row: a packet byte with the high bit set repeats the next byte (low seven
	/// bits) times, one without it is followed by that many literal bytes, and a zero packet byte
	/// ends the row.
	/// </summary>
	internal sealed class ScanlineDecoder : CompressionDecoder
	{
		/// <summary>
		/// True when the last row decoded ended at its own end: its zero mark was read, or all of
		/// its stored bytes were. False when the row was filled first and its zero mark is still
		/// to be read.
		/// </summary>
		public static Boolean m_EndLineMarkerFound;

		private Int32 m_LineLength;

		/// <summary>
		/// A decoder for a row of lineLength stored bytes, the end mark included; 0 gives no limit.
		/// </summary>
		public ScanlineDecoder(Int32 lineLength)
		{
			m_LineLength = lineLength;
		}

		/// <summary>
		/// Fills count bytes of buffer from offset with the row's pixels. Pixels that the row
		/// lacks stay as they were; pixels beyond count are read and dropped.
		/// </summary>
		public override void Decode(FileHandle stream, Byte[] buffer, Int32 offset, Int32 count)
		{
			Int32 position = offset;
			Int32 end = offset + count;
			Int32 used = 0;

			m_EndLineMarkerFound = false;
			while (position < end)
			{
				if (m_LineLength > 0 && used >= m_LineLength)
				{
					m_EndLineMarkerFound = true;
					return;
				}
				Byte packet = stream.ReadByte();
				used++;
				if (packet == 0)
				{
					m_EndLineMarkerFound = true;
					return;
				}

				Int32 length = packet & 0x7F;
				if ((packet & 0x80) != 0)
				{
					Byte value = stream.ReadByte();
					used++;
					Int32 fill = Math.Min(length, end - position);
					App.Imaging.ArrayHelper.Fill(buffer, position, fill, value);
					position += fill;
				}
				else
				{
					Byte[] literal = stream.ReadBytes(length);
					used += length;
					Int32 copy = Math.Min(length, end - position);
					Array.Copy(literal, 0, buffer, position, copy);
					position += copy;
				}
			}
			if (m_LineLength > 0 && used >= m_LineLength)
			{
				m_EndLineMarkerFound = true;
			}
		}
	}
}
