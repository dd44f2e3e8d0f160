namespace ImageGear.Formats
{
	/// <summary>
	/// The IDs of the image resource blocks (as a PSD file or a TIFF or JPEG tag carries them).
	/// </summary>
	public enum ImGearPHOTOSHOPTagIDs
	{
		/// <summary>The names of the alpha channels, as Pascal strings.</summary>
		AlphaChannelsNames = 1006,
		/// <summary>The display information of each alpha and spot channel.</summary>
		DisplayInfo = 1007,
		/// <summary>The embedded ICC profile.</summary>
		ICC_PROFILE = 1039,
		/// <summary>The XMP metadata packet.</summary>
		XMP = 1060
	}
}
