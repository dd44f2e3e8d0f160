using System;
using App.Flags;
using ImageGear.Core;
using ImageResampling;
using Xunit;

namespace Imaging.Tests
{
	// Convert colour space, change channel depths, remove a channel.
	// Alpha: composite over a background, premultiply and unpremultiply.
	public class ColorTests
	{
		// A one-row page holding the samples given, pixel after pixel.
		static ImGearRasterPage Page(ImGearColorSpaceIDs id, int[] depths, params int[] samples)
		{
			ImGearRasterPage page = new ImGearRasterPage(samples.Length / depths.Length, 1, new ImGearColorSpace(id), depths, true);
			ImGearPixelArray row = new ImGearPixelArray(samples.Length / depths.Length, depths.Length, page.DIB.BitsPerChannel);
			for (int i = 0; i < samples.Length; i++)
				ColorTransform.WriteSample(row.Data, i, (uint)samples[i]);
			page.DIB.UpdateRowFrom(0, 0, row);
			return page;
		}

		static uint[] Row(ImGearRasterPage page)
		{
			Array data = page.DIB.GetRowCopy(0, 0, page.DIB.Width).Data;
			uint[] samples = new uint[data.Length];
			for (int i = 0; i < samples.Length; i++)
				samples[i] = ColorTransform.ReadSample(data, i);
			return samples;
		}

		static void Convert(ImGearRasterPage page, ImGearColorSpaceIDs id, int[] depths, TransformOptions options = null)
		{
			ColorConverter converter = ColorConverterFactory.Create(page.DIB.ColorSpace, page.DIB.Palette, page.DIB.ChannelDepths,
				new ImGearColorSpace(id), depths, default(ColorConverterFactory.ConverterOptions), default(ColorConverter.ConverterFlags));
			if (options != null)
				converter.InfoSink = options;
			converter.Apply(page);
		}

		[Fact]
		public void RedGoesToLabAndBack()
		{
			ImGearRasterPage page = Page(ImGearColorSpaceIDs.RGB, new[] { 8, 8, 8 }, 255, 0, 0, 10, 20, 30);
			Convert(page, ImGearColorSpaceIDs.LAB, new[] { 16, 16, 16 });
			Assert.Equal(ImGearColorSpaceIDs.LAB, page.DIB.ColorSpace.Value);
			Convert(page, ImGearColorSpaceIDs.RGB, new[] { 8, 8, 8 });
			Assert.Equal(new uint[] { 255, 0, 0, 10, 20, 30 }, Row(page));
		}

		[Theory]
		[InlineData(ImGearColorSpaceIDs.CMYK, 0)]
		[InlineData(ImGearColorSpaceIDs.CMY, 0)]
		[InlineData(ImGearColorSpaceIDs.HLS, 3)]
		[InlineData(ImGearColorSpaceIDs.YCbCr, 3)]
		[InlineData(ImGearColorSpaceIDs.YIQ, 3)]
		public void SpacesRoundTripThroughRgb(ImGearColorSpaceIDs id, int tolerance)
		{
			int[] samples = { 30, 200, 90, 128, 128, 128 };
			ImGearRasterPage page = Page(ImGearColorSpaceIDs.RGB, new[] { 8, 8, 8 }, samples);
			Convert(page, id, ConverterFactory.Instance.BuildOutputChannels(page.DIB.ColorSpace, page.DIB.ChannelDepths, new ImGearColorSpace(id)));
			Convert(page, ImGearColorSpaceIDs.RGB, new[] { 8, 8, 8 });
			uint[] back = Row(page);
			for (int i = 0; i < samples.Length; i++)
				Assert.InRange((int)back[i], samples[i] - tolerance, samples[i] + tolerance);
		}

		[Fact]
		public void WideningGrayScalesTheValues()
		{
			ImGearRasterPage page = Page(ImGearColorSpaceIDs.Gy, new[] { 8 }, 0, 1, 128, 255);
			Convert(page, ImGearColorSpaceIDs.Gy, new[] { 16 });
			Assert.Equal(new uint[] { 0, 257, 32896, 65535 }, Row(page));
		}

		[Fact]
		public void PaletteIndexesBecomeTheirColours()
		{
			ImGearRasterPage page = Page(ImGearColorSpaceIDs.I, new[] { 8 }, 0, 1);
			page.DIB.Palette = new ImGearRGBQuad[256];
			page.DIB.Palette[1] = new ImGearRGBQuad(10, 20, 30);
			Convert(page, ImGearColorSpaceIDs.RGB, new[] { 8, 8, 8 });
			Assert.Equal(new uint[] { 0, 0, 0, 10, 20, 30 }, Row(page));
		}

		[Fact]
		public void RemovingChannelsNarrowsTheColourSpace()
		{
			ImGearRasterPage page = Page(ImGearColorSpaceIDs.RGBAEx, new[] { 8, 8, 8, 8, 8, 8 }, 1, 2, 3, 4, 5, 6);
			ColorConverterFactory.RemoveChannel(page, 4);
			Assert.Equal(new uint[] { 1, 2, 3, 4, 6 }, Row(page));
			ColorConverterFactory.RemoveChannel(page, 4);
			Assert.Equal(ImGearColorSpaceIDs.RGBA, page.DIB.ColorSpace.Value);
			ColorConverterFactory.RemoveChannel(page, 3);
			Assert.Equal(ImGearColorSpaceIDs.RGB, page.DIB.ColorSpace.Value);
			Assert.Equal(new uint[] { 1, 2, 3 }, Row(page));
		}

		[Fact]
		public void AlphaIsCompositedOverTheBackground()
		{
			ImGearRasterPage page = Page(ImGearColorSpaceIDs.RGBA, new[] { 8, 8, 8, 8 }, 200, 100, 0, 128, 200, 100, 0, 255, 200, 100, 0, 0);
			ImGearPixel white = new ImGearPixel(3, 8);
			white[0] = 255;
			white[1] = 255;
			white[2] = 255;
			Convert(page, ImGearColorSpaceIDs.RGB, new[] { 8, 8, 8 }, new TransformOptions { Background = white });
			Assert.Equal(new uint[] { 227, 177, 127, 200, 100, 0, 255, 255, 255 }, Row(page));
		}

		[Fact]
		public void PremultiplyingHalvesAHalfTransparentColour()
		{
			ImGearRasterPage page = Page(ImGearColorSpaceIDs.RGBA, new[] { 8, 8, 8, 8 }, 200, 100, 50, 128);
			Convert(page, ImGearColorSpaceIDs.RGBPA, new[] { 8, 8, 8, 8 });
			Assert.Equal(new uint[] { 100, 50, 25, 128 }, Row(page));
			Convert(page, ImGearColorSpaceIDs.RGBA, new[] { 8, 8, 8, 8 });
			uint[] back = Row(page);
			Assert.InRange((int)back[0], 199, 200);
			Assert.Equal(128u, back[3]);
		}
	}
}
