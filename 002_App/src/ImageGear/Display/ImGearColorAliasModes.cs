/*
 * Defines color anti-aliasing as either NONE or INTERPOLATE.
 */
namespace ImageGear.Display
{
	public enum ImGearColorAliasModes			
	{
		NONE = 0,
		INTERPOLATE = 1
	}
}
