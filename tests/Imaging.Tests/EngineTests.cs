using DisplayRendering;
using FormatCapabilities;
using FormatCodecs;
using ImageGear.Core;
using ImageScaling;
using Xunit;

namespace Imaging.Tests
{
	static class Pages
	{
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

		public static byte[] Bytes(ImGearDIB dib)
		{
			return (byte[])dib.GetAreaCopy(0, 0, dib.Width - 1, dib.Height - 1).Data;
		}
	}

	// C11: scramble and unscramble a region with a password.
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
		public void AnotherPasswordDoesNotRestore()
		{
			ColorDib dib = Pages.Gray8(16, 16);
			byte[] before = Pages.Bytes(dib);
			new ImageScrambler(dib, "secret", new ImGearRectangle(0, 0, 16, 16)).Encrypt();
			new ImageScrambler(dib, "other", new ImGearRectangle(0, 0, 16, 16)).Decrypt();
			Assert.NotEqual(before, Pages.Bytes(dib));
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

	// C5: rotate a 1-bit page by right angles.
	public class BinaryRotationTests
	{
		[Fact]
		public void QuarterTurnMovesAKnownPixel()
		{
			BinaryDib dib = Pages.Binary(4, 2, 0, 0);
			BinaryDib turned = (BinaryDib)ImageRotator.RotateByRightAngle(dib, ImGearRotationValues.VALUE_90);
			Assert.Equal(2, turned.Width);
			Assert.Equal(4, turned.Height);
			Assert.Equal(BinaryDib.BlackColor, turned.GetPixelColor(1, 0));
			Assert.Equal(BinaryDib.WhiteColor, turned.GetPixelColor(0, 0));
			BinaryDib back = (BinaryDib)ImageRotator.RotateByRightAngle(turned, ImGearRotationValues.VALUE_270);
			Assert.Equal(Pages.Bytes(dib), Pages.Bytes(back));
		}
	}
}
