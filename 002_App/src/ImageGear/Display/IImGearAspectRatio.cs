/*
 * Declares an aspect-ratio value with a Fixed flag and change notification.
 */
using System.ComponentModel;

namespace ImageGear.Display
{
	public interface IImGearAspectRatio : INotifyPropertyChanged, IImGearDisplayObject
	{
		bool		Fixed						{get; set;}
		double  Value						{get; set;}
	}
}
