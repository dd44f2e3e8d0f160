/*
 * Composes colour and spot extra channels into the colour samples of a pixel buffer, working in
 * RGB. The constructor builds one ChannelInfo per extra channel, a transform pair between the
 * image colour space and RGB, and an interpolator for the sample depth. ConvertToDestination picks
 * or grows an RGB working buffer and calls Compose. Compose converts to RGB, folds each active
 * channel into every pixel, and converts the result into composition_. Blend runs the same path
 * for one pixel whose colour is given separately.
 */
using System;
using ImageGear.Core;
using Blending;
using ImageResampling;
using ImageTransforms;

namespace ImageDataDescriptors
{
	
	/// <summary>
	/// Routine that performs composition to given buffer.
	/// </summary>
	internal sealed class ExtraChannelCompositor : App.Compositing.Kernels.CompositeKernel
	{
		/// <summary>
		/// Per extra channel settings; a default instance has Active false, so Compose skips that
		/// channel.
		/// </summary>
		private struct ChannelInfo
		{
			public bool Active;
			public ImGearRGBQuad Color;
			/// <summary>
			/// Channel opacity rescaled by ScaleOpacity from a percentage to the top sample value
			/// of the source depth.
			/// </summary>
			public uint Opacity;
		}

		/// <summary>
		/// What the compositor was made for: the storage kind and depth of the samples.
		/// </summary>
		private struct CompositionParameters
		{
			public App.Flags.ColorConverter.ImageSource Source;
		}
		
		/// <summary>
		/// Shared RGB space used as the composition space and to size colorValues and the per-pixel
		/// channel loops.
		/// </summary>
		private static readonly ImGearColorSpace RgbColorSpace = new ImGearColorSpace(ImGearColorSpaceIDs.RGB);

		/// <summary>
		/// Indexed like the infos passed in, and that index is also the extra sample's offset from
		/// colorSpace.ExtraStartIndex.
		/// </summary>
		private ChannelInfo[] channels;
		private ImGearColorSpace colorSpace;
		/// <summary>
		/// RGB working buffer; when the image is already RGB it is composition_ itself, so
		/// composing happens in place.
		/// </summary>
		private ImGearArrayRef compositionBuffer = new ImGearArrayRef();
		private int compositionPixelSize;
		private ColorTransform toComposition, fromComposition;
		private InterpolatorBase interpolator;
		/// <summary>
		/// Scratch colour reused for every channel of every pixel, so one instance must not compose
		/// on two threads at once.
		/// </summary>
		private uint[] colorValues;
		private CompositionParameters Parameters;

		/// <summary>
		/// Composes the colour and spot extra channels described by infos into the colour
		/// channels of pixels of colorSpace, pixelSize samples each.
		/// </summary>
		public ExtraChannelCompositor(App.Flags.ColorConverter.ImageSource source, ImGearColorSpace colorSpace, ImGearExtraChannelInfo[] infos, int pixelSize)
			: base(pixelSize, colorSpace.AlphaIndex, pixelSize, colorSpace.AlphaIndex)
		{
			// Set first, because ScaleOpacity, the transforms and the interpolator all read
			// Parameters.Source.
			Parameters.Source = source;
			colorValues = new uint[RgbColorSpace.ColorChannelCount];
			SetColorSpace(colorSpace);
			SetExtraChannels(infos);
			InitializeTransforms();
			InitializeInterpolator();
		}
		
		private void SetColorSpace(ImGearColorSpace value)
		{
			colorSpace = value;
		}
		
		private void SetExtraChannels(ImGearExtraChannelInfo[] infos)
		{
			channels = new ChannelInfo[infos.Length];

			for (int i = 0; i < channels.Length; i++)
			{
				channels[i] = CreateChannelInfo(infos[i]);
			}
		}

		private void InitializeTransforms()
		{
			// For RGB images both directions are RGB to RGB, so composition can use the pixels in
			// their own layout.
			if (RgbColorSpace.Value == colorSpace.Color)
			{
				toComposition = ColorTransform.Create(Parameters.Source, RgbColorSpace, null, RgbColorSpace);
			    fromComposition = ColorTransform.Create(Parameters.Source, RgbColorSpace, null, RgbColorSpace);
			}
			else
			{
				toComposition = ColorTransform.Create(Parameters.Source, colorSpace, null, RgbColorSpace);
				fromComposition = ColorTransform.Create(Parameters.Source, RgbColorSpace, null, colorSpace);
			}
		}

		private void InitializeInterpolator()
		{
			interpolator = InterpolatorBase.ForDepth(Parameters.Source.ColorDepth);
		}

		public override void ConvertToDestination(ImGearArrayRef buffer, int index)
		{
			base.ConvertToDestination(buffer, index);

			if (RgbColorSpace.Value == colorSpace.Color)
			{
				// Composes in place with the source stride, skipping a copy.
				compositionBuffer = composition_;
				compositionPixelSize = sourcePixelSize_;
			}
			else
			{
				compositionPixelSize = RgbColorSpace.ColorChannelCount;
				
				// Other spaces need a separate buffer of one RGB triple per pixel; it is reused
				// while long enough and replaced only when a longer run arrives.
				int bufferLength = compositionPixelSize * compositionLength_;
				if (compositionBuffer.Content == null || compositionBuffer.Content.Length < bufferLength)
					compositionBuffer = new ImGearArrayRef(new byte[bufferLength]);
			}

			Compose(buffer);
		}

		private void Compose(ImGearArrayRef source)
		{
			// convert image to composition color space
			toComposition.Convert(source, sourcePixelSize_, compositionBuffer, compositionPixelSize, compositionLength_);
			
			byte[] image       = (byte[]) source.Content;
			byte[] composition = (byte[]) compositionBuffer.Content;
			
			int imagePos       = source.Offset + colorSpace.ExtraStartIndex;
			int compositionPos = compositionBuffer.Offset;
			int length         = compositionLength_;
			
			while(length-- != 0)
			{
				// Active channels are applied from the last to the first, each over the result of
				// the ones after it.
				int i = channels.Length;
				
				while(i-- != 0)
				{
					if (!channels[i].Active)
						continue;
			
					// The pixel's own extra sample for this channel is the weight of the first
					// interpolation.
					uint opacity  = image[imagePos + i];
					colorValues[0]    = channels[i].Color.Red;
					colorValues[1]    = channels[i].Color.Green;
					
					colorValues[2]   = channels[i].Color.Blue;
					int count  = RgbColorSpace.ColorChannelCount;

					while(count-- != 0)
					{
						// Mixes the composed sample with the channel colour, weighted by the extra
						// sample, and keeps the result in colorValues.
						colorValues[count] = interpolator.Interpolate(
							(uint)composition[compositionPos + count], 
							colorValues[count], 
							opacity);
					}

					count = RgbColorSpace.ColorChannelCount;

					while(count-- != 0)
					{
						// The second weight is the complement of the channel's scaled opacity;
						// with a top value of 255 and opacity 102 it is 153, and that mix is
						// written back as a byte.
						uint opacity_max = ColorLimits.HighestValues[Parameters.Source.ColorDepth] - channels[i].Opacity;
						composition[compositionPos + count] = (byte) interpolator.Interpolate((uint)composition[compositionPos + count], colorValues[count], opacity_max);
					}
				}
				
				// The image cursor steps by the source pixel size and the composition cursor by
				// its own size, so both stay on the same pixel.
				imagePos      += sourcePixelSize_;
				compositionPos += compositionPixelSize;
			}
			
			// convert the result back
			fromComposition.Convert(compositionBuffer, compositionPixelSize, composition_, sourcePixelSize_, compositionLength_);
		}
		
		public override void ConvertToSource(ImGearArrayRef buffer, int index)
		{
		}

		/// <summary>
		/// Composes the extra channels of the byte pixel at sourceOffset over the blue, green, red
		/// colour at destOffset, which stands in for the pixel's own colour.
		/// </summary>
		public void Blend(byte[] source, int sourceOffset, byte[] dest, int destOffset)
		{
			byte[] pixel = new byte[sourcePixelSize_];
			// Reorders the blue, green, red destination into red, green, blue for the transforms,
			// and the last three lines write it back in the original order.
			byte[] rgb = new byte[] { dest[destOffset + 2], dest[destOffset + 1], dest[destOffset] };
			Array.Copy(source, sourceOffset, pixel, 0, pixel.Length);
			fromComposition.Convert(new ImGearArrayRef(rgb), rgb.Length, new ImGearArrayRef(pixel), pixel.Length, 1);
			ConvertToDestination(new ImGearArrayRef(pixel), 1);
			toComposition.Convert(composition_, sourcePixelSize_, new ImGearArrayRef(rgb), rgb.Length, 1);
			dest[destOffset] = rgb[2];
			dest[destOffset + 1] = rgb[1];
			dest[destOffset + 2] = rgb[0];
		}

		private ChannelInfo CreateChannelInfo(ImGearExtraChannelInfo info)
		{
			// Mask variants are left out, so they yield an inactive entry, as do any other channel
			// kinds.
			if (info is ImGearColorChannelInfo && !(info is ImGearMaskColorChannelInfo))
				return FromColorChannel((ImGearColorChannelInfo) info);

			if (info is ImGearSpotChannelInfo && !(info is ImGearMaskSpotChannelInfo))
				return FromSpotChannel((ImGearSpotChannelInfo) info);

			return new ChannelInfo();
		}

		private ChannelInfo FromColorChannel(ImGearColorChannelInfo channel)
		{
			return new ChannelInfo
			{
				Active  = true,
				Color   = ToRgb(channel.ColorSpace, channel.GetColorValueCopy(), null),
				Opacity = ScaleOpacity(
					(uint) channel.Opacity)};
		}
		
		private ChannelInfo FromSpotChannel(ImGearSpotChannelInfo channel)
		{
			ChannelInfo info = new ChannelInfo();

			ImGearColorBook      book;
			ImGearColorBookColor color;

			// Tries the vendor's own colour book first, then each synonym in order until one is
			// found; with no book, or no colour for the ID, the channel stays inactive.
			if ((book = ImGearColorBooks.Get(channel.VendorID)) != null)
			{
				color = book.Get(channel.ColorID);
			}
			else
			{
				ImGearSpotColorVendorID[] synonyms = 
					ImGearColorBooks.GetSynonyms(channel.VendorID);
				
				foreach (ImGearSpotColorVendorID synonym in synonyms)
				{
					book = ImGearColorBooks.Get(synonym);
					if (book != null)
					{
						break;
					}
				}

				if (book == null)
				{
					return info;
				}
				color = book.Get(channel.ColorID);
			}

			if (color != null)
			{
				info.Active  = true;
				info.Color   = ToRgb(color.ColorSpace, color.GetColorValueCopy(), null);
				info.Opacity = ScaleOpacity((uint) channel.Opacity);
			}

			return info;
		}

		private static ImGearRGBQuad ToRgb(ImGearColorSpace colorSpace, ImGearPixel value, ColorConversion.DibCacheFactory.CacheSource cache)
		{
			byte[] source = new byte[colorSpace.ColorChannelCount];
			byte[] target = new byte[RgbColorSpace.ColorChannelCount];
			for (int i = 0; i < source.Length; i++)
			{
				source[i] = (byte) value[i];
			}

			ColorConverter command = ColorConverter.CreateProfileConverter(colorSpace.Color, null, 1, source.Length, cache == null ? null : cache.Converters);
			command.SetPosition(source, 0, 0, 0);
			command.ConvertPixel(source, 0, target, 0);
			// The converted samples are passed to the quad in reverse order.
			return new ImGearRGBQuad(target[2], target[1], target[0]);
		}

		private uint ScaleOpacity(uint opacity)
		{
			// Turns a percentage into a sample value: with a top value of 255, 40 gives 40 * 255 /
			// 100 = 102.
			return opacity * ColorLimits.HighestValues[Parameters.Source.ColorDepth] / 100;
		}
	}
}
