/*
 * Defines anti-aliasing methods 0 to 3, where 0 means NONE.
 */
namespace ImageGear.Display
{
	public enum ImGearAliasModes
	{
		NONE = 0,
		SCALE_TO_GRAY = 1,
		PRESERVE_BLACK = 2,
		PRESERVE_WHITE = 3
	}
}
