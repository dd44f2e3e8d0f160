namespace ImageGear.Formats
{
	/// <summary>
	/// A format to save in, with its compression: the ImGearFormats id in the low 16 bits, the
	/// ImGearCompressions value above them (zero lets the codec pick).
	/// </summary>
	public enum ImGearSavingFormats
	{
	}
}
