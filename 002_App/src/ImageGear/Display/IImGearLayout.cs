/*
 * Declares page layout settings: image, device and clip rectangles, a fit mode, an aspect ratio,
 * alignment and a flag to use image resolution. The rectangles, aspect ratio and alignment are
 * get-only, so callers change them through the returned objects rather than replacing them.
 */
using System.ComponentModel;
using ImageGear.Core;

namespace ImageGear.Display
{
	public interface IImGearLayout : INotifyPropertyChanged, IImGearDisplayObject
	{
		IImGearRectangle																ImageRect			 {get;}
		IImGearRectangle																DeviceRect		 {get;}
		IImGearRectangle																ClipRect			 {get;}

		ImGearFitModes                                  FitMode				 {get; set;}
		IImGearAspectRatio															AspectRatio		 {get;}
            
		bool																	          UseImageResolution {get; set;}
		IImGearAlignment																Alignment			 {get;}
	}
}
