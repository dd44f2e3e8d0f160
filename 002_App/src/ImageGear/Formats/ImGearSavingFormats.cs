namespace ImageGear.Formats
{
	/// <summary>
	/// A format to save in, with its compression: the ImGearFormats id in the low 16 bits, the
	/// ImGearCompressions value above them (zero lets the codec pick).
	/// </summary>
	public enum ImGearSavingFormats
	{
		/// <summary>
		/// BMP, the default a U3D texture is encoded in (format id 1, the first of the output formats
		/// the DWF codec maps to the engines' numbers).
		/// </summary>
		ImGearSavingFormatBMP = 1,

		/// <summary>
		/// JPEG (format id 20, which the DWF codec hands the engines as 40, their JPEG number).
		/// </summary>
		ImGearSavingFormatJPG = 20,

		/// <summary>
		/// PNG (format id 46, which the DWF codec hands the engines as 21, their PNG number).
		/// </summary>
		ImGearSavingFormatPNG = 46
	}
}
