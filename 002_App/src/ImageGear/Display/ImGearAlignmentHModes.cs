/*
 * Defines horizontal alignment values 0x00, 0x10 and 0x20, which use different bits from the
 * vertical values 0, 1 and 2.
 */
namespace ImageGear.Display
{
	public enum ImGearAlignmentHModes
	{
		LEFT 		= 0x0000,
		CENTER 		= 0x0010,
		RIGHT 		= 0x0020
	}
}
