using System;
using App.Contrast;
using App.Imaging;
using App.Imaging.Accumulation;
using BinaryFilters;
using DisplayRendering;
using FormatCapabilities;
using FormatCodecs;
using ImageDataDescriptors;
using ImageGear.Core;
using ImageGear.Formats;
using ImageGear.Processing;
using ImageScaling;
using Xunit;

namespace Imaging.Tests
{
	static class Pages
	{
		// An 8-bit gray page whose pixel (x, y) is value(x, y).
		public static ImGearRasterPage GrayPage(int width, int height, Func<int, int, int> value)
		{
			ImGearRasterPage page = new ImGearRasterPage(width, height, new ImGearColorSpace(ImGearColorSpaceIDs.Gy), new int[] { 8 }, true);
			ColorDib dib = (ColorDib)page.DIB;
			for (int y = 0; y < height; y++)
				for (int x = 0; x < width; x++)
					((byte[])dib.m_Pixels)[dib.GetRowOffset(y) + x] = (byte)value(x, y);
			return page;
		}

		// An 8-bit gray image whose pixel (x, y) is x + 16 * y.
		public static ColorDib Gray8(int width, int height)
		{
			ColorDib dib = new ColorDib(width, height, new ImGearColorSpace(ImGearColorSpaceIDs.Gy), new int[] { 8 }, true);
			byte[] pixels = (byte[])dib.m_Pixels;
			for (int y = 0; y < height; y++)
				for (int x = 0; x < width; x++)
					pixels[dib.GetRowOffset(y) + x] = (byte)(x + 16 * y);
			return dib;
		}

		// A white 1-bit image with black pixels at the given (x, y) pairs.
		public static BinaryDib Binary(int width, int height, params int[] blackXY)
		{
			BinaryDib dib = new BinaryDib(width, height, new ImGearColorSpace(ImGearColorSpaceIDs.I), true);
			for (int i = 0; i < blackXY.Length; i += 2)
			{
				ImGearPixelArray row = dib.GetRowCopy(0, blackXY[i + 1], width);
				((byte[])row.Data)[blackXY[i]] = BinaryDib.BlackColor;
				dib.UpdateRowFrom(0, blackXY[i + 1], row);
			}
			return dib;
		}

		public static byte Px(ColorDib dib, int x, int y)
		{
			return ((byte[])dib.m_Pixels)[dib.GetRowOffset(y) + x];
		}

		public static byte[] Bytes(ImGearDIB dib)
		{
			return (byte[])dib.GetAreaCopy(0, 0, dib.Width - 1, dib.Height - 1).Data;
		}
	}

	// Scramble and unscramble a region with a password.
	public class ScramblerTests
	{
		[Fact]
		public void ScramblingChangesOnlyTheRegionAndTheSamePasswordRestoresIt()
		{
			ColorDib dib = Pages.Gray8(16, 16);
			byte[] before = Pages.Bytes(dib);
			ImGearRectangle area = new ImGearRectangle(4, 4, 8, 8);
			new ImageScrambler(dib, "secret", area).Encrypt();
			byte[] scrambled = Pages.Bytes(dib);
			Assert.NotEqual(before, scrambled);
			for (int y = 0; y < 16; y++)
				for (int x = 0; x < 16; x++)
					if (!area.Contains(new ImGearPoint(x, y)))
						Assert.Equal(before[y * 16 + x], scrambled[y * 16 + x]);
			new ImageScrambler(dib, "secret", area).Decrypt();
			Assert.Equal(before, Pages.Bytes(dib));
		}

		[Fact]
		public void BinaryImagesRoundTripThroughTheWorkingCopy()
		{
			BinaryDib dib = Pages.Binary(16, 8, 1, 1, 5, 2, 9, 6, 15, 7);
			byte[] before = Pages.Bytes(dib);
			ImGearRectangle whole = new ImGearRectangle();
			whole.Empty();
			new ImageScrambler(dib, "pw", whole).Encrypt();
			new ImageScrambler(dib, "pw", whole).Decrypt();
			Assert.Equal(before, Pages.Bytes(dib));
		}
	}

	// Rotate by right angles and flip.
	public class RotationTests
	{
		[Fact]
		public void QuarterTurnMovesAKnownPixelOfA1BitPage()
		{
			BinaryDib dib = Pages.Binary(4, 2, 0, 0);
			BinaryDib turned = (BinaryDib)ImageRotator.RotateByRightAngle(dib, ImGearRotationValues.VALUE_90);
			Assert.Equal(2, turned.Width);
			Assert.Equal(4, turned.Height);
			Assert.Equal(BinaryDib.BlackColor, turned.GetPixelColor(1, 0));
			Assert.Equal(BinaryDib.WhiteColor, turned.GetPixelColor(0, 0));
			BinaryDib back = (BinaryDib)ImageRotator.RotateByRightAngle(turned, ImGearRotationValues.VALUE_270);
			Assert.Equal(Pages.Bytes(dib), Pages.Bytes(back));
			// A mostly black page, which the turn paints inverted, is left as it was.
			BinaryDib dark = Pages.Binary(4, 2, 0, 0, 1, 0, 2, 0, 3, 0, 0, 1, 1, 1, 2, 1);
			byte[] darkBefore = Pages.Bytes(dark);
			ImageRotator.RotateByRightAngle(dark, ImGearRotationValues.VALUE_90);
			ImageRotator.RotateByRightAngle(dark, ImGearRotationValues.VALUE_270);
			Assert.Equal(darkBefore, Pages.Bytes(dark));
		}

		[Fact]
		public void GrayPageTurnsEachWay()
		{
			ColorDib d = Pages.Gray8(3, 2);
			ColorDib r = (ColorDib)ImageTransformer.RotateImage(d, ImGearRotationValues.VALUE_90);
			ColorDib l = (ColorDib)ImageTransformer.RotateImage(d, ImGearRotationValues.VALUE_270);
			ColorDib h = Pages.Gray8(3, 2);
			ImageTransformer.RotateImage(h, ImGearRotationValues.VALUE_180);
			Assert.Equal(3, r.Height);
			for (int y = 0; y < 2; y++)
				for (int x = 0; x < 3; x++)
				{
					Assert.Equal(Pages.Px(d, x, y), Pages.Px(r, 1 - y, x));
					Assert.Equal(Pages.Px(d, x, y), Pages.Px(l, y, 2 - x));
					Assert.Equal(Pages.Px(d, x, y), Pages.Px(h, 2 - x, 1 - y));
				}
		}

		[Fact]
		public void FlipsMirrorGrayAndRunLengthRows()
		{
			ColorDib d = Pages.Gray8(3, 2);
			Flipper.FlipEx(d, ImGearFlipModes.HORIZONTAL);
			Assert.Equal(2, Pages.Px(d, 0, 0));
			Flipper.FlipEx(d, ImGearFlipModes.VERTICAL);
			Assert.Equal(18, Pages.Px(d, 0, 0));
			// A run that starts at the left edge lands at the right edge.
			BinaryDib e = Pages.Binary(6, 1, 0, 0, 1, 0);
			MaskOperations.ApplyFlip(e, ImGearFlipModes.HORIZONTAL);
			for (int x = 0; x < 6; x++)
				Assert.Equal(x >= 4 ? BinaryDib.BlackColor : BinaryDib.WhiteColor, e.GetPixelColor(x, 0));
		}

		[Fact]
		public void TheRegionOfInterestStaysOverItsPixelsAfterACrop()
		{
			ImGearRasterPage page = Pages.GrayPage(6, 6, (x, y) => x + 16 * y);
			page.ROI = new ImGearROIRectangle(3, 2, 2, 2);
			// What ImGearProcessing.Crop does behind the licence check.
			page.DIB = ImageResampler.ExtractSubImage(page.DIB, 1, 1, 4, 4);
			ImageTransforms.PageRoiTransforms.OffsetRoi(page, 4, 4, -1, -1);
			Assert.Equal(35, Pages.Px((ColorDib)page.DIB, page.ROI.Left, page.ROI.Top));
		}

		[Fact]
		public void TheWholeImageIntersectedWithARectangleIsThatRectangle()
		{
			ImGearRectangle image = new ImGearRectangle(0, 0, 10, 10);
			ImGearROI both = ImGearROI.Intersect(null, image, new ImGearROIRectangle(2, 3, 4, 5), image, 0, 0);
			Assert.IsType<ImGearROIRectangle>(both);
			Assert.Equal(2, both.BoundRectangle.Left);
			Assert.Equal(5, both.BoundRectangle.Height);
		}
	}

	// Resize, crop, resize canvas.
	public class ResizeTests
	{
		[Fact]
		public void NearestNeighbourDoublesEachPixel()
		{
			ColorDib r = (ColorDib)ImageResampler.ResizeWithOptions(Pages.Gray8(2, 2), 4, 4, ImGearInterpolationOptions.GetDefault(ImGearInterpolations.NEAREST_NEIGHBOR));
			Assert.Equal(0, Pages.Px(r, 1, 1));
			Assert.Equal(1, Pages.Px(r, 2, 0));
			Assert.Equal(17, Pages.Px(r, 3, 3));
		}

		[Fact]
		public void CanvasIsFilledAroundTheOffsetImageAndCropKeepsTheArea()
		{
			ImGearPixel fill = new ImGearPixel(1, 8);
			fill[0] = 200;
			ColorDib c = (ColorDib)ImageResampler.CopyRegion(Pages.Gray8(2, 2), 4, 3, 1, 1, fill);
			Assert.Equal(200, Pages.Px(c, 0, 0));
			Assert.Equal(0, Pages.Px(c, 1, 1));
			Assert.Equal(17, Pages.Px(c, 2, 2));
			Assert.Equal(200, Pages.Px(c, 3, 2));
			ColorDib s = (ColorDib)ImageResampler.ExtractSubImage(Pages.Gray8(4, 4), 1, 1, 2, 2);
			Assert.Equal(17, Pages.Px(s, 0, 0));
			Assert.Equal(34, Pages.Px(s, 1, 1));
		}

		[Fact]
		public void ExtractingPastTheEdgeKeepsThePartInside()
		{
			ColorDib s = (ColorDib)ImageResampler.ExtractSubImage(Pages.Gray8(4, 4), 2, 2, 4, 4);
			Assert.Equal(2, s.Width);
			Assert.Equal(51, Pages.Px(s, 1, 1));
		}

		[Fact]
		public void CanvasOfA1BitImageKeepsItsUnstoredWhiteRows()
		{
			BinaryDib dib = Pages.Binary(4, 2, 0, 0);
			// A null row is a blank, all-white row.
			dib.Rasters[1] = null;
			BinaryDib c = (BinaryDib)Resampler.ExtractRegion(dib, 6, 2, 1, 0, null);
			Assert.Equal(BinaryDib.BlackColor, c.GetPixelColor(1, 0));
			for (int x = 0; x < 6; x++)
				Assert.Equal(BinaryDib.WhiteColor, c.GetPixelColor(x, 1));
		}

		[Fact]
		public void BlendingMethodsRefuseAColourPalette()
		{
			ColorDib d = new ColorDib(2, 2, new ImGearColorSpace(ImGearColorSpaceIDs.I), new int[] { 8 }, true);
			ImGearRGBQuad[] palette = new ImGearRGBQuad[256];
			palette[1] = new ImGearRGBQuad(255, 0, 0);
			d.Palette = palette;
			ImGearException e = Assert.Throws<ImGearException>(() => ImageResampler.ResizeWithOptions(d, 4, 4, ImGearInterpolationOptions.GetDefault(ImGearInterpolations.BILINEAR)));
			Assert.Equal(ImGearErrorCodes.IP_FUNCTION_NOT_APPLICABLE_TO_DIB, e.ErrorCode);
		}
	}

	// Local threshold on 8-bit gray only.
	public class BinarizeTests
	{
		[Fact]
		public void LocalThresholdChecksItsInput()
		{
			Assert.Throws<ImGearException>(() => SauvolaBinarizer.ApplySauvolaThreshold(Pages.Binary(8, 8), 3, 3, 0.5, 128, null));
			Assert.Throws<ImGearException>(() => SauvolaBinarizer.ApplySauvolaThreshold(Pages.Gray8(8, 8), 4, 3, 0.5, 128, null));
			ColorDib d = Pages.Gray8(8, 8);
			SauvolaBinarizer.ApplySauvolaThreshold(d, 3, 3, 0.5, 128, null);
			Assert.Equal(8, d.Width);
		}

		[Fact]
		public void ZeroRangeLeavesAFlatImageAlone()
		{
			ColorDib d = (ColorDib)Pages.GrayPage(8, 8, (x, y) => 100).DIB;
			SauvolaBinarizer.ApplySauvolaThreshold(d, 3, 3, 0.5, 0, null);
			Assert.Equal(100, Pages.Px(d, 3, 3));
		}
	}

	// Find, add and remove tilt.
	public class TiltTests
	{
		[Fact]
		public void AddedTiltIsFoundAndRemoved()
		{
			ColorDib d = new ColorDib(9, 9, new ImGearColorSpace(ImGearColorSpaceIDs.Gy), new int[] { 8 }, true);
			byte[] p = (byte[])d.m_Pixels;
			for (int i = 0; i < p.Length; i++)
				p[i] = 100;
			ShadingCorrection.ApplyWeightedFilter(d, 3, 0, null);
			Assert.Equal(88, Pages.Px(d, 0, 4));
			Assert.Equal(112, Pages.Px(d, 8, 4));
			double slopeX, slopeY, offset;
			ShadingCorrection.FitPlaneCoefficients(d, out slopeX, out slopeY, out offset, null);
			Assert.Equal(3.0, slopeX, 6);
			Assert.Equal(0.0, slopeY, 6);
			ShadingCorrection.RemoveFittedPlane(d, false, null);
			for (int x = 0; x < 9; x++)
				Assert.Equal(100, Pages.Px(d, x, 4));
		}

		[Fact]
		public void Unsigned32BitTiltIsAddedAndRemoved()
		{
			ColorDib d = new ColorDib(9, 9, new ImGearColorSpace(ImGearColorSpaceIDs.Gy), new int[] { 32 }, true);
			int[] p = (int[])d.m_Pixels;
			for (int i = 0; i < p.Length; i++)
				p[i] = 100;
			ShadingCorrection.ApplyWeightedFilter(d, 3, 0, null);
			Assert.Equal(112, p[d.GetRowOffset(4) + 8]);
			ShadingCorrection.RemoveFittedPlane(d, false, null);
			Assert.Equal(100, p[d.GetRowOffset(4) + 8]);
		}
	}

	// Merge two pages.
	public class MergeTests
	{
		[Fact]
		public void ModesCombineTheRegionIntoTheTarget()
		{
			ColorDib target = Pages.Gray8(4, 4);
			ColorDib source = Pages.Gray8(4, 4);
			ImageMerger.MergeImages(target, source, 0, 0, ImGearMergeModes.ADD, 0, 0, new ImGearRectangle(0, 0, 4, 4));
			Assert.Equal(2 * 17, Pages.Px(target, 1, 1));
			ImageMerger.MergeImages(target, Pages.Gray8(4, 4), 0, 0, ImGearMergeModes.SUB, 0, 0, new ImGearRectangle(0, 0, 4, 4));
			Assert.Equal(17, Pages.Px(target, 1, 1));
			ColorDib big = Pages.Gray8(4, 4);
			byte[] b = (byte[])big.m_Pixels;
			for (int i = 0; i < b.Length; i++)
				b[i] = 200;
			ImageMerger.MergeImages(big, big, 0, 0, ImGearMergeModes.ADD, 0, 0, new ImGearRectangle(0, 0, 4, 4));
			Assert.Equal(255, Pages.Px(big, 2, 2));
		}

		[Fact]
		public void MultiplyingUnsigned32BitSamplesSaturates()
		{
			ColorDib target = new ColorDib(2, 1, new ImGearColorSpace(ImGearColorSpaceIDs.Gy), new int[] { 32 }, true);
			ColorDib source = new ColorDib(2, 1, new ImGearColorSpace(ImGearColorSpaceIDs.Gy), new int[] { 32 }, true);
			int[] t = (int[])target.m_Pixels, s = (int[])source.m_Pixels;
			t[0] = 3; s[0] = 4; t[1] = 70000; s[1] = 70000;
			ImageMerger.MergeImages(target, source, 0, 0, ImGearMergeModes.MULT, 0, 0, new ImGearRectangle(0, 0, 2, 1));
			Assert.Equal(12, t[0]);
			Assert.Equal(uint.MaxValue, (uint)t[1]);
		}

		[Fact]
		public void ANegativeOriginDropsTheLeadingSourceColumns()
		{
			ColorDib target = new ColorDib(4, 4, new ImGearColorSpace(ImGearColorSpaceIDs.Gy), new int[] { 8 }, true);
			ImageMerger.MergeImages(target, Pages.Gray8(4, 4), -1, 0, ImGearMergeModes.OVER, 0, 0, new ImGearRectangle(0, 0, 4, 4));
			Assert.Equal(1, Pages.Px(target, 0, 0));
			Assert.Equal(3, Pages.Px(target, 2, 0));
		}

		[Fact]
		public void OneColumnAndOneRowSourcesAreMerged()
		{
			ColorDib target = new ColorDib(4, 4, new ImGearColorSpace(ImGearColorSpaceIDs.Gy), new int[] { 8 }, true);
			ImageMerger.MergeImages(target, Pages.Gray8(1, 4), 3, 0, ImGearMergeModes.OVER, 0, 0, new ImGearRectangle(0, 0, 1, 4));
			ImageMerger.MergeImages(target, Pages.Gray8(4, 1), 0, 0, ImGearMergeModes.OVER, 0, 0, new ImGearRectangle(0, 0, 4, 1));
			Assert.Equal(48, Pages.Px(target, 3, 3));
			Assert.Equal(2, Pages.Px(target, 2, 0));
		}
	}

	// White balance and the RAW colour matrix.
	public class WhiteBalanceTests
	{
		[Fact]
		public void TemperatureRoundTripsThroughTheWhitePoint()
		{
			ImGearWhiteBalance wb = new ImGearWhiteBalance(6500, 0);
			ImGearDoublePoint w = wb.GetWhiteXY();
			Assert.InRange(w.X, 0.30, 0.33);
			ImGearWhiteBalance back = new ImGearWhiteBalance(w);
			Assert.InRange(back.Temperature, 6400, 6600);
			Assert.InRange(back.Tint, -1, 1);
			double[] xyz = IGDCRawColorMatrixBuilder.XYToXYZ(new ImGearDoublePoint(0.3127, 0.3290));
			Assert.InRange(xyz[1], 0.999, 1.001);
		}
	}

	// The metadata dictionary.
	public class MetadataDictionaryTests
	{
		[Fact]
		public void TheFirstRecordIsKeptAndALaterOneReplacesIt()
		{
			ImGearMetadataDictionary.AddRecord(ImGearMetadataFormats.TIF, new ImGearCommonMetadataDictRecord(256, "W"));
			Assert.Equal("W", ImGearMetadataDictionary.LookUp(ImGearMetadataFormats.TIF, 256).Name);
			ImGearMetadataDictionary.AddRecord(ImGearMetadataFormats.TIF, new ImGearCommonMetadataDictRecord(256, "X"));
			Assert.Equal("X", ImGearMetadataDictionary.LookUp(ImGearMetadataFormats.TIF, 256).Name);
			Assert.Equal(0, ImGearMetadataDictionary.LookUp(ImGearMetadataFormats.TIF, 257).Tag);
		}
	}

	// Colour reduction to a palette of the asked size.
	public class ReductionTests
	{
		// Four flat blocks of red, green, blue and white, 8 by 8 pixels in all.
		static ColorDib FourColours()
		{
			ColorDib dib = new ColorDib(8, 8, new ImGearColorSpace(ImGearColorSpaceIDs.RGB), new int[] { 8, 8, 8 }, true);
			byte[] p = (byte[])dib.m_Pixels;
			byte[][] colours = { new byte[] { 255, 0, 0 }, new byte[] { 0, 255, 0 }, new byte[] { 0, 0, 255 }, new byte[] { 255, 255, 255 } };
			for (int y = 0; y < 8; y++)
				for (int x = 0; x < 8; x++)
					Array.Copy(colours[(y / 4) * 2 + x / 4], 0, p, dib.GetRowOffset(y) + 3 * x, 3);
			return dib;
		}

		[Theory]
		[InlineData(ImGearReductionMethods.OCTREE)]
		[InlineData(ImGearReductionMethods.MEDIAN)]
		[InlineData(ImGearReductionMethods.POPULARITY)]
		public void AdaptiveMethodsKeepFourColoursExactly(ImGearReductionMethods method)
		{
			ImGearDIB reduced = ReductionHelper.Reduce(FourColours(), method, 4, null);
			Assert.Equal(4, reduced.Palette.Length);
			ImGearPixelArray row = reduced.GetRowCopy(0, 5, 8);
			ImGearRGBQuad blue = reduced.Palette[Convert.ToInt32(row.Data.GetValue(0))];
			ImGearRGBQuad white = reduced.Palette[Convert.ToInt32(row.Data.GetValue(7))];
			Assert.Equal(255, blue.Blue);
			Assert.Equal(0, blue.Red);
			Assert.Equal(765, white.Red + white.Green + white.Blue);
		}

		[Fact]
		public void FixedPaletteMethodsGiveThePaletteSizeAsked()
		{
			foreach (ImGearReductionMethods method in new[] { ImGearReductionMethods.SCALE, ImGearReductionMethods.HALFTONE, ImGearReductionMethods.BAYER, ImGearReductionMethods.DIFFUSE })
				Assert.Equal(16, ReductionHelper.Reduce(FourColours(), method, 16, null).Palette.Length);
			ImGearDIB bitonal = ReductionHelper.Reduce(Pages.Gray8(16, 16), ImGearReductionMethods.BITONAL, 2, null);
			Assert.Equal(2, bitonal.Palette.Length);
		}

		[Fact]
		public void CountsOutsideTheRangeAreRefused()
		{
			Assert.Throws<ImGearException>(() => ReductionHelper.Reduce(FourColours(), ImGearReductionMethods.OCTREE, 1, null));
			Assert.Throws<ImGearException>(() => ReductionHelper.Reduce(FourColours(), ImGearReductionMethods.BITONAL, 4, null));
		}
	}
}
