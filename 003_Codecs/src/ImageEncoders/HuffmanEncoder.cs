using ToolkitModules;
using Ccitt;

namespace ImageEncoders
{
	/// <summary>
	/// The CCITT Group 4 encoder (ITU-T T.6, MMR): every row coded against the row above, the
	/// first against a white row, no EOL codes, and EOFB (two EOLs) at the end.
	/// </summary>
	internal sealed class HuffmanEncoder : ImageEncoder
	{
		/// <summary>
		/// An encoder for rows of width pixels into stream.
		/// </summary>
		public HuffmanEncoder(FileHandle stream, bool reverseBits, bool invert, int width)
			: base(stream, reverseBits, invert, width)
		{
		}

		protected override void EncodeChanges(int[] changes, int width)
		{
			WriteTwoDimensional(changes, width);
		}

		protected override void WriteEndMarks()
		{
			WriteBits(CcittCodes.EolCode, CcittCodes.EolLength);
			WriteBits(CcittCodes.EolCode, CcittCodes.EolLength);
		}
	}
}
