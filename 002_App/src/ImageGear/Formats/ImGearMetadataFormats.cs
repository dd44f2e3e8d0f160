namespace ImageGear.Formats
{
	/// <summary>
	/// The metadata style of a metadata node. A format's value is the same number as the file format
	/// it comes from (the codecs build a format's root tree with that number as its tag), so a value
	/// taken from ImGearFormats can be cast to this type.
	/// </summary>
	public enum ImGearMetadataFormats
	{
		TIF = 3,
		DCX = 4,
		JPEG = 5,
		IOCA = 6,
		ImGearMetadataPSEG = 8,
		MSP = 9,
		IG_FMT_IG_PNM = 10,
		PSD = 16,
		SCI = 17,
		BTR = 29,
		PCX = 35,
		PIX = 36,
		IG_META_PC_PAINTBRUSH = 39,
		PCT = 40,
		/// <summary>
		/// The values below name styles whose file format number the codecs never write out.
		/// </summary>
		IMG_META_RAS = 60,
		TITAN = 61,
		DICOM = 62,
		/// <summary>
		/// Image resource blocks (as a PSD file or a TIFF or JPEG tag carries them).
		/// </summary>
		PHOTOSHOP = 1125
	}
}
