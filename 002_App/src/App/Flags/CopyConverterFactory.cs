using System;
using ImageGear.Core;

namespace App.Flags {
	/// <summary>
	/// Factory of raw converters: the samples are copied channel by channel and only rescaled to
	/// the target depths, whatever the two spaces mean.
	/// </summary>
	internal sealed class CopyConverterFactory : ColorConverterFactory.IConverterFactory {

		public static readonly CopyConverterFactory Instance = new CopyConverterFactory();

		private CopyConverterFactory() {
		}

		/// <summary>
		/// Takes the options that ask for a raw copy.
		/// </summary>
		public bool IsNotRaw(ColorConverterFactory.ConverterOptions options) {
			return options.Raw;
		}

		/// <summary>
		/// Spaces are compatible when a pixel of each holds its colour channels and alpha in the
		/// same places.
		/// </summary>
		private bool SpacesCompatible(ImageGear.Core.ImGearColorSpace first, ImageGear.Core.ImGearColorSpace second) {
			return (first.ColorChannelCount == second.ColorChannelCount) && (first.ContainsAlpha == second.ContainsAlpha);
		}

		public bool CanConvert(ImageGear.Core.ImGearColorSpace sourceSpace, int[] sourceChannels, ImageGear.Core.ImGearColorSpace targetSpace, int[] targetChannels) {
			// Each target channel is filled from the source channel at the same place.
			return ImageGear.Core.ImGearColorSpace.AreChannelsValid(sourceSpace, sourceChannels) && ImageGear.Core.ImGearColorSpace.AreChannelsValid(targetSpace, targetChannels) && (sourceChannels.Length == targetChannels.Length) && this.SpacesCompatible(sourceSpace, targetSpace);
		}

		public ColorConverter CreateConverter(ImageGear.Core.ImGearColorSpace sourceSpace, object sourceAttribs, int[] sourceChannels, ImageGear.Core.ImGearColorSpace targetSpace, int[] targetChannels, ColorConverter.ConverterFlags flags) {
			return new ColorSpaceConverter(sourceSpace, sourceAttribs, sourceChannels, targetSpace, targetChannels, flags);
		}
	}
}
