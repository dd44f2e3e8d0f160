/*
 * Declares settable contrast, brightness and gamma values as doubles.
 */
namespace ImageGear.Display
{
	public interface IImGearContrastSettings
	{
		double Contrast				{get; set;}
		double Brightness			{get; set;}
		double Gamma				  {get; set;}
	}
}
