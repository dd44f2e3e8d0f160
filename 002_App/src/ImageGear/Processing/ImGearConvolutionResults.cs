namespace ImageGear.Processing
{
	/// <summary>
	/// How a convolution result is brought into the range of the channel.
	/// </summary>
	public enum ImGearConvolutionResults
	{
		RAW,
		ABS,
		SIGNED,
		CENTERED
	}
}
