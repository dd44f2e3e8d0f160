using ToolkitModules;
using Ccitt;
using CodecState;

namespace ImageEncoders
{
	/// <summary>
	/// The CCITT Group 3 encoder (ITU-T T.4): an EOL code before each row, the rows coded
	/// one-dimensionally (modified Huffman), and RTC (six EOLs) at the end.
	/// </summary>
	internal class RunLengthEncoder : ImageEncoder
	{
		private readonly ScanlineMode m_Mode;
		private readonly bool m_ByteAlignedEol;
		private readonly bool m_ByteAlignedRows;

		/// <summary>
		/// Rows coded one-dimensionally in every K-th row from the first, against the row above
		/// in the others; only rows marked with tag bits (<see cref="ScanlineMode.TwoDimensional"/>) can be
		/// coded against the row above.
		/// </summary>
		protected int m_K = 1;

		/// <summary>
		/// An encoder for rows of width pixels into stream. byteAlignedEol adds fill bits so
		/// that each EOL ends a byte; byteAlignedRows fills the last byte of each row.
		/// </summary>
		public RunLengthEncoder(FileHandle stream, bool reverseBits, bool invert, int width, ScanlineMode mode,
			bool byteAlignedEol, bool byteAlignedRows)
			: base(stream, reverseBits, invert, width)
		{
			m_Mode = mode;
			m_ByteAlignedEol = byteAlignedEol;
			m_ByteAlignedRows = byteAlignedRows;
		}

		protected override void EncodeChanges(int[] changes, int width)
		{
			bool oneDimensional = m_Mode != ScanlineMode.TwoDimensional || m_Row % m_K == 0;
			WriteEol(oneDimensional);
			if (oneDimensional)
				WriteOneDimensional(changes, width);
			else
				WriteTwoDimensional(changes, width);
			if (m_ByteAlignedRows)
				AlignToByte();
		}

		/// <summary>
		/// RTC: six EOLs, each with the tag bit 1 when rows are tagged.
		/// </summary>
		protected override void WriteEndMarks()
		{
			for (int i = 0; i < 6; i++)
				WriteEol(true);
		}

		private void WriteEol(bool oneDimensional)
		{
			if (m_ByteAlignedEol)
				AlignToByte(CcittCodes.EolLength);
			WriteBits(CcittCodes.EolCode, CcittCodes.EolLength);
			if (m_Mode == ScanlineMode.TwoDimensional)
				WriteBits(oneDimensional ? 1 : 0, 1);
		}
	}
}
