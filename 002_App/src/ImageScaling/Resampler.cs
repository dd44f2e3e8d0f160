/*
 * Crops and resizes 1-bit images whose rows are stored as lists of color transitions. Each row
 * raster is an int array. Entry 0 holds the number of used entries. Next come ascending columns
 * where the color flips, and the row ends with three copies of the row width. A pixel's color is
 * the parity of the index of the first entry greater than its column, so column 0 always begins on
 * the odd-parity color. ExtractRegion places a source row set into a canvas at an offset, padding
 * with a fill color. Interpolate validates the options, creates the target DIB and hands it to one
 * row-by-row resizer, which maps each target row to a source row and rewrites its transitions.
 */
using System;
using ImageGear.Core;
using ImageGear.Processing;

namespace ImageScaling
{
    using ImageResampling;
    using FormatCapabilities;
    using ColorConversion;
    using DisplayOptions;
    using ImageTransforms;
    using StringDecoding;

    /// <summary>
    /// Every member is static and the constructor is private, so the class is used only through
    /// ExtractRegion and Interpolate.
    /// </summary>
    internal sealed class Resampler
    {
        private Resampler()
        {
        }

        /// <summary>
        /// Builds a width by height result that shows the source shifted by offsetX, offsetY.
        /// Pixels the source does not cover take the fill color. Rows and columns shifted past the
        /// result's edges are dropped.
        /// </summary>
        public static ImGearDIB ExtractRegion(BinaryDib source, int width, int height, int offsetX, int offsetY, ImGearPixel background)
        {
            BinaryDib result = (BinaryDib)ImGearDIB.Create(width, height, source.ColorSpace, source.ChannelDepths, true);
            ImGearDIB.CopyProperties(result, source);

            int resultWidth = result.Width;
            int resultHeight = result.Height;
            int sourceWidth = source.Width;
            int sourceHeight = source.Height;

            // A null background or any nonzero first channel gives white; only a first channel of
            // 0 gives black.
            int fillColor;
            if (background == null)
            {
                fillColor = BinaryDib.WhiteColor;
            }
            else if (background[0] == 0)
            {
                fillColor = BinaryDib.BlackColor;
            }
            else
            {
                fillColor = BinaryDib.WhiteColor;
            }

            // A black fill needs one extra transition at column 0 to leave the odd-parity starting
            // color.
            int fillTransitions = fillColor == BinaryDib.BlackColor ? 1 : 0;
            int[] buffer = RasterHelper.AllocateRaster(sourceWidth + 3);
            // True when the shifted source lies entirely left or right of the result, so every row
            // becomes a plain fill row.
            bool outside = -offsetX >= sourceWidth || offsetX >= resultWidth;

            for (int row = 0; row < resultHeight; row++)
            {
                int count = 0;

                // Rows above or below the shifted source, or every row when outside is set, get a
                // fresh raster holding only the fill.
                if (row < offsetY || row >= offsetY + sourceHeight || outside)
                {
                    int[] blank = RasterHelper.AllocateRaster(fillTransitions);
                    // Gives a white row [4, w, w, w] or a black row [5, 0, w, w, w], where w is
                    // resultWidth.
                    blank[count++] = fillTransitions + 4;
                    if (fillColor == BinaryDib.BlackColor)
                    {
                        blank[count++] = 0;
                    }
                    blank[count++] = resultWidth;
                    blank[count++] = resultWidth;
                    blank[count] = resultWidth;
                    result.Rasters[row] = blank;
                    continue;
                }

                int[] sourceRaster = source.Rasters[row - offsetY];
                // A blank source row is replaced by a full blank raster so the index scanning
                // below finds real entries and sentinels.
                if ((RasterHelper.IsBlank(sourceRaster)))
                    sourceRaster = RasterHelper.CreateBlankRaster(sourceWidth);
                // Slot 0 is reserved for the header. From here on, count and index keep the same
                // parity, so copied transitions keep their source colors.
                count++;
                int index = 1;

                // A white margin needs no entry because the row already starts white. A black
                // margin flips at 0 and flips back at offsetX, unless the source itself starts
                // with a flip at 0. In that case the flip is skipped, merging the margin into the
                // source's leading black run.
                if (offsetX > 0)
                {
                    if (fillColor == BinaryDib.BlackColor)
                    {
                        buffer[count++] = 0;
                        if (sourceRaster[index] != 0)
                        {
                            buffer[count++] = offsetX;
                        }
                        else
                        {
                            index++;
                        }
                    }
                }
                else if (offsetX < 0)
                {
                    while (sourceRaster[index] + offsetX < 0) index++;

                    // After skipping transitions left of the new column 0, an even index means
                    // column 0 has the even-parity color, so a flip at 0 keeps buffer parity in
                    // step.
                    if ((index & 1) == 0)
                    {
                        buffer[count++] = 0;
                    }
                }

                bool clipped = false;
                // The width sentinels end this loop. A shifted transition at or past resultWidth
                // stops copying and marks the row as clipped.
                while (sourceRaster[index] < sourceWidth)
                {
                    int position = sourceRaster[index] + offsetX;
                    if (position >= resultWidth)
                    {
                        clipped = true;
                        break;
                    }
                    buffer[count++] = position;
                    index++;
                }

                // When the source ends before the result's right edge and its last run's parity
                // (index & 1) differs from the fillColor value, a flip is added at the source's
                // shifted right edge.
                if (!clipped && (index & 1) != fillColor && resultWidth > sourceWidth + offsetX)
                {
                    buffer[count++] = sourceWidth + offsetX;
                }

                // Three width sentinels close the row. The header then gets the total entry count,
                // and the buffer, sized sourceWidth + 3, is reused across rows.
                buffer[count++] = resultWidth;
                buffer[count++] = resultWidth;
                buffer[count++] = resultWidth;
                buffer[0] = count;
                result.Rasters[row] = RasterHelper.CopyRaster(buffer);
            }

            return result;
        }

        /// <summary>
        /// The Average and Bilinear option types must only enlarge. The grayscale and preserve
        /// option types must only shrink.
        /// </summary>
        public static ImGearDIB Interpolate(BinaryDib source, int width, int height, ImGearInterpolationOptions options)
        {
            ValidateOptions(source, width, height, options);
            // Grayscale options produce a 4-bit single-channel result; every other option produces
            // a 1-bit one.
            int[] channelDepths = new int[1]
            {
                (options is ImGearGrayScaleInterpolationOptions)?4:1,
            };
            ImGearDIB result = ImGearDIB.Create(width, height, source.ColorSpace, channelDepths, true);
            ImGearDIB.CopyProperties(result, source);
            // The binary paths cast the new DIB to BinaryDib. GRAYSCALE, PRESERVE_WHITE and
            // PRESERVE_BLACK all use the generic interpolator, and any other value raises
            // NOT_IMPLEMENTED_YET.
            switch (options.Interpolation)
            {
                case ImGearInterpolations.NONE:
                    ResizeWithoutInterpolation((BinaryDib)result, source);
                    break;
                case ImGearInterpolations.AVERAGE:
                    ResizeAverage((BinaryDib)result, source);
                    break;
                case ImGearInterpolations.BILINEAR:
                    ResizeBilinear((BinaryDib)result, source);
                    break;
                case ImGearInterpolations.NEAREST_NEIGHBOR:
                    ResizeNearestNeighbor((BinaryDib)result, source);
                    break;
                case ImGearInterpolations.GRAYSCALE:
                    ResizeWithInterpolator(result, source, options);
                    break;
                case ImGearInterpolations.PRESERVE_WHITE:
                    ResizeWithInterpolator(result, source, options);
                    break;
                case ImGearInterpolations.PRESERVE_BLACK:
                    ResizeWithInterpolator(result, source, options);
                    break;
                default:
                    ImGearException.ThrowError(ImGearErrorCodes.NOT_IMPLEMENTED_YET, App.Strings.StringDecoder.Decode(492986981), (int)options.Interpolation);
                    break;
            }
            return result;
        }

        /// <summary>
        /// When widths differ, a horizontal routine runs, and it also handles the rows. Only equal
        /// widths take the pure row-copy path.
        /// </summary>
        private static void ResizeWithoutInterpolation(BinaryDib target, BinaryDib source)
        {
            if (target.Width != source.Width)
            {
                if (target.Width <= source.Width)
                {
                    ShrinkHorizontally(target, source);
                    return;
                }

                StretchHorizontally(target, source);
                return;
            }
            ResizeVertically(target, source);
        }

        private static void ResizeVertically(BinaryDib target, BinaryDib source)
        {
            // Each target row copies source row floor(row * source.Height / target.Height). For
            // example, 10 source rows into 4 target rows gives ratio 2.5 and picks rows 0, 2, 5
            // and 7.
            double verticalRatio = (double)source.Height / target.Height;
            for (int row = 0;
                 row < target.Height;
                 row++)
            {
                target.Rasters[row] = RasterHelper.CopyRaster(source.Rasters[(int)(row * verticalRatio)]);
            }
        }

        /// <summary>
        /// Widens rows by multiplying each transition by target.Width / source.Width and
        /// truncating. No transitions are added or removed.
        /// </summary>
        private static void StretchHorizontally(BinaryDib target, BinaryDib source)
        {
            double verticalRatio = (double)source.Height / target.Height;
            double horizontalRatio = (double)target.Width / source.Width;

            int[] buffer = RasterHelper.AllocateRaster(target.Width);

            for (int row = 0; row < target.Height; row++)
            {
                int sourceRow = (int)(row * verticalRatio);
                int[] sourceRaster = source.Rasters[sourceRow];

                // Blank source rows are skipped, so the target row keeps whatever raster the new
                // DIB already holds.
                if ((!(RasterHelper.IsBlank(sourceRaster))))
                {
                    // Indices 1 to limit - 1 are transitions, and the three width sentinels
                    // follow.
                    int limit = sourceRaster[0] - 3;
                    int index = 1;
                    for (; index < limit; index++)
                    {
                        buffer[index] = (int)(horizontalRatio * sourceRaster[index]);
                    }
                    buffer[index++] = target.Width;
                    buffer[index++] = target.Width;
                    buffer[index++] = target.Width;
                    buffer[0] = index;

                    target.Rasters[row] = RasterHelper.CopyRaster((buffer));
                }
            }
        }

        /// <summary>
        /// Narrows rows by scaling transitions down. Transitions that land on the same column are
        /// merged by counting them: an odd number keeps one flip there, and an even number cancels.
        /// </summary>
        private static void ShrinkHorizontally(BinaryDib target, BinaryDib source)
        {
            double verticalRatio = (double)source.Height / target.Height;
            double horizontalRatio = (double)target.Width / source.Width;

            int[] buffer = RasterHelper.AllocateRaster(target.Width);

            for (int row = 0; row < target.Height; row++)
            {
                int sourceRow = (int)(row * verticalRatio);
                int[] sourceRaster = source.Rasters[sourceRow];

                if (RasterHelper.IsBlank(sourceRaster))
                {
                    continue;
                }

                int duplicates = 0;
                int count = 0;
                // int.MaxValue in slot 0 ensures the first scaled position never matches, so it is
                // always kept.
                buffer[0] = int.MaxValue;
                int index = 1;
                int limit = sourceRaster[0] - 3;

                while (index < limit)
                {
                    int position = (int)(horizontalRatio * sourceRaster[index++]);
                    // duplicates counts extra hits on the last kept column. When it is even, the
                    // total hits are odd, so the column is kept and count advances. When it is
                    // odd, the flips cancel and the new position overwrites it. For example, with
                    // ratio 0.5, transitions 2, 3, 6 become 1, 1, 3, and only 3 survives.
                    if (position != buffer[count])
                    {
                        if (duplicates % 2 == 0)
                        {
                            count++;
                        }
                        buffer[count] = position;
                        duplicates = 0;
                    }
                    else
                    {
                        duplicates++;
                    }
                }

                // When the row's final kept column absorbed an even number of flips, a flip one
                // column later is added. The thin feature then survives as a one-pixel run, as
                // long as that column is still inside the row.
                if (duplicates % 2 == 1 && (target.Width - 1) > buffer[count])
                {
                    buffer[count + 1] = buffer[count] + 1;
                    count++;
                }

                // count pointed at the last transition, so the pre-increments place three
                // sentinels after it and store the total entry count.
                buffer[++count] = target.Width;
                buffer[++count] = target.Width;
                buffer[++count] = target.Width;
                buffer[0] = ++count;

                target.Rasters[row] = RasterHelper.CopyRaster((buffer));
            }
        }

        /// <summary>
        /// Each target pixel takes the color of whichever of its four surrounding source pixels
        /// lies closest. The choice uses the fractional parts of the mapped coordinates.
        /// </summary>
        private static void ResizeBilinear(BinaryDib target, BinaryDib source)
        {
            double horizontalRatio = (double)source.Width / target.Width;
            double verticalRatio = (double)source.Height / target.Height;

            int[] buffer = RasterHelper.AllocateRaster(target.Width);
            int[] blankRaster = RasterHelper.CreateBlankRaster(source.Width);

            for (int row = 0; row < target.Height; row++)
            {
                double sourceY = verticalRatio * row;
                int sourceRow = (int)sourceY;

                int[] upper = source.Rasters[sourceRow];
                if ((RasterHelper.IsBlank(upper)))
                    upper = blankRaster;

                // The lower row is clamped to the last source row, so the bottom target rows reuse
                // it.
                int[] lower = source.Rasters[Math.Min(sourceRow + 1, source.Height - 1)];
                if ((RasterHelper.IsBlank(lower)))
                    lower = blankRaster;

                int count = 1;
                int upperIndex = 1;
                int lowerIndex = 1;

                // sourceY becomes its fractional part, in the range 0 to under 1.
                sourceY -= sourceRow;

                // Columns only increase, so the index scans in each source row resume where they
                // stopped. The width sentinels stop them because sourceColumn is always below
                // source.Width.
                for (int column = 0; column < target.Width; column++)
                {
                    double sourceX = column * horizontalRatio;

                    int sourceColumn = (int)sourceX;

                    while (sourceColumn >= upper[upperIndex]) upperIndex++;
                    while (sourceColumn >= lower[lowerIndex]) lowerIndex++;

                    // The right neighbor is clamped to the last column; its scan starts from the
                    // current index since it lies at or after it.
                    int nextColumn = Math.Min(sourceColumn + 1, source.Width - 1);

                    int upperNextIndex = upperIndex;
                    int lowerNextIndex = lowerIndex;

                    while (nextColumn >= upper[upperNextIndex]) upperNextIndex++;
                    while (nextColumn >= lower[lowerNextIndex]) lowerNextIndex++;

                    sourceX -= sourceColumn;

                    int nearestIndex;
                    // A fraction of 0.5 or more rounds toward the lower or right neighbor. For
                    // example, sourceY 0.3 and sourceX 0.7 select the upper-right pixel.
                    if (sourceY < 0.5)
                    {
                        if (sourceX < 0.5)
                            nearestIndex = upperIndex;
                        else
                            nearestIndex = upperNextIndex;
                    }
                    else
                    {
                        if (sourceX < 0.5)
                            nearestIndex = lowerIndex;
                        else
                            nearestIndex = lowerNextIndex;
                    }

                    // count's parity is the color currently being written. A flip is recorded only
                    // when the chosen source pixel's parity differs, and the row starts on odd
                    // parity.
                    if (((nearestIndex & 1)) != ((count & 1)))
                        buffer[count++] = column;
                }

                buffer[count++] = target.Width;
                buffer[count++] = target.Width;
                buffer[count++] = target.Width;
                buffer[0] = count;

                target.Rasters[row] = RasterHelper.CopyRaster((buffer));
            }
        }

        /// <summary>
        /// Each target pixel takes a majority vote over the same four source neighbors used by
        /// ResizeBilinear.
        /// </summary>
        private static void ResizeAverage(BinaryDib target, BinaryDib source)
        {
            double horizontalRatio = (double)source.Width / target.Width;
            double verticalRatio = (double)source.Height / target.Height;

            int[] buffer = RasterHelper.AllocateRaster(target.Width);
            int[] blankRaster = RasterHelper.CreateBlankRaster(source.Width);

            for (int row = 0; row < target.Height; row++)
            {
                int sourceRow = (int)(verticalRatio * row);

                int[] upper = source.Rasters[sourceRow];
                if ((RasterHelper.IsBlank(upper)))
                    upper = blankRaster;

                int[] lower = source.Rasters[Math.Min(sourceRow + 1, source.Height - 1)];
                if ((RasterHelper.IsBlank(lower)))
                    lower = blankRaster;

                int count = 1;
                int upperIndex = 1;
                int lowerIndex = 1;

                for (int column = 0; column < target.Width; column++)
                {
                    int sourceColumn = (int)(column * horizontalRatio);

                    while (sourceColumn >= upper[upperIndex]) upperIndex++;
                    while (sourceColumn >= lower[lowerIndex]) lowerIndex++;

                    int nextColumn = Math.Min(sourceColumn + 1, source.Width - 1);

                    int upperNextIndex = upperIndex;
                    int lowerNextIndex = lowerIndex;

                    while (nextColumn >= upper[upperNextIndex]) upperNextIndex++;
                    while (nextColumn >= lower[lowerNextIndex]) lowerNextIndex++;

                    int color = 0;
                    int threshold = 2;

                    // Odd-parity neighbors count as 1. Two or more of four pick the odd color, so
                    // a 2-to-2 tie also goes to the odd color.
                    if ((((upperIndex & 1) + (upperNextIndex & 1) + (lowerIndex & 1) + (lowerNextIndex & 1)) >= threshold))
                        color = 1;

                    if (color != (count & 1))
                        buffer[count++] = column;
                }

                buffer[count++] = target.Width;
                buffer[count++] = target.Width;
                buffer[count++] = target.Width;
                buffer[0] = count;

                target.Rasters[row] = RasterHelper.CopyRaster((buffer));
            }
        }

        /// <summary>
        /// Rounds exactly .5 down: 2.5 gives 2, while 2.6 gives 3.
        /// </summary>
        private static int Round(double value)
        {
            double floor = Math.Floor(value);
            if (((value - floor) > 0.5))
                return (int)Math.Ceiling(value);
            else
                return (int)floor;
        }

        /// <summary>
        /// Maps rows and transition columns by rounding. Enlarging only scales transitions.
        /// Shrinking also resolves transitions that collide on one target column by sampling the
        /// source pixel that column maps back to.
        /// </summary>
        private static void ResizeNearestNeighbor(BinaryDib target, BinaryDib source)
        {
            int targetWidth = target.Width;
            int targetHeight = target.Height;
            int sourceWidth = source.Width;
            int sourceHeight = source.Height;

            double horizontalScale = (double)targetWidth / sourceWidth;
            double inverseScale = (double)sourceWidth / targetWidth;
            double verticalScale = (double)sourceHeight / targetHeight;

            int runStart = 0;
            int[] transitions = null;
            int[] buffer = RasterHelper.AllocateRaster(Math.Max(sourceWidth, targetWidth) + 4);

            if ((horizontalScale < 1))
            {
                transitions = RasterHelper.AllocateRaster(sourceWidth + 4);
            }

            for (int row = 0; row < targetHeight; row++)
            {
                // The rounded row can reach sourceHeight, for example when rounding up on the last
                // rows, so it is clamped.
                int sourceRow = Round(verticalScale * row);
                if ((sourceRow > (sourceHeight - 1))) sourceRow = sourceHeight - 1;

                int[] sourceRaster = (int[])source.GetRaster(sourceRow).Content;

                // At equal widths, the source raster array is stored in the target without a
                // CopyRaster call.
                if ((horizontalScale == 1))
                {
                    target.Rasters[row] = sourceRaster;
                    continue;
                }

                // Enlarging keeps every transition, so the header from the source is reused
                // unchanged.
                if ((horizontalScale > 1))
                {
                    buffer[0] = sourceRaster[0];
                    int index = 1;

                    for (; index < sourceRaster[0] - 3;)
                    {
                        buffer[index] = Round(horizontalScale * sourceRaster[index]);
                        index++;
                    }
                    buffer[index++] = targetWidth;

                    buffer[index++] = targetWidth;

                    buffer[index++] = targetWidth;
                    target.Rasters[row] = RasterHelper.CopyRaster((buffer));

                    continue;
                }

                {
                    // transitions collects kept target columns, with last as the index of the
                    // newest one. runStart holds the source index of the first transition in the
                    // current collision group.
                    int duplicates = 0;
                    int last = 0;
                    // 65535 in slot 0 keeps the first scaled position from counting as a
                    // duplicate, as long as it is below that value.
                    transitions[0] = 65535;

                    int limit = sourceRaster[0] - 3;

                    for (int index = 1; index < limit; index++)
                    {
                        int position = Round(horizontalScale * sourceRaster[index]);

                        // A collision with the last kept column only counts here. The group is
                        // resolved when a different column arrives or the row ends.
                        if (position == transitions[last])
                        {
                            if (duplicates == 0)
                            {
                                runStart = index - 1;
                            }
                            duplicates++;
                            continue;
                        }

                        if (duplicates != 0)
                        {
                            // The collided column is mapped back to a source column. scan finds
                            // the first source transition beyond it, so scan's parity is that
                            // source pixel's color. That color is compared with runStart's parity,
                            // the color just before the group.
                            int mapped = Round(inverseScale * transitions[last]);
                            int scan = runStart;
                            while (scan <= limit && sourceRaster[scan] <= mapped)
                            {
                                scan++;
                            }

                            bool endOdd = scan % 2 == 1;
                            bool startOdd = runStart % 2 == 1;

                            // Same color as before the group: an even-sized group (odd duplicates)
                            // is dropped, and an odd-sized group's flip moves one column right. A
                            // different color: an even-sized group becomes a one-pixel run, and an
                            // odd-sized group keeps its single flip.
                            if (startOdd == endOdd)
                            {
                                if (duplicates % 2 != 0)
                                {
                                    transitions[last] = position;
                                }
                                else
                                {
                                    transitions[last]++;
                                    transitions[++last] = position;
                                }
                            }
                            else
                            {
                                if (duplicates % 2 != 0)
                                {
                                    transitions[last + 1] = transitions[last] + 1;
                                    last += 2;
                                    transitions[last] = position;
                                }
                                else
                                {
                                    transitions[++last] = position;
                                }
                            }

                            duplicates = 0;
                            // A position reaching targetWidth ends the scan, and the last kept
                            // entry is removed.
                            if (position == targetWidth)
                            {
                                last--;
                                break;
                            }
                            continue;
                        }

                        // A plain position equal to targetWidth also ends the scan, since the
                        // sentinels are appended later.
                        if (position == targetWidth)
                        {
                            break;
                        }

                        transitions[++last] = position;
                    }

                    // A group still open at the row's end is resolved by the same rules, but with
                    // no following position to append.
                    if (duplicates > 0)
                    {
                        int mapped = Round(inverseScale * transitions[last]);
                        int scan = runStart;
                        while (scan <= limit && sourceRaster[scan] <= mapped)
                        {
                            scan++;
                        }

                        bool endOdd = scan % 2 == 1;
                        bool startOdd = runStart % 2 == 1;

                        if (startOdd == endOdd)
                        {
                            if (duplicates % 2 != 0)
                            {
                                last--;
                            }
                            else
                            {
                                transitions[last]++;
                            }
                        }
                        else if (duplicates % 2 == 1)
                        {
                            transitions[last + 1] = transitions[last] + 1;
                            last++;
                        }
                    }

                    // Walks from the end and drops each adjacent pair of equal columns, since two
                    // flips at one column cancel. Survivors are written right-aligned in buffer,
                    // ending at index last.
                    int write = last;
                    int read = last;
                    while (read > 1)
                    {
                        if (transitions[read] == transitions[read - 1])
                        {
                            read--;
                        }
                        else
                        {
                            buffer[write--] = transitions[read];
                        }
                        read--;
                    }

                    if (read == 1)
                    {
                        buffer[write--] = transitions[1];
                    }

                    // last - write survivors remain. For example, kept entries 2, 5, 5, 7 give
                    // survivors 2 and 7, header 6 and the row [6, 2, 7, w, w, w].
                    buffer[0] = last - write + 4;
                    for (read = 1; read <= last - write; read++)
                    {
                        buffer[read] = buffer[read + write];
                    }

                    buffer[read++] = targetWidth;
                    buffer[read++] = targetWidth;
                    buffer[read] = targetWidth;
                    target.Rasters[row] = RasterHelper.CopyRaster((buffer));
                }
            }
        }

        /// <summary>
        /// Used for the grayscale and preserve modes. An InterpolationContext resamples the
        /// source's full bounds onto the target's full bounds, then DibCacheFactory.Process writes
        /// the result into target.
        /// </summary>
        private static void ResizeWithInterpolator(ImGearDIB target, BinaryDib source, ImGearInterpolationOptions options)
        {
            InterpolationContext context = (InterpolationContext)InterpolatorFactory.Create(source, options, InterpolationMode.NONE);
            ImGearRectangle sourceBounds = source.GetBounds();
            ImGearRectangle targetBounds = target.GetBounds();
            context.Resample(sourceBounds, targetBounds, targetBounds, options);

            DibCacheFactory.Process(target, context);
            // A paletted source gives the target the palette the context built; otherwise the
            // target's palette is left as created.
            if (source.Palette != (null))
            {
                target.Palette = context.m_InterpolatedPalette;
            }
        }

        /// <summary>
        /// Checks the size direction allowed for the option's runtime type. Option types not listed
        /// pass without checks.
        /// </summary>
        private static void ValidateOptions(BinaryDib source, int width, int height, ImGearInterpolationOptions options)
        {
            if (options is ImGearAverageInterpolationOptions ||
                options is ImGearBilinearInterpolationOptions)
            {
                // Average and bilinear options reject any dimension smaller than the source's.
                if (width < source.Width || height < source.Height)
                {
                    ImGearException.ThrowError(ImGearErrorCodes.IP_FUNCTION_NOT_APPLICABLE_TO_DIB,
                        App.Strings.StringDecoder.Decode(492986987), (int)options.Interpolation);
                }
            }

            if (!(options is ImGearGrayScaleInterpolationOptions) &&
                !(options is ImGearPreserveBlackInterpolationOptions) &&
                !(options is ImGearPreserveWhiteInterpolationOptions))
            {
                return;
            }

            // Grayscale, preserve-black and preserve-white options reject any dimension larger
            // than the source's.
            if (width > source.Width || height > source.Height)
            {
                ImGearException.ThrowError(ImGearErrorCodes.IP_FUNCTION_NOT_APPLICABLE_TO_DIB,
                    App.Strings.StringDecoder.Decode(492986986), (int)options.Interpolation);
            }
        }
    }
}
