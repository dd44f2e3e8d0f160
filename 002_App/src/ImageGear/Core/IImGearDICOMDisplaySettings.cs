/*
 * Declares DICOM display settings that raise property-change notifications and hold a summary LUT
 * built from a DIB. An event reports when that LUT is updated, and Clone returns the same
 * interface type.
 */
using System;

namespace ImageGear.Core
{
	public interface IImGearDICOMDisplaySettings : System.ComponentModel.INotifyPropertyChanged
	{
		event EventHandler DisplaySummaryLUTUpdated;
		
		ImGearLUT DisplaySummaryLUT												{get;}
		void UpdateDisplaySummaryLUT(ImGearDIB dib);
		ImGearLUT BuildSummaryLUT(ImGearDIB dib);

		
		bool Inverted																			{get; set;}

		
		IImGearDICOMDisplaySettings Clone();
	}
}
