using System;

using ImageGear.Core;

namespace App.Flags {
	/// <summary>
	/// Picks a converter factory for the options and builds converters through it.
	/// </summary>
	internal sealed class ColorConverterFactory {
		/// <summary>
		/// Options of a conversion; Raw copies the samples between spaces of one layout without
		/// converting colours.
		/// </summary>
		internal struct ConverterOptions {
			public bool Raw;
		}

		/// <summary>
		/// A kind of converter and the checks that say which conversions it can do.
		/// </summary>
		internal interface IConverterFactory {
			bool IsNotRaw(ConverterOptions options);
			bool CanConvert(ImGearColorSpace sourceSpace, int[] sourceChannels, ImGearColorSpace targetSpace, int[] targetChannels);
			ColorConverter CreateConverter(ImGearColorSpace sourceSpace, object sourceAttribs, int[] sourceChannels, ImGearColorSpace targetSpace, int[] targetChannels, ColorConverter.ConverterFlags flags);
		}

		// Asked in this order; the first that accepts the options builds the converter.
		private static readonly IConverterFactory[] factories = new IConverterFactory[] { ConverterFactory.Instance, CopyConverterFactory.Instance };

		private ColorConverterFactory() {
		}

		private static IConverterFactory Find(ConverterOptions options) {
			foreach (IConverterFactory factory in factories) {
				if (factory.IsNotRaw(options)) {
					return factory;
				}
			}
			return factories[0];
		}

		/// <summary>
		/// Builds a converter for the options; the converter throws when the spaces or channels
		/// cannot be converted.
		/// </summary>
		public static ColorConverter Create(ImGearColorSpace sourceSpace, object sourceAttribs, int[] sourceChannels, ImGearColorSpace targetSpace, int[] targetChannels, ConverterOptions options, ColorConverter.ConverterFlags flags) {
			return Find(options).CreateConverter(sourceSpace, sourceAttribs, sourceChannels, targetSpace, targetChannels, flags);
		}

		/// <summary>
		/// True when the colours of the source space can be converted into the target space.
		/// </summary>
		public static bool CanConvert(ImGearColorSpace sourceSpace, ImGearColorSpace targetSpace) {
			if (sourceSpace == null || targetSpace == null) {
				return false;
			}
			return ConverterFactory.Instance.SpacesCompatible(sourceSpace, targetSpace) && ImageResampling.ColorTransform.CanCreate(sourceSpace.Color, targetSpace.Color);
		}

		/// <summary>
		/// Throws PARAMETER_HAS_INVALID_VALUE when the factory cannot convert the given spaces and
		/// channels.
		/// </summary>
		public static void Validate(IConverterFactory factory, ImGearColorSpace sourceSpace, object sourceAttribs, int[] sourceChannels, ImGearColorSpace targetSpace, int[] targetChannels) {
			if (!factory.CanConvert(sourceSpace, sourceChannels, targetSpace, targetChannels)) {
				ImGearException.ThrowError(ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE, string.Empty, targetChannels == null ? 0 : targetChannels.Length);
			}
			// An indexed source needs its palette to be read.
			if (sourceSpace.Color == ImGearColorSpaceIDs.I && targetSpace.Color != ImGearColorSpaceIDs.I && !(sourceAttribs is ImGearRGBQuad[])) {
				ImGearException.ThrowError(ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE, string.Empty, 0);
			}
		}

		/// <summary>
		/// The palette held by space attributes, or null.
		/// </summary>
		public static ImGearRGBQuad[] ToAttributes(object spaceAttribs) {
			return spaceAttribs as ImGearRGBQuad[];
		}

		/// <summary>
		/// Gives the image the attributes of its space: the palette of an indexed image, none for
		/// the others.
		/// </summary>
		public static void SetAttributes(ImGearDIB image, ImGearRGBQuad[] palette) {
			if (image.ColorSpace.Color == ImGearColorSpaceIDs.I) {
				image.Palette = (palette != null) ? palette : ImageScaling.PaletteUtil.CreateDefaultPalette(image.BitDepth);
			}
			else {
				image.Palette = null;
			}
		}

		/// <summary>
		/// Brings the page in line with the space of its new image.
		/// </summary>
		public static void UpdatePage(ImGearRasterPage page) {
			if (page.DIB != null) {
				SetAttributes(page.DIB, page.DIB.Palette);
			}
		}

		/// <summary>
		/// Removes one channel from the image of the page: the alpha channel or an extra channel.
		/// The colour channels cannot be removed. Removing alpha drops it without compositing.
		/// </summary>
		public static void RemoveChannel(ImGearRasterPage page, int channel) {
			ImGearDIB source = page.DIB;
			ImGearColorSpace space = source.ColorSpace;
			int[] depths = source.ChannelDepths;
			if (channel < space.ColorChannelCount || channel >= depths.Length) {
				ImGearException.ThrowError(ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE, string.Empty, channel);
			}
			ImGearColorSpaceIDs id = space.Value;
			if (channel == space.AlphaIndex) {
				id &= ~(ImGearColorSpaceIDs.A | ImGearColorSpaceIDs.P);
			}
			else if (space.GetExtraChannelCount(depths) == 1) {
				id &= ~ImGearColorSpaceIDs.Ex;
			}
			int[] targetDepths = new int[depths.Length - 1];
			Array.Copy(depths, 0, targetDepths, 0, channel);
			Array.Copy(depths, channel + 1, targetDepths, channel, targetDepths.Length - channel);

			ImGearDIB result = ImGearDIB.Create(source.Width, source.Height, new ImGearColorSpace(id), targetDepths, true);
			ImGearDIB.CopyProperties(result, source);
			ImGearExtraChannelInfo[] infos = source.ExtraChannelInfo;
			int extraIndex = channel - space.ExtraStartIndex;
			if (infos != null && extraIndex >= 0 && extraIndex < infos.Length) {
				ImGearExtraChannelInfo[] kept = new ImGearExtraChannelInfo[infos.Length - 1];
				Array.Copy(infos, 0, kept, 0, extraIndex);
				Array.Copy(infos, extraIndex + 1, kept, extraIndex, kept.Length - extraIndex);
				result.ExtraChannelInfo = kept;
			}

			int width = source.Width;
			int sourceCount = depths.Length, targetCount = targetDepths.Length;
			ImGearPixelArray targetPixels = new ImGearPixelArray(width, targetCount, result.BitsPerChannel);
			for (int row = 0; row < source.Height; row++) {
				Array sourceSamples = source.GetRowCopy(0, row, width).Data;
				for (int x = 0; x < width; x++) {
					// The samples before the removed channel and those after it move up together.
					for (int i = 0, j = 0; i < sourceCount; i++) {
						if (i != channel) {
							ImageResampling.ColorTransform.WriteSample(targetPixels.Data, x * targetCount + j++, ImageResampling.ColorTransform.ReadSample(sourceSamples, x * sourceCount + i));
						}
					}
				}
				result.UpdateRowFrom(0, row, targetPixels);
			}
			page.DIB = result;
			UpdatePage(page);
		}
	}
}
