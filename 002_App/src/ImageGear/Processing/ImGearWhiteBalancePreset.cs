namespace ImageGear.Processing
{
	/// <summary>
	/// Common lighting conditions from which an <see cref="ImGearWhiteBalance"/> takes its
	/// temperature and tint.
	/// </summary>
	public enum ImGearWhiteBalancePreset
	{
		Daylight,
		Cloudy,
		Shade,
		Tungsten,
		Fluorescent,
		Flash
	}
}
