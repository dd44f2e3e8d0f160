namespace ImageGear.Processing
{
	/// <summary>
	/// CLIP keeps the page size when rotating by an angle; EXPAND grows the page to hold the whole rotated image.
	/// </summary>
	public enum ImGearRotationModes
	{
		CLIP,
		EXPAND
	}
}
