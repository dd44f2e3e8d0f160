/*
 * Declares a color anti-aliasing method with change notification, default reset and copying.
 */
using System.ComponentModel;

namespace ImageGear.Display
{
	public interface IImGearColorAntiAlias : INotifyPropertyChanged, IImGearDisplayObject
	{
		
		ImGearColorAliasModes Method			{get; set;}
	}
}
