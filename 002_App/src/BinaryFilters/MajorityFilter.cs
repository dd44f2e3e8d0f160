/*
 * Smooths a run-length binary image by majority vote: each pixel inside the clipped rectangle
 * takes the color held by most pixels of a width-by-height window around it, and pixels outside
 * keep their source values. A buffer of window rows scrolls down one raster per output row. Within
 * a row, a column-major window array scrolls right one column per pixel, and each buffered row's
 * run position and current color advance as its transitions are passed. Each output row is rebuilt
 * as a transition list in a reused scratch array and copied into a new image.
 */
using System;
using App.Contrast;
using App.Strings;
using DisplayOptions;
using ImageGear.Core;
using ImageTransforms;
using ImageScaling;
using ImagingKernels;

namespace BinaryFilters
{
    internal sealed class MajorityFilter
    {
        private MajorityFilter()
        {
        }

        /// <summary>
        /// Returns the source instance itself, not a copy, when the adjusted rectangle is empty or
        /// not well formed.
        /// </summary>
        public static ImGearDIB ApplyMajorityFilter(BinaryDib source, ImGearRectangle rectangle, int width, int height)
        {
            ValidateArguments(source, width, height);
            FilterParameters parameters = new FilterParameters(width, height);
            ImageRegions.AdjustRectangle(source, ref rectangle, parameters);
            if (rectangle.IsEmpty())
            {
                return source;
            }
            if (!rectangle.IsWellFormed())
            {
                return source;
            }
            BinaryDib result = new BinaryDib(source.Width, source.Height, source.ColorSpace, true);
            ImGearDIB.CopyProperties(result, source);
            int[][] rows = new int[parameters.Height][];
            int[] runIndices = new int[parameters.Height];
            int[] positions = new int[parameters.Height];
            int[] colors = new int[parameters.Height];
            // Column-major layout: entry Height*column+row, so shifting the array by Height
            // elements drops the leftmost column.
            int[] window = new int[parameters.Height * parameters.Width];
            int[] runs = RasterHelper.AllocateRaster(source.Width);
            int[] blankRaster = RasterHelper.CreateBlankRaster(source.Width);
            ImageRegions.CopyOutsideRectangle(result, source, rectangle);
            // Primes rows 1 to Height-1; each pass of the y loop shifts them up and loads one new
            // bottom row, so the buffer is full from the first output row.
            for (int row = 1; row < parameters.Height; row++)
            {
                rows[row] = source.Rasters[rectangle.Top + parameters.TopOffset + (row - 1)];
                // Blank rows are read from one shared raster built for the source width.
                if (RasterHelper.IsBlank(rows[row]))
                {
                    rows[row] = blankRaster;
                }
                runIndices[row] = 1;
                // Skips transitions at or left of the window's left edge, so the row's run index
                // starts inside the window.
                while (rectangle.Left + parameters.LeftOffset >= rows[row][runIndices[row]])
                {
                    runIndices[row]++;
                }
            }
            for (int y = rectangle.Top; y <= rectangle.Bottom; y++)
            {
                for (int row = 1; row < parameters.Height; row++)
                {
                    rows[row - 1] = rows[row];
                    runIndices[row - 1] = runIndices[row];
                }
                int last = parameters.Height - 1;
                rows[last] = source.Rasters[y + parameters.BottomOffset];
                if (RasterHelper.IsBlank(rows[last]))
                {
                    rows[last] = blankRaster;
                }
                runIndices[last] = 1;
                while (rectangle.Left + parameters.LeftOffset >= rows[last][runIndices[last]])
                {
                    runIndices[last]++;
                }
                // The output list begins at index 1; index 0 later receives the entry count.
                int runCount = 1;
                int middle = parameters.Height / 2;
                // Transitions of the centre row that lie left of the rectangle are kept unchanged.
                while (rectangle.Left > rows[middle][runCount])
                {
                    runs[runCount] = rows[middle][runCount];
                    runCount++;
                }
                int currentColor = BinaryDib.GetRunColor(runCount);
                for (int row = 0; row < parameters.Height; row++)
                {
                    colors[row] = BinaryDib.GetRunColor(runIndices[row]);
                    positions[row] = runIndices[row];
                    for (int column = 1; column < parameters.Width; column++)
                    {
                        if (rectangle.Left + parameters.LeftOffset + (column - 1) == rows[row][positions[row]])
                        {
                            // Passing a transition flips the row's color; the test relies on one
                            // color being positive and the other not.
                            colors[row] = (0 < colors[row]) ? BinaryDib.BlackColor : BinaryDib.WhiteColor;
                            positions[row]++;
                        }
                        window[parameters.Height * column + row] = colors[row];
                    }
                }
                for (int x = rectangle.Left; x <= rectangle.Right; x++)
                {
                    // Shifts every column left by one; the loop below fills the freed last column
                    // with each row's color at x.
                    Array.Copy(window, parameters.Height, window, 0, window.Length - parameters.Height);
                    for (int row = 0; row < parameters.Height; row++)
                    {
                        if (x == rows[row][positions[row]])
                        {
                            colors[row] = (0 < colors[row]) ? BinaryDib.BlackColor : BinaryDib.WhiteColor;
                            positions[row]++;
                        }
                        window[window.Length - parameters.Height + row] = colors[row];
                    }
                    int sum = 0;
                    foreach (int value in window)
                    {
                        sum += value;
                    }
                    // Ties go to WhiteColor; e.g. a 2x2 window with sum 2 gives 4-2 > 2, which is
                    // false.
                    int majorityColor = (window.Length - sum > sum) ? BinaryDib.BlackColor : BinaryDib.WhiteColor;
                    if (majorityColor != currentColor)
                    {
                        // A transition is recorded only when the vote changes color, so
                        // neighbouring pixels with the same majority merge into one run.
                        runs[runCount++] = x;
                        currentColor = majorityColor;
                    }
                }
                // If the filtered color at the right edge differs from the centre row's own color
                // there, a transition at Right+1 restores the source color for the rest of the
                // row.
                if (currentColor != colors[middle])
                {
                    runs[runCount++] = rectangle.Right + 1;
                }
                // Copies the centre row's remaining transitions up to its Width terminator.
                while (source.Width != rows[middle][positions[middle]])
                {
                    runs[runCount++] = rows[middle][positions[middle]++];
                }
                // Three Width entries terminate the list, and index 0 then holds the total entry
                // count including itself.
                runs[runCount++] = source.Width;
                runs[runCount++] = source.Width;
                runs[runCount++] = source.Width;
                runs[0] = runCount;
                // runs is reused for every row, so each result raster gets its own copy.
                result.Rasters[y] = RasterHelper.CopyRaster(runs);
            }
            return result;
        }

        /// <summary>
        /// Only width and height are checked; a zero or negative value throws.
        /// </summary>
        private static void ValidateArguments(BinaryDib source, int width, int height)
        {
            if (0 >= width || 0 >= height)
            {
                ImGearException.ThrowError(ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE, StringDecoder.Decode(492986942));
            }
        }
    }
}
