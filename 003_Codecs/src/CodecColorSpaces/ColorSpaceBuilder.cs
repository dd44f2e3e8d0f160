using System.Collections;
using ImageGear.Core;
using ImageGear.Formats;
using ImageTransforms;
using PageWriting;

namespace CodecColorSpaces
{
	/// <summary>
	/// Picks, from the colour spaces a codec can write, the one a page is written in.
	/// </summary>
	internal static class ColorSpaceBuilder
	{
		/// <summary>
		/// A writer for the page in the first of the supported entries (ColorSpaceEntry) that
		/// matches its colour space, channel depths and extra channels, with the page's own rows.
		/// When none does and convert is true, the rows of a copy converted through
		/// ColorConversion.ColorSpaceBuilder.Convert in the options' conversion mode. Null tells the
		/// codec it cannot save the page.
		/// </summary>
		public static PageWriter Build(ImGearPage page, ArrayList supported, ImGearSaveOptions options, bool convert)
		{
			ImGearDIB dib = page.DIB;
			if (dib == null)
			{
				return null;
			}

			ImGearColorSpaceIDs pageSpace = dib.ColorSpace.Value;
			int colorChannels = dib.ColorSpace.ColorChannelCount;

			foreach (ColorSpaceEntry entry in supported)
			{
				if (entry.ColorSpace != pageSpace || dib.ChannelCount - colorChannels != entry.ExtraChannels)
				{
					continue;
				}

				bool depthsMatch = true;
				foreach (int channelDepth in dib.ChannelDepths)
				{
					if (channelDepth != entry.Depth)
					{
						depthsMatch = false;
					}
				}

				if (!depthsMatch)
				{
					continue;
				}

				ImGearRGBQuad[] palette = entry.Palette;
				if (palette == null && (pageSpace & ImGearColorSpaceIDs.ColorMask) == ImGearColorSpaceIDs.I)
				{
					palette = dib.Palette;
				}

				return new PageWriter(dib.ColorSpace, (int[])dib.ChannelDepths.Clone(), palette, GetPageRaster, true);
			}

			if (!convert)
			{
				return null;
			}

			PageWriter.SaveConversionOptions conversion = new PageWriter.SaveConversionOptions();
			conversion.SupportedPixelFormats = supported;
			conversion.ConversionMode = options != null ? options.ConversionMode : ImGearRasterConversionModes.RCM_OPTIMAL;
			return ColorConversion.ColorSpaceBuilder.Convert(page, conversion);
		}

		/// <summary>
		/// The page's own row; a 1-bit row not yet written is given as a white one.
		/// </summary>
		private static ImGearArrayRef GetPageRaster(ImGearDIB dib, int row, PageWriter writer)
		{
			ImGearArrayRef raster = dib.GetRaster(row);
			if (raster.Content == null && dib.BitDepth == 1)
			{
				raster = new ImGearArrayRef(RasterHelper.CreateBlankRaster(dib.Width), 0);
			}
			return raster;
		}
	}
}
