/*
 * Declares an anti-aliasing method and an integer Threshold, with change notification, default
 * reset and copying.
 */
using System.ComponentModel;

namespace ImageGear.Display
{
	public interface IImGearAntiAlias : INotifyPropertyChanged, IImGearDisplayObject
	{			
		
		ImGearAliasModes Method					{get; set;}	

		
		
		int Threshold				  							{get; set;}			
	}
}
