namespace ImageGear.Formats
{
	/// <summary>
	/// Format ids. A codec tags the root of its metadata tree with its id, so the values are fixed.
	/// </summary>
	public enum ImGearFormats
	{
		CAL								= 2,
		DCX								= 4,
		IOCA							= 6,
		ImGearPSEG						= 8,
		MSP								= 9,
		IG_FORMAT_PNM					= 10,
		PSD								= 16,
		SCI								= 17,
		SGI								= 18,
		BTR								= 29,
		PCX								= 35,
		PIX								= 36,
		IG_FORMAT_AURORA_PAINT			= 39,
		PCT								= 40,
		IMG_FORMAT_RAS					= 60,
		TITAN							= 61,
		DWG								= 65,
		HPGL							= 66,
		ImGearFormatU3D					= 67,
		TGA								= 68,
		VECT							= 69,
		XWD								= 70,
		PC_PAINTBRUSH					= 71
	}
}
