/*
 * Produces an area-averaged rescale of a source DIB into a clipped destination, one output row per
 * call. The constructor attaches a RowReader and builds a fixed-point weight table for each
 * destination column; each call builds the matching row weights, reads a quality-controlled subset
 * of the covered source rows and sums them, then collapses each column span and divides by the
 * pixel area. ResampleRows picks the byte, short or int path from the sample width. Calls share
 * the rowWeights, rowIndices, rowCounts and weightCursor fields, so an instance serves one call at
 * a time.
 */
using System;
using App.Strings;
using FormatCapabilities;
using FormatCodecs;
using ImageGear.Core;
using ImageScaling;

namespace App.Imaging.Resampling
{
	internal class AreaResampler
	{
		/// <summary>
		/// The constructor substitutes this same value, 50, when the requested quality is zero or
		/// less.
		/// </summary>
		public const int __AUTO_ALIAS_QUALITY = 50;

		/// <summary>
		/// Fixed-point unit for weights: 256 stands for a weight of 1.0, the value stored in scale.
		/// </summary>
		public const int _CALC_SCALE_DEFAULT = 256;

		public const int _sizeof_byte_ = 1;

		public const int _sizeof_int_ = 4;

		public const int _sizeof_short_ = 2;

		public const int _sizeof_long_ = 8;

		private ColorDib colorDib;

		private RowReader reader;

		/// <summary>
		/// Every weight in rowWeights and columnWeights is a whole number of 1/scale steps.
		/// </summary>
		private uint scale;

		private int clipTop;

		private int clipHeight;

		private int clipLeft;

		private int clipWidth;

		private int sourceWidth;

		private int sourceHeight;

		private int destWidth;

		private int destHeight;

		private byte[] rowBuffer;

		private int[] rowWeights;

		private double yRatio;

		/// <summary>
		/// Length of rowWeights, floor(yRatio) + 2, which bounds how many source rows one
		/// destination row can touch; yRatio 2.5 gives 4.
		/// </summary>
		private int rowWeightCount;

		/// <summary>
		/// Flattened table of clipWidth blocks, each maxColumnSpan long; block j weights the source
		/// columns under destination column j.
		/// </summary>
		private int[] columnWeights;

		private BufferCursor weightCursor;

		private double xRatio;

		/// <summary>
		/// Fixed-point area of one destination pixel, xRatio * yRatio * scale, truncated; a
		/// weighted sum divided by it is the average sample.
		/// </summary>
		private int divisor;

		/// <summary>
		/// Extra bias added before the final division; set to divisor / 2 only when channel 0 is
		/// under 3 bits deep, otherwise 0.
		/// </summary>
		private int rounding;

		/// <summary>
		/// Block length in columnWeights, floor(xRatio) + 2, the most source columns one
		/// destination column can cover.
		/// </summary>
		private int maxColumnSpan;

		/// <summary>
		/// Offsets from firstRow of the source rows actually read for the current output row, edge
		/// rows first.
		/// </summary>
		private int[] rowIndices;

		/// <summary>
		/// How many source rows each entry of rowIndices stands for, indexed by read position
		/// rather than by row offset.
		/// </summary>
		private int[] rowCounts;

		/// <summary>
		/// Per clip column: X is the first source column, Y is how many source columns the span
		/// covers.
		/// </summary>
		private ImGearPoint[] columnSpans;

		private ImGearRectangle sourceRect;

		private ImGearRectangle destRect;

		private ImGearRectangle clipRect;

		/// <summary>
		/// Only entries clipLeft and clipTop of these maps are read, as the source offset of the
		/// clip origin.
		/// </summary>
		private int[] columnMap;

		private int[] rowMap;

		/// <summary>
		/// Percentage, 1 to 100, of the full-weight interior rows that each Resample call reads.
		/// </summary>
		private int quality;

		public AreaResampler(ImGearDIB dib, ImGearRectangle sourceArea, ImGearRectangle destArea, ImGearRectangle clipArea, int aliasQuality, ImGearLUT lut, ImGearColorProfile profile)
		{
			scale = 256u;
			colorDib = (ColorDib)dib;
			reader = new RowReader();
			reader.Attach(colorDib, lut, profile);
			sourceRect = new ImGearRectangle(sourceArea);
			destRect = new ImGearRectangle(destArea);
			clipRect = new ImGearRectangle(clipArea);
			quality = aliasQuality;
			// Zero or negative falls back to 50; values above 100 are capped at 100.
			if (quality <= 0)
			{
				quality = 50;
			}
			else if (quality > 100)
			{
				quality = 100;
			}
			columnMap = IndexMapper.BuildIndexMap(destArea.Width, sourceArea.Width);
			rowMap = IndexMapper.BuildIndexMap(destArea.Height, sourceArea.Height);
			sourceWidth = sourceRect.Width;
			sourceHeight = sourceRect.Height;
			destWidth = destRect.Width;
			destHeight = destRect.Height;
			yRatio = (double)sourceHeight / (double)destHeight;
			rowWeightCount = (int)(yRatio + 1.0 + 1.0);
			xRatio = (double)sourceWidth / (double)destWidth;
			// scale has to hold 256 before the next line, because divisor is derived from it.
			ComputeFilterWeights();
			divisor = (int)(xRatio * yRatio * (double)scale);
			// For images of 1 or 2 bits, rounding plus the later half-divisor bias add about one
			// whole divisor, pushing results up by one step.
			if (reader.GetChannelDepth(0) < 3)
			{
				rounding = divisor / 2;
			}
			maxColumnSpan = (int)(xRatio + 1.0 + 1.0);
			int num = ComputeBufferSize();
			rowBuffer = new byte[num];
			rowWeights = new int[rowWeightCount];
			clipHeight = clipRect.Height;
			clipTop = clipRect.Top;
			clipLeft = clipRect.Left;
			clipWidth = clipRect.Width;
			// All weights start at zero and are then overwritten per column below.
			columnWeights = new int[maxColumnSpan * clipWidth];
			columnSpans = new ImGearPoint[clipWidth];
			for (int i = 0; i < columnWeights.Length; i++)
			{
				columnWeights[i] = 0;
			}
			for (int i = 0; i < columnSpans.Length; i++)
			{
				columnSpans[i].X = (columnSpans[i].Y = 0);
			}
			weightCursor = BufferCursor.FromInts(columnWeights, 0);
			for (int j = 0; j < clipWidth; j++)
			{
				// Each destination column j owns the block starting at maxColumnSpan * j.
				weightCursor.Offset = maxColumnSpan * j;
				for (int m = 0; m < maxColumnSpan; m++)
				{
					weightCursor.SetInt(m, (int)scale);
				}
				// Leading weight is the uncovered part of the first source column; with xRatio 2.5
				// and j 1, 2.5 has fraction 0.5, so weight 128.
				double weight = (double)j * xRatio - (double)(int)((double)j * xRatio);
				weight = ((weight != 0.0) ? (1.0 - weight) : 1.0);
				weightCursor.SetInt(0, (int)(weight * (double)scale));
				int first = (int)((double)j * xRatio);
				double end = (double)(j + 1) * xRatio;
				double endFraction = end - (double)(int)end;
				// A trailing fraction below 1e-5 is treated as an exact boundary, so
				// floating-point noise does not add an extra column.
				int last = ((endFraction > 1E-05) ? ((int)end + 1) : ((int)end));
				if (last > sourceWidth)
				{
					last = sourceWidth;
				}
				int span = last - first;
				weight = ((endFraction > 1E-05) ? endFraction : 1.0);
				// Sets the trailing weight; with xRatio 2.5 and j 1 the span is columns 2 to 4,
				// end 5.0 is exact, giving weights 128, 256, 256, sum 2.5.
				weightCursor.SetInt(span - 1, (int)(weight * (double)scale));
				// Adds the source rectangle left edge and the clip offset so X is an absolute
				// column in the row returned by the reader.
				columnSpans[j].X = sourceRect.Left + first + columnMap[clipLeft];
				columnSpans[j].Y = span;
				// Zeroes the slot after the span so stale full weights beyond it are cleared.
				if (span < maxColumnSpan)
				{
					weightCursor.SetInt(span, 0);
				}
			}
		}

		public int GetChannelCount()
		{
			int num = reader.GetSampleCount();
			return num;
		}

		/// <summary>
		/// Returns the sample count times 8 divided by the sample width in bytes; 3 samples of 1
		/// byte give 24. The result sizes rowBuffer.
		/// </summary>
		public int ComputeBufferSize()
		{
			int sampleCount = reader.GetSampleCount();
			int bytesPerSample = 0;
			int bitsPerByte = 0;
			// Widths other than 1, 2 or 4 leave bytesPerSample at zero, so the division below
			// throws.
			switch (reader.GetBytesPerSample())
			{
			case 1:
				bytesPerSample = 1;
				bitsPerByte = 8;
				break;
			case 2:
				bytesPerSample = 2;
				bitsPerByte = 8;
				break;
			case 4:
				bytesPerSample = 4;
				bitsPerByte = 8;
				break;
			}
			return sampleCount * bitsPerByte / bytesPerSample;
		}

		public RowReader GetReader()
		{
			return reader;
		}

		/// <summary>
		/// Resets scale to its fixed 256; the constructor relies on this before computing divisor.
		/// </summary>
		public void ComputeFilterWeights()
		{
			scale = 256u;
		}

		/// <summary>
		/// Maps a DIB to the gray or RGB space of the resampled output: bilevel, plain gray and
		/// gray or bitonal palettes of up to 8 bits become gray, all else RGB.
		/// </summary>
		public static ImGearColorSpace GetColorSpace(ImGearDIB dib)
		{
			ImGearColorSpaceIDs id = ImGearColorSpaceIDs.NONE;
			if (dib is BinaryDib)
			{
				id = ImGearColorSpaceIDs.Gy;
			}
			else
			{
				switch (dib.ColorSpace.Value & ImGearColorSpaceIDs.ColorMask)
				{
				case ImGearColorSpaceIDs.Gy:
					// Gray with alpha is promoted to RGB.
					id = (dib.ColorSpace.ContainsAlpha ? ImGearColorSpaceIDs.RGB : ImGearColorSpaceIDs.Gy);
					break;
				case ImGearColorSpaceIDs.I:
					// Indexed data deeper than 8 bits is always widened to RGB, whatever its
					// palette.
					if (dib.ChannelDepths[0] > 8)
					{
						id = ImGearColorSpaceIDs.RGB;
					}
					else if (dib.Palette == null || PaletteUtil.IsGrayscale(dib.Palette) || PaletteUtil.IsBitonal(dib.Palette))
					{
						id = ImGearColorSpaceIDs.Gy;
					}
					else
					{
						id = ImGearColorSpaceIDs.RGB;
					}
					break;
				default:
					id = ImGearColorSpaceIDs.RGB;
					break;
				}
			}
			return new ImGearColorSpace(id);
		}

		/// <summary>
		/// Returns the per-channel bit depths that match GetColorSpace: one 8-bit channel for
		/// bilevel and gray-palette indexed images, gray kept at its own depth when deeper than
		/// 8 bits, and otherwise three 8-bit channels.
		/// </summary>
		public static int[] GetChannelBits(ImGearDIB dib)
		{
			int bits = 0;
			int count = 0;
			if (dib is BinaryDib)
			{
				bits = 8;
				count = 1;
			}
			else
			{
				switch (dib.ColorSpace.Value & ImGearColorSpaceIDs.ColorMask)
				{
				case ImGearColorSpaceIDs.Gy:
					// Gray with alpha gets three channels, matching GetColorSpace, which returns
					// RGB for it.
					count = (dib.ColorSpace.ContainsAlpha ? 3 : 1);
					bits = ((dib.ChannelDepths[0] <= 8) ? 8 : dib.ChannelDepths[0]);
					break;
				case ImGearColorSpaceIDs.I:
					bits = 8;
					// Indexed images use 8-bit output; one channel only for palettes up to 8 bits
					// that are absent, grayscale or bitonal.
					count = ((dib.ChannelDepths[0] <= 8 && (dib.Palette == null || PaletteUtil.IsGrayscale(dib.Palette) || PaletteUtil.IsBitonal(dib.Palette))) ? 1 : 3);
					break;
				default:
					bits = 8;
					count = 3;
					break;
				}
			}
			int[] array = new int[count];
			for (int i = 0; i < array.Length; i++)
			{
				array[i] = bits;
			}
			return array;
		}

		/// <summary>
		/// Writes nothing for extended-range colour data or for sample widths other than 1, 2 or 4
		/// bytes.
		/// </summary>
		public void ResampleRows(ImGearArrayRef destination, int column, int row)
		{
			if (!reader.IsExtendedRange() || reader.m_bIsGray)
			{
				switch (reader.GetBytesPerSample())
				{
				case 1:
					ResampleBytes(destination, column, row);
					break;
				case 2:
					ResampleShorts(destination, column, row);
					break;
				case 4:
					ResampleInts(destination, column, row);
					break;
				}
			}
		}

		/// <summary>
		/// Fills destination with clipWidth pixels for clip row row: vertical weighted sums over
		/// the full source row, then horizontal collapse per column span.
		/// </summary>
		public void ResampleBytes(ImGearArrayRef destination, int column, int row)
		{
			int channels = reader.GetChannelsPerPixel();
			bool extendedRange = reader.IsExtendedRange();
			ulong[] sums = new ulong[GetChannelCount()];
			// Rows outside the clip height return without writing to destination.
			if (row < 0 || row >= clipHeight)
			{
				return;
			}
			for (int i = 0; i < rowWeightCount; i++)
			{
				rowWeights[i] = (int)scale;
			}
			// Same edge-weight rule as columns; yRatio 1.5 and row 1 give start 1.5, so
			// rowWeights[0] is 128.
			double weight = (double)row * yRatio - (double)(int)((double)row * yRatio);
			weight = ((weight != 0.0) ? (1.0 - weight) : 1.0);
			rowWeights[0] = (int)(weight * (double)scale);
			int firstRow = (int)((double)row * yRatio);
			double end = (double)(row + 1) * yRatio;
			double endFraction = end - (double)(int)end;
			// Unlike the column setup, any positive fraction here counts as a partial trailing
			// row.
			int lastRow = ((endFraction > 0.0) ? ((int)end + 1) : ((int)end));
			if (lastRow > sourceHeight)
			{
				lastRow = sourceHeight;
			}
			int rowSpan = lastRow - firstRow;
			weight = ((endFraction > 0.0) ? endFraction : 1.0);
			// When the span is a single row this overwrites rowWeights[0], so that row carries
			// only the trailing weight.
			rowWeights[rowSpan - 1] = (int)(weight * (double)scale);
			ArrayHelper.Fill(sums, 0uL);
			int sampleCount = channels * reader.GetRowWidth();
			int leadingPartial = 0;
			int innerRows = rowSpan;
			// Partial first and last rows are always read individually; only full-weight rows in
			// between are thinned by quality.
			if (rowWeights[0] != scale)
			{
				leadingPartial = 1;
				innerRows--;
			}
			if (rowWeights[rowSpan - 1] != scale)
			{
				innerRows--;
			}
			int indexCount = 0;
			rowIndices = new int[rowSpan];
			rowCounts = new int[rowSpan];
			for (int j = 0; j < rowCounts.Length; j++)
			{
				rowCounts[j] = 1;
			}
			int rowsToRead = 0;
			if (leadingPartial > 0)
			{
				rowIndices[indexCount++] = 0;
			}
			// The trailing row is listed only when it is partial, since the first one counted it
			// out of innerRows.
			if (leadingPartial + Math.Max(0, innerRows) < rowSpan)
			{
				rowIndices[indexCount++] = rowSpan - 1;
			}
			if (innerRows > 0)
			{
				rowsToRead = indexCount;
				// With innerRows 7 and quality 50: samples 4, step 2, steps 3, reading offsets 0,
				// 2, 4 with counts 2, 2 and 3.
				int samples = (int)((double)(innerRows * quality) / 100.0 + 0.5);
				if (samples == 0)
				{
					samples = 1;
				}
				int step = (int)((double)innerRows / (double)samples + 0.5);
				if (step == 0)
				{
					step = 1;
				}
				int steps = innerRows / step;
				int k;
				for (k = 0; k < steps; k++)
				{
					rowIndices[indexCount + k] = leadingPartial + k * step;
					rowCounts[indexCount + k] = step;
				}
				// The last read row absorbs the remainder so the counts still total innerRows.
				rowCounts[indexCount + (k - 1)] += innerRows - steps * step;
				rowsToRead += steps;
			}
			else
			{
				rowsToRead = rowSpan;
			}
			for (int l = 0; l < rowsToRead; l++)
			{
				// Rows past the bottom of the image repeat the last row.
				int sourceRow = sourceRect.Top + rowMap[clipTop] + firstRow + rowIndices[l];
				if (sourceRow >= reader.m_pStdDib.Height)
				{
					sourceRow = reader.m_pStdDib.Height - 1;
				}
				BufferCursor source = BufferCursor.FromArrayRef(reader.GetRow(sourceRow));
				// Multiplying by the count lets one read row stand in for the skipped rows next to
				// it.
				ulong rowWeight = (ulong)(rowWeights[rowIndices[l]] * rowCounts[l]);
				for (int s = 0; s < sampleCount; s++)
				{
					sums[s] += source.Read(s, (byte)0) * rowWeight;
				}
			}
			BufferCursor target = BufferCursor.FromArrayRef(destination);
			ulong[] edgeSums = new ulong[channels];
			ulong[] innerSums = new ulong[channels];
			ImGearPoint[] spans = columnSpans;
			int[] weights = columnWeights;
			weightCursor = BufferCursor.FromInts(weights, 0);
			for (int pixel = 0; pixel < clipWidth; pixel++)
			{
				for (int c = 0; c < edgeSums.Length; c++)
				{
					edgeSums[c] = 0uL;
					innerSums[c] = 0uL;
				}
				// Interior columns carry weight scale, so their sums are added unscaled; only the
				// two edge columns are weighted.
				if (xRatio != 1.0)
				{
					weightCursor.Offset = maxColumnSpan * pixel;
					for (int position = 1; position < spans[pixel].Y - 1; position++)
					{
						int index = (spans[pixel].X + position) * channels;
						for (int c = 0; c < channels; c++)
						{
							innerSums[c] += sums[index + c];
						}
					}
					int start = spans[pixel].X * channels;
					for (int c = 0; c < channels; c++)
					{
						// Edge products are divided by scale so they match the interior sums,
						// which carry only the row scale.
						edgeSums[c] += (ulong)((long)sums[start + c] * weightCursor.GetInt(0)) / scale;
					}
					// For a one-column span, lastPosition is 0 and the same column is added a
					// second time with weight index 0.
					int lastPosition = spans[pixel].Y - 1;
					int last = (spans[pixel].X + lastPosition) * channels;
					for (int c = 0; c < channels; c++)
					{
						edgeSums[c] += (ulong)((long)sums[last + c] * weightCursor.GetInt(lastPosition)) / scale;
					}
				}
				else
				{
					int index = spans[pixel].X * channels;
					for (int c = 0; c < channels; c++)
					{
						innerSums[c] += sums[index + c];
					}
				}
				for (int c = 0; c < channels; c++)
				{
					// Adds half the divisor so the division rounds to nearest, plus rounding for
					// low-bit images.
					ulong half = (ulong)(divisor >> 1);
					ulong value = (ulong)((long)(edgeSums[c] + innerSums[c]) + rounding + (long)half) / (ulong)(long)divisor;
					target.Write(c, (byte)value);
					// Outside extended range, values above 255 are clamped; otherwise the byte
					// cast keeps only the low 8 bits.
					if (!extendedRange && value > 255)
					{
						target.Write(c, (byte)255);
					}
				}
				target.Offset += channels;
			}
		}

		/// <summary>
		/// Same steps as ResampleBytes for 16-bit samples; edge weighting order depends on
		/// rounding.
		/// </summary>
		public void ResampleShorts(ImGearArrayRef destination, int column, int row)
		{
			int channels = reader.GetChannelsPerPixel();
			bool extendedRange = reader.IsExtendedRange();
			ulong[] sums = new ulong[GetChannelCount()];
			if (row < 0 || row >= clipHeight)
			{
				return;
			}
			for (int i = 0; i < rowWeightCount; i++)
			{
				rowWeights[i] = (int)scale;
			}
			double weight = (double)row * yRatio - (double)(int)((double)row * yRatio);
			weight = ((weight != 0.0) ? (1.0 - weight) : 1.0);
			rowWeights[0] = (int)(weight * (double)scale);
			int firstRow = (int)((double)row * yRatio);
			double end = (double)(row + 1) * yRatio;
			double endFraction = end - (double)(int)end;
			int lastRow = ((endFraction > 0.0) ? ((int)end + 1) : ((int)end));
			if (lastRow > sourceHeight)
			{
				lastRow = sourceHeight;
			}
			int rowSpan = lastRow - firstRow;
			weight = ((endFraction > 0.0) ? endFraction : 1.0);
			rowWeights[rowSpan - 1] = (int)(weight * (double)scale);
			ArrayHelper.Fill(sums, 0uL);
			int sampleCount = channels * reader.GetRowWidth();
			int leadingPartial = 0;
			int innerRows = rowSpan;
			if (rowWeights[0] != scale)
			{
				leadingPartial = 1;
				innerRows--;
			}
			if (rowWeights[rowSpan - 1] != scale)
			{
				innerRows--;
			}
			int indexCount = 0;
			rowIndices = new int[rowSpan];
			rowCounts = new int[rowSpan];
			for (int j = 0; j < rowCounts.Length; j++)
			{
				rowCounts[j] = 1;
			}
			int rowsToRead = 0;
			if (leadingPartial > 0)
			{
				rowIndices[indexCount++] = 0;
			}
			if (leadingPartial + Math.Max(0, innerRows) < rowSpan)
			{
				rowIndices[indexCount++] = rowSpan - 1;
			}
			if (innerRows > 0)
			{
				rowsToRead = indexCount;
				int samples = (int)((double)(innerRows * quality) / 100.0 + 0.5);
				if (samples == 0)
				{
					samples = 1;
				}
				int step = (int)((double)innerRows / (double)samples + 0.5);
				if (step == 0)
				{
					step = 1;
				}
				int steps = innerRows / step;
				int k;
				for (k = 0; k < steps; k++)
				{
					rowIndices[indexCount + k] = leadingPartial + k * step;
					rowCounts[indexCount + k] = step;
				}
				rowCounts[indexCount + (k - 1)] += innerRows - steps * step;
				rowsToRead += steps;
			}
			else
			{
				rowsToRead = rowSpan;
			}
			for (int l = 0; l < rowsToRead; l++)
			{
				int sourceRow = sourceRect.Top + rowMap[clipTop] + firstRow + rowIndices[l];
				if (sourceRow >= reader.m_pStdDib.Height)
				{
					sourceRow = reader.m_pStdDib.Height - 1;
				}
				BufferCursor source = BufferCursor.FromArrayRef(reader.GetRow(sourceRow));
				ulong rowWeight = (ulong)(rowWeights[rowIndices[l]] * rowCounts[l]);
				for (int s = 0; s < sampleCount; s++)
				{
					sums[s] += source.Read(s, (ushort)0) * rowWeight;
				}
			}
			BufferCursor target = BufferCursor.FromArrayRef(destination);
			ulong[] edgeSums = new ulong[channels];
			ulong[] innerSums = new ulong[channels];
			ImGearPoint[] spans = columnSpans;
			int[] weights = columnWeights;
			for (int pixel = 0; pixel < clipWidth; pixel++)
			{
				for (int c = 0; c < edgeSums.Length; c++)
				{
					edgeSums[c] = 0uL;
					innerSums[c] = 0uL;
				}
				if (xRatio != 1.0)
				{
					// A fresh cursor per pixel starts at that column's weight block.
					weightCursor = BufferCursor.FromInts(weights, maxColumnSpan * pixel);
					for (int position = 1; position < spans[pixel].Y - 1; position++)
					{
						int index = (spans[pixel].X + position) * channels;
						for (int c = 0; c < channels; c++)
						{
							innerSums[c] += sums[index + c];
						}
					}
					int start = spans[pixel].X * channels;
					if (rounding > 0)
					{
						for (int c = 0; c < channels; c++)
						{
							edgeSums[c] += (ulong)((long)sums[start + c] * weightCursor.GetInt(0)) / scale;
						}
					}
					else
					{
						// Divides by scale before multiplying, which drops the remainder; a sum of
						// 1000 with weight 128 gives 384 here instead of 500.
						for (int c = 0; c < channels; c++)
						{
							edgeSums[c] += sums[start + c] / scale * (ulong)weightCursor.GetInt(0);
						}
					}
					int lastPosition = spans[pixel].Y - 1;
					int last = (spans[pixel].X + lastPosition) * channels;
					if (rounding > 0)
					{
						for (int c = 0; c < channels; c++)
						{
							edgeSums[c] += (ulong)((long)sums[last + c] * weightCursor.GetInt(lastPosition)) / scale;
						}
					}
					else
					{
						for (int c = 0; c < channels; c++)
						{
							edgeSums[c] += sums[last + c] / scale * (ulong)weightCursor.GetInt(lastPosition);
						}
					}
				}
				else
				{
					int index = spans[pixel].X * channels;
					for (int c = 0; c < channels; c++)
					{
						innerSums[c] += sums[index + c];
					}
				}
				for (int c = 0; c < channels; c++)
				{
					ulong half = (ulong)(divisor >> 1);
					ulong value = (ulong)((long)(edgeSums[c] + innerSums[c]) + rounding + (long)half) / (ulong)(long)divisor;
					target.Write(c, (ushort)value);
					// Outside extended range, results are clamped to 65535.
					if (!extendedRange && value > 65535)
					{
						target.Write(c, (ushort)65535);
					}
				}
				target.Offset += channels;
			}
		}

		/// <summary>
		/// Same steps as ResampleBytes for 32-bit samples, reading weights as unsigned values.
		/// </summary>
		public void ResampleInts(ImGearArrayRef destination, int column, int row)
		{
			int channels = reader.GetChannelsPerPixel();
			bool extendedRange = reader.IsExtendedRange();
			ulong[] sums = new ulong[GetChannelCount()];
			if (row < 0 || row >= clipHeight)
			{
				return;
			}
			for (int i = 0; i < rowWeightCount; i++)
			{
				rowWeights[i] = (int)scale;
			}
			double weight = (double)row * yRatio - (double)(int)((double)row * yRatio);
			weight = ((weight != 0.0) ? (1.0 - weight) : 1.0);
			rowWeights[0] = (int)(weight * (double)scale);
			int firstRow = (int)((double)row * yRatio);
			double end = (double)(row + 1) * yRatio;
			double endFraction = end - (double)(int)end;
			int lastRow = ((endFraction > 0.0) ? ((int)end + 1) : ((int)end));
			if (lastRow > sourceHeight)
			{
				lastRow = sourceHeight;
			}
			int rowSpan = lastRow - firstRow;
			weight = ((endFraction > 0.0) ? endFraction : 1.0);
			rowWeights[rowSpan - 1] = (int)(weight * (double)scale);
			ArrayHelper.Fill(sums, 0uL);
			int sampleCount = channels * reader.GetRowWidth();
			int leadingPartial = 0;
			int innerRows = rowSpan;
			if (rowWeights[0] != scale)
			{
				leadingPartial = 1;
				innerRows--;
			}
			if (rowWeights[rowSpan - 1] != scale)
			{
				innerRows--;
			}
			int indexCount = 0;
			rowIndices = new int[rowSpan];
			rowCounts = new int[rowSpan];
			for (int j = 0; j < rowCounts.Length; j++)
			{
				rowCounts[j] = 1;
			}
			int rowsToRead = 0;
			if (leadingPartial > 0)
			{
				rowIndices[indexCount++] = 0;
			}
			if (leadingPartial + Math.Max(0, innerRows) < rowSpan)
			{
				rowIndices[indexCount++] = rowSpan - 1;
			}
			if (innerRows > 0)
			{
				rowsToRead = indexCount;
				int samples = (int)((double)(innerRows * quality) / 100.0 + 0.5);
				if (samples == 0)
				{
					samples = 1;
				}
				int step = (int)((double)innerRows / (double)samples + 0.5);
				if (step == 0)
				{
					step = 1;
				}
				int steps = innerRows / step;
				int k;
				for (k = 0; k < steps; k++)
				{
					rowIndices[indexCount + k] = leadingPartial + k * step;
					rowCounts[indexCount + k] = step;
				}
				rowCounts[indexCount + (k - 1)] += innerRows - steps * step;
				rowsToRead += steps;
			}
			else
			{
				rowsToRead = rowSpan;
			}
			for (int l = 0; l < rowsToRead; l++)
			{
				int sourceRow = sourceRect.Top + rowMap[clipTop] + firstRow + rowIndices[l];
				if (sourceRow >= reader.m_pStdDib.Height)
				{
					sourceRow = reader.m_pStdDib.Height - 1;
				}
				BufferCursor source = BufferCursor.FromArrayRef(reader.GetRow(sourceRow));
				ulong rowWeight = (ulong)(rowWeights[rowIndices[l]] * rowCounts[l]);
				for (int s = 0; s < sampleCount; s++)
				{
					sums[s] += source.Read(s, 0u) * rowWeight;
				}
			}
			BufferCursor target = BufferCursor.FromArrayRef(destination);
			ulong[] edgeSums = new ulong[channels];
			ulong[] innerSums = new ulong[channels];
			ImGearPoint[] spans = columnSpans;
			int[] weights = columnWeights;
			for (int pixel = 0; pixel < clipWidth; pixel++)
			{
				for (int c = 0; c < edgeSums.Length; c++)
				{
					edgeSums[c] = 0uL;
					innerSums[c] = 0uL;
				}
				if (xRatio != 1.0)
				{
					weightCursor = BufferCursor.FromInts(weights, maxColumnSpan * pixel);
					for (int position = 1; position < spans[pixel].Y - 1; position++)
					{
						int index = (spans[pixel].X + position) * channels;
						for (int c = 0; c < channels; c++)
						{
							innerSums[c] += sums[index + c];
						}
					}
					int start = spans[pixel].X * channels;
					if (rounding > 0)
					{
						for (int c = 0; c < channels; c++)
						{
							// The ulong sum times the uint weight is computed in ulong before
							// dividing by scale.
							edgeSums[c] += sums[start + c] * weightCursor.GetUInt(0) / scale;
						}
					}
					else
					{
						for (int c = 0; c < channels; c++)
						{
							edgeSums[c] += sums[start + c] / scale * weightCursor.GetUInt(0);
						}
					}
					int lastPosition = spans[pixel].Y - 1;
					int last = (spans[pixel].X + lastPosition) * channels;
					if (rounding > 0)
					{
						for (int c = 0; c < channels; c++)
						{
							edgeSums[c] += sums[last + c] * weightCursor.GetUInt(lastPosition) / scale;
						}
					}
					else
					{
						for (int c = 0; c < channels; c++)
						{
							edgeSums[c] += sums[last + c] / scale * weightCursor.GetUInt(lastPosition);
						}
					}
				}
				else
				{
					int index = spans[pixel].X * channels;
					for (int c = 0; c < channels; c++)
					{
						innerSums[c] += sums[index + c];
					}
				}
				for (int c = 0; c < channels; c++)
				{
					ulong half = (ulong)(divisor >> 1);
					ulong value = (ulong)((long)(edgeSums[c] + innerSums[c]) + rounding + (long)half) / (ulong)(long)divisor;
					target.Write(c, (uint)value);
					// Outside extended range, results above uint.MaxValue are clamped to it.
					if (!extendedRange && value > uint.MaxValue)
					{
						target.Write(c, uint.MaxValue);
					}
				}
				target.Offset += channels;
			}
		}
	}
}
