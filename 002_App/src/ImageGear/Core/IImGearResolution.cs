/*
 * Declares a resolution stored as X and Y numerator and denominator pairs with units, plus a
 * method to convert to other units.
 */
namespace ImageGear.Core
{
	public interface IImGearResolution
	{
		int XNumerator 											{get; set;}
		int XDenominator 										{get; set;}
		int YNumerator 											{get; set;}
		int YDenominator 										{get; set;}
		ImGearResolutionUnits Units 				{get; set;}
		void ConvertUnits(ImGearResolutionUnits newUnits);
	}
}
