/*
 * Defines rotations where the value counts quarter turns, so VALUE_270 is 3.
 */
namespace ImageGear.Core
{
	public enum ImGearRotationValues
	{
		VALUE_0				= 0,
		VALUE_90			= 1,
		VALUE_180			= 2,
		VALUE_270			= 3
	}
}
