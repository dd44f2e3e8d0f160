/*
 * Rotates 1-bit images whose rows are stored as run lists in BinaryDib.Rasters. Arbitrary angles
 * go through RotateRaster. It walks a 16.16 fixed-point source position across each result row,
 * samples an unpacked bit copy of the source held by a RotationContext, and run-encodes each
 * finished row. Quarter turns paint each source run into a packed bit buffer that starts all ones
 * and is laid out in target orientation, then encode that buffer row by row. Any other right-angle
 * value mirrors and flips the source itself. RotationContext holds the bounds, buffers and
 * carriage state that RotateRaster reads and advances.
 */
using System;
using ImageGear.Core;
using ImageGear.Processing;
using App.Contrast;
using ImageDataDescriptors;
using ImageTransforms;
using ImageScaling;

namespace FormatCapabilities;

internal sealed partial class ImageRotator
{
    /// <summary>
    /// Entry i clears pixel i of a byte, counting from the most significant bit: 127 clears the top
    /// bit and 254 the bottom one. The quarter-turn painters AND these masks into the target
    /// buffer.
    /// </summary>
    private static readonly byte[] s_BitMasks = new byte[8] { 127, 191, 223, 239, 247, 251, 253, 254 };

    private ImageRotator()
    {
    }

    /// <summary>
    /// Fills a new image of the context's result size, sampling the source for each result pixel.
    /// Pixels whose sample falls outside the source take fill, which is shifted in as a single bit,
    /// so it is expected to be 0 or 1.
    /// </summary>
    public static ImGearDIB RotateRaster(BinaryDib source, double angle, ImGearRotationModes mode, ImGearPixel background)
    {
        RotationContext context = new RotationContext(source, angle, mode);
        BinaryDib result = new BinaryDib(context.m_ResultWidth, context.m_ResultHeight, source.ColorSpace, true);
        ImGearDIB.CopyProperties(result, source);
        int[] raster = RasterHelper.AllocateRaster(context.m_ResultWidth);
        // Only the first channel of background is used; with no background, BinaryDib.WhiteColor
        // is used.
        int fill = (background != null) ? background[0] : BinaryDib.WhiteColor;
        for (int num = 0; num < context.m_ResultHeight; num++)
        {
            // Each result row restarts the column walk from the row carriage, so one row's column
            // steps never carry into the next row.
            context.m_ColHorzCarriage = context.m_RowHorzCarriage;
            context.m_ColVertCarriage = context.m_RowVertCarriage;
            for (int num2 = 0; num2 < context.m_ResultRasterSize; num2++)
            {
                byte b = 0;
                int bit = 8;
                // bit runs from 7 down to 0, filling the byte from its most significant bit to
                // match the MSB-first layout of the unpacked source.
                while (0 < bit--)
                {
                    // Carriages are 16.16 fixed point, and the shift keeps the whole-pixel part.
                    // The arithmetic shift floors negatives, so -0.5 (-32768) becomes -1 and that
                    // pixel takes fill.
                    int x = context.m_ColHorzCarriage >> 16;
                    int y = context.m_ColVertCarriage >> 16;
                    if (y >= 0 && y < source.Height && x >= 0 && x < source.Width)
                    {
                        // Reads source pixel x of row y from byte x/8 of that row, bit 7-(x%8).
                        // For x = 10 that is byte 1, bit 5.
                        b |= (byte)(((context.m_UnpackedSource[y * context.m_SourceRasterSize + (x >> 3)] >> 7 - (x & 7)) & 1) << bit);
                    }
                    else
                    {
                        b |= (byte)(fill << bit);
                    }
                    // Advances one result pixel. A step of 65536 moves one whole source pixel, so
                    // cos = 1 and sin = 0 walk straight along a source row.
                    context.m_ColHorzCarriage += context.m_ColHorzStep;
                    context.m_ColVertCarriage += context.m_ColVertStep;
                }
                context.m_ResultUnpackedRaster[num2] = b;
            }
            // raster is reused for every row, so each entry in Rasters is what CopyRaster returns
            // rather than raster itself.
            RasterHelper.EncodeRuns(context.m_ResultUnpackedRaster, 0, raster, context.m_ResultWidth);
            for (int i = 0; i < context.m_ResultRasterSize; i++)
            {
                context.m_ResultUnpackedRaster[i] = 0;
            }
            result.Rasters[num] = RasterHelper.CopyRaster(raster);
            // Moves the row start one step along the row direction, which InitializeCarriages
            // derives from angle minus ColorLimits.PIDiv2.
            context.m_RowHorzCarriage += context.m_RowHorzStep;
            context.m_RowVertCarriage += context.m_RowVertStep;
        }
        return result;
    }

    /// <summary>
    /// VALUE_90 and VALUE_270 build a new image with width and height swapped. Every other value
    /// applies MirrorHorizontal and FlipVertical to source and returns that same object, so the
    /// caller's image is the one changed.
    /// </summary>
    public static ImGearDIB RotateByRightAngle(BinaryDib source, ImGearRotationValues rotation)
    {
        BinaryDib result;
        if (ImGearRotationValues.VALUE_90 == rotation)
        {
            result = new BinaryDib(source.Height, source.Width, source.ColorSpace, true);
            ImGearDIB.CopyProperties(result, source);
            RotateQuarterTurn(result, source, isClockWise: true);
            return result;
        }
        if (ImGearRotationValues.VALUE_270 == rotation)
        {
            result = new BinaryDib(source.Height, source.Width, source.ColorSpace, true);
            ImGearDIB.CopyProperties(result, source);
            RotateQuarterTurn(result, source, isClockWise: false);
            return result;
        }
        MaskOperations.MirrorHorizontal(source);
        MaskOperations.FlipVertical(source);
        return source;
    }

    private static int GetPackedRowSize(int width)
    {
        // Gives the bytes per packed row, padded to a 32-bit boundary. Width 33 rounds up to 64
        // bits, or 8 bytes; width 1 gives 4 bytes.
        return ((width + 31) & -32) >> 3;
    }

    /// <summary>
    /// Adds to totals[0] the pixels covered by runs and to totals[1] the pixels in gaps, over all
    /// rows. Entries from index 1 to Length-3 are read as alternating boundaries, starting with a
    /// gap from 0. For [_, 2, 5, ...], totals[1] gains 2 and totals[0] gains 3. totals needs two
    /// entries and is not cleared here.
    /// </summary>
    private static void CountRunLengths(BinaryDib image, int[] totals)
    {
        for (int i = 0; i < image.Height; i++)
        {
            int[] array = image.Rasters[i];
            int num = 1;
            int num2 = 1;
            int num3 = array.Length - 3;
            int num4 = 0;
            while (num <= num3)
            {
                totals[num2] += array[num] - num4;
                num4 = array[num++];
                num2 = 1 - num2;
            }
        }
    }

    /// <summary>
    /// Target width is source.Height and target height is source.Width. Source pixel (x, row)
    /// becomes target row x, column height-1-row. Each run pixel clears one bit, then target rows
    /// are run-encoded from the buffer.
    /// </summary>
    private static void RotateClockwise(BinaryDib target, BinaryDib source)
    {
        int width = source.Width;
        int height = source.Height;
        int num = GetPackedRowSize(target.Width);
        int num2 = target.Height * num;
        byte[] data = new byte[num2];
        for (int i = 0; i < num2; i++)
        {
            data[i] = byte.MaxValue;
        }
        int[] array = new int[2];
        CountRunLengths(source, array);
        bool flag = false;
        // Painting costs one step per run pixel. When runs cover more pixels than gaps, the source
        // is inverted here, and the source and target are inverted back at the end.
        if (array[0] > array[1])
        {
            FormatCodecs.ArgumentGuard.Invert(source);
            flag = true;
        }
        // The column cursor starts one past the last column and is decremented before use, so row
        // 0 lands in column height-1. For height 10, byteIndex is 1 and bitIndex 2; bitIndex then
        // drops to 1, which is column 9.
        int byteIndex = height / 8;
        int bitIndex = height % 8;
        for (int row = 0; row < height; row++)
        {
            int[] runs = source.Rasters[row];
            int position = 1;
            bitIndex--;
            if (bitIndex == -1)
            {
                byteIndex--;
                bitIndex = 7;
            }
            byte mask = s_BitMasks[bitIndex];
            // Runs are read as start/end pairs from index 1, and a start equal to the width ends
            // the row. A run over pixels start..end-1 clears one bit in each of length consecutive
            // target rows, which sit num bytes apart.
            while (true)
            {
                int start = runs[position++];
                if (start == width)
                {
                    break;
                }
                int length = runs[position++] - start;
                int offset = byteIndex + start * num;
                for (int n = 0; n < length; n++)
                {
                    data[offset] &= mask;
                    offset += num;
                }
            }
        }
        int[] raster = RasterHelper.AllocateRaster(height);
        int dataOffset = 0;
        for (int j = 0; j < target.Height; j++)
        {
            // Each target row is num bytes of data and spans height pixels, since target width
            // equals source height.
            RasterHelper.EncodeRuns(data, dataOffset, raster, height);
            target.Rasters[j] = RasterHelper.CopyRaster(raster);
            dataOffset += num;
        }
        // Inverting both back restores the caller's source and gives target the same polarity as
        // the uninverted source.
        if (flag)
        {
            FormatCodecs.ArgumentGuard.Invert(source);
            FormatCodecs.ArgumentGuard.Invert(target);
        }
    }

    /// <summary>
    /// Counter-clockwise counterpart: source pixel (x, row) goes to target row width-1-x, column
    /// row. Here the column cursor starts at 0 and moves forward after each source row.
    /// </summary>
    private static void RotateCounterClockwise(BinaryDib target, BinaryDib source)
    {
        int width = source.Width;
        int height = source.Height;
        int lastColumn = width - 1;
        int num = GetPackedRowSize(target.Width);
        int num2 = target.Height * num;
        byte[] data = new byte[num2];
        for (int j = 0; j < num2; j++)
        {
            data[j] = byte.MaxValue;
        }
        int[] array = new int[2];
        CountRunLengths(source, array);
        bool flag = false;
        if (array[0] > array[1])
        {
            FormatCodecs.ArgumentGuard.Invert(source);
            flag = true;
        }
        int byteIndex = 0;
        int bitIndex = 0;
        for (int row = 0; row < height; row++)
        {
            int[] runs = source.Rasters[row];
            int position = 1;
            byte mask = s_BitMasks[bitIndex];
            while (true)
            {
                int start = runs[position++];
                if (start == width)
                {
                    break;
                }
                int length = runs[position++] - start;
                // Runs are painted upward: the run's first pixel lands in target row
                // lastColumn-start and each next pixel one row above. For width 8 and a run with
                // start 2 and end 5, rows 5, 4 and 3 get the bit.
                int offset = byteIndex + (lastColumn - start) * num;
                for (int n = 0; n < length; n++)
                {
                    data[offset] &= mask;
                    offset -= num;
                }
            }
            // Moves to the next target column after each source row, stepping to the next byte
            // once bit 7 is passed.
            bitIndex++;
            if (bitIndex == 8)
            {
                byteIndex++;
                bitIndex = 0;
            }
        }
        int[] raster = RasterHelper.AllocateRaster(height);
        int dataOffset = 0;
        for (int k = 0; k < target.Height; k++)
        {
            RasterHelper.EncodeRuns(data, dataOffset, raster, height);
            target.Rasters[k] = RasterHelper.CopyRaster(raster);
            dataOffset += num;
        }
        if (flag)
        {
            FormatCodecs.ArgumentGuard.Invert(source);
            FormatCodecs.ArgumentGuard.Invert(target);
        }
    }

    /// <summary>
    /// Both callees need target already sized with the source's width and height swapped.
    /// </summary>
    private static void RotateQuarterTurn(BinaryDib target, BinaryDib source, bool isClockWise)
    {
        if (isClockWise)
        {
            RotateClockwise(target, source);
        }
        else
        {
            RotateCounterClockwise(target, source);
        }
    }

    private partial class RotationContext
    {
        private static readonly int s_ScaleBits = 10;

        private static readonly int s_MarginBits = 4;

        /// <summary>
        /// When rotating, this holds extents around the source midpoint; otherwise it holds the
        /// source's own bounds. Its size becomes the result size.
        /// </summary>
        private ImGearRectangle m_Bounds;

        private int m_CenterY;

        private int m_CenterX;

        /// <summary>
        /// The row carriages hold the 16.16 source position of the current result row's first
        /// pixel. RotateRaster copies them into the column carriages and advances them by the row
        /// steps.
        /// </summary>
        public int m_RowHorzCarriage;

        public int m_RowVertCarriage;

        public int m_RowHorzStep;

        public int m_RowVertStep;

        public int m_ColHorzCarriage;

        public int m_ColVertCarriage;

        /// <summary>
        /// Per-pixel 16.16 step along a result row: (cos, -sin) scaled by 65536.
        /// </summary>
        public int m_ColHorzStep;

        public int m_ColVertStep;

        /// <summary>
        /// Holds the whole source as MSB-first bits, m_SourceRasterSize bytes per row, with rows
        /// back to back. RotateRaster indexes it as y * m_SourceRasterSize + x/8.
        /// </summary>
        public byte[] m_UnpackedSource;

        /// <summary>
        /// Holds one result row of packed bits and is reused for every row.
        /// </summary>
        public byte[] m_ResultUnpackedRaster;

        public int m_SourceRasterSize;

        public int m_ResultRasterSize;

        public int m_ResultWidth;

        public int m_ResultHeight;

        /// <summary>
        /// Left/Right come from the four values ±(h/2)·cos ± (w/2)·sin, and Top/Bottom from
        /// ±(w/2)·cos ± (h/2)·sin. Each value gets +0.5 and an int cast, which truncates toward
        /// zero: 25.5 becomes 25 and -24.5 becomes -24. Also sizes the one-row result buffer.
        /// </summary>
        private void ComputeResultBounds(BinaryDib source, double sin, double cos, bool rotate)
        {
            if (rotate)
            {
                double num = (double)source.Width / 2.0;
                double num2 = (double)source.Height / 2.0;
                double num3 = num2 * cos - num * sin + 0.5;
                double num4 = num2 * cos + num * sin + 0.5;
                double num5 = (0.0 - num) * sin - num2 * cos + 0.5;
                double num6 = num * sin - num2 * cos + 0.5;
                double num7 = (0.0 - num) * cos - num2 * sin + 0.5;
                double num8 = num * cos - num2 * sin + 0.5;
                double num9 = num2 * sin - num * cos + 0.5;
                double num10 = num * cos + num2 * sin + 0.5;
                m_Bounds.Left = (int)Math.Min(Math.Min(num6, num5), Math.Min(num3, num4));
                m_Bounds.Right = (int)Math.Max(Math.Max(num5, num6), Math.Max(num3, num4));
                m_Bounds.Top = (int)Math.Min(Math.Min(num9, num10), Math.Min(num7, num8));
                m_Bounds.Bottom = (int)Math.Max(Math.Max(num9, num10), Math.Max(num7, num8));
            }
            else
            {
                m_Bounds = source.GetBounds();
            }
            m_ResultWidth = m_Bounds.Width;
            m_ResultHeight = m_Bounds.Height;
            m_ResultRasterSize = GetRasterSize(m_ResultWidth);
            m_ResultUnpackedRaster = new byte[m_ResultRasterSize];
        }

        /// <summary>
        /// Expands every run-encoded source row into m_UnpackedSource. Rows that IsBlank reports
        /// are replaced by a raster from CreateBlankRaster for the source width before unpacking.
        /// </summary>
        private void UnpackSource(BinaryDib source)
        {
            m_SourceRasterSize = GetRasterSize(source.Width);
            int[] array = RasterHelper.CreateBlankRaster(source.Width);
            m_UnpackedSource = new byte[source.Height * m_SourceRasterSize];
            int offset = 0;
            for (int i = 0; i < source.Height; i++)
            {
                int[] array2 = source.Rasters[i];
                if (RasterHelper.IsBlank(array2))
                {
                    array2 = array;
                }
                RasterHelper.UnpackRuns(array2, m_UnpackedSource, offset, -1);
                offset += m_SourceRasterSize;
            }
        }

        /// <summary>
        /// Sets up the inverse mapping RotateRaster walks, with column step (cos, -sin) and a row
        /// step built from angle - ColorLimits.PIDiv2. Values are 16.16, so positions must stay
        /// within about ±32767 pixels to fit in an int.
        /// </summary>
        private void InitializeCarriages(BinaryDib source, double angle, double cos, double sin, bool centered)
        {
            m_ColHorzCarriage = (m_ColVertCarriage = 0);
            double num = angle - ColorLimits.PIDiv2;
            m_RowHorzStep = (int)(Math.Cos(num) * 65536.0);
            m_RowVertStep = (int)((0.0 - Math.Sin(num)) * 65536.0);
            m_ColHorzStep = (int)(cos * 65536.0);
            m_ColVertStep = (int)((0.0 - sin) * 65536.0);
            if (centered)
            {
                // Centered case: the walk starts from the bounds' top-left corner offset by the
                // center fields, rotated, then shifted by half the source size.
                m_RowHorzCarriage = (int)(65536.0 * ((double)(m_Bounds.Left + m_CenterX) * cos + (double)(m_Bounds.Top + m_CenterY) * sin + (double)source.Width / 2.0 - (double)m_CenterX));
                m_RowVertCarriage = (int)(65536.0 * ((double)(m_Bounds.Top + m_CenterY) * cos - (double)(m_Bounds.Left + m_CenterX) * sin + (double)source.Height / 2.0 - (double)m_CenterY));
            }
            else
            {
                // Uncentered case: the result origin is mapped through a rotation about
                // (m_CenterX, m_CenterY), giving cx(1-cos) - cy·sin and cy(1-cos) + cx·sin.
                m_RowHorzCarriage = (int)(65536.0 * ((double)m_CenterX * (1.0 - cos) - (double)m_CenterY * sin));
                m_RowVertCarriage = (int)(65536.0 * ((double)m_CenterY * (1.0 - cos) + (double)m_CenterX * sin));
            }
        }

        /// <summary>
        /// Uses the same padding as GetPackedRowSize: width 10 gives 4 bytes.
        /// </summary>
        private static int GetRasterSize(int width)
        {
            return ((width + 31) & -32) >> 3;
        }
    }
}
