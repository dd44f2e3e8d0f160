/*
 * Declares the per-page display state: the LUT and DICOM settings, channels, anti-aliasing,
 * resampling, background, layout, the page and its annotation page, and orientation. The zoom,
 * scroll and coordinate-conversion methods each take an IImGearScrollableView, which supplies the
 * scroll bars and the client rectangle they work against. Events report LUT updates, zooms and
 * scrolls. The TypeConverter attribute links the type to ImGearPageDisplayConverter, and
 * ComVisible(false) hides it from COM.
 */
using System;
using System.ComponentModel;
using ImageGear.Core;

namespace ImageGear.Display
{
	[TypeConverter(typeof(ImGearPageDisplayConverter))]
	[System.Runtime.InteropServices.ComVisible(false)]
	public interface IImGearPageDisplay : ICloneable
	{
		IImGearDICOMDisplaySettings		DICOMDisplaySettings				{get; set;}
		ImGearMultichannelLUT					LUT													{get; set;}
		/// <summary>
		/// UpdateLUT takes both a color LUT and contrast settings in one call, so the two inputs
		/// are supplied together.
		/// </summary>
		void UpdateLUT(ImGearMultichannelLUT colorLUT, IImGearContrastSettings contrastSettings);

		
		ImGearDisplayChannels					Channels										{get;}
		
		
		IImGearAntiAlias							AntiAliasing								{get;}
		IImGearColorAntiAlias					ColorAntiAliasing						{get;}
		
		
		IImGearResample 							Resampling									{get;}

		
		IImGearBackground							Background									{get;}
		
		
		IImGearLayout									Layout											{get;}

		
		ImGearPage 		Page													{get; set;}
		ImGearAnnotationPage 	ARTPage												{get; set;}

		
		IImGearOrientation						Orientation									{get;}

		
		
		
		event EventHandler						LUTUpdated;
		
		object InternalUseOnly();

		void UpdateZoomFrom(ImGearZoomInfo zoomInfo);
		ImGearZoomInfo GetZoomInfo(IImGearScrollableView pageView);
		void ZoomToRectangle(IImGearScrollableView pageView, ImGearRectangle rect);
		event EventHandler						PageZoomed;
		
		ImGearScrollInfo GetScrollInfo(IImGearScrollableView pageView);
		void UpdateScrollFrom(IImGearScrollableView pageView, ImGearScrollInfo scrollInfo);
		/// <summary>
		/// ScrollTo returns an ImGearScrollInfo, while UpdateScrollFrom and HandleScroll return
		/// nothing.
		/// </summary>
		ImGearScrollInfo ScrollTo(IImGearScrollableView pageView, int positionX, int positionY);		
		void HandleScroll(IImGearScrollableView pageView, ImGearScrollBarType scrollBarType, int scrollValue);
		event EventHandler						PageScrolled;

		
		/// <summary>
		/// Both overloads take an untyped Array, so the compiler cannot check the element type. The
		/// mode chooses the direction, image to device or device to image.
		/// </summary>
		void ConvertCoordinates(IImGearScrollableView pageView, System.Drawing.Graphics graphics, ImGearCoordConvModes mode, Array array);
		void ConvertCoordinates(IImGearScrollableView pageView, ImGearCoordConvModes mode, Array array);
	}
}
