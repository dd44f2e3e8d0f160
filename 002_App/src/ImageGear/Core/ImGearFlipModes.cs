/*
 * Defines the two flip axes, with implicit values 0 for HORIZONTAL and 1 for VERTICAL.
 */
namespace ImageGear.Core
{
	public enum ImGearFlipModes
	{
		HORIZONTAL,
		VERTICAL
	}
}
