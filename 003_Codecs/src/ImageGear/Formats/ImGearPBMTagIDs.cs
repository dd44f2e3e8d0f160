namespace ImageGear.Formats
{
	/// <summary>
	/// The tags of the PNM (PBM, PGM, PPM) metadata tree, in the order of the file header.
	/// </summary>
	public enum ImGearPBMTagIDs
	{
		IG_TAG_PNM_MAGIC			= 0,
		IG_TAG_PNM_IMAGE_WIDTH		= 1,
		IG_TAG_PNM_IMAGE_HEIGHT		= 2,
		IG_TAG_PNM_MAXCOLOR			= 3,
		IG_TAG_PNM_BITSPERSAMPLE	= 4,
		IG_TAG_PNM_COMMENTS			= 5
	}
}
