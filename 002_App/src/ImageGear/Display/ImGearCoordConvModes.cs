/*
 * Defines the two directions for converting coordinates between image space and device space.
 */
namespace ImageGear.Display
{
		public enum ImGearCoordConvModes
		{
			IMAGE_TO_DEVICE,
			DEVICE_TO_IMAGE
		}
}
