using System;
using App.Contrast;
using App.Imaging.Accumulation;
using BinaryFilters;
using FormatCodecs;
using ImageGear.Core;
using ImageGear.Processing;
using ImageScaling;
using Xunit;

namespace Imaging.Tests
{
	// Contrast.
	public class ContrastTests
	{
		sealed class AddTen : IImGearPixelProcessor
		{
			public void ProcessPixel(ImGearPixel pixel) { pixel[0] = pixel[0] + 10; }
		}

		[Fact]
		public void InvertingGrayGives255MinusValueInsideTheRectangleOnly()
		{
			ColorDib d = Pages.Gray8(5, 4);
			ContrastProcessor.ApplyInvertedContrast(d, ImGearContrastModes.PIXEL, 0, 0, null, true);
			for (int y = 0; y < 4; y++)
				for (int x = 0; x < 5; x++)
					Assert.Equal(255 - (x + 16 * y), Pages.Px(d, x, y));
			ColorDib e = Pages.Gray8(5, 4);
			ContrastProcessor.ApplyInvertedContrast(e, ImGearContrastModes.PIXEL, 0, 0, new ImGearRectangle(1, 1, 2, 2), true);
			Assert.Equal(0, Pages.Px(e, 0, 0));
			Assert.Equal(255 - 17, Pages.Px(e, 1, 1));
			Assert.Equal(35, Pages.Px(e, 3, 2));
		}

		[Fact]
		public void LinearGammaAndPixelProcessorChangeEachValue()
		{
			ColorDib g = Pages.Gray8(5, 4);
			ContrastProcessor.ApplyGammaContrast(g, ImGearContrastModes.PIXEL, 0.5, 0, 0, null, true);
			Assert.Equal((int)(Math.Pow(49 / 255d, 0.5) * 255), Pages.Px(g, 1, 3));
			ColorDib l = Pages.Gray8(5, 4);
			ContrastProcessor.ApplyLinearContrast(l, ImGearContrastModes.PIXEL, 2, 5, 0, 0, null, true);
			Assert.Equal(2 * 49 + 5, Pages.Px(l, 1, 3));
			ColorDib p = Pages.Gray8(5, 4);
			ContrastProcessor.ApplyPixelProcessor(p, new AddTen(), null);
			Assert.Equal(59, Pages.Px(p, 1, 3));
			// A CMYK image is walked four samples a pixel; the first channel of each pixel changes.
			ColorDib cmyk = new ColorDib(2, 1, new ImGearColorSpace(ImGearColorSpaceIDs.CMYK), new int[] { 8, 8, 8, 8 }, true);
			System.Array.Copy(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }, 0, (byte[])cmyk.m_Pixels, cmyk.GetRowOffset(0), 8);
			ContrastProcessor.ApplyPixelProcessor(cmyk, new AddTen(), null);
			Assert.Equal(new byte[] { 11, 2, 3, 4, 15, 6, 7, 8 }, Pages.Bytes(cmyk));
			// A negative gain on signed 32-bit samples counts down from the maximum, past int.MaxValue
			// for a negative sample, so that sample stays at the maximum.
			ColorDib signed = new ColorDib(2, 1, new ImGearColorSpace(ImGearColorSpaceIDs.Gy), new int[] { 32 }, true) { Signed = true };
			int[] samples = (int[])signed.m_Pixels;
			samples[signed.GetRowOffset(0)] = -10;
			samples[signed.GetRowOffset(0) + 1] = int.MaxValue - 10;
			ContrastProcessor.ApplyLinearContrast(signed, ImGearContrastModes.PIXEL, -1, 0, 0, 0, null, false);
			Assert.Equal(new[] { int.MaxValue, 10 }, new[] { samples[signed.GetRowOffset(0)], samples[signed.GetRowOffset(0) + 1] });
		}

		[Fact]
		public void StretchingSpreadsTheValuesOverTheWholeRange()
		{
			ColorDib d = Pages.Gray8(4, 4);
			ContrastProcessor.ApplyRangeContrast(d, ImGearContrastModes.PIXEL, 0, 0, null, true);
			Assert.Equal(0, Pages.Px(d, 0, 0));
			Assert.Equal(255, Pages.Px(d, 3, 3));
		}
	}

	// Filters.
	public class ConvolutionTests
	{
		[Fact]
		public void BoxKernelAveragesEachPatchInsideTheRectangle()
		{
			ColorDib d = Pages.Gray8(6, 6);
			ColorDib before = Pages.Gray8(6, 6);
			int[,] box = { { 1, 1, 1 }, { 1, 1, 1 }, { 1, 1, 1 } };
			ConvolutionFilter.Convolve(d, box, 1d / 9, ImGearConvolutionResults.RAW, false, 0, 1, new ImGearRectangle(1, 1, 4, 4));
			for (int y = 1; y <= 4; y++)
				for (int x = 1; x <= 4; x++)
				{
					int sum = 0;
					for (int dy = -1; dy <= 1; dy++)
						for (int dx = -1; dx <= 1; dx++)
							sum += Pages.Px(before, x + dx, y + dy);
					Assert.Equal(sum / 9, Pages.Px(d, x, y));
				}
			Assert.Equal(Pages.Px(before, 5, 5), Pages.Px(d, 5, 5));
		}

		static ColorDib Step()
		{
			ColorDib d = new ColorDib(20, 12, new ImGearColorSpace(ImGearColorSpaceIDs.Gy), new int[] { 8 }, true);
			byte[] p = (byte[])d.m_Pixels;
			for (int y = 0; y < 12; y++)
				for (int x = 0; x < 20; x++)
					p[d.GetRowOffset(y) + x] = (byte)(x < 8 ? 40 : 200);
			return d;
		}

		[Theory]
		[InlineData(ImGearEdgeDetectionMethods.MAXGRADIENT)]
		[InlineData(ImGearEdgeDetectionMethods.ZEROXC_DERIV2ND)]
		[InlineData(ImGearEdgeDetectionMethods.DIFF_RECURSIVE)]
		public void EdgeDetectionMarksTheStepOnly(ImGearEdgeDetectionMethods method)
		{
			ColorDib d = Step();
			ConvolutionFilter.ApplyEdgeDetection(d, method, 0, 1, d.GetBounds());
			for (int y = 2; y < 10; y++)
			{
				Assert.True(Pages.Px(d, 7, y) == 255 || Pages.Px(d, 8, y) == 255);
				Assert.Equal(0, Pages.Px(d, 1, y));
				Assert.Equal(0, Pages.Px(d, 15, y));
			}
		}

		[Fact]
		public void LaplacianAnswersOnlyToAChange()
		{
			ColorDib d = Pages.Gray8(8, 8);
			byte[] p = (byte[])d.m_Pixels;
			for (int i = 0; i < p.Length; i++)
				p[i] = 50;
			p[d.GetRowOffset(4) + 4] = 60;
			ConvolutionFilter.ApplyEdgeMap(d, ImGearEdgeMapMethods.LAPLACIAN, 0, 1, d.GetBounds());
			Assert.Equal(240, Pages.Px(d, 4, 4));
			Assert.Equal(0, Pages.Px(d, 1, 1));
		}

		[Fact]
		public void ErosionAndDilationWriteInsideTheRectangle()
		{
			ColorDib e = Pages.Gray8(6, 4);
			ConvolutionFilter.ConvolveByteSamples(e, new int[,] { { 1 } }, new ImGearRectangle(2, 1, 3, 2));
			ColorDib d = Pages.Gray8(6, 4);
			ConvolutionFilter.ConvolveBinarySamples(d, new int[,] { { 1 } }, new ImGearRectangle(2, 1, 3, 2));
			Assert.Equal(18 - 1, Pages.Px(e, 2, 1));
			Assert.Equal(18 + 1, Pages.Px(d, 2, 1));
			Assert.Equal(16, Pages.Px(e, 0, 1));
			Assert.Equal(16, Pages.Px(d, 0, 1));
		}

		[Fact]
		public void MedianOfUnsigned16BitSamplesKeepsTheirOrder()
		{
			ColorDib d = new ColorDib(3, 3, new ImGearColorSpace(ImGearColorSpaceIDs.Gy), new int[] { 16 }, true);
			short[] p = (short[])d.m_Pixels;
			for (int i = 0; i < p.Length; i++)
				p[i] = (short)new[] { 100, 30000, 40000 }[i % 3];
			ConvolutionFilter.ApplyNeighborhoodFilter(d, 3, 3, 0, 1, d.GetBounds());
			Assert.Equal(30000, (ushort)p[d.GetRowOffset(1) + 1]);
		}

		[Fact]
		public void EdgeDetectionRefusesColour()
		{
			ColorDib rgb = new ColorDib(4, 4, new ImGearColorSpace(ImGearColorSpaceIDs.RGB), new int[] { 8, 8, 8 }, true);
			ImGearException e = Assert.Throws<ImGearException>(() => ConvolutionFilter.ApplyEdgeDetection(rgb, ImGearEdgeDetectionMethods.MAXGRADIENT, 0, 3, rgb.GetBounds()));
			Assert.Equal(ImGearErrorCodes.REQUIRE_8BIT_GRAYSCALE_1CHANNEL, e.ErrorCode);
		}
	}

	// 1-bit pages: resize with each interpolation, despeckle.
	public class BinaryFilterTests
	{
		[Fact]
		public void GrayscaleResizeOfA1BitPageGives4BitLevels()
		{
			// The left half black.
			int[] black = new int[16 * 2 * 8];
			int n = 0;
			for (int y = 0; y < 8; y++)
				for (int x = 0; x < 8; x++)
				{
					black[n++] = x;
					black[n++] = y;
				}
			BinaryDib page = Pages.Binary(16, 8, black);
			ImGearDIB gray = Resampler.Interpolate(page, 8, 4, new ImGearGrayScaleInterpolationOptions());
			Assert.Equal(4, gray.BitsPerChannel);
			Assert.Equal(0, Convert.ToInt32(gray.GetRowCopy(0, 1, 8).Data.GetValue(1)));
			Assert.Equal(15, Convert.ToInt32(gray.GetRowCopy(0, 1, 8).Data.GetValue(6)));
			foreach (ImGearInterpolations method in new[] { ImGearInterpolations.NONE, ImGearInterpolations.NEAREST_NEIGHBOR, ImGearInterpolations.AVERAGE })
			{
				BinaryDib result = (BinaryDib)Resampler.Interpolate(page, 32, 16, ImGearInterpolationOptions.GetDefault(method));
				Assert.Equal(32, result.Width);
				Assert.Equal(BinaryDib.BlackColor, result.GetPixelColor(2, 8));
				Assert.Equal(BinaryDib.WhiteColor, result.GetPixelColor(29, 8));
			}
			BinaryDib half = (BinaryDib)Resampler.Interpolate(page, 8, 4, new ImGearPreserveBlackInterpolationOptions());
			Assert.Equal(BinaryDib.BlackColor, half.GetPixelColor(1, 1));
			Assert.Equal(BinaryDib.WhiteColor, half.GetPixelColor(6, 1));
			// Averaging can't shrink and the gray modes can't grow a page.
			Assert.Throws<ImGearException>(() => Resampler.Interpolate(page, 8, 4, new ImGearAverageInterpolationOptions()));
			Assert.Throws<ImGearException>(() => Resampler.Interpolate(page, 32, 16, new ImGearGrayScaleInterpolationOptions()));
		}

		[Fact]
		public void ErodingInsideARectangleLeavesTheRestOfThePageAlone()
		{
			BinaryDib page = Pages.Binary(8, 4, 3, 1, 6, 1);
			ConvolutionFilter.ConvolveByteSamples(page, new int[,] { { 1, 1, 1 } }, new ImGearRectangle(2, 0, 3, 4));
			Assert.Equal(BinaryDib.BlackColor, page.GetPixelColor(2, 1));
			Assert.Equal(BinaryDib.WhiteColor, page.GetPixelColor(0, 1));
			Assert.Equal(BinaryDib.BlackColor, page.GetPixelColor(6, 1));
		}

		[Fact]
		public void DespeckleRemovesALonePixelAndKeepsABlock()
		{
			BinaryDib page = Pages.Binary(12, 12, 2, 2, 7, 7, 8, 7, 9, 7, 7, 8, 8, 8, 9, 8, 7, 9, 8, 9, 9, 9);
			BinaryDib result = (BinaryDib)MajorityFilter.ApplyMajorityFilter(page, page.GetBounds(), 3, 3);
			Assert.Equal(BinaryDib.WhiteColor, result.GetPixelColor(2, 2));
			Assert.Equal(BinaryDib.BlackColor, result.GetPixelColor(8, 8));
		}

		[Fact]
		public void GeometricDespeckleFlattensSmallSpecksInsideTheRectangleAndKeepsAnEdge()
		{
			// 200 on the left, 100 on the right; dark specks of two pixels in rows 1 and 6.
			ColorDib d = (ColorDib)Pages.GrayPage(8, 8, (x, y) => (y == 1 || y == 6) && (x == 1 || x == 2) ? 50 : x < 4 ? 200 : 100).DIB;
			ConvolutionFilter.ApplyEdgeDetectionBase(d, 1, 0, 1, new ImGearRectangle(0, 0, 8, 4));
			Assert.Equal(50, Pages.Px(d, 1, 1));
			ConvolutionFilter.ApplyEdgeDetectionBase(d, 2, 0, 1, new ImGearRectangle(0, 0, 8, 4));
			Assert.Equal(200, Pages.Px(d, 1, 1));
			Assert.Equal(200, Pages.Px(d, 2, 1));
			Assert.Equal(50, Pages.Px(d, 2, 6));
			for (int x = 0; x < 8; x++)
				Assert.Equal(x < 4 ? 200 : 100, Pages.Px(d, x, 2));
		}
	}

	// Processing checks. Each check passes the licence check first, so without a licence
	// only a null page is answered (false); any page is refused.
	public class ProcessingCheckTests
	{
		[Fact]
		public void ChecksAnswerNullAndRefuseWithoutALicence()
		{
			Assert.False(ImGearRasterProcessing.Verifier.CanApplyConvolve(null));
			Assert.False(ImGearProcessing.Verifier.CanApplyFlip(null));
			ImGearRasterPage page = new ImGearRasterPage(4, 4, new ImGearColorSpace(ImGearColorSpaceIDs.Gy), new int[] { 8 }, true);
			ImGearException e = Assert.Throws<ImGearException>(() => ImGearRasterProcessing.Verifier.CanApplyConvolve(page));
			Assert.Equal(ImGearErrorCodes.NOT_LICENSED, e.ErrorCode);
			Assert.Throws<ImGearException>(() => ImGearProcessing.Verifier.CanApplyResize(page, 2, 2, new ImGearAverageInterpolationOptions()));
		}
	}

	// Every public start of the engines checks the licence first.
	public class ProcessingLicenceTests
	{
		static object Argument(System.Type type)
		{
			if (type == typeof(ImGearRasterPage) || type == typeof(ImGearPage))
				return new ImGearRasterPage(4, 4, new ImGearColorSpace(ImGearColorSpaceIDs.Gy), new int[] { 8 }, true);
			if (type == typeof(int[,]))
				return new int[3, 3];
			if (type == typeof(int[]))
				return new int[] { 8 };
			if (type == typeof(string))
				return "pw";
			if (type == typeof(ImGearColorSpace))
				return new ImGearColorSpace(ImGearColorSpaceIDs.RGB);
			if (type.IsByRef)
				return null;
			return type.IsValueType ? System.Activator.CreateInstance(type) : null;
		}

		[Fact]
		public void EveryPublicStartRefusesWithoutALicence()
		{
			int count = 0;
			foreach (System.Type start in new[] { typeof(ImGearProcessing), typeof(ImGearRasterProcessing) })
				foreach (System.Reflection.MethodInfo method in start.GetMethods(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static))
				{
					if (method.IsSpecialName)
						continue;
					object[] arguments = System.Array.ConvertAll(method.GetParameters(), p => Argument(p.ParameterType));
					System.Reflection.TargetInvocationException e = Assert.Throws<System.Reflection.TargetInvocationException>(() => method.Invoke(null, arguments));
					ImGearException refused = Assert.IsType<ImGearException>(e.InnerException);
					Assert.Equal(ImGearErrorCodes.NOT_LICENSED, refused.ErrorCode);
					count++;
				}
			Assert.True(count > 30);
		}
	}
}
