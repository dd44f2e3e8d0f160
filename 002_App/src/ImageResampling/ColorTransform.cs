using System;
using ImageGear.Core;

namespace ImageResampling
{
	/// <summary>
	/// Converts the colour channels of pixels from one colour space into another. Both buffers
	/// hold samples of the working depth of the source given at creation, in one storage kind;
	/// channels after the colour channels are not touched.
	/// </summary>
	internal abstract class ColorTransform
	{
		/// <summary>
		/// Converts count pixels; each pixel of source is sourcePixelSize samples wide, each of
		/// target targetPixelSize.
		/// </summary>
		public abstract void Convert(ImGearArrayRef source, int sourcePixelSize, ImGearArrayRef target, int targetPixelSize, int count);

		/// <summary>
		/// True when Create can build a transform between the two colour spaces.
		/// </summary>
		public static bool CanCreate(ImGearColorSpaceIDs sourceColor, ImGearColorSpaceIDs targetColor)
		{
			sourceColor &= ImGearColorSpaceIDs.ColorMask;
			targetColor &= ImGearColorSpaceIDs.ColorMask;
			if (sourceColor == targetColor)
				return sourceColor != ImGearColorSpaceIDs.NONE;
			// An indexed target only takes the values of a one-channel source.
			if (targetColor == ImGearColorSpaceIDs.I)
				return sourceColor == ImGearColorSpaceIDs.Gy;
			return IsThroughRgb(sourceColor) && IsThroughRgb(targetColor);
		}

		private static bool IsThroughRgb(ImGearColorSpaceIDs color)
		{
			switch (color)
			{
				case ImGearColorSpaceIDs.RGB:
				case ImGearColorSpaceIDs.Gy:
				case ImGearColorSpaceIDs.I:
				case ImGearColorSpaceIDs.CMY:
				case ImGearColorSpaceIDs.CMYK:
				case ImGearColorSpaceIDs.LAB:
				case ImGearColorSpaceIDs.HLS:
				case ImGearColorSpaceIDs.YIQ:
				case ImGearColorSpaceIDs.YCbCr:
				case ImGearColorSpaceIDs.YUV:
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// Builds the transform from the colours of sourceSpace to those of targetSpace. Spaces
		/// other than RGB go through RGB. sourceAttribs is the palette of an indexed source.
		/// </summary>
		public static ColorTransform Create(App.Flags.ColorConverter.ImageSource source, ImGearColorSpace sourceSpace, object sourceAttribs, ImGearColorSpace targetSpace)
		{
			ImGearColorSpaceIDs sourceColor = sourceSpace.Color, targetColor = targetSpace.Color;
			if (!CanCreate(sourceColor, targetColor))
			{
				ImGearException.ThrowError(ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE, string.Empty, (int)targetColor);
				return null;
			}
			if (sourceColor == targetColor || targetColor == ImGearColorSpaceIDs.I)
				return new CopyTransform(targetSpace.ColorChannelCount);

			ColorTransform toRgb = CreateToRgb(source, sourceColor, sourceAttribs as ImGearRGBQuad[]);
			ColorTransform fromRgb = CreateFromRgb(source, targetColor);
			if (toRgb == null)
				return fromRgb;
			if (fromRgb == null)
				return toRgb;
			return new ChainTransform(toRgb, fromRgb, source.ValueStore);
		}

		private static ColorTransform CreateToRgb(App.Flags.ColorConverter.ImageSource source, ImGearColorSpaceIDs color, ImGearRGBQuad[] palette)
		{
			switch (color)
			{
				case ImGearColorSpaceIDs.Gy:
					return new GrayTransform(true);
				case ImGearColorSpaceIDs.I:
					return new PaletteTransform(palette, source.ColorDepth);
				case ImGearColorSpaceIDs.CMY:
					return new InkTransform(source.ColorDepth, false, true);
				case ImGearColorSpaceIDs.CMYK:
					return new InkTransform(source.ColorDepth, true, true);
				case ImGearColorSpaceIDs.LAB:
					return ColorSpaces.LabToRgbConversion.CreateLabToRgb(source);
				case ImGearColorSpaceIDs.HLS:
					return ColorSpaces.HslToRgbConversion.CreateHslToRgb(source);
				case ImGearColorSpaceIDs.YIQ:
					return ColorSpaces.YiqToRgbConversion.CreateYiqToRgb(source);
				case ImGearColorSpaceIDs.YCbCr:
					return ColorSpaces.YCbCrToRgbConversion.CreateYCbCrToRgb(source);
				case ImGearColorSpaceIDs.YUV:
					return ColorSpaces.YuvToRgbConversion.CreateYuvToRgb(source);
				default:
					return null;
			}
		}

		private static ColorTransform CreateFromRgb(App.Flags.ColorConverter.ImageSource source, ImGearColorSpaceIDs color)
		{
			switch (color)
			{
				case ImGearColorSpaceIDs.Gy:
					return new GrayTransform(false);
				case ImGearColorSpaceIDs.CMY:
					return new InkTransform(source.ColorDepth, false, false);
				case ImGearColorSpaceIDs.CMYK:
					return new InkTransform(source.ColorDepth, true, false);
				case ImGearColorSpaceIDs.LAB:
					return ColorSpaces.LabConversion.CreateLab(source);
				case ImGearColorSpaceIDs.HLS:
					return ColorSpaces.HslConversion.CreateHsl(source);
				case ImGearColorSpaceIDs.YIQ:
					return ColorSpaces.YiqConversion.CreateYiq(source);
				case ImGearColorSpaceIDs.YCbCr:
					return ColorSpaces.YCbCrConversion.CreateYCbCr(source);
				case ImGearColorSpaceIDs.YUV:
					return ColorSpaces.YuvConversion.CreateYuv(source);
				default:
					return null;
			}
		}

		/// <summary>
		/// Reads one sample as unsigned from a byte, short or int array.
		/// </summary>
		public static uint ReadSample(Array samples, int index)
		{
			byte[] bytes = samples as byte[];
			if (bytes != null)
				return bytes[index];
			short[] shorts = samples as short[];
			if (shorts != null)
				return (ushort)shorts[index];
			return (uint)((int[])samples)[index];
		}

		/// <summary>
		/// Writes one unsigned sample into a byte, short or int array, keeping its low bits.
		/// </summary>
		public static void WriteSample(Array samples, int index, uint value)
		{
			byte[] bytes = samples as byte[];
			if (bytes != null)
			{
				bytes[index] = (byte)value;
				return;
			}
			short[] shorts = samples as short[];
			if (shorts != null)
			{
				shorts[index] = (short)(ushort)value;
				return;
			}
			((int[])samples)[index] = (int)value;
		}

		/// <summary>
		/// Copies the colour channels as they are.
		/// </summary>
		private sealed class CopyTransform : ColorTransform
		{
			private readonly int channels;

			public CopyTransform(int channels)
			{
				this.channels = channels;
			}

			public override void Convert(ImGearArrayRef source, int sourcePixelSize, ImGearArrayRef target, int targetPixelSize, int count)
			{
				int s = source.Offset, t = target.Offset;
				for (int i = 0; i < count; i++, s += sourcePixelSize, t += targetPixelSize)
				{
					for (int c = 0; c < channels; c++)
						WriteSample(target.Content, t + c, ReadSample(source.Content, s + c));
				}
			}
		}

		/// <summary>
		/// Runs two transforms one after the other through an RGB buffer.
		/// </summary>
		private sealed class ChainTransform : ColorTransform
		{
			private readonly ColorTransform first, second;
			private readonly ImageTransforms.RasterHelper.ValueStoreKind store;
			private ImGearArrayRef middle;
			private int middleLength;

			public ChainTransform(ColorTransform first, ColorTransform second, ImageTransforms.RasterHelper.ValueStoreKind store)
			{
				this.first = first;
				this.second = second;
				this.store = store;
			}

			public override void Convert(ImGearArrayRef source, int sourcePixelSize, ImGearArrayRef target, int targetPixelSize, int count)
			{
				if (middle == null || middleLength < count)
				{
					middle = ImageTransforms.RasterHelper.CreateArray(ImageTransforms.RasterHelper.ColorModeType.STANDARD, store, 3, count);
					middleLength = count;
				}
				first.Convert(source, sourcePixelSize, middle, 3, count);
				second.Convert(middle, 3, target, targetPixelSize, count);
			}
		}

		/// <summary>
		/// Gray to RGB repeats the value; RGB to gray takes the luma 0.299 R + 0.587 G + 0.114 B.
		/// </summary>
		private sealed class GrayTransform : ColorTransform
		{
			private readonly bool toRgb;

			public GrayTransform(bool toRgb)
			{
				this.toRgb = toRgb;
			}

			public override void Convert(ImGearArrayRef source, int sourcePixelSize, ImGearArrayRef target, int targetPixelSize, int count)
			{
				int s = source.Offset, t = target.Offset;
				for (int i = 0; i < count; i++, s += sourcePixelSize, t += targetPixelSize)
				{
					if (toRgb)
					{
						uint gray = ReadSample(source.Content, s);
						WriteSample(target.Content, t, gray);
						WriteSample(target.Content, t + 1, gray);
						WriteSample(target.Content, t + 2, gray);
					}
					else
					{
						double luma = 0.299 * ReadSample(source.Content, s) + 0.587 * ReadSample(source.Content, s + 1) + 0.114 * ReadSample(source.Content, s + 2);
						WriteSample(target.Content, t, (uint)(luma + 0.5));
					}
				}
			}
		}

		/// <summary>
		/// Looks the index up in the palette and scales the 8-bit entry to the working depth.
		/// </summary>
		private sealed class PaletteTransform : ColorTransform
		{
			private readonly ImGearRGBQuad[] palette;
			private readonly uint highest;

			public PaletteTransform(ImGearRGBQuad[] palette, int depth)
			{
				this.palette = palette ?? new ImGearRGBQuad[0];
				this.highest = ImageDataDescriptors.ColorLimits.HighestValues[depth];
			}

			private uint Scale(byte value)
			{
				return (uint)((value * (ulong)highest + 127) / 255);
			}

			public override void Convert(ImGearArrayRef source, int sourcePixelSize, ImGearArrayRef target, int targetPixelSize, int count)
			{
				int s = source.Offset, t = target.Offset;
				for (int i = 0; i < count; i++, s += sourcePixelSize, t += targetPixelSize)
				{
					uint index = ReadSample(source.Content, s);
					// An index past the palette gives black.
					ImGearRGBQuad entry = (index < palette.Length) ? palette[index] : new ImGearRGBQuad(0);
					WriteSample(target.Content, t, Scale(entry.Red));
					WriteSample(target.Content, t + 1, Scale(entry.Green));
					WriteSample(target.Content, t + 2, Scale(entry.Blue));
				}
			}
		}

		/// <summary>
		/// CMY is the complement of RGB. CMYK takes the common part of the three inks as black:
		/// K = min(C, M, Y), and each ink loses it; back to RGB, R = (highest - C)(highest - K) / highest.
		/// </summary>
		private sealed class InkTransform : ColorTransform
		{
			private readonly ulong highest;
			private readonly bool black;
			private readonly bool toRgb;

			public InkTransform(int depth, bool black, bool toRgb)
			{
				this.highest = ImageDataDescriptors.ColorLimits.HighestValues[depth];
				this.black = black;
				this.toRgb = toRgb;
			}

			public override void Convert(ImGearArrayRef source, int sourcePixelSize, ImGearArrayRef target, int targetPixelSize, int count)
			{
				int s = source.Offset, t = target.Offset;
				for (int i = 0; i < count; i++, s += sourcePixelSize, t += targetPixelSize)
				{
					if (toRgb)
					{
						ulong k = black ? ReadSample(source.Content, s + 3) : 0;
						for (int c = 0; c < 3; c++)
						{
							ulong ink = Math.Min((ulong)ReadSample(source.Content, s + c), highest);
							WriteSample(target.Content, t + c, (uint)(((highest - ink) * (highest - Math.Min(k, highest)) + highest / 2) / highest));
						}
					}
					else
					{
						ulong c0 = highest - Math.Min((ulong)ReadSample(source.Content, s), highest);
						ulong c1 = highest - Math.Min((ulong)ReadSample(source.Content, s + 1), highest);
						ulong c2 = highest - Math.Min((ulong)ReadSample(source.Content, s + 2), highest);
						ulong k = 0;
						if (black)
						{
							k = Math.Min(c0, Math.Min(c1, c2));
							WriteSample(target.Content, t + 3, (uint)k);
						}
						// Each ink is rescaled to what is left after black, so white stays 0 and
						// RGB comes back exactly where K is below highest.
						ulong rest = highest - k;
						WriteSample(target.Content, t, (uint)(rest == 0 ? 0 : ((c0 - k) * highest + rest / 2) / rest));
						WriteSample(target.Content, t + 1, (uint)(rest == 0 ? 0 : ((c1 - k) * highest + rest / 2) / rest));
						WriteSample(target.Content, t + 2, (uint)(rest == 0 ? 0 : ((c2 - k) * highest + rest / 2) / rest));
					}
				}
			}
		}
	}
}
