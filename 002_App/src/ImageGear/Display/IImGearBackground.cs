/*
 * Declares a background mode and a read-only color object. The setter is missing, so callers
 * change the color through the object's own settable components.
 */
using System.ComponentModel;
using ImageGear.Core;

namespace ImageGear.Display
{
	public interface IImGearBackground : INotifyPropertyChanged, IImGearDisplayObject
	{
		ImGearBackgroundModes Mode			      {get; set;}
		
		IImGearRGBQuad Color						    {get;}
			
	}
}
