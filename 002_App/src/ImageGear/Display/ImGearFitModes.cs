/*
 * Defines four fit modes with implicit values 0 to 3, starting with FIT_TO_DEVICE.
 */
namespace ImageGear.Display
{
	public enum ImGearFitModes
	{
		FIT_TO_DEVICE,
		FIT_TO_WIDTH,
		FIT_TO_HEIGHT,
		ACTUAL_SIZE
	}
}
