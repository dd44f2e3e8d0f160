/*
 * Resizes, crops and shifts ColorDib images by reading and writing their m_Pixels arrays directly,
 * with separate loops for 8-, 16- and 32-bit channels and for signed and unsigned samples. Each
 * entry point builds a new ColorDib with the source's color space and channel depths and copies
 * its properties before writing pixels; the one exception is ExtractSubImage, which hands back the
 * source itself for an empty region. ResizeWithOptions picks a resizer from the interpolation
 * setting. When both scale ratios exceed 1.4, the bilinear and bicubic resizers pass the work to
 * ResampleWithKernel, which builds a fixed-point weight table and a sample-index table for one of
 * the ApplyKernel passes. Below that threshold they interpolate each needed source row
 * horizontally into a cached buffer and then blend two such rows vertically. Nearest-neighbour
 * sampling runs through the nested ScaleTransform.
 */
using System;
using FormatCodecs;
using ImageGear.Core;
using ImageGear.Processing;
using ImageScaling;

namespace BinaryFilters
{
    /// <summary>
    /// The class's own methods are static and keep no fields, so calls do not affect one another;
    /// the only per-call state lives in local buffers and in the nested ScaleTransform instance
    /// created for each nearest-neighbour resize.
    /// </summary>
    internal class ImageResampler
    {
        /// <summary>
        /// Signature shared by LinearKernel and CubicKernel: the tap's signed distance from the
        /// centre, the width at which the kernel reaches its edge, and a sharpness factor that
        /// scales the curve around 0.5. ResampleWithKernel calls it once per tap row and once per
        /// tap column while it builds the weight table.
        /// </summary>
        private delegate double KernelFunction(double distance, double width, double sharpness);

        // picture scroll and pad
        public static ImGearDIB CopyRegion(ImGearDIB source, int width, int height, int offsetX, int offsetY, ImGearPixel fillPixel)
        {
            // The requested size is raised to at least 1 by 1, so the new DIB is never empty and
            // fillRow always has at least one element.
            if (width < 1)
                width = 1;
            if (height < 1)
                height = 1;

            // offsetX is kept within [-source.Width, width]. At either end no source column
            // reaches the destination: offsetX == width makes copyWidth width - width = 0, and
            // offsetX == -source.Width makes skipX equal the source width, so every row becomes
            // pure fill. offsetY is clamped the same way below.
            if (offsetX > width)
                offsetX = width;
            else if (offsetX < -source.Width)
                offsetX = -source.Width;

            if (offsetY > height)
                offsetY = height;
            else if (offsetY < -source.Height)
                offsetY = -source.Height;

            // The destination uses the source's color space and channel depths, so both pixel
            // arrays share one element type and channel count, and Array.Copy can move samples
            // between them without conversion.
            ColorDib src = (ColorDib)source;
            ColorDib dst = new ColorDib(width, height, src.ColorSpace, src.ChannelDepths, true);
            ImGearDIB.CopyProperties(dst, src);
            // rowLength counts array elements (samples), not bytes, because every copy below
            // indexes m_Pixels by element.
            int rowLength = width * source.ChannelCount;
            // The fill row is created with the same element type as the source pixel array. When
            // fillPixel is null it keeps the element type's default of zero, so padding is zero in
            // every channel.
            Array fillRow = Array.CreateInstance(src.m_Pixels.GetType().GetElementType(), rowLength);
            if (fillPixel != null)
            {
                // Seeds the row with one pixel and then doubles the filled prefix by copying it
                // onto itself. Example with 3 channels and width 4 (rowLength 12): 3 filled, copy
                // 3 more to reach 6, then 6 + 6 is not below 12, so the last copy moves 12 - 6 = 6
                // elements and the loop ends at 12.
                Array.Copy(fillPixel.m_Channels, 0, fillRow, 0, fillPixel.ChannelCount);
                int filled = fillPixel.ChannelCount;
                while (filled < rowLength)
                {
                    if (filled + filled < rowLength)
                        Array.Copy(fillRow, 0, fillRow, filled, filled);
                    else
                        Array.Copy(fillRow, 0, fillRow, filled, rowLength - filled);
                    filled <<= 1;
                }
            }

            // skipX is the number of leading source columns that fall left of the destination.
            // Example: source width 10, width 6, offsetX 2 gives skipX 0 and copyWidth 10, cut to
            // 6 - 2 = 4. With offsetX -3 and width 4, skipX is 3, copyWidth is 7, cut to 4.
            int skipX = offsetX < 0 ? -offsetX : 0;
            int copyWidth = src.Width - skipX;
            if (offsetX >= 0)
            {
                if (copyWidth + offsetX > width)
                    copyWidth = width - offsetX;
            }
            else if (copyWidth > width)
                copyWidth = width;

            // Each destination row is written in full, up to rowLength elements from its
            // GetRowOffset start, so no sample is left uninitialized whatever the offsets.
            for (int row = 0; row < height; row++)
            {
                int dstIndex = dst.GetRowOffset(row);
                // Rows above offsetY or at or below offsetY + source height have no source row and
                // get the fill row entirely.
                if ((row < offsetY) || (row >= offsetY + src.Height))
                {
                    Array.Copy(fillRow, 0, dst.m_Pixels, dstIndex, rowLength);
                    continue;
                }

                // The source row is the destination row shifted up by offsetY. The read starts
                // skipX pixels in, so a negative offsetX drops leftmost source columns instead of
                // reading before the row start.
                int srcIndex = src.GetRowOffset(row - offsetY) + skipX * src.ChannelCount;
                int rowEnd = dstIndex + width * dst.ChannelCount;
                // A positive offsetX pads that many pixels of fill on the left before the source
                // samples.
                if (offsetX > 0)
                {
                    Array.Copy(fillRow, 0, dst.m_Pixels, dstIndex, offsetX * dst.ChannelCount);
                    dstIndex += offsetX * dst.ChannelCount;
                }
                Array.Copy(src.m_Pixels, srcIndex, dst.m_Pixels, dstIndex, copyWidth * dst.ChannelCount);
                dstIndex += copyWidth * dst.ChannelCount;
                // Whatever remains between the end of the copied samples and rowEnd, for example
                // when the source is narrower than width - offsetX, is padded with fill on the
                // right.
                if (dstIndex < rowEnd)
                    Array.Copy(fillRow, 0, dst.m_Pixels, dstIndex, rowEnd - dstIndex);
            }
            return dst;
        }

        // INTERPOLATION METHODS

        public static ImGearDIB ResizeWithOptions(ImGearDIB source, int width, int height,
            ImGearInterpolationOptions options)
        {
            // The destination is allocated at the requested size before the interpolation mode is
            // checked, so every case writes into a DIB that already has the source's properties.
            ColorDib src = (ColorDib)source;
            ColorDib dst = new ColorDib(width, height, src.ColorSpace, src.ChannelDepths, true);
            ImGearDIB.CopyProperties(dst, src);

            switch (options.Interpolation)
            {
                case ImGearInterpolations.NONE:
                    ResizeNoInterpolation(dst, src);
                    break;

                case ImGearInterpolations.AVERAGE:
                    // Average, bilinear and bicubic arithmetic mixes sample values, so a source
                    // with a palette is accepted only when that palette is grayscale or bitonal,
                    // where index order follows intensity. Other palettes are reported as
                    // IP_FUNCTION_NOT_APPLICABLE_TO_DIB through ImGearException.ThrowError.
                    if ((src.Palette != null) && !PaletteUtil.IsGrayscale(src.Palette) && !PaletteUtil.IsBitonal(src.Palette))
                        ImGearException.ThrowError(ImGearErrorCodes.IP_FUNCTION_NOT_APPLICABLE_TO_DIB);
                    else
                        ResizeAverage(dst, src);
                    break;

                case ImGearInterpolations.BILINEAR:
                    if ((src.Palette != null) && !PaletteUtil.IsGrayscale(src.Palette) && !PaletteUtil.IsBitonal(src.Palette))
                        ImGearException.ThrowError(ImGearErrorCodes.IP_FUNCTION_NOT_APPLICABLE_TO_DIB);
                    else
                    {
                        // The options object must actually be an
                        // ImGearBilinearInterpolationOptions; otherwise the cast throws
                        // InvalidCastException. Its Sharpness goes to LinearKernel only when the
                        // kernel path is taken.
                        ImGearBilinearInterpolationOptions bilinear = (ImGearBilinearInterpolationOptions)options;
                        ResizeBilinear(dst, src, bilinear.Sharpness);
                    }
                    break;

                case ImGearInterpolations.NEAREST_NEIGHBOR:
                    ResizeNearestNeighbor(dst, src);
                    break;

                case ImGearInterpolations.GRAYSCALE:
                case ImGearInterpolations.PRESERVE_WHITE:
                case ImGearInterpolations.PRESERVE_BLACK:
                    break;

                case ImGearInterpolations.BICUBIC:
                    if ((src.Palette != null) && !PaletteUtil.IsGrayscale(src.Palette) && !PaletteUtil.IsBitonal(src.Palette))
                        ImGearException.ThrowError(ImGearErrorCodes.IP_FUNCTION_NOT_APPLICABLE_TO_DIB);
                    else
                    {
                        // The cast likewise requires ImGearBicubicInterpolationOptions.
                        // CoefficientA and CoefficientB act inside ResizeBicubic as minimum
                        // horizontal and vertical sampling steps.
                        ImGearBicubicInterpolationOptions bicubic = (ImGearBicubicInterpolationOptions)options;
                        ResizeBicubic(dst, src, bicubic.Sharpness, bicubic.CoefficientA, bicubic.CoefficientB);
                    }
                    break;
            }

            return dst;
        }

        public static ImGearDIB ExtractSubImage(ImGearDIB source, int x, int y, int width, int height)
        {
            ColorDib src = (ColorDib)source;
            // A non-positive size returns the source object itself rather than a copy, so the
            // caller may get back the same instance it passed in.
            if ((width <= 0) || (height <= 0))
                return src;

            int srcWidth = src.Width;
            int srcHeight = src.Height;

            // The origin's lower bound is clamped, and the size is clamped so the region stays
            // inside the source. An empty region returns the source as above.
            if (x < 0)
                x = 0;
            if (y < 0)
                y = 0;
            if (width > srcWidth - x)
                width = srcWidth - x;
            if (height > srcHeight - y)
                height = srcHeight - y;
            if ((width <= 0) || (height <= 0))
                return src;

            // The result has exactly the clamped size, for example a 100-wide source cropped from
            // x 90 with width 20 yields a 10-wide image.
            ColorDib dst = new ColorDib(width, height, src.ColorSpace, src.ChannelDepths, true);
            ImGearDIB.CopyProperties(dst, src);

            int channels = src.ChannelCount;

            for (int row = 0; row < height; row++)
            {
                // The source position is the start of row y + row plus x pixels of channels
                // samples each. Destination rows start at column 0.
                int srcIndex = src.GetRowOffset(y + row) + x * channels;
                int dstIndex = dst.GetRowOffset(row);

                // Samples are copied one element at a time through arrays typed by bit depth, for
                // depths of 8, 16 and 32 bits per channel.
                switch (src.BitsPerChannel)
                {
                    case 8:
                        {
                            byte[] srcPixels = (byte[])src.m_Pixels;
                            byte[] dstPixels = (byte[])dst.m_Pixels;
                            for (int col = 0; col < width; col++)
                                for (int c = 0; c < channels; c++)
                                    dstPixels[dstIndex++] = srcPixels[srcIndex++];
                        }
                        break;
                    case 16:
                        {
                            short[] srcPixels = (short[])src.m_Pixels;
                            short[] dstPixels = (short[])dst.m_Pixels;
                            for (int col = 0; col < width; col++)
                                for (int c = 0; c < channels; c++)
                                    dstPixels[dstIndex++] = srcPixels[srcIndex++];
                        }
                        break;
                    case 32:
                        {
                            int[] srcPixels = (int[])src.m_Pixels;
                            int[] dstPixels = (int[])dst.m_Pixels;
                            for (int col = 0; col < width; col++)
                                for (int c = 0; c < channels; c++)
                                    dstPixels[dstIndex++] = srcPixels[srcIndex++];
                        }
                        break;
                }
            }

            return dst;
        }

        /// <summary>
        /// Vertical and horizontal kernel pass for 8-bit samples. The indices array holds xTaps
        /// blocks of rowLength entries, one block per horizontal tap in order; entry k of block tx
        /// is the element offset inside a source row for destination element k. weights holds
        /// fixed-point factors in which 1048576 (2 to the 20th) stands for 1.0.
        /// </summary>
        private static void ApplyKernel8(ColorDib dst, ColorDib src, double yRatio, int xTaps, int yTaps, int rowLength, int yRadius, int[] indices, int[,] weights)
        {
            byte[] srcPixels = (byte[])src.m_Pixels;
            byte[] dstPixels = (byte[])dst.m_Pixels;
            int stride = src.GetRowStride();
            int[] sums = new int[rowLength];
            double srcY = 0.0;

            for (int row = 0; row < dst.Height; row++, srcY += yRatio)
            {
                // srcY grows by yRatio for each destination row, and adding 0.5 before truncating
                // rounds it to the nearest source row, which becomes the centre of the vertical
                // taps.
                int centerY = (int)(srcY + 0.5);
                int dstIndex = dst.GetRowOffset(row);
                // sums accumulates one weighted total per destination sample in the row and must
                // start at zero for every row.
                Array.Clear(sums, 0, sums.Length);

                for (int ty = 0; ty < yTaps; ty++)
                {
                    // Taps above or below the image are clamped to the first or last row, so
                    // border rows are repeated rather than read out of range.
                    int srcRow = centerY + ty - yRadius;
                    if (srcRow < 0)
                        srcRow = 0;
                    else if (srcRow >= src.Height)
                        srcRow = src.Height - 1;
                    // The row start is srcRow times the stride, with source rows taken as evenly
                    // spaced from index 0 of m_Pixels.
                    int rowStart = srcRow * stride;
                    // index starts at -1 and is pre-incremented, so it walks straight through all
                    // xTaps blocks of indices. Tap tx therefore reads indices[tx * rowLength + k]
                    // for sample k, matching the order in which ResampleWithKernel filled the
                    // table.
                    int index = -1;

                    for (int tx = 0; tx < xTaps; tx++)
                    {
                        int weight = weights[ty, tx];
                        // Signed images reinterpret each byte as sbyte so negative samples add in
                        // with their sign.
                        if (src.Signed)
                        {
                            for (int k = 0; k < sums.Length; k++)
                                sums[k] += (sbyte)srcPixels[rowStart + indices[++index]] * weight;
                        }
                        else
                        {
                            for (int k = 0; k < sums.Length; k++)
                                sums[k] += srcPixels[rowStart + indices[++index]] * weight;
                        }
                    }
                }

                // 20 bit for fraction part
                if (src.Signed)
                {
                    for (int k = 0; k < sums.Length; k++)
                    {
                        // Shifting right by 20 removes the fixed-point fraction. Because the shift
                        // is arithmetic, a negative total rounds toward minus infinity.
                        int value = sums[k] >> 20;
                        if (value > 127)
                            dstPixels[dstIndex++] = (byte)127;
                        else
                            dstPixels[dstIndex++] = value < -127 ? (byte)129 : (byte)value;
                    }
                }
                else
                {
                    for (int k = 0; k < sums.Length; k++)
                    {
                        // Unsigned results are clamped to [0, 255], so negative kernel lobes
                        // cannot wrap around to bright values.
                        int value = sums[k] >> 20;
                        if (value > 255)
                            dstPixels[dstIndex++] = (byte)255;
                        else
                            dstPixels[dstIndex++] = value < 0 ? (byte)0 : (byte)value;
                    }
                }
            }
        }

        /// <summary>
        /// Same pass as ApplyKernel8 for 16-bit samples. Sums are long because a 16-bit sample
        /// times a 20-bit weight, summed over many taps, can exceed the int range.
        /// </summary>
        private static void ApplyKernel16(ColorDib dst, ColorDib src, double yRatio, int xTaps, int yTaps, int rowLength, int yRadius, int[] indices, int[,] weights)
        {
            short[] srcPixels = (short[])src.m_Pixels;
            short[] dstPixels = (short[])dst.m_Pixels;
            int stride = src.GetRowStride();
            long[] sums = new long[rowLength];
            double srcY = 0.0;

            for (int row = 0; row < dst.Height; row++, srcY += yRatio)
            {
                int centerY = (int)(srcY + 0.5);
                int dstIndex = dst.GetRowOffset(row);
                Array.Clear(sums, 0, sums.Length);

                for (int ty = 0; ty < yTaps; ty++)
                {
                    int srcRow = centerY + ty - yRadius;
                    if (srcRow < 0)
                        srcRow = 0;
                    else if (srcRow >= src.Height)
                        srcRow = src.Height - 1;
                    int rowStart = srcRow * stride;
                    int index = -1;

                    for (int tx = 0; tx < xTaps; tx++)
                    {
                        // Widening the weight to long makes every product below long as well.
                        long weight = weights[ty, tx];
                        if (src.Signed)
                        {
                            for (int k = 0; k < sums.Length; k++)
                                sums[k] += srcPixels[rowStart + indices[++index]] * weight;
                        }
                        else
                        {
                            // Unsigned samples are read through ushort, so 0xFFFF counts as 65535
                            // and not as -1.
                            for (int k = 0; k < sums.Length; k++)
                                sums[k] += (ushort)srcPixels[rowStart + indices[++index]] * weight;
                        }
                    }
                }

                // 20 bit for fraction part
                if (src.Signed)
                {
                    for (int k = 0; k < sums.Length; k++)
                    {
                        // Signed results are clamped to [-32767, 32767].
                        int value = (int)(sums[k] >> 20);
                        if (value >= -32767)
                            dstPixels[dstIndex++] = value > 32767 ? (short)32767 : (short)value;
                        else
                            dstPixels[dstIndex++] = -32767;
                    }
                }
                else
                {
                    for (int k = 0; k < sums.Length; k++)
                    {
                        int value = (int)(sums[k] >> 20);
                        if (value >= 0)
                            dstPixels[dstIndex++] = value > 65535 ? (short)(-1) : (short)value;
                        else
                            dstPixels[dstIndex++] = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Same pass for 32-bit samples, with long sums. Unsigned samples are read through uint
        /// before being multiplied.
        /// </summary>
        private static void ApplyKernel32(ColorDib dst, ColorDib src, double yRatio, int xTaps, int yTaps, int rowLength, int yRadius, int[] indices, int[,] weights)
        {
            int[] srcPixels = (int[])src.m_Pixels;
            int[] dstPixels = (int[])dst.m_Pixels;
            int stride = src.GetRowStride();
            long[] sums = new long[rowLength];
            double srcY = 0.0;

            for (int row = 0; row < dst.Height; row++, srcY += yRatio)
            {
                int centerY = (int)(srcY + 0.5);
                int dstIndex = dst.GetRowOffset(row);
                Array.Clear(sums, 0, sums.Length);

                for (int ty = 0; ty < yTaps; ty++)
                {
                    int srcRow = centerY + ty - yRadius;
                    if (srcRow < 0)
                        srcRow = 0;
                    else if (srcRow >= src.Height)
                        srcRow = src.Height - 1;
                    int rowStart = srcRow * stride;
                    int index = -1;

                    for (int tx = 0; tx < xTaps; tx++)
                    {
                        long weight = weights[ty, tx];
                        if (src.Signed)
                        {
                            for (int k = 0; k < sums.Length; k++)
                                sums[k] += srcPixels[rowStart + indices[++index]] * weight;
                        }
                        else
                        {
                            for (int k = 0; k < sums.Length; k++)
                                sums[k] += (uint)srcPixels[rowStart + indices[++index]] * weight;
                        }
                    }
                }

                // 20 bit for fraction part
                if (src.Signed)
                {
                    for (int k = 0; k < sums.Length; k++)
                    {
                        long value = sums[k] >> 20;
                        // Signed results are clamped to [-2147483647, int.MaxValue] before
                        // narrowing to int.
                        dstPixels[dstIndex++] = value < -2147483647L ? -2147483647 : value > 2147483647L ? int.MaxValue : (int)value;
                    }
                }
                else
                {
                    for (int k = 0; k < sums.Length; k++)
                    {
                        long value = sums[k] >> 20;
                        // Unsigned results are clamped to [0, 4294967295]. The top value is stored
                        // as -1 (all bits set), and (int)value keeps the same 32 bits for values
                        // from 2147483648 upward.
                        dstPixels[dstIndex++] = value < 0L ? 0 : value > 4294967295L ? -1 : (int)value;
                    }
                }
            }
        }

        /// <summary>
        /// Builds a separable kernel table and a column-index table, then runs the ApplyKernel pass
        /// for the source bit depth. Both callers use it only when both ratios exceed 1.4, which
        /// keeps (int)xRatio and (int)yRatio at least 1 when the step sizes below are derived.
        /// </summary>
        private static void ResampleWithKernel(ColorDib dst, ColorDib src, KernelFunction kernel, double sharpness, bool halveRadius)
        {
            // basic dst data
            int dstWidth = dst.Width;
            int dstHeight = dst.Height;

            // basic src data
            int srcWidth = src.Width;
            int srcHeight = src.Height;
            int channels = src.ChannelCount;
            int bitsPerChannel = src.BitsPerChannel;

            // the adhere ratio of src image and dst pixel image
            double yRatio = (double)(srcHeight - 1) / (double)(dstHeight - 1);
            // With these ratios the first and last destination pixels land exactly on the first
            // and last source pixels. Example: 1001 source columns into 101 gives xRatio 1000 /
            // 100 = 10.
            double xRatio = (double)(srcWidth - 1) / (double)(dstWidth - 1);

            // The radius is the ratio plus one, truncated. Example: xRatio 10 gives xRadius 11, or
            // 5 once halved for the linear kernel.
            int xRadius = (int)(xRatio + 1.0);
            int yRadius = (int)(yRatio + 1.0);

            if (halveRadius)
            {
                xRadius /= 2;
                yRadius /= 2;
            }

            // A radius r gives 2r + 1 taps centred on the source pixel, so radius 5 gives 11 taps
            // in that direction.
            int xTaps = xRadius * 2 + 1;
            int yTaps = yRadius * 2 + 1;
            int rowLength = dstWidth * channels;
            // One index per horizontal tap per destination sample, laid out in the tap-major order
            // that ApplyKernel walks.
            int[] indices = new int[xTaps * rowLength];
            double[,] factors = new double[yTaps, xTaps];
            int[,] weights = new int[yTaps, xTaps];

            // The step spreads the taps so they span the whole ratio. Example: xRatio 2.5 gives
            // (int)xRatio 2 and a step of 1.25; a whole-number ratio gives a step of 1.
            double xStep = xRatio / (int)xRatio;
            double yStep = yRatio / (int)yRatio;
            double sum = 0.0;

            // The first tap sits at -radius * step, which is -(ratio + step) for the full radius,
            // and the kernel width is ratio + step, so the full-radius outermost taps fall at the
            // kernel's edge.
            double dy = -yRadius * yStep;
            for (int ty = 0; ty < yTaps; ty++, dy += yStep)
            {
                double yFactor = kernel(dy, yRatio + yStep, sharpness);
                double dx = -xRadius * xStep;
                for (int tx = 0; tx < xTaps; tx++, dx += xStep)
                {
                    double xFactor = kernel(dx, xRatio + xStep, sharpness);
                    double factor = xFactor * yFactor;
                    // The product of two negatives would be positive, so it is negated. A tap's
                    // factor is therefore negative whenever either of its one-dimensional factors
                    // is negative, and positive only when both are positive.
                    if ((xFactor < 0.0) && (yFactor < 0.0))
                        factor = -factor;
                    sum += factor;
                    factors[ty, tx] = factor;
                }
            }

            // manipurate in integer type to keep efficiency
            double scale = 1.0 / sum;
            // Multiplying by 1 / sum makes the factors sum to 1, so a flat area keeps its value.
            // Each factor is then turned into a 20-bit fixed-point integer, the form the
            // ApplyKernel passes expect. One table serves every destination pixel.
            for (int ty = 0; ty < yTaps; ty++)
            {
                for (int tx = 0; tx < xTaps; tx++)
                {
                    double factor = factors[ty, tx] * scale;
                    // Rounding away from zero: a factor of 0.25 becomes (int)(262144 + 0.5) =
                    // 262144, and -0.1 becomes (int)(-104857.6 - 0.5) = -104858.
                    if (factor < 0.0)
                        weights[ty, tx] = (int)(factor * 1048576.0 - 0.5);
                    else
                        weights[ty, tx] = (int)(factor * 1048576.0 + 0.5);
                }
            }

            // Fills indices block by block: for each horizontal tap offset from -xRadius to
            // xRadius, every destination column gets the element offsets of all its channels in
            // the source row.
            int position = 0;
            for (int tx = -xRadius; tx <= xRadius; tx++)
            {
                double srcX = 0.0;
                for (int col = 0; col < dstWidth; col++, srcX += xRatio)
                {
                    // The centre column is srcX rounded to nearest, plus the tap offset. Example:
                    // xRatio 2.5, column 3 gives srcX 7.5, centre 8, so tap -1 reads source column
                    // 7. Columns past either edge are clamped to the first or last pixel.
                    int sampleX = (int)(srcX + 0.5) + tx;
                    int start;
                    if (sampleX < 0)
                        start = 0;
                    else if (sampleX < srcWidth)
                        start = sampleX * channels;
                    else
                        start = (srcWidth - 1) * channels;

                    for (int c = 0; c < channels; c++)
                        indices[position++] = start + c;
                }
            }

            // Chooses the pass whose array casts and clamping match the sample width, for 8, 16
            // and 32 bits per channel.
            switch (bitsPerChannel)
            {
                case 8:
                    ApplyKernel8(dst, src, yRatio, xTaps, yTaps, rowLength, yRadius, indices, weights);
                    return;
                case 16:
                    ApplyKernel16(dst, src, yRatio, xTaps, yTaps, rowLength, yRadius, indices, weights);
                    return;
                case 32:
                    ApplyKernel32(dst, src, yRatio, xTaps, yTaps, rowLength, yRadius, indices, weights);
                    return;
            }
        }

        /// <summary>
        /// Triangle kernel centred at 0.5 and scaled by sharpness. With sharpness 1 it is 1 -
        /// distance / width: 1 at the centre, 0.5 halfway, 0 at the edge. Sharpness 2 gives 1.5 at
        /// the centre and -0.5 at the edge, and sharpness 0 gives a flat 0.5, an even average over
        /// all taps.
        /// </summary>
        private static double LinearKernel(double distance, double width, double sharpness)
        {
            if (distance < 0)
                distance = -distance;

            return (1.0 - distance / width - 0.5) * sharpness + 0.5;
        }

        /// <summary>
        /// Interpolates one source row horizontally into row, which is as long as a destination
        /// row. Element i mixes the source samples at leftIndices[i] and rightIndices[i], offset by
        /// rowOffset, as left + fraction * (right - left); the result is truncated by the cast.
        /// </summary>
        private static void InterpolateRowLinear(Array row, ColorDib src, int rowOffset, double[] fractions, int[] leftIndices, int[] rightIndices)
        {
            int i;

            switch (src.BitsPerChannel)
            {
                case 8:
                    {
                        byte[] srcPixels = (byte[])src.m_Pixels;
                        byte[] dstPixels = (byte[])row;
                        if (src.Signed)
                        {
                            for (i = 0; i < row.Length; i++)
                                dstPixels[i] = (byte)((sbyte)srcPixels[rowOffset + leftIndices[i]] + fractions[i] * ((sbyte)srcPixels[rowOffset + rightIndices[i]] - (sbyte)srcPixels[rowOffset + leftIndices[i]]));
                        }
                        else
                        {
                            for (i = 0; i < row.Length; i++)
                                dstPixels[i] = (byte)(srcPixels[rowOffset + leftIndices[i]] + fractions[i] * (srcPixels[rowOffset + rightIndices[i]] - srcPixels[rowOffset + leftIndices[i]]));
                        }
                    }
                    break;
                case 16:
                    {
                        short[] srcPixels = (short[])src.m_Pixels;
                        short[] dstPixels = (short[])row;
                        if (src.Signed)
                        {
                            for (i = 0; i < row.Length; i++)
                                dstPixels[i] = (short)(srcPixels[rowOffset + leftIndices[i]] + fractions[i] * (srcPixels[rowOffset + rightIndices[i]] - srcPixels[rowOffset + leftIndices[i]]));
                        }
                        else
                        {
                            for (i = 0; i < row.Length; i++)
                                dstPixels[i] = (short)((ushort)srcPixels[rowOffset + leftIndices[i]] + fractions[i] * ((ushort)srcPixels[rowOffset + rightIndices[i]] - (ushort)srcPixels[rowOffset + leftIndices[i]]));
                        }
                    }
                    break;
                case 32:
                    {
                        int[] srcPixels = (int[])src.m_Pixels;
                        int[] dstPixels = (int[])row;
                        for (i = 0; i < row.Length; i++)
                            dstPixels[i] = (int)(srcPixels[rowOffset + leftIndices[i]] + fractions[i] * (srcPixels[rowOffset + rightIndices[i]] - srcPixels[rowOffset + leftIndices[i]]));
                    }
                    break;
            }
        }

        /// <summary>
        /// Bilinear resize. When both ratios exceed 1.4 it uses the linear kernel with halved
        /// radius; otherwise it interpolates source rows horizontally with precomputed column
        /// tables, then blends two neighbouring rows vertically by the fractional row position.
        /// </summary>
        private static void ResizeBilinear(ColorDib dst, ColorDib src, double sharpness)
        {
            // the adhere ratio of src image and dst pixel image
            double yRatio = (double)(src.Height - 1) / (double)(dst.Height - 1);
            double xRatio = (double)(src.Width - 1) / (double)(dst.Width - 1);

            // Both directions must reduce by more than 1.4 for the kernel path; an image reduced
            // in only one direction uses two-point interpolation in both.
            if ((yRatio > 1.4) && (xRatio > 1.4))
            {
                ResampleWithKernel(dst, src, new KernelFunction(LinearKernel), sharpness, true);
                return;
            }

            double srcY = 0.0;
            double srcX = 0.0;
            int count = 0;
            double[] fractions = new double[dst.Width * dst.ChannelCount];
            int[] leftIndices = new int[dst.Width * dst.ChannelCount];
            int[] rightIndices = new int[dst.Width * dst.ChannelCount];
            int lastPixel = (src.Width - 1) * src.ChannelCount;

            // Per-column tables shared by every row. Example: source width 5 to destination width
            // 9 gives xRatio 0.5; column 3 has srcX 1.5, so left pixel 1, right pixel 2, fraction
            // 0.5. Column 8 has srcX 4, whose right neighbour 5 is clamped to pixel 4.
            for (int col = 0; col < dst.Width; col++, srcX += xRatio)
            {
                int left = (int)srcX;
                double fraction = srcX - left;
                left *= dst.ChannelCount;
                int right = left + dst.ChannelCount;

                // check right end of src image
                if (left > lastPixel)
                    left = lastPixel;
                if (right > lastPixel)
                    right = lastPixel;

                for (int c = 0; c < dst.ChannelCount; c++)
                {
                    fractions[count] = fraction;
                    leftIndices[count] = left + c;
                    rightIndices[count] = right + c;
                    count++;
                }
            }

            // Two buffers hold the horizontally interpolated upper and lower source rows for the
            // current destination row, typed like the source array so InterpolateRowLinear can
            // cast them.
            Array upperRow = Array.CreateInstance(src.m_Pixels.GetType().GetElementType(), dst.Width * dst.ChannelCount);
            Array lowerRow = Array.CreateInstance(src.m_Pixels.GetType().GetElementType(), dst.Width * dst.ChannelCount);
            int previousUpper = -1;
            int previousLower = -1;
            int rowLength = dst.Width * dst.ChannelCount;
            // Offset of the last source row; both row offsets are clamped to it so the bottom
            // destination rows never read past the image.
            int lastRowOffset = src.GetRowStride() * (src.Height - 1);

            for (int row = 0; row < dst.Height; row++, srcY += yRatio)
            {
                // The upper row is srcY truncated and the lower row is the next one. On the last
                // source row both clamp to the same offset, so the vertical blend returns the
                // upper values.
                int upperOffset = src.GetRowOffset((int)srcY);
                int lowerOffset = upperOffset + src.GetRowStride();
                if (upperOffset > lastRowOffset)
                    upperOffset = lastRowOffset;
                if (lowerOffset > lastRowOffset)
                    lowerOffset = lastRowOffset;

                int dstIndex = dst.GetRowOffset(row);

                // Rows are interpolated only when their source row changes. When the new upper row
                // is the previous lower row (a step of one row down), the already interpolated
                // lower buffer is copied up instead of recomputed. This must happen before the
                // lower buffer is overwritten below.
                if (upperOffset != previousUpper)
                {
                    if (upperOffset == previousLower)
                        lowerRow.CopyTo(upperRow, 0);
                    else
                        InterpolateRowLinear(upperRow, src, upperOffset, fractions, leftIndices, rightIndices);
                }

                if (lowerOffset != previousLower)
                    InterpolateRowLinear(lowerRow, src, lowerOffset, fractions, leftIndices, rightIndices);

                // fractionY is the position between the upper and lower rows, from 0 up to just
                // under 1, used as the blend weight for the lower row.
                double fractionY = srcY - (int)srcY;

                switch (src.BitsPerChannel)
                {
                    case 8:
                        {
                            byte[] upper = (byte[])upperRow;
                            byte[] lower = (byte[])lowerRow;
                            byte[] dstPixels = (byte[])dst.m_Pixels;
                            if (src.Signed)
                            {
                                for (int k = 0; k < rowLength; k++)
                                    dstPixels[dstIndex++] = (byte)((sbyte)upper[k] + fractionY * ((sbyte)lower[k] - (sbyte)upper[k]));
                            }
                            else
                            {
                                for (int k = 0; k < rowLength; k++)
                                    dstPixels[dstIndex++] = (byte)(upper[k] + fractionY * (lower[k] - upper[k]));
                            }
                        }
                        break;
                    case 16:
                        {
                            short[] upper = (short[])upperRow;
                            short[] lower = (short[])lowerRow;
                            short[] dstPixels = (short[])dst.m_Pixels;
                            if (src.Signed)
                            {
                                for (int k = 0; k < rowLength; k++)
                                    dstPixels[dstIndex++] = (short)(upper[k] + fractionY * (lower[k] - upper[k]));
                            }
                            else
                            {
                                for (int k = 0; k < rowLength; k++)
                                    dstPixels[dstIndex++] = (short)((ushort)upper[k] + fractionY * ((ushort)lower[k] - (ushort)upper[k]));
                            }
                        }
                        break;
                    case 32:
                        {
                            int[] upper = (int[])upperRow;
                            int[] lower = (int[])lowerRow;
                            int[] dstPixels = (int[])dst.m_Pixels;
                            for (int k = 0; k < rowLength; k++)
                                dstPixels[dstIndex++] = (int)(upper[k] + fractionY * (lower[k] - upper[k]));
                        }
                        break;
                }

                // These remembered offsets are what lets the next row skip or shortcut the
                // horizontal interpolation.
                previousUpper = upperOffset;
                previousLower = lowerOffset;
            }
        }

        /// <summary>
        /// Smooth falloff scaled around 0.5 by sharpness. With t = distance / width and sharpness 1
        /// it is 1 - 3t² + 2t³: 1 at the centre, 0.5 at t = 0.5, 0 at the edge, with a flat slope
        /// at both ends.
        /// </summary>
        private static double CubicKernel(double distance, double width, double sharpness)
        {
            if (distance < 0)
                distance = -distance;

            double distance2 = distance * distance;
            double distance3 = distance2 * distance;

            double width2 = width * width;
            double width3 = width2 * width;

            return (1.0 - 3.0 * distance2 / width2 + 2.0 * distance3 / width3 - 0.5) * sharpness + 0.5;
        }

        /// <summary>
        /// Fills row by blending each pixel's two nearest source samples along a smooth curve.
        /// rowOffset is the start of the source row and ratio is the horizontal source step per
        /// destination pixel.
        /// </summary>
        private static void InterpolateRowCubic(Array row, ColorDib src, int rowOffset, double ratio)
        {
            int channels = src.ChannelCount;
            int index = 0;
            int pixelCount = row.Length / channels;
            double srcX = 0.0;
            // lastPixel already includes rowOffset, so the clamp below keeps both samples inside
            // this source row's last pixel.
            int lastPixel = rowOffset + channels * (src.Width - 1);
            bool isSigned = src.Signed;

            for (int col = 0; col < pixelCount; col++, srcX += ratio)
            {
                int left = (int)srcX;
                double fraction = srcX - left;
                left = left * channels + rowOffset;
                int right = left + channels;

                // check right end of src image
                if (left > lastPixel)
                    left = lastPixel;
                if (right > lastPixel)
                    right = lastPixel;

                double fraction2 = fraction * fraction;
                double fraction3 = fraction2 * fraction;

                switch (src.BitsPerChannel)
                {
                    case 8:
                        {
                            byte[] srcPixels = (byte[])src.m_Pixels;
                            byte[] dstPixels = (byte[])row;
                            if (isSigned)
                            {
                                for (int c = 0; c < channels; c++)
                                {
                                    // With d = right - left, cubic is -2d and quadratic is 3d, so
                                    // the value is left + d * (3f² - 2f³). Example: left 100,
                                    // right 200, f 0.25 gives 100 + 100 * 0.15625 = 115.625,
                                    // stored as 115; f 0.5 gives the midpoint.
                                    double cubic = -2 * ((sbyte)srcPixels[right + c] - (sbyte)srcPixels[left + c]);
                                    double quadratic = cubic * -3.0 / 2.0;
                                    dstPixels[index++] = (byte)((sbyte)srcPixels[left + c] + cubic * fraction3 + quadratic * fraction2);
                                }
                            }
                            else
                            {
                                for (int c = 0; c < channels; c++)
                                {
                                    double cubic = -2 * (srcPixels[right + c] - srcPixels[left + c]);
                                    double quadratic = cubic * -3.0 / 2.0;
                                    dstPixels[index++] = (byte)(srcPixels[left + c] + cubic * fraction3 + quadratic * fraction2);
                                }
                            }
                        }
                        break;
                    case 16:
                        {
                            short[] srcPixels = (short[])src.m_Pixels;
                            short[] dstPixels = (short[])row;
                            if (isSigned)
                            {
                                for (int c = 0; c < channels; c++)
                                {
                                    double cubic = -2 * (srcPixels[right + c] - srcPixels[left + c]);
                                    double quadratic = cubic * -3.0 / 2.0;
                                    dstPixels[index++] = (short)(srcPixels[left + c] + cubic * fraction3 + quadratic * fraction2);
                                }
                            }
                            else
                            {
                                for (int c = 0; c < channels; c++)
                                {
                                    double cubic = -2 * ((ushort)srcPixels[right + c] - (ushort)srcPixels[left + c]);
                                    double quadratic = cubic * -3.0 / 2.0;
                                    dstPixels[index++] = (short)((ushort)srcPixels[left + c] + cubic * fraction3 + quadratic * fraction2);
                                }
                            }
                        }
                        break;
                    case 32:
                        {
                            int[] srcPixels = (int[])src.m_Pixels;
                            int[] dstPixels = (int[])row;
                            for (int c = 0; c < channels; c++)
                            {
                                double cubic = -2 * (srcPixels[right + c] - srcPixels[left + c]);
                                double quadratic = cubic * -3.0 / 2.0;
                                dstPixels[index++] = (int)(srcPixels[left + c] + cubic * fraction3 + quadratic * fraction2);
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Bicubic resize with the same shape as ResizeBilinear: a kernel path for large
        /// reductions, or a horizontal pass into two cached row buffers followed by a vertical
        /// blend, here using the smooth curve from InterpolateRowCubic instead of a straight line.
        /// </summary>
        private static void ResizeBicubic(ColorDib dst, ColorDib src, double sharpness, double coefficientA, double coefficientB)
        {
            // the adhere ratio of src image and dst pixel image
            double yRatio = (double)(src.Height - 1) / (double)(dst.Height - 1);
            double xRatio = (double)(src.Width - 1) / (double)(dst.Width - 1);

            // A nonzero coefficient larger than the computed ratio replaces it, so each
            // coefficient sets a minimum step through the source. Example: enlarging with xRatio
            // 0.5 and coefficientA 2.0 makes the horizontal step 2.0. The raised ratios also count
            // in the 1.4 test below.
            if ((coefficientA != 0.0) && (coefficientA > xRatio))
                xRatio = coefficientA;
            if ((coefficientB != 0.0) && (coefficientB > yRatio))
                yRatio = coefficientB;

            // The cubic kernel path keeps the full radius, unlike the halved radius used for
            // bilinear.
            if ((yRatio > 1.4) && (xRatio > 1.4))
            {
                ResampleWithKernel(dst, src, new KernelFunction(CubicKernel), sharpness, false);
                return;
            }

            int rowLength = dst.ChannelCount * dst.Width;
            double srcY = 0.0;
            Array upperRow = Array.CreateInstance(src.m_Pixels.GetType().GetElementType(), rowLength);
            Array lowerRow = Array.CreateInstance(src.m_Pixels.GetType().GetElementType(), rowLength);
            int previousUpper = -1;
            int previousLower = -1;
            int lastRowOffset = src.GetRowStride() * (src.Height - 1);

            for (int row = 0; row < dst.Height; row++, srcY += yRatio)
            {
                int upperOffset = src.GetRowOffset((int)srcY);
                int lowerOffset = upperOffset + src.GetRowStride();
                if (upperOffset > lastRowOffset)
                    upperOffset = lastRowOffset;
                if (lowerOffset > lastRowOffset)
                    lowerOffset = lastRowOffset;

                int dstIndex = dst.GetRowOffset(row);

                // Same row caching as ResizeBilinear: an unchanged row is reused, and a one-row
                // step down copies the lower buffer up before the lower buffer is refilled.
                if (upperOffset != previousUpper)
                {
                    if (upperOffset == previousLower)
                        lowerRow.CopyTo(upperRow, 0);
                    else
                        InterpolateRowCubic(upperRow, src, upperOffset, xRatio);
                }

                if (lowerOffset != previousLower)
                    InterpolateRowCubic(lowerRow, src, lowerOffset, xRatio);

                // The same smooth curve as the horizontal pass, applied between the interpolated
                // upper and lower rows with the fractional row position.
                double fraction = srcY - (int)srcY;
                double fraction2 = fraction * fraction;
                double fraction3 = fraction2 * fraction;

                switch (src.BitsPerChannel)
                {
                    case 8:
                        {
                            byte[] upper = (byte[])upperRow;
                            byte[] lower = (byte[])lowerRow;
                            byte[] dstPixels = (byte[])dst.m_Pixels;
                            if (src.Signed)
                            {
                                for (int k = 0; k < rowLength; k++)
                                {
                                    double cubic = -2 * ((sbyte)lower[k] - (sbyte)upper[k]);
                                    double quadratic = cubic * -3.0 / 2.0;
                                    dstPixels[dstIndex++] = (byte)((sbyte)upper[k] + cubic * fraction3 + quadratic * fraction2);
                                }
                            }
                            else
                            {
                                for (int k = 0; k < rowLength; k++)
                                {
                                    double cubic = -2 * (lower[k] - upper[k]);
                                    double quadratic = cubic * -3.0 / 2.0;
                                    dstPixels[dstIndex++] = (byte)(upper[k] + cubic * fraction3 + quadratic * fraction2);
                                }
                            }
                        }
                        break;
                    case 16:
                        {
                            short[] upper = (short[])upperRow;
                            short[] lower = (short[])lowerRow;
                            short[] dstPixels = (short[])dst.m_Pixels;
                            if (src.Signed)
                            {
                                for (int k = 0; k < rowLength; k++)
                                {
                                    double cubic = -2 * (lower[k] - upper[k]);
                                    double quadratic = cubic * -3.0 / 2.0;
                                    dstPixels[dstIndex++] = (short)(upper[k] + cubic * fraction3 + quadratic * fraction2);
                                }
                            }
                            else
                            {
                                for (int k = 0; k < rowLength; k++)
                                {
                                    double cubic = -2 * ((ushort)lower[k] - (ushort)upper[k]);
                                    double quadratic = cubic * -3.0 / 2.0;
                                    dstPixels[dstIndex++] = (short)((ushort)upper[k] + cubic * fraction3 + quadratic * fraction2);
                                }
                            }
                        }
                        break;
                    case 32:
                        {
                            int[] upper = (int[])upperRow;
                            int[] lower = (int[])lowerRow;
                            int[] dstPixels = (int[])dst.m_Pixels;
                            for (int k = 0; k < rowLength; k++)
                            {
                                double cubic = -2 * (lower[k] - upper[k]);
                                double quadratic = cubic * -3.0 / 2.0;
                                dstPixels[dstIndex++] = (int)(upper[k] + cubic * fraction3 + quadratic * fraction2);
                            }
                        }
                        break;
                }

                previousUpper = upperOffset;
                previousLower = lowerOffset;
            }
        }

        /// <summary>
        /// Downscales by averaging four source samples per output: the source pixels for this and
        /// the previous output row, each at this and the previous output column. xScale and yScale
        /// use the full sizes, not size minus one.
        /// </summary>
        private static void ResizeAverage(ColorDib dst, ColorDib src)
        {
            int srcWidth = src.Width;
            int srcHeight = src.Height;
            int dstWidth = dst.Width;
            int dstHeight = dst.Height;
            float xScale = (float)srcWidth / (float)dstWidth;
            float yScale = (float)srcHeight / (float)dstHeight;
            int channels = src.ChannelCount;
            // previousRow starts at source row 0, so the first output row averages row 0 with its
            // own mapped row, which is also row 0.
            int previousRow = src.GetRowOffset(0);
            bool isSigned = src.Signed;

            for (int row = 0; row < dstHeight; row++)
            {
                // The source row is row * yScale truncated. Example: 10 source rows into 4 gives
                // yScale 2.5 and source rows 0, 2, 5, 7.
                int currentRow = src.GetRowOffset((int)(row * yScale));
                int dstIndex = dst.GetRowOffset(row);
                // aboveLeft and left start at column 0 of the previous and current rows, so for
                // column 0 the left pair equals the current pair.
                int aboveLeft = previousRow;
                int left = currentRow;

                switch (src.BitsPerChannel)
                {
                    case 8:
                        {
                            byte[] srcPixels = (byte[])src.m_Pixels;
                            byte[] dstPixels = (byte[])dst.m_Pixels;
                            for (int col = 0; col < dstWidth; col++)
                            {
                                // Columns map the same way as rows, truncating col * xScale, then
                                // counting channels samples per pixel.
                                int columnOffset = (int)(col * xScale) * channels;
                                int above = previousRow + columnOffset;
                                int current = currentRow + columnOffset;
                                for (int c = 0; c < channels; c++)
                                {
                                    if (isSigned)
                                        dstPixels[dstIndex++] = (byte)(((sbyte)srcPixels[aboveLeft + c] + (sbyte)srcPixels[above + c] + (sbyte)srcPixels[left + c] + (sbyte)srcPixels[current + c]) / 4);
                                    else
                                        dstPixels[dstIndex++] = (byte)((srcPixels[aboveLeft + c] + srcPixels[above + c] + srcPixels[left + c] + srcPixels[current + c]) / 4);
                                }
                                // The current column's positions become the left neighbours for
                                // the next output column.
                                aboveLeft = above;
                                left = current;
                            }
                        }
                        break;
                    case 16:
                        {
                            short[] srcPixels = (short[])src.m_Pixels;
                            short[] dstPixels = (short[])dst.m_Pixels;
                            for (int col = 0; col < dstWidth; col++)
                            {
                                int columnOffset = (int)(col * xScale) * channels;
                                int above = previousRow + columnOffset;
                                int current = currentRow + columnOffset;
                                for (int c = 0; c < channels; c++)
                                {
                                    if (isSigned)
                                        dstPixels[dstIndex++] = (short)((srcPixels[aboveLeft + c] + srcPixels[above + c] + srcPixels[left + c] + srcPixels[current + c]) / 4);
                                    else
                                        dstPixels[dstIndex++] = (short)(((ushort)srcPixels[aboveLeft + c] + (ushort)srcPixels[above + c] + (ushort)srcPixels[left + c] + (ushort)srcPixels[current + c]) / 4);
                                }
                                aboveLeft = above;
                                left = current;
                            }
                        }
                        break;
                    case 32:
                        {
                            int[] srcPixels = (int[])src.m_Pixels;
                            int[] dstPixels = (int[])dst.m_Pixels;
                            for (int col = 0; col < dstWidth; col++)
                            {
                                int columnOffset = (int)(col * xScale) * channels;
                                int above = previousRow + columnOffset;
                                int current = currentRow + columnOffset;
                                for (int c = 0; c < channels; c++)
                                {
                                    if (isSigned)
                                        dstPixels[dstIndex++] = (int)(((long)srcPixels[aboveLeft + c] + srcPixels[above + c] + srcPixels[left + c] + srcPixels[current + c]) / 4L);
                                    else
                                        dstPixels[dstIndex++] = (int)(uint)(((long)(uint)srcPixels[aboveLeft + c] + (uint)srcPixels[above + c] + (uint)srcPixels[left + c] + (uint)srcPixels[current + c]) / 4L);
                                }
                                aboveLeft = above;
                                left = current;
                            }
                        }
                        break;
                }

                // This output row's source row becomes the upper pair for the next output row.
                previousRow = currentRow;
            }
        }

        /// <summary>
        /// Plain point sampling: each output pixel copies the source pixel at (col * xScale, row *
        /// yScale), truncated. Example: width 10 into 4 gives xScale 2.5 and source columns 0, 2, 5
        /// and 7.
        /// </summary>
        private static void ResizeNoInterpolation(ColorDib dst, ColorDib src)
        {
            float xScale = (float)src.Width / (float)dst.Width;
            float yScale = (float)src.Height / (float)dst.Height;
            int channels = src.ChannelCount;

            for (int row = 0; row < dst.Height; row++)
            {
                int srcRow = src.GetRowOffset((int)(row * yScale));
                int dstIndex = dst.GetRowOffset(row);
                int sign = 1;
                if (src.Signed)
                    sign = -1;

                // Multiplying the bit depth by -1 for signed images gives six distinct cases, so
                // each one casts m_Pixels to the array type for its width and signedness before
                // copying samples unchanged.
                switch (src.BitsPerChannel * sign)
                {
                    case 8:
                        {
                            byte[] srcPixels = (byte[])src.m_Pixels;
                            byte[] dstPixels = (byte[])dst.m_Pixels;
                            for (int col = 0; col < dst.Width; col++)
                            {
                                int srcIndex = srcRow + (int)(col * xScale) * channels;
                                for (int c = 0; c < channels; c++)
                                    dstPixels[dstIndex++] = srcPixels[srcIndex++];
                            }
                        }
                        break;
                    case 16:
                        {
                            short[] srcPixels = (short[])src.m_Pixels;
                            short[] dstPixels = (short[])dst.m_Pixels;
                            for (int col = 0; col < dst.Width; col++)
                            {
                                int srcIndex = srcRow + (int)(col * xScale) * channels;
                                for (int c = 0; c < channels; c++)
                                    dstPixels[dstIndex++] = srcPixels[srcIndex++];
                            }
                        }
                        break;
                    case 32:
                        {
                            uint[] srcPixels = (uint[])src.m_Pixels;
                            uint[] dstPixels = (uint[])dst.m_Pixels;
                            for (int col = 0; col < dst.Width; col++)
                            {
                                int srcIndex = srcRow + (int)(col * xScale) * channels;
                                for (int c = 0; c < channels; c++)
                                    dstPixels[dstIndex++] = srcPixels[srcIndex++];
                            }
                        }
                        break;
                    case -8:
                        {
                            sbyte[] srcPixels = (sbyte[])src.m_Pixels;
                            sbyte[] dstPixels = (sbyte[])dst.m_Pixels;
                            for (int col = 0; col < dst.Width; col++)
                            {
                                int srcIndex = srcRow + (int)(col * xScale) * channels;
                                for (int c = 0; c < channels; c++)
                                    dstPixels[dstIndex++] = srcPixels[srcIndex++];
                            }
                        }
                        break;
                    case -16:
                        {
                            short[] srcPixels = (short[])src.m_Pixels;
                            short[] dstPixels = (short[])dst.m_Pixels;
                            for (int col = 0; col < dst.Width; col++)
                            {
                                int srcIndex = srcRow + (int)(col * xScale) * channels;
                                for (int c = 0; c < channels; c++)
                                    dstPixels[dstIndex++] = srcPixels[srcIndex++];
                            }
                        }
                        break;
                    case -32:
                        {
                            int[] srcPixels = (int[])src.m_Pixels;
                            int[] dstPixels = (int[])dst.m_Pixels;
                            for (int col = 0; col < dst.Width; col++)
                            {
                                int srcIndex = srcRow + (int)(col * xScale) * channels;
                                for (int c = 0; c < channels; c++)
                                    dstPixels[dstIndex++] = srcPixels[srcIndex++];
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Nearest-neighbour sampling through ImageResamplerBase. The base class drives ProcessRow
        /// using the tables built below.
        /// </summary>
        private static void ResizeNearestNeighbor(ColorDib dst, ColorDib src)
        {
            ScaleTransform transform = new ScaleTransform(src, dst);
            transform.Process();
        }

        /// <summary>
        /// Nearest-neighbour resampler built on ImageResamplerBase. Initialize fills lookup tables
        /// from destination to source coordinates, and ProcessRow copies one destination row from
        /// them, so Initialize has to run before any ProcessRow call.
        /// </summary>
        private class ScaleTransform : ImageResamplerBase
        {
            public ScaleTransform(ColorDib source, ColorDib destination) : base(source, destination)
            {
            }

            /// <summary>
            /// Each table has one more entry than the destination dimension; that extra last entry
            /// is set to the last source index.
            /// </summary>
            protected override void Initialize()
            {
                m_XScaleInfo = new int[m_dstwidth + 1];
                m_YScaleInfo = new int[m_dstheight + 1];

                int x;
                int y;

                for (x = 0; x < m_dstwidth; x++)
                {
                    // The source column is x times m_kx, rounded by RoundSourceCoordinate and
                    // clamped to the last source column so rounding up at the right edge cannot
                    // read past the row.
                    int srcX = (int)RoundSourceCoordinate(x * m_kx);
                    if (srcX >= m_srcwidth)
                        srcX = m_srcwidth - 1;

                    m_XScaleInfo[x] = srcX;
                }
                m_XScaleInfo[x] = m_srcwidth - 1;

                for (y = 0; y < m_dstheight; y++)
                {
                    // Rows are mapped the same way with m_ky and clamped to the last source row.
                    int srcY = (int)RoundSourceCoordinate(y * m_ky);
                    if (srcY >= m_srcheight)
                        srcY = m_srcheight - 1;

                    m_YScaleInfo[y] = srcY;
                }
                m_YScaleInfo[y] = m_srcheight - 1;
            }

            /// <summary>
            /// Rounds to nearest with exact halves going down: 2.5 becomes 2 and 2.51 becomes 3.
            /// For negatives, -1.5 becomes -2 and -1.4 becomes -1.
            /// </summary>
            static public double RoundSourceCoordinate(double value)
            {
                double floor = Math.Floor(value);
                if ((value - floor) <= 0.5)
                    return floor;

                return Math.Ceiling(value);
            }

            /// <summary>
            /// Copies all channels of the source pixel that m_XScaleInfo gives for each destination
            /// column. source and destination are whole arrays, so both offsets are absolute
            /// element positions within them.
            /// </summary>
            private void SampleRow8(byte[] source, int sourceOffset, byte[] destination, int destinationOffset)
            {
                for (int x = 0; x < m_dstwidth; x++)
                {
                    int index = sourceOffset + m_XScaleInfo[x] * m_channelcount;
                    for (int c = 0; c < m_channelcount; c++)
                        destination[destinationOffset++] = source[index++];
                }
            }

            private void SampleRow16(short[] source, int sourceOffset, short[] destination, int destinationOffset)
            {
                for (int x = 0; x < m_dstwidth; x++)
                {
                    int index = sourceOffset + m_XScaleInfo[x] * m_channelcount;
                    for (int c = 0; c < m_channelcount; c++)
                        destination[destinationOffset++] = source[index++];
                }
            }

            private void SampleRow32(int[] source, int sourceOffset, int[] destination, int destinationOffset)
            {
                for (int x = 0; x < m_dstwidth; x++)
                {
                    int index = sourceOffset + m_XScaleInfo[x] * m_channelcount;
                    for (int c = 0; c < m_channelcount; c++)
                        destination[destinationOffset++] = source[index++];
                }
            }

            /// <summary>
            /// Fills destination row row from the source row in m_YScaleInfo. The table already
            /// holds whole numbers, so RoundSourceCoordinate leaves both row numbers unchanged.
            /// </summary>
            protected override void ProcessRow(int row)
            {
                ImGearArrayRef sourceRaster = m_srcdib.GetRaster((int)RoundSourceCoordinate(m_YScaleInfo[row]));
                ImGearArrayRef destinationRaster = m_dstdib.GetRaster((int)RoundSourceCoordinate(row));

                // m_channelsize selects the element width: 1 reads byte rows, 2 reads short rows
                // and 4 reads int rows, matching the array types the raster contents are cast to.
                switch (m_channelsize)
                {
                    case 1:
                        SampleRow8((byte[])sourceRaster.Content, sourceRaster.Offset, (byte[])destinationRaster.Content, destinationRaster.Offset);
                        break;

                    case 2:
                        SampleRow16((short[])sourceRaster.Content, sourceRaster.Offset, (short[])destinationRaster.Content, destinationRaster.Offset);
                        break;

                    case 4:
                        SampleRow32((int[])sourceRaster.Content, sourceRaster.Offset, (int[])destinationRaster.Content, destinationRaster.Offset);
                        break;
                }
            }
        }
    }
}
