using System.Text;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Threading;

using System.Drawing;
using System.Drawing.Imaging;

using ImageGear.Core;
using ImageGear.Evaluation;
using App.Layout;
using Annotations.Marks;
using Drawing.Resources;
using App.Flags;

namespace App.DocumentStorage
{
	/// <summary>
	/// Draws the evaluation watermark over raster pages, bitmap images, elements and marks.
	/// </summary>
	internal sealed class WebWatermarkProvider : ConverterBase
	{
		/// <summary>
		/// Set to Watermark by the constructor; no member shown here assigns it afterwards, and
		/// SetEnabled ignores its argument.
		/// </summary>
		private WatermarkMode mode;
		/// <summary>
		/// These locks serialize only the construction of watermark controls; the layout and
		/// drawing that follow run unlocked.
		/// </summary>
		private object indexedLock = new object();
		private object trueColorLock = new object();

		public WebWatermarkProvider()
		{
			this.mode = WatermarkMode.Watermark;
		}

		public override bool IsReady
		{
			get
			{
				return this.mode == WatermarkMode.Watermark;
			}
		}

		public static void Register()
		{
			ImGearLicense.RegisterLicense(new WebWatermarkProvider());
		}

		public override void SetEnabled(bool raw)
		{
		}

		public override ImGearPage ProcessPage(ImGearPage page)
		{
			// Other modes and non-raster pages come back as the same instance, untouched.
			if (this.mode != WatermarkMode.Watermark)
				return page;
			if (!(page is ImGearRasterPage))
				return page;

			// Drawing goes onto a clone, so the caller's page is not modified and the clone is
			// what is returned.
			ImGearRasterPage result = page.Clone() as ImGearRasterPage;
			ImGearColorSpace colorSpace = page.DIB.ColorSpace;
			// Keeps only the low byte of the color space value, so the I/RGB test ignores any
			// higher bits.
			ImGearColorSpaceIDs colorSpaceId = colorSpace.Value & (ImGearColorSpaceIDs)0xFF;

			Thread thread;
			if (colorSpaceId == ImGearColorSpaceIDs.I || colorSpaceId == ImGearColorSpaceIDs.RGB)
			{
				thread = new Thread(new ParameterizedThreadStart(ThreadMethod));
			}
			else
			{
				thread = new Thread(new ParameterizedThreadStart(ThreadMethodColor));
			}
			// The watermark is a WPF control, which needs an STA thread. Join blocks the caller
			// until drawing finishes, so the returned page is complete.
			thread.SetApartmentState(ApartmentState.STA);
			thread.IsBackground = true;
			thread.Start(result);
			thread.Join();
			return result;
		}

		/// <summary>
		/// A WatermarkBitmap is stamped in place and returned as is. A BitmapSource is wrapped and
		/// the new source is returned. A UIElement comes back inside a new Canvas. Any other type
		/// raises PARAMETER_HAS_INVALID_VALUE.
		/// </summary>
		public override object ProcessObject(object source)
		{
			if (this.mode != WatermarkMode.Watermark)
				return source;

			// A WatermarkBitmap is drawn on in place, while a BitmapSource is first wrapped, and
			// the wrapper's source is returned.
			if (source is WatermarkBitmap)
			{
				ArrangeWatermark(source as WatermarkBitmap);
				return source;
			}
			if (source is BitmapSource)
			{
				WatermarkBitmap bmpSource = new WatermarkBitmap(source as BitmapSource);
				ArrangeWatermark(bmpSource);
				return bmpSource.GetSource();
			}
			if (source is UIElement)
			{
				return AddWatermark(source as UIElement);
			}
			// Reached only for types other than WatermarkBitmap, BitmapSource and UIElement.
			ImGearException.ThrowError(ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE, StringDecoder.DecodeString(454671100));
			return null;
		}

		public override object TransformRegion(object source, ImGearRectangle imRectToDisplay, ImGearOrientationModes eTargetOrient)
		{
			if (this.mode != WatermarkMode.Watermark)
				return source;

			if (source is BitmapSource)
			{
				WatermarkBitmap bmpSource = new WatermarkBitmap(source as BitmapSource);
				ArrangeWatermark(bmpSource, imRectToDisplay, eTargetOrient);
				return bmpSource.GetSource();
			}
			if (source is MarkSource)
			{
				// RenderContext bundles the mark, bounds and orientation because a
				// ParameterizedThreadStart takes a single object.
				RenderContext context = new RenderContext(source as MarkSource, imRectToDisplay, eTargetOrient);
				Thread thread = new Thread(new ParameterizedThreadStart(ThreadMethodMark));
				thread.SetApartmentState(ApartmentState.STA);
				thread.IsBackground = true;
				thread.Start(context);
				thread.Join();
				return source;
			}
			ImGearException.ThrowError(ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE, StringDecoder2.GetString(454671103));
			return null;
		}

		private void ThreadMethod(object threadParam)
		{
			if (threadParam is ImGearRasterPage)
				WriteObjWaterMark(threadParam as ImGearRasterPage);
		}

		/// <summary>
		/// Fits the watermark design size into the page's pixel size at the origin, renders it into
		/// a bitmap of the fitted size at (0,0), and converts that to a raster page. That page is
		/// then copied onto pg at the layout offset, passing the watermark's transparent and bright
		/// colors.
		/// </summary>
		private void WriteObjWaterMark(ImGearRasterPage pg)
		{
			IndexedWatermark wmIndexed;
			lock (indexedLock)
			{
				wmIndexed = new IndexedWatermark();
			}
			OrientationTransform wmIndexedLayout = new OrientationTransform(wmIndexed.DesignWidth,
				wmIndexed.DesignHeight,
				0,
				0,
				pg.DIB.Width,
				pg.DIB.Height,
				ImGearOrientationModes.TOP_LEFT);
			System.Windows.Size sizeIndexed = wmIndexedLayout.GetImageSize();

			// Both dimensions come from the same fitted size and are truncated to int.
			WatermarkBitmap wmRenderIndexed = new WatermarkBitmap((int)sizeIndexed.Width, (int)wmIndexedLayout.GetImageSize().Height);
			ArrangeWatermark(wmRenderIndexed, wmIndexed, wmIndexedLayout, new ImGearPoint(0, 0));
			ImGearRasterPage srcWaIndexedPage = wmRenderIndexed.ToRasterPage();
			RasterOps.CopyMaskedRaster(pg, srcWaIndexedPage,
				wmIndexed.TransparentColor,
				wmIndexed.BrightColor,
				wmIndexedLayout.GetOffset());
		}

		private void ThreadMethodColor(object threadParam)
		{
			if (threadParam is ImGearRasterPage)
				WriteObjWaterMarkColor(threadParam as ImGearRasterPage);
		}

		private void WriteObjWaterMarkColor(ImGearRasterPage pg)
		{
			TrueColorWatermark wmTrueColor;
			lock (trueColorLock)
			{
				wmTrueColor = new TrueColorWatermark();
			}
			OrientationTransform wmTrueColorLayout = new OrientationTransform(wmTrueColor.DesignWidth,
				wmTrueColor.DesignHeight,
				0,
				0,
				pg.DIB.Width,
				pg.DIB.Height,
				ImGearOrientationModes.TOP_LEFT);
			System.Windows.Size sizeTrueColor = wmTrueColorLayout.GetImageSize();

			WatermarkBitmap wmRenderTrueColor = new WatermarkBitmap((int)sizeTrueColor.Width, (int)wmTrueColorLayout.GetImageSize().Height);
			ArrangeWatermark(wmRenderTrueColor, wmTrueColor, wmTrueColorLayout, new ImGearPoint(0, 0));
			ImGearRasterPage srcWaTrueColorPage = wmRenderTrueColor.ToRasterPage();
			// The true-color path passes only the transparent color, while the indexed path also
			// passes the bright color.
			RasterOps.CopyRaster(pg, srcWaTrueColorPage, wmTrueColor.TransparentColor,
				wmTrueColorLayout.GetOffset());
		}

		private void ArrangeWatermark(WatermarkBitmap bmpSource)
		{
			// Uses the whole bitmap as the display area with no rotation.
			ImGearRectangle imRect = new ImGearRectangle(0, 0, bmpSource.GetSource().PixelWidth, bmpSource.GetSource().PixelHeight);
			ArrangeWatermark(bmpSource, imRect, ImGearOrientationModes.TOP_LEFT);
		}

		/// <summary>
		/// The watermark is added after the element, so the Canvas draws it on top. Only a
		/// Rectangle element gets the watermark scaled and offset to its size; any other element
		/// keeps the watermark at its own layout size.
		/// </summary>
		private UIElement AddWatermark(UIElement element)
		{
			TrueColorWatermark wmTrueColor;
			lock (trueColorLock)
			{
				wmTrueColor = new TrueColorWatermark();
			}
			Canvas canvas = new Canvas();
			canvas.Children.Add(element);
			canvas.Children.Add(wmTrueColor);
			if (element is System.Windows.Shapes.Rectangle)
			{
				System.Windows.Shapes.Rectangle rectElement = element as System.Windows.Shapes.Rectangle;
				OrientationTransform wmLayout = new OrientationTransform(wmTrueColor.DesignWidth,
					wmTrueColor.DesignHeight, 0, 0, (int)rectElement.Width, (int)rectElement.Height,
					ImGearOrientationModes.TOP_LEFT);
				ScaleTransform scale = new ScaleTransform();
				// Scale is added before translate, so the watermark is resized first and then
				// moved by the layout offset.
				scale.ScaleX = wmLayout.GetScale();
				scale.ScaleY = wmLayout.GetScale();
				TranslateTransform translate = new TranslateTransform();
				translate.X = (double)wmLayout.GetOffset().X;
				translate.Y = (double)wmLayout.GetOffset().Y;
				TransformGroup group = new TransformGroup();
				group.Children.Add(scale);
				group.Children.Add(translate);
				wmTrueColor.RenderTransform = group;
				wmTrueColor.Measure(wmLayout.GetImageSize());
				wmTrueColor.Arrange(new Rect(0d, 0d, wmLayout.GetImageSize().Width, wmLayout.GetImageSize().Height));
				wmTrueColor.UpdateLayout();
			}
			return canvas;
		}

		private void ThreadMethodMark(object threadParam)
		{
			if (threadParam is RenderContext)
			{
				RenderContext context = threadParam as RenderContext;
				DrawWatermark(context.Mark(), context.Bounds(), context.Orientation());
			}
		}

		private void DrawWatermark(MarkSource mark, ImGearRectangle imRectToDisplay, ImGearOrientationModes eTargetOrient)
		{
			// The bitmap is sized to the region at the origin; the region's Left and Top are used
			// only when drawing into the mark.
			ImGearRectangle imRect = new ImGearRectangle(0, 0, imRectToDisplay.Width, imRectToDisplay.Height);
			WatermarkBitmap bmpSource = new WatermarkBitmap(imRectToDisplay.Width, imRectToDisplay.Height);
			ArrangeWatermark(bmpSource, imRect, eTargetOrient);
			// Converts pixels per meter to dots per inch (39.37 inches per meter), truncating. For
			// example, ppmX 3800 gives (3799.5)/39.37 = 96.5, stored as 96.
			int dpiX = (int)((mark.ppmX - 0.5) / 39.37);
			int dpiY = (int)((mark.ppmY - 0.5) / 39.37);
			int width = (int)bmpSource.GetSource().Width;
			int height = (int)bmpSource.GetSource().Height;
			// Sized at 4 bytes per pixel with a stride of width*4, matching the Format32bppRgb
			// bitmap the bytes are copied into.
			byte[] pixels = new byte[width * 4 * height];
			bmpSource.GetSource().CopyPixels(pixels, width * 4, 0);
			using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppRgb))
			{
				BitmapData bitmapData = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
				Marshal.Copy(pixels, 0, bitmapData.Scan0, pixels.Length);
				bitmap.UnlockBits(bitmapData);
				// Black pixels become transparent, so only the watermark drawing shows on the
				// mark.
				bitmap.MakeTransparent(System.Drawing.Color.Black);
				bitmap.SetResolution((float)dpiX, (float)dpiY);
				mark.DrawImage(bitmap, imRectToDisplay.Left, imRectToDisplay.Top);
			}
		}

		private void ArrangeWatermark(WatermarkBitmap bmpSource, ImGearRectangle imRectToDisplay,
			ImGearOrientationModes eTargetOrient)
		{
			TrueColorWatermark wmTrueColor;
			lock (trueColorLock)
			{
				wmTrueColor = new TrueColorWatermark();
			}

			BitmapSource source = bmpSource.GetSource();
			if (source != null)
			{
				//if the client rectangle is bigger than the image then
				//align to the top left corner.
				if (imRectToDisplay.Width >= bmpSource.GetSource().PixelWidth &&
					imRectToDisplay.Height >= bmpSource.GetSource().PixelHeight)
				{
					// Moves the rectangle to the origin and keeps its size. For example, Left 10,
					// Top 20, Right 110, Bottom 220 becomes 0, 0, 100, 200.
					imRectToDisplay.Right -= imRectToDisplay.Left;
					imRectToDisplay.Bottom -= imRectToDisplay.Top;
					imRectToDisplay.Left = imRectToDisplay.Top = 0;
				}
				// Fits the watermark design size into the display rectangle with the requested
				// orientation.
				OrientationTransform wmTrueColorLayout = new OrientationTransform(wmTrueColor.DesignWidth,
					wmTrueColor.DesignHeight, imRectToDisplay.Left, imRectToDisplay.Top,
					imRectToDisplay.Width, imRectToDisplay.Height, eTargetOrient);
				ArrangeWatermark(bmpSource, wmTrueColor, wmTrueColorLayout);
			}
		}

		private void ArrangeWatermark(WatermarkBitmap bmpSource, UIElement wmControl,
			OrientationTransform wmLayout)
		{
			// Places the watermark at the layout's own offset. WriteObjWaterMark instead passes
			// (0,0), because there the offset is applied later by the raster copy.
			ArrangeWatermark(bmpSource, wmControl, wmLayout, wmLayout.GetOffset());
		}

		private void ArrangeWatermark(WatermarkBitmap bmpSource, UIElement wmControl,
			OrientationTransform wmLayout, ImGearPoint objPoint)
		{
			// The brush paints the watermark control as a visual. The rectangle is given the
			// layout's size and transform, arranged at objPoint, and then handed to PrependChild.
			VisualBrush brush = new VisualBrush(wmControl);
			Rect rect = new Rect(objPoint.X, objPoint.Y, wmLayout.GetImageSize().Width, wmLayout.GetImageSize().Height);
			System.Windows.Shapes.Rectangle rectElement = new System.Windows.Shapes.Rectangle();
			rectElement.Stretch = Stretch.Fill;
			rectElement.Width = wmLayout.GetImageSize().Width;
			rectElement.Height = wmLayout.GetImageSize().Height;
			rectElement.Fill = brush;
			rectElement.RenderTransform = wmLayout.GetTransform();
			rectElement.Measure(wmLayout.GetImageSize());
			rectElement.Arrange(rect);
			rectElement.UpdateLayout();
			bmpSource.PrependChild(rectElement, null);
		}
	}
}//namespace
