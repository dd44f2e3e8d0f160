namespace CodecState
{
	/// <summary>
	/// How a Group 3 fax encoder marks its rows.
	/// </summary>
	internal enum ScanlineMode
	{
		/// <summary>
		/// Each row follows an EOL code and is coded one-dimensionally (T.4 modified Huffman).
		/// </summary>
		EndOfLine,

		/// <summary>
		/// Each row follows an EOL code and a tag bit: 1 for a row coded one-dimensionally, 0
		/// for one coded against the row above (T.4 two-dimensional coding).
		/// </summary>
		TwoDimensional
	}
}
