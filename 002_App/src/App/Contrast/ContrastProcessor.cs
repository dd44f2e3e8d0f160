/*
 * Adjusts the contrast of a DIB's pixels in place by inversion, thresholding, linear gain and
 * bias, gamma, range stretching, histogram equalization or a caller-supplied per-pixel processor.
 * For palette work, each public entry point copies the palette into a one-row RGB DIB, runs itself
 * again on that DIB in PIXEL mode and writes the colors back. Otherwise it builds a stage subclass
 * chosen by BitsPerChannel (8, 16 or 32) and calls RunRows, which walks the rectangle row by row,
 * optionally through an RGB scratch row. Range and histogram stages need RunMinMaxPass or
 * RunHistogramPass before RunRows, because those passes fill the per-stage state that ProcessRow
 * reads.
 */
using System;
using App.Flags;
using FormatCodecs;
using ImageGear.Core;
using ImageGear.Processing;
using ImageScaling;

namespace App.Contrast
{
	/// <summary>
	/// Contrast operations applied to the pixels of a DIB.
	/// </summary>
	internal partial class ContrastProcessor
	{
		/// <summary>
		/// Palette to DIB conversion.
		/// </summary>
		/// <param name="dib"> Palette entries. </param>
		/// <returns> One-row RGB DIB holding the palette, or null if the palette is not made of RGB quads. </returns>
		private static ColorDib PaletteTodib(System.Array dib)
		{
			ColorDib newdib = null;

			// The check compares the runtime type name, so a palette of any other element type
			// yields null and the caller skips the palette step; a null array throws here because
			// GetType is called on it.
			if (!dib.GetType().Name.Equals("ImGearRGBQuad[]"))
			{
				return null;
			}

			ImGearRGBQuad[] paldib = (ImGearRGBQuad[])dib;

			// Three 8-bit channels make a one-row RGB DIB whose buffer holds R, G, B for each
			// palette entry, so the 8-bit pixel stages can treat every palette entry as one pixel
			// of width paldib.Length.
			int[] depths = new int[3];
			depths[0] = 8;
			depths[1] = 8;
			depths[2] = 8;

			ImGearColorSpace cs = new ImGearColorSpace(ImGearColorSpaceIDs.RGB);
			newdib = new ColorDib(paldib.Length, 1, cs, depths, true);

			byte[] buf = (byte[])newdib.m_Pixels;
			int index = 0;

			// Entries are packed in palette order with three bytes each and only Red, Green and
			// Blue copied; a two-entry palette fills the buffer as R0 G0 B0 R1 G1 B1.
			for (int loop = 0; loop < paldib.Length; loop++)
			{
				buf[index++] = paldib[loop].Red;
				buf[index++] = paldib[loop].Green;
				buf[index++] = paldib[loop].Blue;
			}

			return newdib;
		}

		/// <summary>
		/// Pixel to palette conversion.
		/// </summary>
		/// <param name="dib"> Palette entries to update. </param>
		/// <param name="newdib"> One-row RGB DIB holding the new palette colors. </param>
		private static void PixelToPalette(System.Array dib, ColorDib newdib)
		{
			// Each guard returns without touching the palette, so the palette changes only when
			// the DIB has the single-row, three-channel shape that PaletteTodib produces.
			if (!dib.GetType().Name.Equals("ImGearRGBQuad[]"))
			{
				return;
			}

			if (newdib.Height != 1)
			{
				return;
			}

			if (newdib.ChannelCount != 3)
			{
				return;
			}

			ImGearRGBQuad[] paldib = (ImGearRGBQuad[])dib;
			byte[] buf = (byte[])newdib.m_Pixels;
			int loop = 0;
			int index = 0;
			// Reads the buffer in the same R, G, B order PaletteTodib wrote it, so palette entry n
			// receives bytes 3n, 3n+1 and 3n+2 and the round trip keeps each entry in its slot.
			while (loop < paldib.Length)
			{
				paldib[loop].Red = buf[index++];
				paldib[loop].Green = buf[index++];
				paldib[loop].Blue = buf[index++];
				loop++;
			}
		}

		/// <summary>
		/// Checks whether all color channels of every pixel hold the same value.
		/// </summary>
		/// <param name="dib"> Source DIB. </param>
		/// <returns> true when the image carries no color information. </returns>
		public static bool HasUniformPixels(ImGearDIB dib)
		{
			ColorDib src = (ColorDib)dib;

			// A grayscale palette answers the question without reading pixels; any other palette
			// returns false at once, whatever the indices point to.
			if (PaletteUtil.IsGrayscale(src.Palette))
			{
				return true;
			}

			if (src.Palette != null)
			{
				return false;
			}

			// channelCount is the stride from one pixel to the next, while only the first
			// colorChannelCount channels are compared, so extra channels such as alpha never make
			// the result false.
			int channelCount = src.ChannelCount;
			int colorChannelCount = src.ColorSpace.ColorChannelCount;
			int rowLength = src.GetRowLength();
			int width = src.Width;
			int height = src.Height;

			// Each row starts at row * rowLength, which skips any padding at the end of a row. An
			// empty image, or a depth other than 8, 16 or 32 where no switch case matches, falls
			// through to true.
			for (int row = 0; row < height; row++)
			{
				int index = row * rowLength;
				for (int col = 0; col < width; col++, index += channelCount)
				{
					switch (src.BitsPerChannel)
					{
						case 8:
							{
								byte[] pixels = (byte[])src.m_Pixels;
								// Example: an 8-bit RGB pixel (7, 7, 7) passes and the scan moves
								// on, while (7, 7, 8) returns false as soon as the third channel
								// differs from the first.
								byte first = pixels[index];
								for (int channel = 1; channel < colorChannelCount; channel++)
								{
									if (first != pixels[index + channel])
									{
										return false;
									}
								}
								break;
							}
						case 16:
							{
								short[] pixels = (short[])src.m_Pixels;
								short first = pixels[index];
								for (int channel = 1; channel < colorChannelCount; channel++)
								{
									if (first != pixels[index + channel])
									{
										return false;
									}
								}
								break;
							}
						case 32:
							{
								int[] pixels = (int[])src.m_Pixels;
								int first = pixels[index];
								for (int channel = 1; channel < colorChannelCount; channel++)
								{
									if (first != pixels[index + channel])
									{
										return false;
									}
								}
								break;
							}
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Inverts the channel values of a DIB.
		/// </summary>
		/// <param name="dib"> Source DIB, changed in place. </param>
		/// <param name="contrast"> Contrast mode; PALETTE works on the palette entries. </param>
		/// <param name="startChannel"> First channel to process. </param>
		/// <param name="endChannel"> Last channel to process. </param>
		/// <param name="rect"> Rectangle to work on, or null for the whole image. </param>
		/// <param name="convertToRGB"> Whether non-RGB images are processed through RGB. </param>
		/// <returns> The source DIB. </returns>
		public static ImGearDIB ApplyInvertedContrast(ImGearDIB dib, ImGearContrastModes contrast, int startChannel, int endChannel, IImGearRectangle rect, bool convertToRGB)
		{
			ColorDib src = (ColorDib)dib;

			// AUTO becomes PALETTE only for an indexed (I) color model that has a palette; any
			// other AUTO request goes down the pixel path below, the same as PIXEL.
			if (contrast == ImGearContrastModes.AUTO && src.Palette != null && (src.ColorSpace.Value & ImGearColorSpaceIDs.ColorMask) == ImGearColorSpaceIDs.I)
			{
				contrast = ImGearContrastModes.PALETTE;
			}

			if (contrast == ImGearContrastModes.PALETTE)
			{
				// The palette colors are inverted as pixels of a one-row RGB DIB, with no RGB
				// conversion, and copied back; the image's index values are not touched. When the
				// palette is not made of RGB quads nothing changes and the DIB is still returned.
				ColorDib paletteDib = PaletteTodib(src.Palette);
				if (paletteDib != null)
				{
					ApplyInvertedContrast(paletteDib, ImGearContrastModes.PIXEL, 0, 3, null, false);
					PixelToPalette(src.Palette, paletteDib);
				}
				return src;
			}

			DibStageBase stage = null;
			// The stage type is picked by bits per channel; any other depth leaves stage null, and
			// the DIB comes back unchanged.
			switch (src.BitsPerChannel)
			{
				case 8:
					stage = new ByteInvertStage(src, startChannel, endChannel, rect, convertToRGB);
					break;
				case 16:
					stage = new Int16InvertStage(src, startChannel, endChannel, rect, convertToRGB);
					break;
				case 32:
					stage = new Int32InvertStage(src, startChannel, endChannel, rect, convertToRGB);
					break;
			}

			if (stage != null)
			{
				stage.RunRows();
			}
			return src;
		}

		/// <summary>
		/// Inverts every pixel whose channel sum reaches the threshold.
		/// </summary>
		/// <param name="dib"> Source DIB, changed in place. </param>
		/// <param name="threshold"> Threshold per channel. </param>
		/// <param name="startChannel"> First channel of the region processor. </param>
		/// <param name="endChannel"> Last channel of the region processor. </param>
		/// <param name="rect"> Rectangle to work on, or null for the whole image. </param>
		/// <param name="convertToRGB"> Whether non-RGB images are processed through RGB. </param>
		/// <returns> The source DIB. </returns>
		public static ImGearDIB ApplyThreshold(ImGearDIB dib, int threshold, int startChannel, int endChannel, IImGearRectangle rect, bool convertToRGB)
		{
			ColorDib src = (ColorDib)dib;
			// There is no palette branch and no depth switch here: ThresholdStage is built for
			// every depth and chooses its typed loop per row, and the same DIB object is returned.
			ThresholdStage stage = new ThresholdStage(src, threshold, startChannel, endChannel, rect, convertToRGB);
			stage.RunRows();
			return dib;
		}

		/// <summary>
		/// Applies value * gain + bias to the channels, clamped to the channel range.
		/// </summary>
		/// <param name="dib"> Source DIB, changed in place. </param>
		/// <param name="contrast"> Contrast mode; PALETTE works on the palette entries. </param>
		/// <param name="gain"> Scale factor. </param>
		/// <param name="bias"> Constant added after scaling. </param>
		/// <param name="startChannel"> First channel to process. </param>
		/// <param name="endChannel"> Last channel to process. </param>
		/// <param name="rect"> Rectangle to work on, or null for the whole image. </param>
		/// <param name="convertToRGB"> Whether non-RGB images are processed through RGB. </param>
		/// <returns> The source DIB. </returns>
		public static ImGearDIB ApplyLinearContrast(ImGearDIB dib, ImGearContrastModes contrast, double gain, double bias, int startChannel, int endChannel, IImGearRectangle rect, bool convertToRGB)
		{
			ColorDib src = (ColorDib)dib;

			if (contrast == ImGearContrastModes.AUTO && src.Palette != null && (src.ColorSpace.Value & ImGearColorSpaceIDs.ColorMask) == ImGearColorSpaceIDs.I)
			{
				contrast = ImGearContrastModes.PALETTE;
			}

			if (contrast == ImGearContrastModes.PALETTE)
			{
				ColorDib paletteDib = PaletteTodib(src.Palette);
				if (paletteDib != null)
				{
					// Gain and bias act on the palette colors through a one-row RGB DIB, so an
					// indexed image changes its appearance while its indices stay the same.
					ApplyLinearContrast(paletteDib, ImGearContrastModes.PIXEL, gain, bias, 0, 3, null, false);
					PixelToPalette(src.Palette, paletteDib);
				}
				return src;
			}

			DibStageBase stage = null;
			// Worked case, 8-bit unsigned channel whose m_Int32max is 255: gain 1.5 and bias 10
			// turn 200 into 310, clamped to 255; gain -1 and bias 0 turn 55 into (255 - 55) * 1 =
			// 200.
			switch (src.BitsPerChannel)
			{
				case 8:
					stage = new ByteLinearStage(src, startChannel, endChannel, rect, gain, bias, convertToRGB);
					break;
				case 16:
					stage = new Int16LinearStage(src, startChannel, endChannel, rect, gain, bias, convertToRGB);
					break;
				case 32:
					stage = new Int32LinearStage(src, startChannel, endChannel, rect, gain, bias, convertToRGB);
					break;
			}

			if (stage != null)
			{
				stage.RunRows();
			}
			return src;
		}

		/// <summary>
		/// Applies gamma correction to the channels.
		/// </summary>
		/// <param name="dib"> Source DIB, changed in place. </param>
		/// <param name="contrast"> Contrast mode; PALETTE works on the palette entries. </param>
		/// <param name="gamma"> Gamma correction value. </param>
		/// <param name="startChannel"> First channel to process. </param>
		/// <param name="endChannel"> Last channel to process. </param>
		/// <param name="rect"> Rectangle to work on, or null for the whole image. </param>
		/// <param name="convertToRGB"> Whether non-RGB images are processed through RGB. </param>
		/// <returns> The source DIB. </returns>
		public static ImGearDIB ApplyGammaContrast(ImGearDIB dib, ImGearContrastModes contrast, double gamma, int startChannel, int endChannel, IImGearRectangle rect, bool convertToRGB)
		{
			ColorDib src = (ColorDib)dib;

			if (contrast == ImGearContrastModes.AUTO && src.Palette != null && (src.ColorSpace.Value & ImGearColorSpaceIDs.ColorMask) == ImGearColorSpaceIDs.I)
			{
				contrast = ImGearContrastModes.PALETTE;
			}

			if (contrast == ImGearContrastModes.PALETTE)
			{
				ColorDib paletteDib = PaletteTodib(src.Palette);
				if (paletteDib != null)
				{
					// The recursive call passes true for convertToRGB, but the one-row DIB is
					// already RGB, so DibStageBase builds no converters and the palette colors are
					// processed directly.
					ApplyGammaContrast(paletteDib, ImGearContrastModes.PIXEL, gamma, 0, 3, null, true);
					PixelToPalette(src.Palette, paletteDib);
				}
				return src;
			}

			DibStageBase stage = null;
			// The 8-bit and 16-bit depths read precomputed lookup tables, while the 32-bit stage
			// computes Math.Pow for every sample.
			switch (src.BitsPerChannel)
			{
				case 8:
					stage = new ByteLookupStage(src, startChannel, endChannel, rect, gamma, convertToRGB);
					break;
				case 16:
					stage = new UShortGammaLookupStage(src, startChannel, endChannel, rect, gamma, convertToRGB);
					break;
				case 32:
					stage = new Int32GammaStage(src, startChannel, endChannel, rect, gamma, convertToRGB);
					break;
			}

			if (stage != null)
			{
				stage.RunRows();
			}
			return src;
		}

		/// <summary>
		/// Stretches the channel values from their actual range to the full channel range.
		/// </summary>
		/// <param name="dib"> Source DIB, changed in place. </param>
		/// <param name="contrast"> Contrast mode; PALETTE works on the palette entries. </param>
		/// <param name="startChannel"> First channel to process. </param>
		/// <param name="endChannel"> Last channel to process. </param>
		/// <param name="rect"> Rectangle to work on, or null for the whole image. </param>
		/// <param name="convertToRGB"> Whether non-RGB images are processed through RGB. </param>
		/// <returns> The source DIB. </returns>
		public static ImGearDIB ApplyRangeContrast(ImGearDIB dib, ImGearContrastModes contrast, int startChannel, int endChannel, IImGearRectangle rect, bool convertToRGB)
		{
			ColorDib src = (ColorDib)dib;

			if (contrast == ImGearContrastModes.AUTO && src.Palette != null && (src.ColorSpace.Value & ImGearColorSpaceIDs.ColorMask) == ImGearColorSpaceIDs.I)
			{
				contrast = ImGearContrastModes.PALETTE;
			}

			if (contrast == ImGearContrastModes.PALETTE)
			{
				ColorDib paletteDib = PaletteTodib(src.Palette);
				if (paletteDib != null)
				{
					ApplyRangeContrast(paletteDib, ImGearContrastModes.PIXEL, 0, 3, null, true);
					PixelToPalette(src.Palette, paletteDib);
				}
				return src;
			}

			// RunMinMaxPass must run before RunRows: ProcessRow scales each sample by the
			// per-channel minimum and maximum that pass collects, and without it the sentinel
			// start values would be used.
			RangeStageBase stage = null;
			switch (src.BitsPerChannel)
			{
				case 8:
					stage = new ByteRangeStage(src, startChannel, endChannel, rect, convertToRGB);
					break;
				case 16:
					stage = new Int16RangeStage(src, startChannel, endChannel, rect, convertToRGB);
					break;
				case 32:
					stage = new Int32RangeStage(src, startChannel, endChannel, rect, convertToRGB);
					break;
			}

			if (stage != null)
			{
				stage.RunMinMaxPass();
				stage.RunRows();
			}
			return src;
		}

		/// <summary>
		/// Equalizes the histogram of the channels.
		/// </summary>
		/// <param name="dib"> Source DIB, changed in place. </param>
		/// <param name="contrast"> Contrast mode; PALETTE works on the palette entries. </param>
		/// <param name="startChannel"> First channel to process. </param>
		/// <param name="endChannel"> Last channel to process. </param>
		/// <param name="rect"> Rectangle to work on, or null for the whole image. </param>
		/// <returns> The source DIB. </returns>
		public static ImGearDIB ApplyHistogramEqualization(ImGearDIB dib, ImGearContrastModes contrast, int startChannel, int endChannel, IImGearRectangle rect)
		{
			ColorDib src = (ColorDib)dib;

			// PALETTE requested on a DIB without a palette raises
			// IP_FUNCTION_NOT_APPLICABLE_TO_DIB through ImGearException.ThrowError before any
			// pixels are read.
			if (contrast == ImGearContrastModes.PALETTE && src.Palette == null)
			{
				ImGearException.ThrowError(ImGearErrorCodes.IP_FUNCTION_NOT_APPLICABLE_TO_DIB);
			}

			if (contrast == ImGearContrastModes.AUTO && src.Palette != null && (src.ColorSpace.Value & ImGearColorSpaceIDs.ColorMask) == ImGearColorSpaceIDs.I)
			{
				contrast = ImGearContrastModes.PALETTE;
			}

			if (contrast == ImGearContrastModes.PALETTE)
			{
				ColorDib paletteDib = PaletteTodib(src.Palette);
				if (paletteDib != null)
				{
					ApplyHistogramEqualization(paletteDib, ImGearContrastModes.PIXEL, 0, 3, null);
					PixelToPalette(src.Palette, paletteDib);
				}
				return src;
			}

			HistogramStageBase stage = null;
			// Histogram stages are always built with convertToRGB true, so models other than RGB,
			// gray and indexed are equalized on their RGB values. 32-bit channels reach
			// NotApplicableStage, whose constructor raises the not-applicable error.
			switch (src.BitsPerChannel)
			{
				case 8:
					stage = new ByteHistogramStage(src, startChannel, endChannel, rect, true);
					break;
				case 16:
					stage = new UShortHistogramStage(src, startChannel, endChannel, rect, true);
					break;
				case 32:
					stage = new NotApplicableStage(src, startChannel, endChannel, rect, true);
					break;
			}

			if (stage != null)
			{
				// RunHistogramPass replaces the counts with the mapping table, so it must come
				// before RunRows and run only once per stage.
				stage.RunHistogramPass();
				stage.RunRows();
			}
			return src;
		}

		/// <summary>
		/// Passes every pixel of a DIB through a pixel processor.
		/// </summary>
		/// <param name="dib"> Source DIB, changed in place. </param>
		/// <param name="processor"> Processor called for each pixel. </param>
		/// <param name="rect"> Rectangle to work on, or null for the whole image. </param>
		/// <returns> The source DIB. </returns>
		public static ImGearDIB ApplyPixelProcessor(ImGearDIB dib, IImGearPixelProcessor processor, IImGearRectangle rect)
		{
			ColorDib src = (ColorDib)dib;
			// The rectangle is walked here instead of in RunRows, and each pixel goes to
			// ProcessPixelAt; convertToRGB is false, so the processor always sees the DIB's own
			// channels.
			PixelStageBase stage = null;

			switch (src.BitsPerChannel)
			{
				case 8:
					stage = new ByteLookupPixelStage(src, processor, rect, false);
					break;
				case 16:
					stage = new ShortLookupPixelStage(src, processor, rect, false);
					break;
				case 32:
					stage = new IntLookupPixelStage(src, processor, rect, false);
					break;
			}

			if (stage != null)
			{
				int channelCount = stage.m_actchannelcount;
				// Offsets step by stage.m_actchannelcount and last is the start of the final
				// pixel, so the inclusive loop visits m_rectwidth pixels. Example: row offset 0,
				// left 2, width 3 and three channels give offsets 6, 9 and 12; a width of zero
				// makes last smaller than offset and skips the row.
				for (int row = 0; row < stage.m_rectheight; row++)
				{
					int offset = src.GetRowOffset(row + stage.m_recttop) + stage.m_rectleft * channelCount;
					int last = offset + (stage.m_rectwidth - 1) * channelCount;
					for (; offset <= last; offset += channelCount)
					{
						stage.ProcessPixelAt(offset);
					}
				}
			}

			return src;
		}

		/// <summary>
		/// Row processor over a DIB region, optionally working through an RGB copy of each row.
		/// </summary>
		internal class DibStageBase : ChannelLayout
		{
			/// <summary>
			/// Both converters stay null unless the constructor decides to process through RGB;
			/// RunRows and the pre-passes test m_convToRGB to choose the direct or converted path.
			/// </summary>
			protected ColorConverter m_convToRGB;
			protected ColorConverter m_convFromRGB;
			/// <summary>
			/// Scratch RGB row reused for every row of every pass; it holds m_rectwidth pixels of
			/// three channels in the pixel array's own element type.
			/// </summary>
			protected ImGearArrayRef m_rgbRaster;
			/// <summary>
			/// The DIB whose pixel buffer the stages read and write in place; every pass computes
			/// its row offsets from it.
			/// </summary>
			protected ColorDib m_srcdib;

			// ChannelLayout takes a channel count, so the last channel is turned into one; a
			// negative last channel keeps meaning "through the last channel".
			public DibStageBase(ColorDib dib, int startChannel, int endChannel, IImGearRectangle rect, bool convertToRGB)
				: base(dib, startChannel, (endChannel < 0) ? -1 : endChannel - startChannel + 1, rect)
			{
				m_srcdib = dib;
				ImGearColorSpaceIDs colorModel = dib.ColorSpace.Value & ImGearColorSpaceIDs.ColorMask;

				// RGB, gray and indexed models are worked on directly; any other model gets a pair
				// of converters to and from RGB at the DIB's own bit depth, created with Raw set
				// to false and default flags.
				if (convertToRGB && colorModel != ImGearColorSpaceIDs.RGB && colorModel != ImGearColorSpaceIDs.Gy && colorModel != ImGearColorSpaceIDs.I)
				{
					// Using the element type of m_Pixels keeps the scratch row the same array type
					// (byte, short or int) that the typed ProcessRow overrides cast row.Content
					// to.
					Type elementType = dib.m_Pixels.GetType().GetElementType();
					m_rgbRaster = new ImGearArrayRef(Array.CreateInstance(elementType, m_rectwidth * 3));

					ColorConverterFactory.ConverterOptions options = default(ColorConverterFactory.ConverterOptions);
					options.Raw = false;
					int[] rgbDepths = new int[3];
					rgbDepths[0] = rgbDepths[1] = rgbDepths[2] = dib.BitsPerChannel;
					ImGearColorSpace rgbSpace = new ImGearColorSpace(ImGearColorSpaceIDs.RGB);
					m_convToRGB = ColorConverterFactory.Create(dib.ColorSpace, null, dib.ChannelDepths, rgbSpace, rgbDepths, options, default(ColorConverter.ConverterFlags));
					m_convFromRGB = ColorConverterFactory.Create(rgbSpace, null, rgbDepths, dib.ColorSpace, dib.ChannelDepths, options, default(ColorConverter.ConverterFlags));

					// The scratch row has three interleaved channels, so channel indices are
					// capped at 2 and the stride becomes 3; a range ending at channel 3 of the
					// source ends at channel 2 of the RGB row.
					if (m_startchannel > 2)
					{
						m_startchannel = 2;
					}
					if (m_endchannel > 2)
					{
						m_endchannel = 2;
					}
					m_actchannelcount = 3;
				}
			}

			/// <summary>
			/// Default does nothing; the pixel-processor stages override it, and a stage that does
			/// not leaves the pixel as it was.
			/// </summary>
			public virtual void ProcessPixelAt(int offset)
			{
			}

			/// <summary>
			/// Default leaves the row unchanged. Overrides process channels m_startchannel through
			/// m_endchannel from row.Offset, stepping by m_actchannelcount for m_rectwidth pixels.
			/// </summary>
			public virtual void ProcessRow(ImGearArrayRef row)
			{
			}

			public void RunRows()
			{
				for (int row = 0; row < m_rectheight; row++)
				{
					// Row offsets use the DIB's ChannelCount because they address the source
					// buffer, even when the processing itself runs on the RGB scratch row.
					int offset = m_srcdib.GetRowOffset(row + m_recttop) + m_rectleft * m_srcdib.ChannelCount;
					ImGearArrayRef rowRef = new ImGearArrayRef(m_srcdib.m_Pixels, offset);
					if (m_convToRGB == null)
					{
						ProcessRow(rowRef);
					}
					else
					{
						// With conversion the row is converted into m_rgbRaster, processed there
						// and converted back over the same source pixels, so the result always
						// ends up in the DIB's own buffer.
						m_convToRGB.Convert(rowRef, m_rgbRaster, m_rectwidth);
						ProcessRow(m_rgbRaster);
						m_convFromRGB.Convert(m_rgbRaster, rowRef, m_rectwidth);
					}
				}
			}
		}

		/// <summary>
		/// Base for stages that collect a histogram and turn it into an equalization table.
		/// </summary>
		internal abstract class HistogramStageBase : DibStageBase
		{
			/// <summary>
			/// Holds counts after the histogram pass and, after BuildEqualizationTable, the output
			/// value for each input value; one table serves all processed channels.
			/// </summary>
			protected int[] m_histo;
			protected int m_rasterLength;

			public HistogramStageBase(ColorDib dib, int startChannel, int endChannel, IImGearRectangle rect, bool convertToRGB)
				: base(dib, startChannel, endChannel, rect, convertToRGB)
			{
				m_rasterLength = dib.GetRowLength();
			}

			private void BuildEqualizationTable()
			{
				// maxValue is the largest m_Int32max over the active channels and becomes the top
				// of the output range of the table.
				int last = m_histo.Length - 1;
				int maxValue = 0;

				for (int channel = 0; channel < m_actchannelcount; channel++)
				{
					if (maxValue < m_Int32max[channel])
					{
						maxValue = m_Int32max[channel];
					}
				}

				// A running sum turns the counts into a cumulative histogram in place, so each
				// entry holds the number of samples at or below its value.
				for (int index = 0; index < last; index++)
				{
					m_histo[index + 1] += m_histo[index];
				}

				// Each entry becomes (cdf - cdf[0]) * maxValue / (cdf[last] - cdf[0]). Example
				// with 256 entries, 10 samples at 0, 30 at 128 and 60 at 255: cdf is 10, 40 and
				// 100, scale is 255 / 90, so 0 maps to 0, 128 to 85 and 255 to 255.
				double first = m_histo[0];
				double scale = maxValue / (m_histo[last] - first);
				for (int index = 0; index <= last; index++)
				{
					m_histo[index] = (int)((m_histo[index] - first) * scale);
				}
			}

			public virtual void CountRowHistogram(ImGearArrayRef row)
			{
			}

			public void RunHistogramPass()
			{
				// Counts come from the RGB scratch row when converting, which is what ProcessRow
				// will later change; the scratch row is not converted back because the pixels are
				// only read here.
				for (int row = 0; row < m_rectheight; row++)
				{
					int offset = m_srcdib.GetRowOffset(row + m_recttop) + m_rectleft * m_srcdib.ChannelCount;
					ImGearArrayRef rowRef = new ImGearArrayRef(m_srcdib.m_Pixels, offset);
					if (m_convToRGB == null)
					{
						CountRowHistogram(rowRef);
					}
					else
					{
						m_convToRGB.Convert(rowRef, m_rgbRaster, m_rectwidth);
						CountRowHistogram(m_rgbRaster);
					}
				}

				// The table is built once, after every row of the rectangle has been counted.
				BuildEqualizationTable();
			}
		}

		/// <summary>
		/// Histogram equalization of 8-bit channels.
		/// </summary>
		internal class ByteHistogramStage : HistogramStageBase
		{
			public ByteHistogramStage(ColorDib dib, int startChannel, int endChannel, IImGearRectangle rect, bool convertToRGB)
				: base(dib, startChannel, endChannel, rect, convertToRGB)
			{
				// 256 bins give one slot for every possible 8-bit sample.
				m_histo = new int[256];
			}

			public override void CountRowHistogram(ImGearArrayRef row)
			{
				byte[] data = (byte[])row.Content;

				// All processed channels add to the one histogram; a two-pixel region over
				// channels 0 to 2 adds six counts in total.
				for (int channel = m_startchannel; channel <= m_endchannel; channel++)
				{
					int index = row.Offset + channel;
					int end = index + m_rectwidth * m_actchannelcount;

					if (m_srcdib.Signed)
					{
						for (; index < end; index += m_actchannelcount)
						{
							// Signed samples are shifted by 128 so that -128..127 index bins
							// 0..255.
							m_histo[(sbyte)data[index] + 128]++;
						}
					}
					else
					{
						for (; index < end; index += m_actchannelcount)
						{
							m_histo[data[index]]++;
						}
					}
				}
			}

			public override void ProcessRow(ImGearArrayRef row)
			{
				// Each sample is replaced by its table entry; signed samples are looked up with
				// the same +128 shift used while counting.
				byte[] data = (byte[])row.Content;

				for (int channel = m_startchannel; channel <= m_endchannel; channel++)
				{
					int index = row.Offset + channel;
					int end = index + m_rectwidth * m_actchannelcount;

					if (m_srcdib.Signed)
					{
						for (; index < end; index += m_actchannelcount)
						{
							data[index] = (byte)m_histo[(sbyte)data[index] + 128];
						}
					}
					else
					{
						for (; index < end; index += m_actchannelcount)
						{
							data[index] = (byte)m_histo[data[index]];
						}
					}
				}
			}
		}

		/// <summary>
		/// Histogram equalization of 16-bit channels.
		/// </summary>
		internal class UShortHistogramStage : HistogramStageBase
		{
			public UShortHistogramStage(ColorDib dib, int startChannel, int endChannel, IImGearRectangle rect, bool convertToRGB)
				: base(dib, startChannel, endChannel, rect, convertToRGB)
			{
				// 65536 bins give one slot for every possible 16-bit sample.
				m_histo = new int[65536];
			}

			public override void CountRowHistogram(ImGearArrayRef row)
			{
				short[] data = (short[])row.Content;

				for (int channel = m_startchannel; channel <= m_endchannel; channel++)
				{
					int index = row.Offset + channel;
					int end = index + m_rectwidth * m_actchannelcount;

					if (m_srcdib.Signed)
					{
						for (; index < end; index += m_actchannelcount)
						{
							// Signed samples are shifted by 32768 so that -32768..32767 index bins
							// 0..65535; unsigned samples are read through ushort so values above
							// 32767 are not negative.
							m_histo[data[index] + 32768]++;
						}
					}
					else
					{
						for (; index < end; index += m_actchannelcount)
						{
							m_histo[(ushort)data[index]]++;
						}
					}
				}
			}

			public override void ProcessRow(ImGearArrayRef row)
			{
				// Each sample is replaced by its table entry, looked up with the same shift or
				// ushort read used while counting.
				short[] data = (short[])row.Content;

				for (int channel = m_startchannel; channel <= m_endchannel; channel++)
				{
					int index = row.Offset + channel;
					int end = index + m_rectwidth * m_actchannelcount;

					if (m_srcdib.Signed)
					{
						for (; index < end; index += m_actchannelcount)
						{
							data[index] = (short)m_histo[data[index] + 32768];
						}
					}
					else
					{
						for (; index < end; index += m_actchannelcount)
						{
							data[index] = (short)m_histo[(ushort)data[index]];
						}
					}
				}
			}
		}

		/// <summary>
		/// Histogram stage for depths that histogram equalization does not support.
		/// </summary>
		internal class NotApplicableStage : HistogramStageBase
		{
			public NotApplicableStage(ColorDib dib, int startChannel, int endChannel, IImGearRectangle rect, bool convertToRGB)
				: base(dib, startChannel, endChannel, rect, convertToRGB)
			{
				// Building this stage raises IP_FUNCTION_NOT_APPLICABLE_TO_DIB, so 32-bit
				// equalization stops before any pass runs.
				ImGearException.ThrowError(ImGearErrorCodes.IP_FUNCTION_NOT_APPLICABLE_TO_DIB);
			}
		}

		/// <summary>
		/// Base for stages that hand single pixels to a pixel processor.
		/// </summary>
		internal abstract class PixelStageBase : DibStageBase
		{
			protected IImGearPixelProcessor m_processor;
			/// <summary>
			/// One pixel object sized to the DIB's channel count and depth is reused for every
			/// call, so a processor that keeps a reference to it sees its values change with each
			/// pixel.
			/// </summary>
			protected ImGearPixel m_pixel;

			public PixelStageBase(ColorDib dib, IImGearPixelProcessor processor, IImGearRectangle rect, bool convertToRGB)
				: base(dib, 0, dib.ChannelCount, rect, convertToRGB)
			{
				m_processor = processor;
				m_pixel = new ImGearPixel(dib.ChannelCount, dib.BitsPerChannel);
			}
		}

		/// <summary>
		/// Pixel processor stage for 8-bit channels.
		/// </summary>
		internal class ByteLookupPixelStage : PixelStageBase
		{
			private byte[] m_data;
			private byte[] m_values;

			public ByteLookupPixelStage(ColorDib dib, IImGearPixelProcessor processor, IImGearRectangle rect, bool convertToRGB)
				: base(dib, processor, rect, convertToRGB)
			{
				// m_data is the whole pixel buffer and m_values the channel array of the reused
				// pixel; offsets passed to ProcessPixelAt are absolute positions in m_data.
				m_data = (byte[])dib.m_Pixels;
				m_values = (byte[])m_pixel.m_Channels;
			}

			public override void ProcessPixelAt(int offset)
			{
				// Channels m_startchannel through m_endchannel are copied into the pixel, the
				// processor runs, and the same channels are copied back; any other slot of the
				// pixel keeps whatever it held before.
				for (int channel = m_startchannel; channel <= m_endchannel; channel++)
				{
					m_values[channel] = m_data[offset + channel];
				}

				m_processor.ProcessPixel(m_pixel);

				for (int channel = m_startchannel; channel <= m_endchannel; channel++)
				{
					m_data[offset + channel] = m_values[channel];
				}
			}
		}

		/// <summary>
		/// Pixel processor stage for 16-bit channels.
		/// </summary>
		internal class ShortLookupPixelStage : PixelStageBase
		{
			private short[] m_data;
			private short[] m_values;

			public ShortLookupPixelStage(ColorDib dib, IImGearPixelProcessor processor, IImGearRectangle rect, bool convertToRGB)
				: base(dib, processor, rect, convertToRGB)
			{
				m_data = (short[])dib.m_Pixels;
				m_values = (short[])m_pixel.m_Channels;
			}

			public override void ProcessPixelAt(int offset)
			{
				// Same copy-in, process, copy-out sequence as the 8-bit stage, on short samples.
				for (int channel = m_startchannel; channel <= m_endchannel; channel++)
				{
					m_values[channel] = m_data[offset + channel];
				}

				m_processor.ProcessPixel(m_pixel);

				for (int channel = m_startchannel; channel <= m_endchannel; channel++)
				{
					m_data[offset + channel] = m_values[channel];
				}
			}
		}

		/// <summary>
		/// Pixel processor stage for 32-bit channels.
		/// </summary>
		internal class IntLookupPixelStage : PixelStageBase
		{
			private int[] m_data;
			private int[] m_values;

			public IntLookupPixelStage(ColorDib dib, IImGearPixelProcessor processor, IImGearRectangle rect, bool convertToRGB)
				: base(dib, processor, rect, convertToRGB)
			{
				m_data = (int[])dib.m_Pixels;
				m_values = (int[])m_pixel.m_Channels;
			}

			public override void ProcessPixelAt(int offset)
			{
				// Same copy-in, process, copy-out sequence as the 8-bit stage, on int samples.
				for (int channel = m_startchannel; channel <= m_endchannel; channel++)
				{
					m_values[channel] = m_data[offset + channel];
				}

				m_processor.ProcessPixel(m_pixel);

				for (int channel = m_startchannel; channel <= m_endchannel; channel++)
				{
					m_data[offset + channel] = m_values[channel];
				}
			}
		}

		/// <summary>
		/// Gamma correction of 8-bit channels.
		/// </summary>
		internal class ByteGammaStage : DibStageBase
		{
			private double m_gamma;

			public ByteGammaStage(ColorDib dib, int startChannel, int endChannel, IImGearRectangle rect, double gamma, bool convertToRGB)
				: base(dib, startChannel, endChannel, rect, convertToRGB)
			{
				m_gamma = gamma;
			}

			public override void ProcessRow(ImGearArrayRef row)
			{
				byte[] data = (byte[])row.Content;

				for (int channel = m_startchannel; channel <= m_endchannel; channel++)
				{
					int index = row.Offset + channel;
					int end = index + m_rectwidth * m_actchannelcount;
					int max = m_Int32max[channel];

					// Signed samples are normalized as (v - min) / (max - min), raised to gamma,
					// mapped back to the channel range and clamped to min..max before storing.
					if (m_srcdib.Signed)
					{
						int min = m_Int32min[channel];
						int range = max - min;
						for (; index < end; index += m_actchannelcount)
						{
							int value = (int)(Math.Pow(((double)(sbyte)data[index] - (double)min) / range, m_gamma) * range + min);
							if (value > max)
							{
								data[index] = (byte)(sbyte)max;
							}
							else if (value < min)
							{
								data[index] = (byte)(sbyte)min;
							}
							else
							{
								data[index] = (byte)(sbyte)value;
							}
						}
					}
					else
					{
						// Unsigned samples use (v / max)^gamma * max truncated toward zero; with
						// max 255 and gamma 2, 128 becomes 64 because (128 / 255)^2 * 255 is about
						// 64.25. A result above max is stored as max.
						for (; index < end; index += m_actchannelcount)
						{
							int value = (int)(Math.Pow((double)data[index] / (double)max, m_gamma) * max);
							if (value <= max)
							{
								data[index] = (byte)value;
							}
							else
							{
								data[index] = (byte)max;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Gamma correction of 16-bit channels.
		/// </summary>
		internal class Int16GammaStage : DibStageBase
		{
			private double m_gamma;

			public Int16GammaStage(ColorDib dib, int startChannel, int endChannel, IImGearRectangle rect, double gamma, bool convertToRGB)
				: base(dib, startChannel, endChannel, rect, convertToRGB)
			{
				m_gamma = gamma;
			}

			public override void ProcessRow(ImGearArrayRef row)
			{
				short[] data = (short[])row.Content;

				for (int channel = m_startchannel; channel <= m_endchannel; channel++)
				{
					int index = row.Offset + channel;
					int end = index + m_rectwidth * m_actchannelcount;
					int max = m_Int32max[channel];

					if (m_srcdib.Signed)
					{
						int min = m_Int32min[channel];
						int range = max - min;
						for (; index < end; index += m_actchannelcount)
						{
							// Signed 16-bit samples follow the same normalize, raise, map back and
							// clamp steps as the signed 8-bit stage.
							int value = (int)(Math.Pow(((double)data[index] - (double)min) / range, m_gamma) * range + min);
							if (value > max)
							{
								data[index] = (short)max;
							}
							else if (value < min)
							{
								data[index] = (short)min;
							}
							else
							{
								data[index] = (short)value;
							}
						}
					}
					else
					{
						for (; index < end; index += m_actchannelcount)
						{
							// Unsigned samples are read through ushort so values above 32767 keep
							// their magnitude before being divided by max.
							int value = (int)(Math.Pow((double)(ushort)data[index] / (double)max, m_gamma) * max);
							if (value <= max)
							{
								data[index] = (short)(ushort)value;
							}
							else
							{
								data[index] = (short)(ushort)max;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Gamma correction of 32-bit channels.
		/// </summary>
		internal class Int32GammaStage : DibStageBase
		{
			private double m_gamma;

			public Int32GammaStage(ColorDib dib, int startChannel, int endChannel, IImGearRectangle rect, double gamma, bool convertToRGB)
				: base(dib, startChannel, endChannel, rect, convertToRGB)
			{
				m_gamma = gamma;
			}

			public override void ProcessRow(ImGearArrayRef row)
			{
				int[] data = (int[])row.Content;

				for (int channel = m_startchannel; channel <= m_endchannel; channel++)
				{
					int index = row.Offset + channel;
					int end = index + m_rectwidth * m_actchannelcount;
					// Limits come from the 64-bit tables and value stays a double, so unsigned
					// samples up to the uint range are compared against max without int overflow.
					long max = m_Int64max[channel];

					if (m_srcdib.Signed)
					{
						long min = m_Int64min[channel];
						long range = max - min;
						for (; index < end; index += m_actchannelcount)
						{
							double value = Math.Pow(((double)data[index] - (double)min) / range, m_gamma) * range + min;
							if (value > max)
							{
								data[index] = (int)max;
							}
							else if (value < min)
							{
								data[index] = (int)min;
							}
							else
							{
								data[index] = (int)value;
							}
						}
					}
					else
					{
						for (; index < end; index += m_actchannelcount)
						{
							// The uint read keeps samples above int.MaxValue positive; the result
							// is written back through uint to keep the same bit pattern.
							double value = Math.Pow((double)(uint)data[index] / (double)max, m_gamma) * max;
							if (value > max)
							{
								data[index] = (int)(uint)max;
							}
							else
							{
								data[index] = (int)(uint)value;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Gamma correction of 8-bit channels through a lookup table.
		/// </summary>
		internal partial class ByteLookupStage : DibStageBase
		{
			private double m_gamma;
			private byte[] m_lookup;

			public override void ProcessRow(ImGearArrayRef row)
			{
				byte[] data = (byte[])row.Content;

				for (int channel = m_startchannel; channel <= m_endchannel; channel++)
				{
					int index = row.Offset + channel;
					int end = index + m_rectwidth * m_actchannelcount;

					// An unsigned sample indexes m_lookup directly; a signed sample is shifted by
					// the channel minimum before the lookup and shifted back after, then stored
					// through sbyte.
					if (m_srcdib.Signed)
					{
						int min = m_Int32min[channel];
						for (; index < end; index += m_actchannelcount)
						{
							data[index] = (byte)(sbyte)(m_lookup[(sbyte)data[index] - min] + min);
						}
					}
					else
					{
						for (; index < end; index += m_actchannelcount)
						{
							data[index] = m_lookup[data[index]];
						}
					}
				}
			}
		}

		/// <summary>
		/// Gamma correction of 16-bit channels through a lookup table.
		/// </summary>
		internal class UShortGammaLookupStage : DibStageBase
		{
			private double m_gamma;
			private ushort[] m_lookup = new ushort[65536];

			public UShortGammaLookupStage(ColorDib dib, int startChannel, int endChannel, IImGearRectangle rect, double gamma, bool convertToRGB)
				: base(dib, startChannel, endChannel, rect, convertToRGB)
			{
				m_gamma = gamma;

				// One entry per 16-bit value, computed as (v / 65535)^gamma * 65535, truncated and
				// capped at 65535; with gamma 0.5, 16384 maps to 32767.
				for (int value = 0; value < 65536; value++)
				{
					double corrected = Math.Pow(value / 65535d, gamma) * 65535d;
					if (corrected > 65535d)
					{
						m_lookup[value] = 65535;
					}
					else
					{
						m_lookup[value] = (ushort)corrected;
					}
				}
			}

			public override void ProcessRow(ImGearArrayRef row)
			{
				short[] data = (short[])row.Content;

				for (int channel = m_startchannel; channel <= m_endchannel; channel++)
				{
					int index = row.Offset + channel;
					int end = index + m_rectwidth * m_actchannelcount;

					if (m_srcdib.Signed)
					{
						// Signed samples index the table at value minus the channel minimum and
						// get the minimum added back, so the mapping acts on each value's distance
						// from the bottom of the range.
						int min = m_Int32min[channel];
						for (; index < end; index += m_actchannelcount)
						{
							data[index] = (short)(m_lookup[data[index] - min] + min);
						}
					}
					else
					{
						for (; index < end; index += m_actchannelcount)
						{
							// Unsigned samples are read through ushort so the full 0..65535 range
							// indexes the table.
							data[index] = (short)m_lookup[(ushort)data[index]];
						}
					}
				}
			}
		}

		/// <summary>
		/// Base for stages that first collect the per-channel minimum and maximum.
		/// </summary>
		internal abstract class RangeStageBase : DibStageBase
		{
			/// <summary>
			/// Per-channel extremes: the int arrays serve 8- and 16-bit stages, the long arrays the
			/// 32-bit one. They are indexed by channel number and sized by m_actchannelcount after
			/// any RGB capping.
			/// </summary>
			protected int[] m_min;
			protected int[] m_max;
			protected long[] m_min64;
			protected long[] m_max64;

			public RangeStageBase(ColorDib dib, int startChannel, int endChannel, IImGearRectangle rect, bool convertToRGB)
				: base(dib, startChannel, endChannel, rect, convertToRGB)
			{
				m_min = new int[m_actchannelcount];
				m_max = new int[m_actchannelcount];
				m_min64 = new long[m_actchannelcount];
				m_max64 = new long[m_actchannelcount];

				// Sentinels start at the opposite extremes so the first sample of each channel
				// replaces both its minimum and maximum.
				for (int channel = 0; channel < m_actchannelcount; channel++)
				{
					m_min[channel] = int.MaxValue;
					m_max[channel] = int.MinValue;
					m_min64[channel] = long.MaxValue;
					m_max64[channel] = long.MinValue;
				}
			}

			public void RunMinMaxPass()
			{
				// Reads the same rows RunRows will visit, from the RGB scratch row when
				// converting; pixels are not changed by this pass.
				for (int row = 0; row < m_rectheight; row++)
				{
					int offset = m_srcdib.GetRowOffset(row + m_recttop) + m_rectleft * m_srcdib.ChannelCount;
					ImGearArrayRef rowRef = new ImGearArrayRef(m_srcdib.m_Pixels, offset);
					if (m_convToRGB == null)
					{
						CollectRowMinMax(rowRef);
					}
					else
					{
						m_convToRGB.Convert(rowRef, m_rgbRaster, m_rectwidth);
						CollectRowMinMax(m_rgbRaster);
					}
				}
			}

			public virtual void CollectRowMinMax(ImGearArrayRef row)
			{
			}
		}

		/// <summary>
		/// Range stretch of 8-bit channels.
		/// </summary>
		internal class ByteRangeStage : RangeStageBase
		{
			public ByteRangeStage(ColorDib dib, int startChannel, int endChannel, IImGearRectangle rect, bool convertToRGB)
				: base(dib, startChannel, endChannel, rect, convertToRGB)
			{
			}

			public override void CollectRowMinMax(ImGearArrayRef row)
			{
				byte[] data = (byte[])row.Content;

				for (int channel = m_startchannel; channel <= m_endchannel; channel++)
				{
					int index = row.Offset + channel;
					int end = index + m_rectwidth * m_actchannelcount;

					// Signed bytes are read through sbyte so -128..127 order correctly against the
					// int extremes.
					if (m_srcdib.Signed)
					{
						for (; index < end; index += m_actchannelcount)
						{
							if (m_min[channel] > (sbyte)data[index])
							{
								m_min[channel] = (sbyte)data[index];
							}
							if (m_max[channel] < (sbyte)data[index])
							{
								m_max[channel] = (sbyte)data[index];
							}
						}
					}
					else
					{
						for (; index < end; index += m_actchannelcount)
						{
							if (m_min[channel] > data[index])
							{
								m_min[channel] = data[index];
							}
							if (m_max[channel] < data[index])
							{
								m_max[channel] = data[index];
							}
						}
					}
				}
			}

			public override void ProcessRow(ImGearArrayRef row)
			{
				byte[] data = (byte[])row.Content;

				for (int channel = m_startchannel; channel <= m_endchannel; channel++)
				{
					int index = row.Offset + channel;
					int end = index + m_rectwidth * m_actchannelcount;
					int targetMin = m_Int32min[channel];
					int sourceMin = m_min[channel];
					// Maps the observed range onto the channel range: (v - srcMin) * (targetMax -
					// targetMin) / (srcMax - srcMin) + targetMin. Example: unsigned values
					// spanning 50..150 with target 0..255 give scale 2.55, so 50 becomes 0 and 100
					// becomes 127.
					double scale = (double)(m_Int32max[channel] - m_Int32min[channel]) / (double)(m_max[channel] - m_min[channel]);

					if (m_srcdib.Signed)
					{
						for (; index < end; index += m_actchannelcount)
						{
							data[index] = (byte)(sbyte)(((sbyte)data[index] - sourceMin) * scale + targetMin);
						}
					}
					else
					{
						for (; index < end; index += m_actchannelcount)
						{
							data[index] = (byte)((data[index] - sourceMin) * scale + targetMin);
						}
					}
				}
			}
		}

		/// <summary>
		/// Range stretch of 16-bit channels.
		/// </summary>
		internal class Int16RangeStage : RangeStageBase
		{
			public Int16RangeStage(ColorDib dib, int startChannel, int endChannel, IImGearRectangle rect, bool convertToRGB)
				: base(dib, startChannel, endChannel, rect, convertToRGB)
			{
			}

			public override void CollectRowMinMax(ImGearArrayRef row)
			{
				short[] data = (short[])row.Content;

				for (int channel = m_startchannel; channel <= m_endchannel; channel++)
				{
					int index = row.Offset + channel;
					int end = index + m_rectwidth * m_actchannelcount;

					if (m_srcdib.Signed)
					{
						for (; index < end; index += m_actchannelcount)
						{
							if (m_min[channel] > data[index])
							{
								m_min[channel] = data[index];
							}
							if (m_max[channel] < data[index])
							{
								m_max[channel] = data[index];
							}
						}
					}
					else
					{
						// Unsigned samples are read through ushort so 32768..65535 are not taken
						// as negative.
						for (; index < end; index += m_actchannelcount)
						{
							if (m_min[channel] > (ushort)data[index])
							{
								m_min[channel] = (ushort)data[index];
							}
							if (m_max[channel] < (ushort)data[index])
							{
								m_max[channel] = (ushort)data[index];
							}
						}
					}
				}
			}

			public override void ProcessRow(ImGearArrayRef row)
			{
				short[] data = (short[])row.Content;

				for (int channel = m_startchannel; channel <= m_endchannel; channel++)
				{
					int index = row.Offset + channel;
					int end = index + m_rectwidth * m_actchannelcount;
					int targetMin = m_Int32min[channel];
					int sourceMin = m_min[channel];
					// Same stretch as the 8-bit stage; unsigned samples are read through ushort
					// before subtracting sourceMin and stored back through ushort.
					double scale = (double)(m_Int32max[channel] - m_Int32min[channel]) / (double)(m_max[channel] - m_min[channel]);

					if (m_srcdib.Signed)
					{
						for (; index < end; index += m_actchannelcount)
						{
							data[index] = (short)((data[index] - sourceMin) * scale + targetMin);
						}
					}
					else
					{
						for (; index < end; index += m_actchannelcount)
						{
							data[index] = (short)(ushort)(((ushort)data[index] - sourceMin) * scale + targetMin);
						}
					}
				}
			}
		}

		/// <summary>
		/// Range stretch of 32-bit channels.
		/// </summary>
		internal class Int32RangeStage : RangeStageBase
		{
			public Int32RangeStage(ColorDib dib, int startChannel, int endChannel, IImGearRectangle rect, bool convertToRGB)
				: base(dib, startChannel, endChannel, rect, convertToRGB)
			{
			}

			public override void CollectRowMinMax(ImGearArrayRef row)
			{
				int[] data = (int[])row.Content;

				for (int channel = m_startchannel; channel <= m_endchannel; channel++)
				{
					int index = row.Offset + channel;
					int end = index + m_rectwidth * m_actchannelcount;

					// Extremes go into the long arrays; unsigned samples are read through uint so
					// the full 0..4294967295 range orders correctly.
					if (m_srcdib.Signed)
					{
						for (; index < end; index += m_actchannelcount)
						{
							if (m_min64[channel] > data[index])
							{
								m_min64[channel] = data[index];
							}
							if (m_max64[channel] < data[index])
							{
								m_max64[channel] = data[index];
							}
						}
					}
					else
					{
						for (; index < end; index += m_actchannelcount)
						{
							if (m_min64[channel] > (uint)data[index])
							{
								m_min64[channel] = (uint)data[index];
							}
							if (m_max64[channel] < (uint)data[index])
							{
								m_max64[channel] = (uint)data[index];
							}
						}
					}
				}
			}

			public override void ProcessRow(ImGearArrayRef row)
			{
				int[] data = (int[])row.Content;

				for (int channel = m_startchannel; channel <= m_endchannel; channel++)
				{
					int index = row.Offset + channel;
					int end = index + m_rectwidth * m_actchannelcount;
					long targetMin = m_Int64min[channel];
					long sourceMin = m_min64[channel];
					// Scale uses the 64-bit limits, and unsigned samples are widened to long
					// before sourceMin is subtracted so large uint values keep their magnitude.
					double scale = (double)(m_Int64max[channel] - m_Int64min[channel]) / (double)(m_max64[channel] - m_min64[channel]);

					if (m_srcdib.Signed)
					{
						for (; index < end; index += m_actchannelcount)
						{
							data[index] = (int)((data[index] - sourceMin) * scale + targetMin);
						}
					}
					else
					{
						for (; index < end; index += m_actchannelcount)
						{
							data[index] = (int)(uint)(((long)(uint)data[index] - sourceMin) * scale + targetMin);
						}
					}
				}
			}
		}

		/// <summary>
		/// Linear adjustment of 8-bit channels.
		/// </summary>
		internal class ByteLinearStage : DibStageBase
		{
			private double m_gain;
			private double m_bias;

			public ByteLinearStage(ColorDib dib, int startChannel, int endChannel, IImGearRectangle rect, double gain, double bias, bool convertToRGB)
				: base(dib, startChannel, endChannel, rect, convertToRGB)
			{
				m_bias = bias;
				m_gain = gain;
			}

			public override void ProcessRow(ImGearArrayRef row)
			{
				byte[] data = (byte[])row.Content;
				// end is shared by all channels because each channel loop starts at row.Offset +
				// channel and steps by the full pixel stride, stopping after m_rectwidth pixels.
				int end = row.Offset + m_rectwidth * m_actchannelcount;

				for (int channel = m_startchannel; channel <= m_endchannel; channel++)
				{
					int max = m_Int32max[channel];
					int min = m_Int32min[channel];

					for (int index = row.Offset + channel; index < end; index += m_actchannelcount)
					{
						if (m_srcdib.Signed)
						{
							// Non-negative gain scales the sample directly; negative gain scales
							// its distance from max instead, so with max 255, gain -0.5 and bias 0
							// the value 55 becomes 100.
							int value = m_gain >= 0d
								? (int)((sbyte)data[index] * m_gain + m_bias)
								: (int)(-((sbyte)max - (sbyte)data[index]) * m_gain + m_bias);
							// The result, truncated toward zero, is clamped to the channel's
							// min..max before storing, so no value wraps past the channel limits.
							if (value < min)
							{
								data[index] = (byte)(sbyte)min;
							}
							else if (value > max)
							{
								data[index] = (byte)(sbyte)max;
							}
							else
							{
								data[index] = (byte)(sbyte)value;
							}
						}
						else
						{
							int value = m_gain >= 0d
								? (int)(data[index] * m_gain + m_bias)
								: (int)(-((byte)max - data[index]) * m_gain + m_bias);
							if (value < min)
							{
								data[index] = (byte)min;
							}
							else if (value > max)
							{
								data[index] = (byte)max;
							}
							else
							{
								data[index] = (byte)value;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Linear adjustment of 16-bit channels.
		/// </summary>
		internal class Int16LinearStage : DibStageBase
		{
			private double m_gain;
			private double m_bias;

			public Int16LinearStage(ColorDib dib, int startChannel, int endChannel, IImGearRectangle rect, double gain, double bias, bool convertToRGB)
				: base(dib, startChannel, endChannel, rect, convertToRGB)
			{
				m_bias = bias;
				m_gain = gain;
			}

			public override void ProcessRow(ImGearArrayRef row)
			{
				short[] data = (short[])row.Content;
				int end = row.Offset + m_rectwidth * m_actchannelcount;

				for (int channel = m_startchannel; channel <= m_endchannel; channel++)
				{
					int max = m_Int32max[channel];
					int min = m_Int32min[channel];

					for (int index = row.Offset + channel; index < end; index += m_actchannelcount)
					{
						if (m_srcdib.Signed)
						{
							int value = m_gain >= 0d
								? (int)(data[index] * m_gain + m_bias)
								: (int)(-((short)max - data[index]) * m_gain + m_bias);
							if (value < min)
							{
								data[index] = (short)min;
							}
							else if (value > max)
							{
								data[index] = (short)max;
							}
							else
							{
								data[index] = (short)value;
							}
						}
						else
						{
							// Unsigned samples are read through ushort so values above 32767 keep
							// their magnitude in both the direct and the mirrored formula.
							int value = m_gain >= 0d
								? (int)((ushort)data[index] * m_gain + m_bias)
								: (int)(-((ushort)max - (ushort)data[index]) * m_gain + m_bias);
							if (value < min)
							{
								data[index] = (short)(ushort)min;
							}
							else if (value > max)
							{
								data[index] = (short)(ushort)max;
							}
							else
							{
								data[index] = (short)(ushort)value;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Linear adjustment of 32-bit channels.
		/// </summary>
		internal class Int32LinearStage : DibStageBase
		{
			private double m_gain;
			private double m_bias;

			public Int32LinearStage(ColorDib dib, int startChannel, int endChannel, IImGearRectangle rect, double gain, double bias, bool convertToRGB)
				: base(dib, startChannel, endChannel, rect, convertToRGB)
			{
				m_bias = bias;
				m_gain = gain;
			}

			public override void ProcessRow(ImGearArrayRef row)
			{
				int[] data = (int[])row.Content;
				int end = row.Offset + m_rectwidth * m_actchannelcount;

				for (int channel = m_startchannel; channel <= m_endchannel; channel++)
				{
					long max = m_Int64max[channel];
					long min = m_Int64min[channel];

					for (int index = row.Offset + channel; index < end; index += m_actchannelcount)
					{
						if (m_srcdib.Signed)
						{
							// long arithmetic lets results beyond the int range be clamped to the
							// channel limits before the cast back to int.
							long value = m_gain >= 0d
								? (long)(data[index] * m_gain + m_bias)
								: (long)(-(max - data[index]) * m_gain + m_bias);
							if (value < min)
							{
								data[index] = (int)min;
							}
							else if (value > max)
							{
								data[index] = (int)max;
							}
							else
							{
								data[index] = (int)value;
							}
						}
						else
						{
							long value = m_gain >= 0d
								? (long)((uint)data[index] * m_gain + m_bias)
								: (long)(-(long)(uint)((int)(uint)max - data[index]) * m_gain + m_bias);
							if (value < min)
							{
								data[index] = (int)(uint)min;
							}
							else if (value > max)
							{
								data[index] = (int)(uint)max;
							}
							else
							{
								data[index] = (int)(uint)value;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Inverts the pixels whose channel sum reaches the threshold.
		/// </summary>
		internal class ThresholdStage : DibStageBase
		{
			protected int m_threshold;

			public ThresholdStage(ColorDib dib, int threshold, int startChannel, int endChannel, IImGearRectangle rect, bool convertToRGB)
				: base(dib, startChannel, endChannel, rect, convertToRGB)
			{
				// The per-channel threshold is multiplied by the active channel count so it can be
				// compared with the sum of all channels; threshold 100 on three channels becomes
				// 300.
				m_threshold = threshold * m_actchannelcount;
			}

			public override void ProcessRow(ImGearArrayRef row)
			{
				// All m_actchannelcount channels of each pixel are summed and inverted together;
				// m_startchannel and m_endchannel play no part here.
				int index = row.Offset;
				int end = index + m_rectwidth * m_actchannelcount;

				// Depths other than 8, 16 or 32 match no case, and the row is left as it is.
				switch (m_srcdib.BitsPerChannel)
				{
					case 8:
						{
							byte[] data = (byte[])row.Content;
							for (; index < end; index += m_actchannelcount)
							{
								int sum = 0;
								if (m_srcdib.Signed)
								{
									for (int channel = 0; channel < m_actchannelcount; channel++)
									{
										sum += (sbyte)data[index + channel];
									}
									if (sum >= m_threshold)
									{
										for (int channel = 0; channel < m_actchannelcount; channel++)
										{
											data[index + channel] = (byte)(sbyte)(m_Int32max[channel] - (sbyte)data[index + channel]);
										}
									}
								}
								else
								{
									for (int channel = 0; channel < m_actchannelcount; channel++)
									{
										sum += data[index + channel];
									}
									// Example, unsigned 8-bit with max 255: with a threshold of
									// 300, pixel (120, 90, 100) sums to 310 and becomes (135, 165,
									// 155); a pixel summing to 299 stays as it is.
									if (sum >= m_threshold)
									{
										for (int channel = 0; channel < m_actchannelcount; channel++)
										{
											data[index + channel] = (byte)(m_Int32max[channel] - data[index + channel]);
										}
									}
								}
							}
							break;
						}
					case 16:
						{
							short[] data = (short[])row.Content;
							for (; index < end; index += m_actchannelcount)
							{
								int sum = 0;
								if (m_srcdib.Signed)
								{
									for (int channel = 0; channel < m_actchannelcount; channel++)
									{
										sum += data[index + channel];
									}
									if (sum >= m_threshold)
									{
										for (int channel = 0; channel < m_actchannelcount; channel++)
										{
											data[index + channel] = (short)(m_Int32max[channel] - data[index + channel]);
										}
									}
								}
								else
								{
									for (int channel = 0; channel < m_actchannelcount; channel++)
									{
										sum += (ushort)data[index + channel];
									}
									if (sum >= m_threshold)
									{
										for (int channel = 0; channel < m_actchannelcount; channel++)
										{
											data[index + channel] = (short)(ushort)(m_Int32max[channel] - (ushort)data[index + channel]);
										}
									}
								}
							}
							break;
						}
					case 32:
						{
							int[] data = (int[])row.Content;
							for (; index < end; index += m_actchannelcount)
							{
								// 32-bit sums use long, since several int or uint channels
								// together can exceed the int range.
								long sum = 0L;
								if (m_srcdib.Signed)
								{
									for (int channel = 0; channel < m_actchannelcount; channel++)
									{
										sum += data[index + channel];
									}
									if (sum >= m_threshold)
									{
										for (int channel = 0; channel < m_actchannelcount; channel++)
										{
											data[index + channel] = (int)(m_Int64max[channel] - data[index + channel]);
										}
									}
								}
								else
								{
									for (int channel = 0; channel < m_actchannelcount; channel++)
									{
										sum += (uint)data[index + channel];
									}
									if (sum >= m_threshold)
									{
										for (int channel = 0; channel < m_actchannelcount; channel++)
										{
											data[index + channel] = (int)(uint)(m_Int64max[channel] - (long)(uint)data[index + channel]);
										}
									}
								}
							}
							break;
						}
				}
			}
		}

		/// <summary>
		/// Inversion of 8-bit channels.
		/// </summary>
		internal class ByteInvertStage : DibStageBase
		{
			public ByteInvertStage(ColorDib dib, int startChannel, int endChannel, IImGearRectangle rect, bool convertToRGB)
				: base(dib, startChannel, endChannel, rect, convertToRGB)
			{
			}

			public override void ProcessRow(ImGearArrayRef row)
			{
				byte[] data = (byte[])row.Content;
				int offset = row.Offset;

				for (int channel = m_startchannel; channel <= m_endchannel; channel++)
				{
					int index = offset + channel;
					int end = index + m_rectwidth * m_actchannelcount;
					int max = m_Int32max[channel];

					// m_bSigned selects signed arithmetic; unsigned samples become max - value, so
					// 200 becomes 55 when max is 255.
					if (m_bSigned)
					{
						for (; index < end; index += m_actchannelcount)
						{
							data[index] = (byte)((sbyte)max - (sbyte)data[index]);
						}
					}
					else
					{
						for (; index < end; index += m_actchannelcount)
						{
							data[index] = (byte)(max - data[index]);
						}
					}
				}
			}
		}

		/// <summary>
		/// Inversion of 16-bit channels.
		/// </summary>
		internal class Int16InvertStage : DibStageBase
		{
			public Int16InvertStage(ColorDib dib, int startChannel, int endChannel, IImGearRectangle rect, bool convertToRGB)
				: base(dib, startChannel, endChannel, rect, convertToRGB)
			{
			}

			public override void ProcessRow(ImGearArrayRef row)
			{
				short[] data = (short[])row.Content;
				int offset = row.Offset;

				for (int channel = m_startchannel; channel <= m_endchannel; channel++)
				{
					int index = offset + channel;
					int end = index + m_rectwidth * m_actchannelcount;
					int max = m_Int32max[channel];

					if (m_bSigned)
					{
						for (; index < end; index += m_actchannelcount)
						{
							data[index] = (short)((short)max - data[index]);
						}
					}
					else
					{
						for (; index < end; index += m_actchannelcount)
						{
							// Unsigned 16-bit samples are read through ushort, so with max 65535
							// the value 1000 becomes 64535.
							data[index] = (short)((ushort)max - (ushort)data[index]);
						}
					}
				}
			}
		}

		/// <summary>
		/// Inversion of 32-bit channels.
		/// </summary>
		internal class Int32InvertStage : DibStageBase
		{
			public Int32InvertStage(ColorDib dib, int startChannel, int endChannel, IImGearRectangle rect, bool convertToRGB)
				: base(dib, startChannel, endChannel, rect, convertToRGB)
			{
			}

			public override void ProcessRow(ImGearArrayRef row)
			{
				int[] data = (int[])row.Content;
				int offset = row.Offset;

				for (int channel = m_startchannel; channel <= m_endchannel; channel++)
				{
					int index = offset + channel;
					int end = index + m_rectwidth * m_actchannelcount;
					// The 64-bit max and the uint read keep the subtraction free of int overflow
					// for unsigned samples above int.MaxValue.
					long max = m_Int64max[channel];

					if (m_bSigned)
					{
						for (; index < end; index += m_actchannelcount)
						{
							data[index] = (int)(max - data[index]);
						}
					}
					else
					{
						for (; index < end; index += m_actchannelcount)
						{
							data[index] = (int)(uint)(max - (long)(uint)data[index]);
						}
					}
				}
			}
		}
	}
}
