/*
 * Defines resampling as NONE (0) or BILINEAR (1).
 */
namespace ImageGear.Display
{
	public enum ImGearResampleModes 
	{
		NONE,
		BILINEAR
	}
}
