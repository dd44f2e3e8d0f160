namespace ImageGear.Processing
{
	/// <summary>
	/// The edge detection methods.
	/// </summary>
	public enum ImGearEdgeDetectionMethods
	{
		MAXGRADIENT,
		ZEROXC_DERIV2ND,
		DIFF_RECURSIVE
	}
}
