using System;
using ImageGear.Core;

namespace ImageScaling
{
	/// <summary>
	/// Builds palettes and tells what kind of colours a palette holds.
	/// </summary>
	internal sealed class PaletteUtil
	{
		private PaletteUtil()
		{
		}

		/// <summary>
		/// A gray ramp of 2^depth entries (at most 256) from black to white; depth 1 gives black
		/// and white.
		/// </summary>
		public static ImGearRGBQuad[] CreateDefaultPalette(int depth)
		{
			int count = 1 << Math.Min(Math.Max(depth, 1), 8);
			ImGearRGBQuad[] palette = new ImGearRGBQuad[count];
			for (int i = 0; i < count; i++)
				palette[i] = new ImGearRGBQuad(RampValue(i, count));
			return palette;
		}

		/// <summary>
		/// A palette of 2^depth entries (at most 256) that keeps the entries of palette that fit
		/// and makes the others black.
		/// </summary>
		public static ImGearRGBQuad[] ConvertPalette(ImGearRGBQuad[] palette, int depth)
		{
			int count = 1 << Math.Min(Math.Max(depth, 1), 8);
			ImGearRGBQuad[] result = new ImGearRGBQuad[count];
			if (palette != null)
				Array.Copy(palette, result, Math.Min(count, palette.Length));
			return result;
		}

		/// <summary>
		/// True when entry i is the gray 255 * i / (n - 1): the index is the intensity.
		/// </summary>
		public static bool IsGrayscale(ImGearRGBQuad[] palette)
		{
			if (palette == null || palette.Length < 2)
				return false;
			for (int i = 0; i < palette.Length; i++)
			{
				if (!palette[i].IsGray((byte)RampValue(i, palette.Length)))
					return false;
			}
			return true;
		}

		/// <summary>
		/// True for a two-entry palette of black and white, in either order.
		/// </summary>
		public static bool IsBitonal(ImGearRGBQuad[] palette)
		{
			if (palette == null || palette.Length != 2)
				return false;
			return (palette[0].IsGray(0) && palette[1].IsGray(255)) || (palette[0].IsGray(255) && palette[1].IsGray(0));
		}

		/// <summary>
		/// True for a 256-entry palette whose index holds 3 bits of red, 3 of green and 2 of blue,
		/// from the most significant bit down, each spread evenly over 0 to 255.
		/// </summary>
		public static bool IsRgbPalette(ImGearRGBQuad[] palette)
		{
			if (palette == null || palette.Length != 256)
				return false;
			for (int i = 0; i < 256; i++)
			{
				if (palette[i].Red != RampValue(i >> 5, 8) || palette[i].Green != RampValue((i >> 2) & 7, 8) || palette[i].Blue != RampValue(i & 3, 4))
					return false;
			}
			return true;
		}

		/// <summary>
		/// True when the indices can be worked on as intensities: a gray ramp or black and white.
		/// </summary>
		public static bool IsValidPalette(ImGearRGBQuad[] palette)
		{
			return IsGrayscale(palette) || IsBitonal(palette);
		}

		private static int RampValue(int index, int count)
		{
			return (index * 255 + (count - 1) / 2) / (count - 1);
		}
	}
}
