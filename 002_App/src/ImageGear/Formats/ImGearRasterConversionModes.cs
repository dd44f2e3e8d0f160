namespace ImageGear.Formats
{
	/// <summary>
	/// How a page whose own format a codec does not take is given one it does.
	/// </summary>
	public enum ImGearRasterConversionModes
	{
		/// <summary>
		/// The first supported format the page converts to.
		/// </summary>
		ImGearRasterConversionModeDefault = 0,

		/// <summary>
		/// The supported format nearest the page's: its own colour space at another depth first,
		/// then one with as many channels, then the first it converts to.
		/// </summary>
		RCM_OPTIMAL = 1
	}
}
