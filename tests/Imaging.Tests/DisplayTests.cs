using System;
using System.Drawing;
using FormatCodecs;
using ImageGear.ART;
using ImageGear.Core;
using ImageGear.Display;
using Xunit;

namespace Imaging.Tests
{
	// Display a page.
	public class DisplayTests
	{
		// A gray page whose pixel (x, y) is 16 * x + 64 * y.
		static ImGearRasterPage GrayPage(int width, int height)
		{
			return Pages.GrayPage(width, height, (x, y) => 16 * x + 64 * y);
		}

		static Bitmap DrawOn(IImGearPageDisplay display, View view)
		{
			Bitmap bitmap = new Bitmap(view.Client.Width, view.Client.Height);
			using (Graphics graphics = Graphics.FromImage(bitmap))
			{
				graphics.Clear(Color.Red);
				((ImGearPageDisplay)display.InternalUseOnly()).Draw(graphics, view);
			}
			return bitmap;
		}

		[Fact]
		public void FittedGrayPageDrawsEachPixelAsABlockAndALutMapsRgbColours()
		{
			IImGearPageDisplay display = new ImGearPageDisplay(GrayPage(4, 4));
			Bitmap bitmap = DrawOn(display, new View(8, 8, true));
			for (int y = 0; y < 8; y++)
				for (int x = 0; x < 8; x++)
				{
					int gray = 16 * (x / 2) + 64 * (y / 2);
					Assert.Equal(Color.FromArgb(gray, gray, gray), bitmap.GetPixel(x, y));
				}

			ImGearRasterPage rgb = new ImGearRasterPage(2, 1, new ImGearColorSpace(ImGearColorSpaceIDs.RGB), new int[] { 8, 8, 8 }, true);
			byte[] pixels = (byte[])((ColorDib)rgb.DIB).m_Pixels;
			pixels[0] = 10; pixels[1] = 20; pixels[2] = 30; pixels[3] = 200; pixels[4] = 100; pixels[5] = 50;
			display.Page = rgb;
			ImGearMultichannelLUT lut = new ImGearMultichannelLUT(3);
			for (int v = 0; v < 256; v++)
			{
				lut[0][v] = 255 - v;
				lut[1][v] = v / 2;
				lut[2][v] = v;
			}
			display.LUT = lut;
			display.Layout.FitMode = ImGearFitModes.ACTUAL_SIZE;
			bitmap = DrawOn(display, new View(4, 4, true));
			Assert.Equal(Color.FromArgb(245, 10, 30), bitmap.GetPixel(0, 0));
			Assert.Equal(Color.FromArgb(55, 50, 50), bitmap.GetPixel(1, 0));
			// Outside the image the surface is left as it was.
			Assert.Equal(Color.FromArgb(255, 0, 0), bitmap.GetPixel(2, 0));
		}

		[Fact]
		public void ContrastSettingsBuildTheLutAndBackgroundFillsBeyondTheImage()
		{
			ImGearPageDisplay display = new ImGearPageDisplay(GrayPage(2, 2));
			bool updated = false;
			display.LUTUpdated += delegate { updated = true; };
			display.UpdateLUT(null, new ContrastSettings { Contrast = 1, Brightness = 0, Gamma = 1 });
			Assert.True(updated);
			Assert.Equal(3, display.LUT.ChannelLUTs.Length);
			Assert.Equal(77, display.LUT[1][77]);
			display.UpdateLUT(null, new ContrastSettings { Contrast = -1, Brightness = 0, Gamma = 1 });
			Assert.Equal(255, display.LUT[0][0]);
			display.Layout.FitMode = ImGearFitModes.ACTUAL_SIZE;
			display.Background.Mode = ImGearBackgroundModes.BEYOND_IMAGE;
			display.Background.Color.Red = 0;
			display.Background.Color.Green = 0;
			display.Background.Color.Blue = 255;
			Bitmap bitmap = DrawOn(display, new View(3, 3, true));
			// Inverted: pixel (1, 1) = 80 shows as 175.
			Assert.Equal(Color.FromArgb(175, 175, 175), bitmap.GetPixel(1, 1));
			Assert.Equal(Color.FromArgb(0, 0, 255), bitmap.GetPixel(2, 2));
		}

		[Fact]
		public void BilinearBlendsWhenEnlargingAndAveragesWhenShrinking()
		{
			ImGearPageDisplay display = new ImGearPageDisplay(GrayPage(2, 1));
			display.Resampling.Method = ImGearResampleModes.BILINEAR;
			// 2 x 1 at zoom 4: the two pixel centres fall on device columns 1.5 and 5.5; the ends
			// keep the edge values and the middle blends.
			Bitmap bitmap = DrawOn(display, new View(8, 4, true));
			Assert.Equal(Color.FromArgb(0, 0, 0), bitmap.GetPixel(0, 0));
			Assert.Equal(Color.FromArgb(16, 16, 16), bitmap.GetPixel(7, 3));
			int middle = bitmap.GetPixel(4, 2).R;
			Assert.InRange(middle, 6, 10);

			// 4 x 4 into 2 x 2: each device pixel is the mean of a 2 x 2 block.
			display.Page = GrayPage(4, 4);
			bitmap = DrawOn(display, new View(2, 2, true));
			Assert.Equal(Color.FromArgb(40, 40, 40), bitmap.GetPixel(0, 0));
			Assert.Equal(Color.FromArgb(72, 72, 72), bitmap.GetPixel(1, 0));
			Assert.Equal(Color.FromArgb(200, 200, 200), bitmap.GetPixel(1, 1));
		}

		[Fact]
		public void SixteenBitGrayWithAlphaIndexesTheLutBySampleValue()
		{
			ColorDib dib = new ColorDib(1, 1, new ImGearColorSpace(ImGearColorSpaceIDs.GyA), new int[] { 16, 16 }, true);
			short[] samples = (short[])dib.m_Pixels;
			samples[0] = unchecked((short)40000);
			samples[1] = -1;
			ImGearLinearLUT lut = new ImGearLinearLUT(16, false, 8, false);
			lut.Slope = 255.0 / 65535;
			byte[] bgr = new byte[3];
			PixelProcessing.PixelProcessor.Create(dib, null, lut, null, null, null, null).ProcessPixels(bgr, 0, 0, 0);
			Assert.Equal(156, bgr[0]);
			// A signed image keeps the sign of its samples: -100 sits just below the middle.
			dib.Signed = true;
			samples[0] = -100;
			samples[1] = short.MaxValue;
			lut = new ImGearLinearLUT(16, true, 8, false);
			lut.Slope = 255.0 / 65535;
			lut.Intercept = 127.5;
			PixelProcessing.PixelProcessor.Create(dib, null, lut, null, null, null, null).ProcessPixels(bgr, 0, 0, 0);
			Assert.Equal(127, bgr[0]);
		}

		[Fact]
		public void AnExtraColourChannelIsLaidOverTheRgbColour()
		{
			ImGearRasterPage page = new ImGearRasterPage(2, 1, new ImGearColorSpace(ImGearColorSpaceIDs.RGBEx), new int[] { 8, 8, 8, 8 }, true);
			ImGearPixel red = new ImGearPixel(3, 8);
			red[0] = 255;
			page.DIB.ExtraChannelInfo = new ImGearExtraChannelInfo[] { new ImGearColorChannelInfo(new ImGearColorSpace(ImGearColorSpaceIDs.RGB), red) };
			// The extra sample 0 shows the channel colour in full, 255 leaves the pixel's own.
			byte[] pixels = (byte[])((ColorDib)page.DIB).m_Pixels;
			byte[] samples = { 10, 20, 30, 0, 10, 20, 30, 255 };
			Array.Copy(samples, pixels, samples.Length);
			IImGearPageDisplay display = new ImGearPageDisplay(page);
			display.Layout.FitMode = ImGearFitModes.ACTUAL_SIZE;
			Bitmap bitmap = DrawOn(display, new View(2, 1, true));
			Assert.Equal(Color.FromArgb(255, 0, 0), bitmap.GetPixel(0, 0));
			Assert.Equal(Color.FromArgb(10, 20, 30), bitmap.GetPixel(1, 0));
		}

		[Fact]
		public void TheMarksOfTheAnnotationPageAreDrawnOverTheImage()
		{
			IImGearPageDisplay display = new ImGearPageDisplay(Pages.GrayPage(16, 16, (x, y) => 0));
			ImGearARTPage marks = new ImGearARTPage();
			marks.AddMark(new ImGearARTRectangle(new ImGearRectangle(10, 10, 20, 10), new ImGearRGBQuad(255, 0, 0)), ImGearARTCoordinatesType.IMAGE_COORD);
			display.ARTPage = marks;
			// The 16 by 16 page is shown at twice its size.
			Bitmap bitmap = DrawOn(display, new View(32, 32, true));
			Assert.Equal(Color.FromArgb(255, 0, 0), bitmap.GetPixel(25, 25));
			Assert.Equal(Color.FromArgb(0, 0, 0), bitmap.GetPixel(5, 5));
		}

		sealed class ContrastSettings : IImGearContrastSettings
		{
			public double Contrast { get; set; }
			public double Brightness { get; set; }
			public double Gamma { get; set; }
		}

		[Fact]
		public void ImageAndDevicePointsConvertBothWays()
		{
			ImGearPageDisplay display = new ImGearPageDisplay(GrayPage(4, 4));
			View view = new View(8, 8, true);
			ImGearPoint[] points = { new ImGearPoint(1, 2), new ImGearPoint(3, 3) };
			display.ConvertCoordinates(view, ImGearCoordConvModes.IMAGE_TO_DEVICE, points);
			Assert.Equal(new ImGearPoint(2, 4), points[0]);
			Assert.Equal(new ImGearPoint(6, 6), points[1]);
			display.ConvertCoordinates(view, null, ImGearCoordConvModes.DEVICE_TO_IMAGE, points);
			Assert.Equal(new ImGearPoint(1, 2), points[0]);
			Assert.Equal(new ImGearPoint(3, 3), points[1]);

			// Device pixel 5 lies in the block of image pixel 2.
			ImGearPoint[] device = { new ImGearPoint(5, 5) };
			display.ConvertCoordinates(view, ImGearCoordConvModes.DEVICE_TO_IMAGE, device);
			Assert.Equal(new ImGearPoint(2, 2), device[0]);

			ImGearDoublePoint[] positions = { new ImGearDoublePoint(1.25, 3.5) };
			display.ConvertCoordinates(view, ImGearCoordConvModes.IMAGE_TO_DEVICE, positions);
			Assert.Equal(2.5, positions[0].X, 6);
			Assert.Equal(7.0, positions[0].Y, 6);

			// Turned a right angle clockwise, the first row runs down the right-hand column.
			display.Orientation.Value = ImGearOrientationModes.RIGHT_TOP;
			ImGearPoint[] turned = { new ImGearPoint(1, 0) };
			display.ConvertCoordinates(view, ImGearCoordConvModes.IMAGE_TO_DEVICE, turned);
			Assert.Equal(new ImGearPoint(6, 2), turned[0]);
			display.ConvertCoordinates(view, ImGearCoordConvModes.DEVICE_TO_IMAGE, turned);
			Assert.Equal(new ImGearPoint(1, 0), turned[0]);

			Assert.Throws<ImGearException>(() => display.ConvertCoordinates(view, ImGearCoordConvModes.IMAGE_TO_DEVICE, new int[2]));
		}

		[Fact]
		public void FitModesZoomAlignmentAndScrollFollowTheLayout()
		{
			ImGearPageDisplay display = new ImGearPageDisplay(GrayPage(4, 2));
			View view = new View(16, 16, true);
			ImGearZoomInfo zoom = display.GetZoomInfo(view);
			// Fit to the device keeps the aspect ratio: the width decides.
			Assert.Equal(4.0, zoom.Horizontal.Value);
			Assert.Equal(4.0, zoom.Vertical.Value);
			display.Layout.FitMode = ImGearFitModes.FIT_TO_HEIGHT;
			Assert.Equal(8.0, display.GetZoomInfo(view).Horizontal.Value);
			display.Layout.AspectRatio.Fixed = false;
			display.Layout.FitMode = ImGearFitModes.FIT_TO_DEVICE;
			zoom = display.GetZoomInfo(view);
			Assert.Equal(4.0, zoom.Horizontal.Value);
			Assert.Equal(8.0, zoom.Vertical.Value);
			display.Layout.AspectRatio.Fixed = true;

			// Actual size, centred: the 4 x 2 image sits at (6, 7).
			display.Layout.FitMode = ImGearFitModes.ACTUAL_SIZE;
			display.Layout.Alignment.Horizontal = ImGearAlignmentHModes.CENTER;
			display.Layout.Alignment.Vertical = ImGearAlignmentVModes.CENTER;
			ImGearPoint[] corner = { new ImGearPoint(0, 0) };
			display.ConvertCoordinates(view, ImGearCoordConvModes.IMAGE_TO_DEVICE, corner);
			Assert.Equal(new ImGearPoint(6, 7), corner[0]);

			// A fixed zoom wins over the fit mode; a larger image scrolls, inside its range.
			zoom.Horizontal.Fixed = zoom.Vertical.Fixed = true;
			zoom.Horizontal.Value = zoom.Vertical.Value = 10;
			bool zoomed = false;
			display.PageZoomed += delegate { zoomed = true; };
			display.UpdateZoomFrom(zoom);
			Assert.True(zoomed);
			ImGearScrollInfo bars = display.ScrollTo(view, 100, 3);
			Assert.Equal(39, bars.Horizontal.Max);
			Assert.Equal(16, bars.Horizontal.Page);
			Assert.Equal(24, bars.Horizontal.Pos);
			Assert.Equal(3, bars.Vertical.Pos);
			Assert.Equal(24, view.Bars.Horizontal.Pos);
			corner[0] = new ImGearPoint(3, 1);
			display.ConvertCoordinates(view, ImGearCoordConvModes.IMAGE_TO_DEVICE, corner);
			Assert.Equal(new ImGearPoint(6, 7), corner[0]);

			ImGearPageDisplay copy = (ImGearPageDisplay)display.Clone();
			Assert.Equal(10.0, copy.GetZoomInfo(view).Horizontal.Value);
			Assert.Equal(ImGearAlignmentHModes.CENTER, copy.Layout.Alignment.Horizontal);
		}
	}
}
