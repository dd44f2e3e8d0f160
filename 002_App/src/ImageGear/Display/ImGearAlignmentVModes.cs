/*
 * Defines vertical alignment values 0, 1 and 2, which stay below the horizontal bits at 0x10 and
 * 0x20.
 */
namespace ImageGear.Display
{
	public enum ImGearAlignmentVModes
	{
		TOP 		= 0x0000,
		CENTER 		= 0x0001,
		BOTTOM 		= 0x0002
	}
}
