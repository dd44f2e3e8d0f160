namespace ImageGear.Formats
{
	/// <summary>
	/// The TIFF tags the codecs look up in a TIFF metadata tree.
	/// </summary>
	public enum ImGearTIFTagIDs
	{
		/// <summary>The image resource blocks of a TIFF file (tag 34377).</summary>
		PHOTOSHOP = 34377
	}
}
