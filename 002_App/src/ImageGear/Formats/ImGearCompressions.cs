namespace ImageGear.Formats
{
	/// <summary>
	/// Compression methods. AUTO is zero and lets the codec pick its default.
	/// </summary>
	public enum ImGearCompressions
	{
		AUTO							= 0,
		NONE							= 1,
		CCITT_G4						= 3,
		CCITT_G3						= 4,
		RLE								= 8,
		PACKED_BITS						= 9,
		CCITT_G32D						= 10,
		IBM_MMR							= 11,
		ABIC_BW							= 12,
		ABIC_GRAY						= 13,
		DEFLATE							= 14,
		JPEG							= 15,
		IG_COMP_HUFFMAN					= 16,
		IG_COMP_LZW						= 17,
		IG_COMPRESSION_ASCII			= 18
	}
}
