using System;

using App.Flags;
using ImageGear.Core;

namespace App.DocumentStorage
{
	/// <summary>
	/// Copies a rendered watermark, an 8-bit RGB page, onto a page at an offset. Watermark pixels
	/// equal to the transparent colour leave the page as it is; the part of the watermark that
	/// falls outside the page is left out.
	/// </summary>
	internal static class RasterOps
	{
		/// <summary>
		/// Writes the colour of the watermark pixel at (x, y) into the target row at targetX.
		/// </summary>
		private delegate void PixelWriter(int x, int y, ImGearPixelArray targetRow, int targetX);

		/// <summary>
		/// For indexed and RGB pages: the watermark is a two-tone mask. Its pixels equal to the
		/// bright colour are painted with the brightest colour the page can hold (for an indexed
		/// page, the brightest palette entry), the other pixels that are not transparent with the
		/// darkest.
		/// </summary>
		internal static void CopyMaskedRaster(ImGearRasterPage target, ImGearRasterPage source, ImGearPixel transparent, ImGearPixel bright, ImGearPoint offset)
		{
			ImGearDIB dib = target.DIB;
			int colorChannels = dib.ColorSpace.ColorChannelCount;
			int[] light = new int[colorChannels];
			int[] dark = new int[colorChannels];
			ImGearRGBQuad[] palette = dib.Palette;
			if (dib.ColorSpace.Color == ImGearColorSpaceIDs.I && palette != null && palette.Length > 0)
			{
				// The entries the page's depth can reach are ranked by their luminance.
				int lightIndex = 0, darkIndex = 0;
				int entries = Math.Min(palette.Length, 1 << dib.ChannelDepths[0]);
				for (int i = 1; i < entries; i++)
				{
					if (Luminance(palette[i]) > Luminance(palette[lightIndex]))
						lightIndex = i;
					if (Luminance(palette[i]) < Luminance(palette[darkIndex]))
						darkIndex = i;
				}
				light[0] = lightIndex;
				dark[0] = darkIndex;
			}
			else
			{
				// An RGB page, or an indexed page without a palette, read as a gray ramp.
				for (int c = 0; c < colorChannels; c++)
					light[c] = MaxSample(dib.ChannelDepths[c]);
			}

			ImGearPixelArray sourceRow = null;
			int rowY = -1;
			Copy(target, source, transparent, offset, delegate(int x, int y, ImGearPixelArray targetRow, int targetX)
			{
				if (y != rowY)
				{
					sourceRow = source.DIB.GetRowCopy(0, y, source.DIB.Width);
					rowY = y;
				}
				int[] color = SameColor(sourceRow, x, bright) ? light : dark;
				for (int c = 0; c < colorChannels; c++)
					SetSample(targetRow, targetX, c, color[c]);
			});
		}

		/// <summary>
		/// For the other pages: the watermark is brought into the page's colour space and
		/// channel depths, and its pixels that are not transparent are written over the page's
		/// colour channels; alpha and extra channels are kept.
		/// </summary>
		internal static void CopyRaster(ImGearRasterPage target, ImGearRasterPage source, ImGearPixel transparent, ImGearPoint offset)
		{
			ImGearDIB dib = target.DIB;
			ImGearColorSpace space = new ImGearColorSpace(dib.ColorSpace.Color);
			int colorChannels = space.ColorChannelCount;
			int[] depths = new int[colorChannels];
			Array.Copy(dib.ChannelDepths, depths, colorChannels);

			ImGearRasterPage converted = (ImGearRasterPage)source.Clone();
			ColorConverterFactory.ConverterOptions options = default(ColorConverterFactory.ConverterOptions);
			options.Raw = false;
			ColorConverterFactory.Create(source.DIB.ColorSpace, source.DIB.Palette, source.DIB.ChannelDepths, space, depths, options, default(ColorConverter.ConverterFlags)).Apply(converted);

			ImGearPixelArray convertedRow = null;
			int rowY = -1;
			Copy(target, source, transparent, offset, delegate(int x, int y, ImGearPixelArray targetRow, int targetX)
			{
				if (y != rowY)
				{
					convertedRow = converted.DIB.GetRowCopy(0, y, converted.DIB.Width);
					rowY = y;
				}
				for (int c = 0; c < colorChannels; c++)
					SetSample(targetRow, targetX, c, GetSample(convertedRow, x, c));
			});
		}

		/// <summary>
		/// Walks the watermark rows that fall on the target and hands every pixel that is not
		/// transparent to the writer; each changed target row is written back.
		/// </summary>
		private static void Copy(ImGearRasterPage target, ImGearRasterPage source, ImGearPixel transparent, ImGearPoint offset, PixelWriter writer)
		{
			ImGearDIB dib = target.DIB;
			ImGearDIB mark = source.DIB;
			int left = Math.Max(0, offset.X);
			int right = Math.Min(dib.Width, offset.X + mark.Width);
			if (right <= left)
				return;
			for (int y = 0; y < mark.Height; y++)
			{
				int targetY = y + offset.Y;
				if (targetY < 0 || targetY >= dib.Height)
					continue;
				ImGearPixelArray markRow = mark.GetRowCopy(0, y, mark.Width);
				ImGearPixelArray targetRow = dib.GetRowCopy(left, targetY, right - left);
				bool changed = false;
				for (int targetX = left; targetX < right; targetX++)
				{
					int x = targetX - offset.X;
					if (SameColor(markRow, x, transparent))
						continue;
					writer(x, y, targetRow, targetX - left);
					changed = true;
				}
				if (changed)
					dib.UpdateRowFrom(left, targetY, targetRow);
			}
		}

		private static bool SameColor(ImGearPixelArray row, int x, ImGearPixel color)
		{
			int channels = Math.Min(color.ChannelCount, row.ChannelCount);
			for (int c = 0; c < channels; c++)
			{
				if (GetSample(row, x, c) != color[c])
					return false;
			}
			return true;
		}

		private static int GetSample(ImGearPixelArray row, int x, int channel)
		{
			object value = row.Data.GetValue(x * row.ChannelCount + channel);
			if (value is byte)
				return (byte)value;
			if (value is short)
				return (ushort)(short)value;
			return (int)value;
		}

		private static void SetSample(ImGearPixelArray row, int x, int channel, int value)
		{
			int index = x * row.ChannelCount + channel;
			if (row.Data is byte[])
				((byte[])row.Data)[index] = (byte)value;
			else if (row.Data is short[])
				((short[])row.Data)[index] = (short)value;
			else
				((int[])row.Data)[index] = value;
		}

		private static int MaxSample(int depth)
		{
			return depth >= 31 ? int.MaxValue : (1 << depth) - 1;
		}

		private static int Luminance(ImGearRGBQuad color)
		{
			return 299 * color.Red + 587 * color.Green + 114 * color.Blue;
		}
	}
}
