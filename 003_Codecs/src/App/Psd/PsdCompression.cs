namespace App.Psd
{
	/// <summary>
	/// The compression field of PSD image data.
	/// </summary>
	internal enum PsdCompression
	{
		NONE = 0,
		RLE = 1,
		/// <summary>ZIP (zlib) without prediction.</summary>
		DEFLATE_STD = 2,
		/// <summary>ZIP (zlib) of the differences of neighbouring samples.</summary>
		DEFLATE_PRED = 3
	}
}
