using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using ImageGear.Core;
using FormatCodecs;
using ImageScaling;

namespace ImageGear.Display
{
	/// <summary>
	/// Shows one page in a view: the layout fits, zooms and aligns the image area into the device
	/// area, the view scrolls it, the orientation turns it, the LUT maps its colours, and Draw
	/// resamples it to an 8-bit gray or 24-bit RGB bitmap drawn on a Graphics. Image coordinates
	/// are pixels of the page; device coordinates are pixels of the view's client area.
	/// </summary>
	public class ImGearPageDisplay : IImGearPageDisplay
	{
		private ImGearPage page;
		private ImGearAnnotationPage artPage;
		private ImGearMultichannelLUT lut;
		private IImGearDICOMDisplaySettings dicomSettings;
		private ImGearDisplayChannels channels = new ImGearDisplayChannels();
		private DisplayAntiAlias antiAliasing = new DisplayAntiAlias();
		private DisplayColorAntiAlias colorAntiAliasing = new DisplayColorAntiAlias();
		private DisplayResample resampling = new DisplayResample();
		private DisplayBackground background = new DisplayBackground();
		private DisplayLayout layout = new DisplayLayout();
		private ImGearOrientation orientation = new ImGearOrientation(ImGearOrientationModes.TOP_LEFT);
		// Zoom set by UpdateZoomFrom or ZoomToRectangle; an axis that is not Fixed follows the fit mode.
		private ImGearZoomInfo zoom;
		// Scroll position in device pixels: how far the image is moved left and up.
		private int scrollX;
		private int scrollY;

		public event EventHandler LUTUpdated;
		public event EventHandler PageZoomed;
		public event EventHandler PageScrolled;

		/// <summary>
		/// A display with no page.
		/// </summary>
		public ImGearPageDisplay()
		{
			zoom.Horizontal.Value = 1.0;
			zoom.Vertical.Value = 1.0;
		}

		/// <summary>
		/// A display of the given page.
		/// </summary>
		public ImGearPageDisplay(ImGearPage page)
			: this()
		{
			this.page = page;
		}

		public IImGearDICOMDisplaySettings DICOMDisplaySettings
		{
			get { return dicomSettings; }
			set { dicomSettings = value; }
		}

		/// <summary>
		/// The table each colour channel passes through when drawn; null draws the colours as
		/// they are. One table serves every channel; with three or more the first three serve
		/// red, green and blue.
		/// </summary>
		public ImGearMultichannelLUT LUT
		{
			get { return lut; }
			set
			{
				lut = value;
				if (LUTUpdated != null)
					LUTUpdated(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Sets LUT to the contrast settings followed by colorLUT: each value v of 0..255 becomes
		/// ((v / 255 - 0.5) * Contrast + 0.5 + Brightness) raised to Gamma, times 255, then
		/// passes through the channel's table of colorLUT. Contrast 1, Brightness 0 and Gamma 1
		/// change nothing; a null colorLUT gives three channels, a null contrastSettings no change.
		/// </summary>
		public void UpdateLUT(ImGearMultichannelLUT colorLUT, IImGearContrastSettings contrastSettings)
		{
			int channelCount = colorLUT == null ? 3 : colorLUT.ChannelLUTs.Length;
			ImGearMultichannelLUT result = new ImGearMultichannelLUT(channelCount, 8, 8);
			for (int channel = 0; channel < channelCount; channel++)
			{
				ImGearLUT table = result[channel];
				for (int v = 0; v < 256; v++)
				{
					double x = v / 255.0;
					if (contrastSettings != null)
					{
						x = (x - 0.5) * contrastSettings.Contrast + 0.5 + contrastSettings.Brightness;
						x = Math.Max(0.0, Math.Min(1.0, x));
						if (contrastSettings.Gamma > 0)
							x = Math.Pow(x, contrastSettings.Gamma);
					}
					int value = (int)Math.Round(x * 255.0);
					if (colorLUT != null)
						value = colorLUT[channel][value];
					table[v] = Math.Max(0, Math.Min(255, value));
				}
			}
			LUT = result;
		}

		public ImGearDisplayChannels Channels
		{
			get { return channels; }
		}

		public IImGearAntiAlias AntiAliasing
		{
			get { return antiAliasing; }
		}

		public IImGearColorAntiAlias ColorAntiAliasing
		{
			get { return colorAntiAliasing; }
		}

		public IImGearResample Resampling
		{
			get { return resampling; }
		}

		public IImGearBackground Background
		{
			get { return background; }
		}

		public IImGearLayout Layout
		{
			get { return layout; }
		}

		public ImGearPage Page
		{
			get { return page; }
			set { page = value; }
		}

		public ImGearAnnotationPage ARTPage
		{
			get { return artPage; }
			set { artPage = value; }
		}

		/// <summary>
		/// How the image is turned and mirrored on the device, on top of the page's own
		/// orientation.
		/// </summary>
		public IImGearOrientation Orientation
		{
			get { return orientation; }
		}

		public object InternalUseOnly()
		{
			return this;
		}

		/// <summary>
		/// A display of the same page and annotations with its own copy of every setting.
		/// </summary>
		public object Clone()
		{
			ImGearPageDisplay copy = new ImGearPageDisplay(page);
			copy.artPage = artPage;
			copy.lut = lut;
			copy.dicomSettings = dicomSettings == null ? null : dicomSettings.Clone();
			copy.antiAliasing.CopyFrom(antiAliasing);
			copy.colorAntiAliasing.CopyFrom(colorAntiAliasing);
			copy.resampling.CopyFrom(resampling);
			copy.background.CopyFrom(background);
			copy.layout.CopyFrom(layout);
			copy.orientation.Value = orientation.Value;
			copy.zoom = zoom;
			copy.scrollX = scrollX;
			copy.scrollY = scrollY;
			return copy;
		}

		#region Zoom

		/// <summary>
		/// Takes the zoom of each axis from zoomInfo; an axis marked Fixed keeps that value, the
		/// other follows the fit mode again.
		/// </summary>
		public void UpdateZoomFrom(ImGearZoomInfo zoomInfo)
		{
			if ((zoomInfo.Horizontal.Fixed && zoomInfo.Horizontal.Value <= 0) || (zoomInfo.Vertical.Fixed && zoomInfo.Vertical.Value <= 0))
				ImGearException.ThrowError(ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE, "zoomInfo");
			zoom = zoomInfo;
			if (PageZoomed != null)
				PageZoomed(this, EventArgs.Empty);
		}

		/// <summary>
		/// The zoom the page is shown at in the view: device pixels per image pixel on each axis,
		/// with the Fixed flags as set.
		/// </summary>
		public ImGearZoomInfo GetZoomInfo(IImGearScrollableView pageView)
		{
			ImGearZoomInfo result = zoom;
			double zoomX, zoomY;
			GetZoom(pageView, out zoomX, out zoomY);
			result.Horizontal.Value = zoomX;
			result.Vertical.Value = zoomY;
			return result;
		}

		/// <summary>
		/// Zooms so that rect, in device coordinates, fills the view (keeping the aspect ratio
		/// when it is fixed) and scrolls its top left corner to the corner of the view.
		/// </summary>
		public void ZoomToRectangle(IImGearScrollableView pageView, ImGearRectangle rect)
		{
			if (rect.IsEmpty())
				ImGearException.ThrowError(ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE, "rect");
			ImGearDoublePoint[] corners = new ImGearDoublePoint[] { new ImGearDoublePoint(rect.Left, rect.Top), new ImGearDoublePoint(rect.Right + 1, rect.Bottom + 1) };
			ConvertCoordinates(pageView, ImGearCoordConvModes.DEVICE_TO_IMAGE, corners);
			ImGearRectangle device = GetDeviceRect(pageView);
			double width = Math.Abs(corners[1].X - corners[0].X);
			double height = Math.Abs(corners[1].Y - corners[0].Y);
			if (SwapsAxes())
			{
				double swap = width;
				width = height;
				height = swap;
			}
			double zoomX = device.Width / Math.Max(width, 1e-9);
			double zoomY = device.Height / Math.Max(height, 1e-9);
			if (layout.AspectRatio.Fixed)
			{
				double ratio = GetAspectRatio();
				zoomX = Math.Min(zoomX, zoomY / ratio);
				zoomY = zoomX * ratio;
			}
			zoom.Horizontal.Fixed = true;
			zoom.Horizontal.Value = zoomX;
			zoom.Vertical.Fixed = true;
			zoom.Vertical.Value = zoomY;
			scrollX = 0;
			scrollY = 0;
			// The image position that was at the rectangle's corner is moved to the view's corner.
			ImGearDoublePoint[] corner = new ImGearDoublePoint[] { new ImGearDoublePoint(corners[0]) };
			ConvertCoordinates(pageView, ImGearCoordConvModes.IMAGE_TO_DEVICE, corner);
			SetScroll(pageView, (int)Math.Round(corner[0].X) - device.Left, (int)Math.Round(corner[0].Y) - device.Top);
			if (PageZoomed != null)
				PageZoomed(this, EventArgs.Empty);
		}

		#endregion

		#region Scroll

		/// <summary>
		/// The scroll range of each bar is 0 to the shown image size less one, in device pixels;
		/// the page is the device size, the position how far the image is scrolled.
		/// </summary>
		public ImGearScrollInfo GetScrollInfo(IImGearScrollableView pageView)
		{
			double width, height;
			GetShownSize(pageView, out width, out height);
			ImGearRectangle device = GetDeviceRect(pageView);
			ImGearScrollInfo info = new ImGearScrollInfo();
			info.Horizontal.Min = 0;
			info.Horizontal.Max = Math.Max(0, (int)Math.Ceiling(width) - 1);
			info.Horizontal.Page = device.Width;
			info.Horizontal.Pos = scrollX;
			info.Horizontal.Mode = ImGearScrollBarModes.SCROLLBAR_AUTO;
			info.Vertical.Min = 0;
			info.Vertical.Max = Math.Max(0, (int)Math.Ceiling(height) - 1);
			info.Vertical.Page = device.Height;
			info.Vertical.Pos = scrollY;
			info.Vertical.Mode = ImGearScrollBarModes.SCROLLBAR_AUTO;
			return info;
		}

		/// <summary>
		/// Scrolls to the positions of scrollInfo.
		/// </summary>
		public void UpdateScrollFrom(IImGearScrollableView pageView, ImGearScrollInfo scrollInfo)
		{
			ScrollTo(pageView, scrollInfo.Horizontal.Pos, scrollInfo.Vertical.Pos);
		}

		/// <summary>
		/// Scrolls the image so that device pixel (positionX, positionY) of the shown image is at
		/// the corner of the device area, kept inside the scroll range, and passes the new bars to
		/// the view.
		/// </summary>
		public ImGearScrollInfo ScrollTo(IImGearScrollableView pageView, int positionX, int positionY)
		{
			SetScroll(pageView, positionX, positionY);
			ImGearScrollInfo info = GetScrollInfo(pageView);
			pageView.SetScrollParams(ImGearScrollBarType.HORIZONTAL, info, true);
			pageView.SetScrollParams(ImGearScrollBarType.VERTICAL, info, true);
			if (PageScrolled != null)
				PageScrolled(this, EventArgs.Empty);
			return info;
		}

		/// <summary>
		/// Moves one bar to scrollValue.
		/// </summary>
		public void HandleScroll(IImGearScrollableView pageView, ImGearScrollBarType scrollBarType, int scrollValue)
		{
			if (scrollBarType == ImGearScrollBarType.HORIZONTAL)
				ScrollTo(pageView, scrollValue, scrollY);
			else
				ScrollTo(pageView, scrollX, scrollValue);
		}

		private void SetScroll(IImGearScrollableView pageView, int positionX, int positionY)
		{
			double width, height;
			GetShownSize(pageView, out width, out height);
			ImGearRectangle device = GetDeviceRect(pageView);
			scrollX = Math.Max(0, Math.Min(positionX, (int)Math.Ceiling(width) - device.Width));
			scrollY = Math.Max(0, Math.Min(positionY, (int)Math.Ceiling(height) - device.Height));
		}

		#endregion

		#region Coordinates

		public void ConvertCoordinates(IImGearScrollableView pageView, ImGearCoordConvModes mode, Array array)
		{
			ConvertCoordinates(pageView, null, mode, array);
		}

		/// <summary>
		/// Converts ImGearPoint or ImGearDoublePoint arrays in place. Integer points are pixels: an
		/// image pixel goes to the first device pixel of its block, a device pixel to the image
		/// pixel under it. Double points are positions, image pixel x covering x to x + 1. The
		/// graphics does not change device coordinates, which are pixels of the view.
		/// </summary>
		public void ConvertCoordinates(IImGearScrollableView pageView, Graphics graphics, ImGearCoordConvModes mode, Array array)
		{
			if (array == null)
				ImGearException.ThrowError(ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE, "array");
			Placement place = GetPlacement(pageView);
			if (array is ImGearPoint[])
			{
				ImGearPoint[] points = (ImGearPoint[])array;
				for (int i = 0; i < points.Length; i++)
				{
					if (mode == ImGearCoordConvModes.IMAGE_TO_DEVICE)
					{
						// The pixel's low corner in display order, then scaled down to whole pixels.
						double u, v;
						place.Orient(points[i].X + 0.5, points[i].Y + 0.5, out u, out v);
						u = Math.Floor(u);
						v = Math.Floor(v);
						points[i].X = (int)Math.Floor(place.OriginX + u * place.ZoomX + 1e-9);
						points[i].Y = (int)Math.Floor(place.OriginY + v * place.ZoomY + 1e-9);
					}
					else
					{
						double u = Math.Floor((points[i].X - place.OriginX) / place.ZoomX + 1e-9) + 0.5;
						double v = Math.Floor((points[i].Y - place.OriginY) / place.ZoomY + 1e-9) + 0.5;
						double x, y;
						place.Unorient(u, v, out x, out y);
						points[i].X = (int)Math.Floor(x);
						points[i].Y = (int)Math.Floor(y);
					}
				}
			}
			else if (array is ImGearDoublePoint[])
			{
				ImGearDoublePoint[] points = (ImGearDoublePoint[])array;
				for (int i = 0; i < points.Length; i++)
				{
					double x, y;
					if (mode == ImGearCoordConvModes.IMAGE_TO_DEVICE)
					{
						place.Orient(points[i].X, points[i].Y, out x, out y);
						points[i].X = place.OriginX + x * place.ZoomX;
						points[i].Y = place.OriginY + y * place.ZoomY;
					}
					else
					{
						place.Unorient((points[i].X - place.OriginX) / place.ZoomX, (points[i].Y - place.OriginY) / place.ZoomY, out x, out y);
						points[i].X = x;
						points[i].Y = y;
					}
				}
			}
			else
			{
				ImGearException.ThrowError(ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE, "array");
			}
		}

		/// <summary>
		/// Where the image lands on the device: the image area, its orientation, the zoom of each
		/// axis and the device position of the area's corner (after alignment and scrolling).
		/// </summary>
		private sealed class Placement
		{
			public ImGearRectangle Image;
			public ImGearOrientationModes Mode;
			public double ZoomX;
			public double ZoomY;
			public double OriginX;
			public double OriginY;

			/// <summary>
			/// From a position on the page to the position in the turned image area, in image
			/// pixels from its corner.
			/// </summary>
			public void Orient(double x, double y, out double u, out double v)
			{
				double dx = x - Image.Left;
				double dy = y - Image.Top;
				double w = Image.Width;
				double h = Image.Height;
				switch (Mode)
				{
					case ImGearOrientationModes.TOP_RIGHT: u = w - dx; v = dy; break;
					case ImGearOrientationModes.BOTTOM_RIGHT: u = w - dx; v = h - dy; break;
					case ImGearOrientationModes.BOTTOM_LEFT: u = dx; v = h - dy; break;
					case ImGearOrientationModes.LEFT_TOP: u = dy; v = dx; break;
					case ImGearOrientationModes.RIGHT_TOP: u = h - dy; v = dx; break;
					case ImGearOrientationModes.RIGHT_BOTTOM: u = h - dy; v = w - dx; break;
					case ImGearOrientationModes.LEFT_BOTTOM: u = dy; v = w - dx; break;
					default: u = dx; v = dy; break;
				}
			}

			/// <summary>
			/// The inverse of Orient.
			/// </summary>
			public void Unorient(double u, double v, out double x, out double y)
			{
				double w = Image.Width;
				double h = Image.Height;
				double dx, dy;
				switch (Mode)
				{
					case ImGearOrientationModes.TOP_RIGHT: dx = w - u; dy = v; break;
					case ImGearOrientationModes.BOTTOM_RIGHT: dx = w - u; dy = h - v; break;
					case ImGearOrientationModes.BOTTOM_LEFT: dx = u; dy = h - v; break;
					case ImGearOrientationModes.LEFT_TOP: dx = v; dy = u; break;
					case ImGearOrientationModes.RIGHT_TOP: dx = v; dy = h - u; break;
					case ImGearOrientationModes.RIGHT_BOTTOM: dx = w - v; dy = h - u; break;
					case ImGearOrientationModes.LEFT_BOTTOM: dx = w - v; dy = u; break;
					default: dx = u; dy = v; break;
				}
				x = dx + Image.Left;
				y = dy + Image.Top;
			}
		}

		/// <summary>
		/// The page orientation followed by the display's.
		/// </summary>
		private ImGearOrientationModes GetOrientationMode()
		{
			ImGearOrientation result = new ImGearOrientation(ImGearOrientationModes.TOP_LEFT);
			if (page != null && page.Orientation != null)
				result = ImGearOrientation.Combine(result, page.Orientation);
			return ImGearOrientation.Combine(result, orientation).Value;
		}

		private bool SwapsAxes()
		{
			return GetOrientationMode() >= ImGearOrientationModes.LEFT_TOP;
		}

		/// <summary>
		/// The image area shown: Layout.ImageRect, or the whole page when that is empty.
		/// </summary>
		private ImGearRectangle GetImageRect()
		{
			if (!layout.ImageRect.IsEmpty())
				return new ImGearRectangle(layout.ImageRect);
			if (page == null || page.DIB == null)
				return new ImGearRectangle(0, 0, 1, 1);
			return new ImGearRectangle(0, 0, page.DIB.Width, page.DIB.Height);
		}

		/// <summary>
		/// The device area: Layout.DeviceRect, or the client area of the view when that is empty.
		/// </summary>
		private ImGearRectangle GetDeviceRect(IImGearScrollableView pageView)
		{
			if (!layout.DeviceRect.IsEmpty())
				return new ImGearRectangle(layout.DeviceRect);
			if (pageView == null)
				ImGearException.ThrowError(ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE, "pageView");
			return pageView.ClientRectangle;
		}

		/// <summary>
		/// Vertical zoom over horizontal zoom: the layout's aspect ratio, times the horizontal over
		/// the vertical resolution of the image when the layout uses it.
		/// </summary>
		private double GetAspectRatio()
		{
			double ratio = layout.AspectRatio.Value > 0 ? layout.AspectRatio.Value : 1.0;
			if (layout.UseImageResolution && page != null && page.DIB != null)
			{
				ImGearResolution resolution = page.DIB.ImageResolution;
				if (resolution.XNumerator > 0 && resolution.XDenominator > 0 && resolution.YNumerator > 0 && resolution.YDenominator > 0)
				{
					double dpiX = (double)resolution.XNumerator / resolution.XDenominator;
					double dpiY = (double)resolution.YNumerator / resolution.YDenominator;
					ratio *= dpiX / dpiY;
				}
			}
			return ratio;
		}

		/// <summary>
		/// The zoom of each axis: a Fixed zoom as set, otherwise by the fit mode. FIT_TO_DEVICE
		/// fits both sides into the device (the smaller of the two zooms when the aspect ratio is
		/// fixed), FIT_TO_WIDTH the width and FIT_TO_HEIGHT the height, the other axis following by
		/// the aspect ratio; ACTUAL_SIZE shows one device pixel per image pixel.
		/// </summary>
		private void GetZoom(IImGearScrollableView pageView, out double zoomX, out double zoomY)
		{
			ImGearRectangle image = GetImageRect();
			ImGearRectangle device = GetDeviceRect(pageView);
			double width = image.Width;
			double height = image.Height;
			if (SwapsAxes())
			{
				width = image.Height;
				height = image.Width;
			}
			double ratio = GetAspectRatio();
			switch (layout.FitMode)
			{
				case ImGearFitModes.FIT_TO_WIDTH:
					zoomX = device.Width / width;
					zoomY = zoomX * ratio;
					break;
				case ImGearFitModes.FIT_TO_HEIGHT:
					zoomY = device.Height / height;
					zoomX = zoomY / ratio;
					break;
				case ImGearFitModes.ACTUAL_SIZE:
					zoomX = 1.0;
					zoomY = ratio;
					break;
				default:
					zoomX = device.Width / width;
					zoomY = device.Height / height;
					if (layout.AspectRatio.Fixed)
					{
						zoomX = Math.Min(zoomX, zoomY / ratio);
						zoomY = zoomX * ratio;
					}
					break;
			}
			if (zoom.Horizontal.Fixed)
				zoomX = zoom.Horizontal.Value;
			if (zoom.Vertical.Fixed)
				zoomY = zoom.Vertical.Value;
		}

		/// <summary>
		/// The size of the shown image in device pixels.
		/// </summary>
		private void GetShownSize(IImGearScrollableView pageView, out double width, out double height)
		{
			double zoomX, zoomY;
			GetZoom(pageView, out zoomX, out zoomY);
			ImGearRectangle image = GetImageRect();
			width = (SwapsAxes() ? image.Height : image.Width) * zoomX;
			height = (SwapsAxes() ? image.Width : image.Height) * zoomY;
		}

		private Placement GetPlacement(IImGearScrollableView pageView)
		{
			Placement place = new Placement();
			place.Image = GetImageRect();
			place.Mode = GetOrientationMode();
			GetZoom(pageView, out place.ZoomX, out place.ZoomY);
			ImGearRectangle device = GetDeviceRect(pageView);
			double width, height;
			GetShownSize(pageView, out width, out height);
			// An image smaller than the device is aligned in it; a larger one starts at the
			// device corner and scrolls.
			double offsetX = 0;
			double offsetY = 0;
			if (width < device.Width)
			{
				if (layout.Alignment.Horizontal == ImGearAlignmentHModes.CENTER)
					offsetX = Math.Floor((device.Width - width) / 2);
				else if (layout.Alignment.Horizontal == ImGearAlignmentHModes.RIGHT)
					offsetX = device.Width - width;
			}
			if (height < device.Height)
			{
				if (layout.Alignment.Vertical == ImGearAlignmentVModes.CENTER)
					offsetY = Math.Floor((device.Height - height) / 2);
				else if (layout.Alignment.Vertical == ImGearAlignmentVModes.BOTTOM)
					offsetY = device.Height - height;
			}
			place.OriginX = device.Left + offsetX - scrollX;
			place.OriginY = device.Top + offsetY - scrollY;
			return place;
		}

		#endregion

		#region Drawing

		/// <summary>
		/// Draws the page in the device area of the view on graphics: the background where its
		/// mode asks for it, then the visible part of the image, inside Layout.ClipRect when that
		/// is set. Each device pixel shows the image pixel under its centre (Resampling NONE) or
		/// the blend of the four nearest (BILINEAR), through the LUT, and the marks of ARTPage over it.
		/// </summary>
		public void Draw(Graphics graphics, IImGearScrollableView pageView)
		{
			if (graphics == null)
				ImGearException.ThrowError(ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE, "graphics");
			ImGearRectangle device = GetDeviceRect(pageView);
			ImGearRectangle visible = new ImGearRectangle(device);
			if (!layout.ClipRect.IsEmpty() && !visible.Intersect(layout.ClipRect))
				return;
			Placement place = GetPlacement(pageView);
			double width, height;
			GetShownSize(pageView, out width, out height);
			ImGearRectangle shown = new ImGearRectangle((int)Math.Floor(place.OriginX), (int)Math.Floor(place.OriginY), (int)Math.Ceiling(width), (int)Math.Ceiling(height));
			Rectangle visibleArea = new Rectangle(visible.Left, visible.Top, visible.Width, visible.Height);
			Rectangle imageArea = new Rectangle(shown.Left, shown.Top, shown.Width, shown.Height);
			bool hasImage = page != null && page.DIB != null && shown.IsWellFormed();
			if (background.Mode != ImGearBackgroundModes.NONE)
			{
				using (Region region = new Region(visibleArea))
				using (SolidBrush brush = new SolidBrush(Color.FromArgb(background.Color.Red, background.Color.Green, background.Color.Blue)))
				{
					if (background.Mode == ImGearBackgroundModes.BEYOND_IMAGE && hasImage)
						region.Exclude(imageArea);
					graphics.FillRegion(brush, region);
				}
			}
			if (!hasImage || !visible.Intersect(shown))
				return;
			using (Bitmap bitmap = Render(place, visible))
			{
				InterpolationMode interpolation = graphics.InterpolationMode;
				PixelOffsetMode pixelOffset = graphics.PixelOffsetMode;
				graphics.InterpolationMode = InterpolationMode.NearestNeighbor;
				graphics.PixelOffsetMode = PixelOffsetMode.Half;
				graphics.DrawImage(bitmap, new Rectangle(visible.Left, visible.Top, visible.Width, visible.Height), 0, 0, visible.Width, visible.Height, GraphicsUnit.Pixel);
				graphics.InterpolationMode = interpolation;
				graphics.PixelOffsetMode = pixelOffset;
			}
			if (artPage != null)
				artPage.DrawMarks(pageView, this, new PageCoordinates.IGGraphics(graphics, pageView), 0, 0, false, null, 0);
		}

		/// <summary>
		/// The device pixels of area as an 8-bit gray or 24-bit RGB bitmap.
		/// </summary>
		private Bitmap Render(Placement place, ImGearRectangle area)
		{
			ImGearDIB dib = page.DIB;
			// Enlarging with blending, upright and with at most one table, goes through the
			// resample renderer.
			if (resampling.Method == ImGearResampleModes.BILINEAR && place.Mode == ImGearOrientationModes.TOP_LEFT && place.ZoomX > 1 && place.ZoomY > 1 && (lut == null || lut.ChannelLUTs.Length < 3))
				return RenderResampled(place, area);
			// Shrinking with blending averages the covered area.
			if (resampling.Method == ImGearResampleModes.BILINEAR && place.Mode == ImGearOrientationModes.TOP_LEFT && place.ZoomX < 1 && place.ZoomY < 1 && dib is ColorDib && (lut == null || lut.ChannelLUTs.Length < 3))
				return RenderAveraged(place, area);
			DisplayRaster raster = new DisplayRaster(dib, lut, dicomSettings == null ? null : dicomSettings.DisplaySummaryLUT, null, background.Color, channels);
			int bytesPerPixel = raster.BytesPerPixel;
			App.Contrast.ChannelBuffer buffer = new App.Contrast.ChannelBuffer(area.Width, area.Height, bytesPerPixel * 8, null, 0, 0);
			bool bilinear = resampling.Method == ImGearResampleModes.BILINEAR;
			byte[] pixel = new byte[3];
			byte[] other = new byte[3];
			for (int row = 0; row < area.Height; row++)
			{
				buffer.SeekRow(row);
				for (int column = 0; column < area.Width; column++)
				{
					// The centre of the device pixel, back in the image.
					double x, y;
					place.Unorient((area.Left + column + 0.5 - place.OriginX) / place.ZoomX, (area.Top + row + 0.5 - place.OriginY) / place.ZoomY, out x, out y);
					if (bilinear)
						raster.Blend(x - 0.5, y - 0.5, place.Image, pixel, other);
					else
						raster.Get(Clamp((int)Math.Floor(x), place.Image.Left, place.Image.Right), Clamp((int)Math.Floor(y), place.Image.Top, place.Image.Bottom), pixel);
					// Bitmap rows hold blue, green, red.
					for (int k = 0; k < bytesPerPixel; k++)
						buffer.Content[buffer.Carriage++] = pixel[k];
				}
			}
			return buffer.ToBitmap();
		}

		/// <summary>
		/// The device pixels of area, blended by ResampleRenderer from the image area scaled to
		/// the shown size.
		/// </summary>
		private Bitmap RenderResampled(Placement place, ImGearRectangle area)
		{
			ImGearDIB dib = page.DIB;
			ImGearRectangle target = new ImGearRectangle(0, 0, (int)Math.Ceiling(place.Image.Width * place.ZoomX), (int)Math.Ceiling(place.Image.Height * place.ZoomY));
			ImGearRectangle clip = new ImGearRectangle(area.Left - (int)Math.Floor(place.OriginX), area.Top - (int)Math.Floor(place.OriginY), area.Width, area.Height);
			ImGearLUT table = lut != null && lut.ChannelLUTs.Length > 0 ? lut[0] : (dicomSettings == null ? null : dicomSettings.DisplaySummaryLUT);
			ImageResampling.ResampleRenderer renderer = new ImageResampling.ResampleRenderer();
			renderer.Resample(dib, background.Color, table, null, false, channels, place.Image, target, clip, new ColorConversion.DibCacheFactory.CacheSource());
			int bytesPerPixel = ImageResampling.ResampleRenderer.GetPixelBitDepth(dib) / 8;
			App.Contrast.ChannelBuffer buffer = new App.Contrast.ChannelBuffer(area.Width, area.Height, bytesPerPixel * 8, null, 0, 0);
			byte[] line = new byte[area.Width * bytesPerPixel + 4];
			for (int row = 0; row < area.Height; row++)
			{
				renderer.ResampleRows(new ImGearArrayRef(line), 0, row);
				buffer.SeekRow(row);
				Array.Copy(line, 0, buffer.Content, buffer.Carriage, area.Width * bytesPerPixel);
			}
			return buffer.ToBitmap();
		}

		/// <summary>
		/// The device pixels of area, each the average of the image pixels it covers, by
		/// AreaResampler.
		/// </summary>
		private Bitmap RenderAveraged(Placement place, ImGearRectangle area)
		{
			ImGearDIB dib = page.DIB;
			ImGearRectangle target = new ImGearRectangle(0, 0, (int)Math.Ceiling(place.Image.Width * place.ZoomX), (int)Math.Ceiling(place.Image.Height * place.ZoomY));
			ImGearRectangle clip = new ImGearRectangle(area.Left - (int)Math.Floor(place.OriginX), area.Top - (int)Math.Floor(place.OriginY), area.Width, area.Height);
			ImGearLUT table = lut != null && lut.ChannelLUTs.Length > 0 ? lut[0] : (dicomSettings == null ? null : dicomSettings.DisplaySummaryLUT);
			App.Imaging.Resampling.AreaResampler resampler = new App.Imaging.Resampling.AreaResampler(dib, place.Image, target, clip, 100, table, null);
			int bytesPerPixel = resampler.GetReader().m_bIsGray ? 1 : 3;
			App.Contrast.ChannelBuffer buffer = new App.Contrast.ChannelBuffer(area.Width, area.Height, bytesPerPixel * 8, null, 0, 0);
			byte[] line = new byte[area.Width * bytesPerPixel];
			for (int row = 0; row < area.Height; row++)
			{
				resampler.ResampleRows(new ImGearArrayRef(line), 0, row);
				buffer.SeekRow(row);
				// Bitmap rows hold blue, green, red.
				for (int i = 0; i < line.Length; i++)
					buffer.Content[buffer.Carriage + i] = bytesPerPixel == 1 ? line[i] : line[i - i % 3 + 2 - i % 3];
			}
			return buffer.ToBitmap();
		}

		private static int Clamp(int value, int low, int high)
		{
			return Math.Max(low, Math.Min(high, value));
		}

		#endregion
	}
}
