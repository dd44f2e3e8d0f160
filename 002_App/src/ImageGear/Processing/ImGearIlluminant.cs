namespace ImageGear.Processing
{
	/// <summary>
	/// The light source under which a camera colour matrix was measured. The values are the light
	/// source codes of the EXIF and DNG tags; 58 to 61 are codes that one camera maker writes.
	/// </summary>
	public enum ImGearIlluminant
	{
		Unknown = 0,
		Daylight = 1,
		Fluorescent = 2,
		Tungsten = 3,
		Flash = 4,
		FineWeather = 9,
		CloudyWeather = 10,
		Shade = 11,
		DaylightFluorescent = 12,
		DayWhiteFluorescent = 13,
		CoolWhiteFluorescent = 14,
		WhiteFluorescent = 15,
		Panasonic_16 = 16,
		StandardA = 17,
		StandardB = 18,
		StandardC = 19,
		D55 = 20,
		D65 = 21,
		D75 = 22,
		D50 = 23,
		ISOStudioTungsten = 24,
		Sonxxx_58 = 58,
		Sonxxx_59 = 59,
		Sonxxx_60 = 60,
		Sonxxx_61 = 61
	}
}
