/*
 * Defines three background modes: none, under the image and beyond the image.
 */
namespace ImageGear.Display
{
	public enum ImGearBackgroundModes
	{
		NONE = 0,
		UNDER_IMAGE = 1,
		BEYOND_IMAGE = 2
	}
}
