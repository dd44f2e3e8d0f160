using System;
using ImageScaling;
using ToolkitModules;
using Ccitt;

namespace ImageEncoders
{
	/// <summary>
	/// The base of the CCITT fax encoders. They take the run-length rows of a 1-bit image (see
	/// <see cref="BinaryDib"/>; a null row is white) and write the codes, a byte at a time
	/// through WriteByte, into the stream they were made with, so block streams that cut their
	/// segments in Write can be handed in. White (1) is coded as fax white unless the encoder
	/// inverts the colours; reverseBits fills each byte from its least significant bit.
	/// </summary>
	internal abstract class ImageEncoder
	{
		private readonly FileHandle m_Stream;
		private readonly bool m_ReverseBits;
		private readonly bool m_Invert;
		private readonly int m_Width;
		private int m_Bits;
		private int m_BitCount;

		/// <summary>
		/// The changes of the row coded last, closed by the width three times.
		/// </summary>
		protected int[] m_Reference;

		/// <summary>
		/// The number of rows coded since <see cref="BeginEncoding"/>.
		/// </summary>
		protected int m_Row;

		protected ImageEncoder(FileHandle stream, bool reverseBits, bool invert, int width)
		{
			m_Stream = stream;
			m_ReverseBits = reverseBits;
			m_Invert = invert;
			m_Width = width;
			m_Reference = new int[] { width, width, width };
		}

		/// <summary>
		/// Starts the data of an image: the row above the first one is white.
		/// </summary>
		public void BeginEncoding()
		{
			m_Bits = 0;
			m_BitCount = 0;
			m_Row = 0;
			m_Reference = new int[] { m_Width, m_Width, m_Width };
		}

		/// <summary>
		/// Codes one run-length row of width pixels. The codes go to the stream the encoder was
		/// made with; the stream and lastLine arguments of the callers' row loops are not needed
		/// for that, the data being closed by <see cref="FinishEncoding"/>.
		/// </summary>
		public void EncodeLine(FileHandle stream, int[] raster, int width, bool lastLine)
		{
			int[] changes = new int[(raster == null ? 0 : raster[0]) + 4];
			int count = 0;
			if (m_Invert)
				changes[count++] = 0;
			for (int i = 1; raster != null && i < raster[0] && raster[i] < width; i++)
			{
				if (count > 0 && changes[count - 1] == raster[i])
					count--;
				else
					changes[count++] = raster[i];
			}
			changes[count] = changes[count + 1] = changes[count + 2] = width;
			Array.Resize(ref changes, count + 3);
			EncodeChanges(changes, width);
			m_Reference = changes;
			m_Row++;
		}

		/// <summary>
		/// Codes the changes of one row (closed by the width three times).
		/// </summary>
		protected abstract void EncodeChanges(int[] changes, int width);

		/// <summary>
		/// Ends the data: with writeEndMarks the end codes of the coding (RTC for Group 3, EOFB
		/// for Group 4) are written, then the last byte is filled with zeros.
		/// </summary>
		public void FinishEncoding(bool writeEndMarks = true)
		{
			if (writeEndMarks)
				WriteEndMarks();
			AlignToByte();
		}

		/// <summary>
		/// Writes the codes that end the data.
		/// </summary>
		protected abstract void WriteEndMarks();

		protected void WriteBits(int code, int length)
		{
			m_Bits = (m_Bits << length) | code;
			m_BitCount += length;
			while (m_BitCount >= 8)
			{
				m_BitCount -= 8;
				int value = (m_Bits >> m_BitCount) & 0xFF;
				m_Stream.WriteByte((byte)(m_ReverseBits ? CcittCodes.Reverse(value) : value));
			}
		}

		/// <summary>
		/// Fills the current byte with zeros, so that the next code starts a byte; pending sets
		/// how many bits the next code has when it must end a byte instead.
		/// </summary>
		protected void AlignToByte(int pending = 0)
		{
			int fill = (8 - (m_BitCount + pending) % 8) % 8;
			if (fill > 0)
				WriteBits(0, fill);
		}

		/// <summary>
		/// Writes the make-up and terminating codes of one run.
		/// </summary>
		protected void WriteRun(int run, bool black)
		{
			int[] codes = black ? CcittCodes.BlackCodes : CcittCodes.WhiteCodes;
			int[] lengths = black ? CcittCodes.BlackLengths : CcittCodes.WhiteLengths;
			while (run >= 2560 + 64)
			{
				WriteBits(codes[CcittCodes.ToIndex(2560)], lengths[CcittCodes.ToIndex(2560)]);
				run -= 2560;
			}
			if (run >= 64)
			{
				int index = CcittCodes.ToIndex(run & ~63);
				WriteBits(codes[index], lengths[index]);
				run &= 63;
			}
			WriteBits(codes[run], lengths[run]);
		}

		/// <summary>
		/// Codes a row one-dimensionally (modified Huffman): the runs from white on.
		/// </summary>
		protected void WriteOneDimensional(int[] changes, int width)
		{
			int x = 0;
			for (int i = 0; x < width; i++)
			{
				WriteRun(changes[i] - x, (i & 1) == 1);
				x = changes[i];
			}
		}

		/// <summary>
		/// Codes a row two-dimensionally against <see cref="m_Reference"/> (the READ coding of
		/// T.4 and T.6): pass, vertical and horizontal modes.
		/// </summary>
		protected void WriteTwoDimensional(int[] changes, int width)
		{
			int[] reference = m_Reference;
			int a0 = -1;
			int a = 0;
			int b = 0;
			bool black = false;
			while (a0 < width)
			{
				// a1 is the next change on this row; b1 the first change above, right of a0, to
				// the colour opposite a0's, and b2 the change after it.
				int a1 = changes[a];
				b = Math.Max(b - 1, 0);
				while (reference[b] <= a0 || (b & 1) != (black ? 1 : 0))
					b++;
				int b1 = reference[b];
				int b2 = reference[b + 1];
				if (b2 < a1)
				{
					WriteMode(CcittCodes.Pass);
					a0 = b2;
				}
				else if (a1 - b1 >= -3 && a1 - b1 <= 3)
				{
					WriteMode(CcittCodes.Vertical0 + a1 - b1);
					a0 = a1;
					a++;
					black = !black;
				}
				else
				{
					int a2 = changes[a + 1];
					WriteMode(CcittCodes.Horizontal);
					WriteRun(a1 - Math.Max(a0, 0), black);
					WriteRun(a2 - a1, !black);
					a0 = a2;
					a += 2;
				}
			}
		}

		private void WriteMode(int mode)
		{
			WriteBits(CcittCodes.ModeCodes[mode], CcittCodes.ModeLengths[mode]);
		}
	}
}
