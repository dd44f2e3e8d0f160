/*
 * Declares a resampling method setting with change notification, default reset and copying.
 */
using System.ComponentModel;

namespace ImageGear.Display
{
	public interface IImGearResample: INotifyPropertyChanged, IImGearDisplayObject
	{
		ImGearResampleModes Method				{get; set;}
	}
}
