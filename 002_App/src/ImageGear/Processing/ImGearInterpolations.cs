namespace ImageGear.Processing
{
	/// <summary>
	/// How pixels are computed when an image is resized or rotated.
	/// </summary>
	public enum ImGearInterpolations
	{
		NONE,
		NEAREST_NEIGHBOR,
		AVERAGE,
		BILINEAR,
		BICUBIC,
		GRAYSCALE,
		PRESERVE_WHITE,
		PRESERVE_BLACK
	}
}
