/*
 * Builds a new binary image from a rectangular area of a source binary image whose rows are stored
 * as lists of run ends. Each source row from firstRow down is cropped to the columns from offset
 * to offset plus width, and its run ends are shifted so the kept area starts at column zero. Rows
 * that are blank come back as null in the result.
 */
namespace App.Imaging.Accumulation {
    using ImageGear.Core;
    using ImageScaling;
    using ImageTransforms;

    internal sealed class DibBuilder {
        private DibBuilder() {
        }

        public static ImGearDIB ConvertDib(BinaryDib source, int offset, int firstRow, int width, int height) {
            BinaryDib result;

            // The result has exactly the requested size; row i of the result takes source row
            // firstRow + i.
            result = new BinaryDib(width, height, source.ColorSpace, true);
            ImGearDIB.CopyProperties(result, source);

            for (int i = 0; i < height; ++i)
                result.Rasters[i] = CropRuns(source.Rasters[firstRow+i], offset, width);

            return result;
        }

        private static int[] CropRuns(int[] runs, int offset, int width) {
            int start, end, limit;
            bool startsBlack;
            int length, pos;
            int[] result;

            // in: runs - run ends of one row
            // in: width - number of columns kept
            // in: offset - first column kept
            // out: result - cropped run ends, first elem is the array length

            if (RasterHelper.IsBlank(runs))
                return null;

            // Example: for run ends 3, 7, 12 at indices 1 to 3, with offset 5 and width 5, start
            // stops at 2 (7 > 5) and end stops at 3 (12 >= 10).
            for (start = 1; runs[start] <= offset; )
                start++;
            for (limit = offset + width, end = start; runs[end] < limit; )
                end++;

            startsBlack = BinaryDib.BlackColor == BinaryDib.GetRunColor(start);
            length = RasterHelper.BlankRunEndsLength + (end - start) + (startsBlack ? 1 : 0);
            result = new int[length];
            pos = 1;
            // A leading zero-length run is added when the first kept run is black, so the colour
            // at each position still matches its index.
            if (startsBlack)
                result[pos++] = 0;
            while (start < end)
                result[pos++] = runs[start++] - offset;
            result[pos++] = width;
            result[pos++] = width;
            result[pos++] = width;
            result[0] = length;

            return result;
        }
    }
}
