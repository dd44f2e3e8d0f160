namespace ImageGear.Processing
{
	/// <summary>
	/// Whether a contrast operation changes the palette, the pixels, or picks one of the two.
	/// </summary>
	public enum ImGearContrastModes
	{
		AUTO,
		PALETTE,
		PIXEL
	}
}
