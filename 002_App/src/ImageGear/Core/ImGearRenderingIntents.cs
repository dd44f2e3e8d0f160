/*
 * Defines four rendering intents with explicit values 0 to 3.
 */
namespace ImageGear.Core
{
	public enum ImGearRenderingIntents
	{
		PERCEPTUAL							= 0,
		RELATIVE_COLORIMETRIC		= 1,
		SATURATION							= 2,
		ABSOLUTE_COLORIMETRIC		= 3
	}
}
