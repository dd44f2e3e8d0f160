/*
 * Declares a horizontal and vertical alignment pair that notifies on change and supports default
 * reset and copying.
 */
using System.ComponentModel;

namespace ImageGear.Display
{
	public interface IImGearAlignment : INotifyPropertyChanged, IImGearDisplayObject 
	{
		ImGearAlignmentHModes Horizontal	{get; set;}
		ImGearAlignmentVModes Vertical	  {get; set;}
	}
}
