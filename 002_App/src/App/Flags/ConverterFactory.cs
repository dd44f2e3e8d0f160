using System;
using ImageGear.Core;

namespace App.Flags {
    //Converting implementation
	internal sealed class ConverterFactory : ColorConverterFactory.IConverterFactory {

		private static ImageGear.Core.ImGearColorSpace indexedSpace = new ImageGear.Core.ImGearColorSpace(ImageGear.Core.ImGearColorSpaceIDs.I);
		public static readonly ConverterFactory Instance = new ConverterFactory();		//Single instance of the class

		/// <summary>
		/// Private constructor
		/// </summary>
		private ConverterFactory() {
		}

		/// <summary>
		/// Checks if converting is requested, that is the options are not raw.
		/// </summary>
		/// <param name="options">Processing options</param>
		/// <returns>True when the options are not raw</returns>
		public bool IsNotRaw(ColorConverterFactory.ConverterOptions options) {
			return (!options.Raw);
		}

		/// <summary>
		/// Checks if two color spaces are compatible
		/// </summary>
		/// <param name="first">Color space 1</param>
		/// <param name="second">Color space 2</param>
		/// <returns>Are spaces compatible or not</returns>
		public bool SpacesCompatible(ImageGear.Core.ImGearColorSpace first, ImageGear.Core.ImGearColorSpace second) {
			// An indexed target is accepted only from a source with as many color channels as the
			// indexed space; any other target is always compatible.
			return (ConverterFactory.indexedSpace.Value != second.Color) || (ConverterFactory.indexedSpace.ColorChannelCount == first.ColorChannelCount);
		}

		/// <summary>
		/// Checks if two color spaces with channels can be converted
		/// </summary>
		/// <param name="sourceSpace">Color space 1</param>
		/// <param name="sourceChannels">Channels in color space 1</param>
		/// <param name="targetSpace">Color space 2</param>
		/// <param name="targetChannels">Channels in color space 2</param>
		/// <returns>Can spaces be converted or not</returns>
		public bool CanConvert(ImageGear.Core.ImGearColorSpace sourceSpace, int[] sourceChannels, ImageGear.Core.ImGearColorSpace targetSpace, int[] targetChannels) {
			return ImageGear.Core.ImGearColorSpace.AreChannelsValid(sourceSpace, sourceChannels) && ImageGear.Core.ImGearColorSpace.AreChannelsValid(targetSpace, targetChannels) && this.SpacesCompatible(sourceSpace, targetSpace);
		}

		/// <summary>
		/// Builds the destination channel depths for converting from one color space to another
		/// </summary>
		/// <param name="sourceSpace">Source color space</param>
		/// <param name="sourceChannels">Source channels</param>
		/// <param name="targetSpace">Destination color space</param>
		/// <returns>Destination channels</returns>
		public int[] BuildOutputChannels(ImageGear.Core.ImGearColorSpace sourceSpace, int[] sourceChannels, ImageGear.Core.ImGearColorSpace targetSpace) {
			// An indexed source converted to a different space is treated as depth 8, not as the
			// width of its index channel.
			int sourceDepth = ((sourceSpace.Color != targetSpace.Color) && (ConverterFactory.indexedSpace.Value == sourceSpace.Color)) ? 8 : FormatPlugins.BitDepthUtil.GetColorChannelDepth(sourceChannels, sourceSpace.ExtraStartIndex);
			// Color channels never get deeper than the source, e.g. source 16 into a target whose
			// maximum is 8 gives 8.
			int targetDepth = FormatPlugins.BitDepthUtil.GetMaxColorDepth(targetSpace.Color), depth = Math.Min(sourceDepth, targetDepth);
			int extraCount = sourceSpace.GetExtraChannelCount(sourceChannels);
			// A target with extra channels always gets at least one, even when the source has
			// none.
			int resultExtraCount = targetSpace.ContainsExtra ? Math.Max(1, extraCount) : 0;
			int[] result = new int[targetSpace.ExtraStartIndex + resultExtraCount];

			App.Imaging.ArrayHelper.Fill(result, 0, targetSpace.ExtraStartIndex, depth);

			if (resultExtraCount > 0) {
				// Source extras are copied as they are; without any, each new extra channel takes
				// the source color depth.
				if (extraCount > 0) Array.Copy(sourceChannels, sourceSpace.ExtraStartIndex, result, targetSpace.ExtraStartIndex, resultExtraCount);
				else App.Imaging.ArrayHelper.Fill(result, targetSpace.ExtraStartIndex, resultExtraCount, sourceDepth);
			}
			// Returns null when the built channels still fail CanConvert.
			return (CanConvert(sourceSpace, sourceChannels, targetSpace, result)) ? result : null;
		}

		/// <summary>
		/// Creates new converting processor
		/// </summary>
		/// <param name="sourceSpace">Source color space</param>
		/// <param name="sourceAttribs">Source color space attributes</param>
		/// <param name="sourceChannels">Source channels</param>
		/// <param name="targetSpace">Destination color space</param>
		/// <param name="targetChannels">Destination channels</param>
		/// <param name="flags">Converter flags</param>
		/// <returns>Converting processor</returns>
		public ColorConverter CreateConverter(ImageGear.Core.ImGearColorSpace sourceSpace, object sourceAttribs, int[] sourceChannels, ImageGear.Core.ImGearColorSpace targetSpace, int[] targetChannels, ColorConverter.ConverterFlags flags) {
			return new DisplayOptions.DefaultColorConverter(sourceSpace, sourceAttribs, sourceChannels, targetSpace, targetChannels, flags);
        }
	}
}
