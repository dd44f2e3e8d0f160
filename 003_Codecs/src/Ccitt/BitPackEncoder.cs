using System;
using System.IO;
using ImageGear.Core;
using ImageScaling;
using ImageTransforms;
using ToolkitModules;

namespace Ccitt
{
	/// <summary>
	/// Expands the bit-packed rows of 1-bit images (CCITT Group 3 one- and two-dimensional,
	/// Group 4, and uncompressed) into the run-length rows of a <see cref="BinaryDib"/>. Fax
	/// white becomes white (1) and fax black black (0), unless the decoder inverts them. The
	/// bytes are read one at a time through the stream's ReadByte, so block streams that strip
	/// their segment headers there can be handed in.
	/// </summary>
	internal sealed class BitPackEncoder
	{
		private readonly bool m_ReverseBits;
		private readonly bool m_Invert;
		private FileHandle m_Stream;
		private int m_Bits;
		private int m_BitCount;
		private int m_PaddedBits;
		private int[] m_Changes;
		private int m_ChangeCount;

		/// <summary>
		/// A decoder for data filled least significant bit first (reverseBits), optionally
		/// swapping white and black (invert).
		/// </summary>
		public BitPackEncoder(bool reverseBits, bool invert)
		{
			m_ReverseBits = reverseBits;
			m_Invert = invert;
		}

		/// <summary>
		/// Decodes height rows of Group 3 data into dib from row firstRow, after skipping
		/// bitOffset bits. Rows may follow EOL codes (with or without fill bits); with
		/// byteAlignedRows each row starts on a byte boundary (the EOL-less "CCITT RLE" form);
		/// twoDimensional expects a tag bit after each EOL and decodes rows tagged 0 against the
		/// row above (T.4 two-dimensional coding); ignoreErrors repeats the row above for a row
		/// with a bad code and goes on at the next EOL, where otherwise the bad code throws.
		/// Decoding stops at RTC (two or more EOLs in a row).
		/// </summary>
		public void DecodeGroup3(FileHandle stream, int firstRow, ImGearDIB dib, int height, int bitOffset,
			bool byteAlignedRows, bool twoDimensional, bool ignoreErrors)
		{
			int width = Begin(stream, dib, bitOffset);
			int[] reference = WhiteRow(width);
			int rows = Math.Min(height, dib.Height - firstRow);
			for (int row = 0; row < rows; row++)
			{
				int eols = 0;
				bool oneDimensional = true;
				while (true)
				{
					while (Peek(CcittCodes.EolLength) == 0 && m_PaddedBits == 0)
						Skip(1);
					if (Peek(CcittCodes.EolLength) != CcittCodes.EolCode)
						break;
					Skip(CcittCodes.EolLength);
					eols++;
					if (twoDimensional)
						oneDimensional = ReadBits(1) == 1;
				}
				if (eols > 1)
					break;
				bool decoded = oneDimensional ? DecodeRow(width) : DecodeRow(reference, width);
				if (!decoded)
				{
					if (Truncated())
						break;
					if (!ignoreErrors)
						ImGearException.ThrowError(ImGearErrorCodes.INVALID_COMPRESSED_DATA);
					while (Peek(CcittCodes.EolLength) != CcittCodes.EolCode && m_PaddedBits == 0)
						Skip(1);
					m_ChangeCount = reference.Length - 3;
					Array.Copy(reference, m_Changes, m_ChangeCount);
				}
				reference = Store(dib, firstRow + row, width);
				if (byteAlignedRows)
					m_BitCount -= m_BitCount % 8;
			}
		}

		/// <summary>
		/// Decodes height rows of Group 3 data as DecodeGroup3 does (the IOCA "modified Huffman" coding).
		/// </summary>
		public void DecodeModifiedHuffman(FileHandle stream, int firstRow, ImGearDIB dib, int height, int bitOffset,
			bool byteAlignedRows, bool twoDimensional, bool ignoreErrors)
		{
			DecodeGroup3(stream, firstRow, dib, height, bitOffset, byteAlignedRows, twoDimensional, ignoreErrors);
		}

		/// <summary>
		/// Decodes height rows of T.4 two-dimensional (MR) data: each row follows an EOL and a
		/// tag bit.
		/// </summary>
		public void DecodeModifiedRead(FileHandle stream, int firstRow, ImGearDIB dib, int height, int bitOffset)
		{
			DecodeGroup3(stream, firstRow, dib, height, bitOffset, false, true, false);
		}

		/// <summary>
		/// Decodes height rows of "CCITT RLE" data: one-dimensional rows without EOL codes, each
		/// starting on a byte boundary.
		/// </summary>
		public void DecodeCcittRle(FileHandle stream, int firstRow, ImGearDIB dib, int height, int bitOffset)
		{
			DecodeGroup3(stream, firstRow, dib, height, bitOffset, true, false, false);
		}

		/// <summary>
		/// Decodes height rows of T.6 (Group 4) data as DecodeGroup4 does.
		/// </summary>
		public void DecodeG4(FileHandle stream, int firstRow, ImGearDIB dib, int height, int bitOffset)
		{
			DecodeGroup4(stream, firstRow, dib, height, bitOffset);
		}

		/// <summary>
		/// Decodes height rows of MMR data (IOCA's IBM MMR coding) as DecodeGroup4 does.
		/// </summary>
		public void DecodeMmr(FileHandle stream, int firstRow, ImGearDIB dib, int height, int bitOffset)
		{
			DecodeGroup4(stream, firstRow, dib, height, bitOffset);
		}

		/// <summary>
		/// Decodes height rows of IBM MMR data (MO:DCA's IOCA images) as DecodeGroup4 does.
		/// </summary>
		public void DecodeIbmMmr(FileHandle stream, int firstRow, ImGearDIB dib, int height, int bitOffset)
		{
			DecodeGroup4(stream, firstRow, dib, height, bitOffset);
		}

		/// <summary>
		/// Decodes height rows of T.6 (Group 4, MMR) data into dib from row firstRow, after
		/// skipping bitOffset bits; the first row is coded against a white row. Decoding stops
		/// early at EOFB.
		/// </summary>
		public void DecodeGroup4(FileHandle stream, int firstRow, ImGearDIB dib, int height, int bitOffset)
		{
			int width = Begin(stream, dib, bitOffset);
			int[] reference = WhiteRow(width);
			int rows = Math.Min(height, dib.Height - firstRow);
			for (int row = 0; row < rows; row++)
			{
				if (Peek(CcittCodes.EolLength) == CcittCodes.EolCode)
					break;
				if (!DecodeRow(reference, width))
				{
					if (Truncated())
						break;
					ImGearException.ThrowError(ImGearErrorCodes.INVALID_COMPRESSED_DATA);
				}
				reference = Store(dib, firstRow + row, width);
			}
		}

		/// <summary>
		/// Reads height rows of uncompressed bits, each row starting on a byte boundary; a set
		/// bit is black, as in the fax codings.
		/// </summary>
		public void DecodeUncompressed(FileHandle stream, int firstRow, ImGearDIB dib, int height, int bitOffset)
		{
			int width = Begin(stream, dib, bitOffset);
			int rows = Math.Min(height, dib.Height - firstRow);
			for (int row = 0; row < rows; row++)
			{
				m_ChangeCount = 0;
				int color = 0;
				for (int x = 0; x < width; x++)
				{
					int bit = ReadBits(1);
					if (bit != color)
					{
						m_Changes[m_ChangeCount++] = x;
						color = bit;
					}
				}
				if (Truncated())
					break;
				Store(dib, firstRow + row, width);
				m_BitCount -= m_BitCount % 8;
			}
		}

		private int Begin(FileHandle stream, ImGearDIB dib, int bitOffset)
		{
			m_Stream = stream;
			m_Bits = 0;
			m_BitCount = 0;
			m_PaddedBits = 0;
			m_Changes = new int[dib.Width + 3];
			for (int skipped = 0; skipped < bitOffset; skipped++)
				ReadBits(1);
			return dib.Width;
		}

		/// <summary>
		/// The changes of a white row: none, then the width three times.
		/// </summary>
		private static int[] WhiteRow(int width)
		{
			return new int[] { width, width, width };
		}

		/// <summary>
		/// Makes the decoded changes row y of the image and returns them, closed by the width
		/// three times, as the reference for the next row.
		/// </summary>
		private int[] Store(ImGearDIB dib, int y, int width)
		{
			int[] reference = new int[m_ChangeCount + 3];
			Array.Copy(m_Changes, reference, m_ChangeCount);
			reference[m_ChangeCount] = reference[m_ChangeCount + 1] = reference[m_ChangeCount + 2] = width;
			// The runs of a BinaryDib row start white; inverting starts them one change later.
			int shift = m_Invert ? (m_ChangeCount > 0 && m_Changes[0] == 0 ? -1 : 1) : 0;
			int count = m_ChangeCount + shift;
			int[] raster = RasterHelper.AllocateRaster(count);
			if (shift > 0)
				raster[1] = 0;
			Array.Copy(m_Changes, shift < 0 ? 1 : 0, raster, 1 + Math.Max(shift, 0), count - Math.Max(shift, 0));
			raster[count + 1] = raster[count + 2] = raster[count + 3] = width;
			raster[0] = count + RasterHelper.BlankRunEndsLength;
			((BinaryDib)dib).Rasters[y] = raster;
			return reference;
		}

		/// <summary>
		/// Adds a change of colour at x; a change at the same place as the last one cancels it
		/// (an empty run).
		/// </summary>
		private void AddChange(int x)
		{
			if (m_ChangeCount > 0 && m_Changes[m_ChangeCount - 1] == x)
				m_ChangeCount--;
			else
				m_Changes[m_ChangeCount++] = x;
		}

		/// <summary>
		/// Decodes a one-dimensional (modified Huffman) row; false on a bad code.
		/// </summary>
		private bool DecodeRow(int width)
		{
			m_ChangeCount = 0;
			bool black = false;
			int x = 0;
			while (x < width)
			{
				int run = ReadRun(black);
				if (run < 0 || x + run > width)
					return false;
				x += run;
				if (x < width)
					AddChange(x);
				black = !black;
			}
			return true;
		}

		/// <summary>
		/// Decodes a two-dimensional (READ) row against the changes of the row above; false on a
		/// bad code.
		/// </summary>
		private bool DecodeRow(int[] reference, int width)
		{
			m_ChangeCount = 0;
			bool black = false;
			int a0 = -1;
			int b = 0;
			while (a0 < width)
			{
				int entry = CcittCodes.ModeLookup[Peek(CcittCodes.ModeLookupBits)];
				if (entry < 0)
					return false;
				Skip(entry & 15);
				int mode = entry >> 4;
				// b1 is the first change above, right of a0, to the colour opposite a0's.
				b = Math.Max(b - 1, 0);
				while (reference[b] <= a0 || (b & 1) != (black ? 1 : 0))
					b++;
				int b1 = reference[b];
				if (mode == CcittCodes.Pass)
				{
					a0 = reference[b + 1];
				}
				else if (mode == CcittCodes.Horizontal)
				{
					int start = Math.Max(a0, 0);
					int first = ReadRun(black);
					int second = first < 0 ? -1 : ReadRun(!black);
					if (second < 0 || start + first + second > width)
						return false;
					if (start + first < width)
						AddChange(start + first);
					a0 = start + first + second;
					if (a0 < width)
						AddChange(a0);
				}
				else
				{
					int a1 = b1 + mode - CcittCodes.Vertical0;
					if (a1 < Math.Max(a0, 0) || a1 > width)
						return false;
					if (a1 < width)
						AddChange(a1);
					a0 = a1;
					black = !black;
				}
			}
			return true;
		}

		/// <summary>
		/// Reads the make-up and terminating codes of one run; -1 on a bad code.
		/// </summary>
		private int ReadRun(bool black)
		{
			int[] lookup = black ? CcittCodes.BlackLookup : CcittCodes.WhiteLookup;
			int run = 0;
			while (true)
			{
				int entry = lookup[Peek(CcittCodes.LookupBits)];
				if (entry < 0)
					return -1;
				Skip(entry & 15);
				int index = entry >> 4;
				run += CcittCodes.ToRun(index);
				if (index < 64)
					return run;
			}
		}

		/// <summary>
		/// True when the decoder has looked past the end of the data: a row that fails there was
		/// cut short.
		/// </summary>
		private bool Truncated()
		{
			if (m_PaddedBits > 0)
			{
				ImGearWarning.Report(ImGearErrorCodes.DATA_STREAM_INCOMPLETE, String.Empty);
				return true;
			}
			return false;
		}

		private int ReadBits(int count)
		{
			int value = Peek(count);
			Skip(count);
			return value;
		}

		private void Skip(int count)
		{
			m_BitCount -= count;
		}

		/// <summary>
		/// The next count bits (at most 16), without using them. Past the end of the data zeros
		/// are given and counted.
		/// </summary>
		private int Peek(int count)
		{
			while (m_BitCount < count)
			{
				int value;
				try
				{
					value = m_Stream.ReadByte();
					if (m_ReverseBits)
						value = CcittCodes.Reverse(value);
				}
				catch (EndOfStreamException)
				{
					value = 0;
					m_PaddedBits += 8;
				}
				catch (ImGearException)
				{
					value = 0;
					m_PaddedBits += 8;
				}
				m_Bits = (m_Bits << 8) | value;
				m_BitCount += 8;
			}
			return (m_Bits >> (m_BitCount - count)) & ((1 << count) - 1);
		}
	}
}
