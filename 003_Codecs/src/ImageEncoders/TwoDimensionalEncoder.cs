using ToolkitModules;
using CodecState;

namespace ImageEncoders
{
	/// <summary>
	/// The CCITT Group 3 two-dimensional encoder (T.4 modified READ): with
	/// <see cref="ScanlineMode.TwoDimensional"/>, every K-th row is coded one-dimensionally and the rows
	/// between against the row above.
	/// </summary>
	internal sealed class TwoDimensionalEncoder : RunLengthEncoder
	{
		/// <summary>
		/// An encoder for rows of width pixels into stream; k is the K parameter of T.4, and a
		/// value below 1 takes 4, the value for fine resolution.
		/// </summary>
		public TwoDimensionalEncoder(FileHandle stream, ScanlineMode mode, bool reverseBits, bool invert, int width, int k)
			: base(stream, reverseBits, invert, width, mode, false, false)
		{
			m_K = k < 1 ? 4 : k;
		}
	}
}
