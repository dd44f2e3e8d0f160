using System.Collections.Generic;
using App.Flags;
using ImageGear.Core;
using ImageGear.Formats;
using CodecColorSpaces;
using PageWriting;

namespace ColorConversion
{
	/// <summary>
	/// Gives a codec the rows of a page in a format it takes, converting the page when its own
	/// format is not among them.
	/// </summary>
	internal static class ColorSpaceBuilder
	{
		/// <summary>
		/// A writer for the page: its own rows when its format is supported, otherwise the rows of
		/// a copy converted to the supported format the conversion mode picks. Null when the page
		/// has no image or converts to none of them.
		/// </summary>
		public static PageWriter Convert(ImGearPage page, PageWriter.SaveConversionOptions options)
		{
			PageWriter direct = CodecColorSpaces.ColorSpaceBuilder.Build(page, options.SupportedPixelFormats, null, false);
			if (direct != null || page.DIB == null)
			{
				return direct;
			}

			ImGearDIB dib = page.DIB;
			foreach (ColorSpaceEntry entry in Candidates(dib, options))
			{
				ImGearColorSpace space = new ImGearColorSpace(entry.ColorSpace);
				if (!ColorConverterFactory.CanConvert(dib.ColorSpace, space))
				{
					continue;
				}

				int[] depths = new int[space.ExtraStartIndex + entry.ExtraChannels];
				for (int i = 0; i < depths.Length; i++)
				{
					depths[i] = entry.Depth;
				}

				ImGearRasterPage copy = new ImGearRasterPage(dib.Width, dib.Height, new ImGearColorSpace(dib.ColorSpace.Value), (int[])dib.ChannelDepths.Clone(), true);
				ImGearDIB.Copy(copy.DIB, dib);

				ColorConverterFactory.ConverterOptions converterOptions = default(ColorConverterFactory.ConverterOptions);
				ColorConverterFactory.Create(dib.ColorSpace, dib.Palette, dib.ChannelDepths, space, depths, converterOptions, default(ColorConverter.ConverterFlags)).Apply(copy);

				ImGearDIB converted = copy.DIB;
				ImGearRGBQuad[] palette = entry.Palette ?? converted.Palette;
				return new PageWriter(converted.ColorSpace, (int[])converted.ChannelDepths.Clone(), palette,
					(source, row, writer) => converted.GetRaster(row), false);
			}

			return null;
		}

		/// <summary>
		/// The supported formats in the order the conversion mode tries them.
		/// </summary>
		private static List<ColorSpaceEntry> Candidates(ImGearDIB dib, PageWriter.SaveConversionOptions options)
		{
			List<ColorSpaceEntry> entries = new List<ColorSpaceEntry>();
			foreach (ColorSpaceEntry entry in options.SupportedPixelFormats)
			{
				entries.Add(entry);
			}

			if (options.ConversionMode == ImGearRasterConversionModes.RCM_OPTIMAL)
			{
				ImGearColorSpaceIDs own = dib.ColorSpace.Value;
				int channels = dib.ChannelCount;
				List<ColorSpaceEntry> ordered = new List<ColorSpaceEntry>();
				ordered.AddRange(entries.FindAll(e => e.ColorSpace == own));
				ordered.AddRange(entries.FindAll(e => e.ColorSpace != own && new ImGearColorSpace(e.ColorSpace).ExtraStartIndex + e.ExtraChannels == channels));
				ordered.AddRange(entries.FindAll(e => !ordered.Contains(e)));
				return ordered;
			}

			return entries;
		}
	}
}
