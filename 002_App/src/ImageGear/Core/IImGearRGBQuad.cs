/*
 * Declares a four-byte color with red, green, blue and reserved components that raises
 * property-change notifications.
 */
using System.ComponentModel;

namespace ImageGear.Core
{
	public interface IImGearRGBQuad : INotifyPropertyChanged
	{
		byte Red 																				{get; set;}
		byte Green 																			{get; set;}
		byte Blue 																			{get; set;}
		byte Reserved 																	{get; set;}
	}
}
