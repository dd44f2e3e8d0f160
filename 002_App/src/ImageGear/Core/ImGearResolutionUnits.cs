/*
 * Defines resolution units 0 to 5, where 0 is NO_ABS.
 */
namespace ImageGear.Core
{
	public enum ImGearResolutionUnits
	{
		NO_ABS								= 0,
		METERS								= 1,
		INCHES								= 2,
		CENTIMETERS						= 3,
		TEN_INCHES						= 4,
		TEN_CENTIMETERS				= 5
	}
}
