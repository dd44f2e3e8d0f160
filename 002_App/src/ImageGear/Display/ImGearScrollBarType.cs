/*
 * Defines scroll-bar selectors starting at 1, so 0 names neither bar.
 */
namespace ImageGear.Display
{
	public enum ImGearScrollBarType
	{
		HORIZONTAL = 1,
		VERTICAL	= 2
	}
}
