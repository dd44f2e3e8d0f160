namespace ImageGear.Formats
{
	/// <summary>
	/// The JPEG markers the codecs look up in a JPEG metadata tree.
	/// </summary>
	public enum ImGearJPEGTagIDs
	{
		/// <summary>The APP13 segment (marker 0xFFED) that carries the image resource blocks.</summary>
		PHOTOSHOP = 0xFFED
	}
}
