/*
 * Runs neighbourhood filters in place over a rectangle of an image: weighted convolution, box
 * mean, median, separable smoothing and edge enhancement, and a kernel-driven minimum or maximum
 * over binary and multi-level samples. A few edge, threshold and shading operations are passed on
 * to other classes. Each filter built here creates a KernelRowProcessor for the image and kernel
 * and calls its ProcessRow once. Then, for every rectangle row, it calls PrepareRow(row) before
 * reading RowBuffers, which are indexed by kernel row. Nested accessor classes hide each sample
 * depth: SumAccumulatorBase for the mean, RowAccumulatorBase for the median, WorkerBase for the
 * separable filter and ConvolutionWorkerBase for minimum and maximum.
 */
using System;
using App.Contrast;
using BinaryFilters;
using ColorConversion;
using ColorSpace.Processing;
using DisplayOptions;
using FormatCodecs;
using ImageGear.Core;
using ImageGear.Processing;
using ImageScaling;
using ImageTransforms;
using ScanlineBuffers;

namespace App.Imaging.Accumulation
{
    /// <summary>
    /// Holds no state of its own: every call builds its own kernel, processor and accessor, writes
    /// results back into the image it was given, and in most paths returns that same object.
    /// </summary>
    internal class ConvolutionFilter
    {
        //
        // ClampResult (private)
        //
        // Brings a convolution result into the range of the channel.
        //
        private static int ClampResult(ImGearConvolutionResults resultType, int maxValue, int value)
        {
            // half is maxValue shifted right by one, e.g. 127 for 255 or 32767 for 65535; SIGNED
            // and CENTERED use it as the size of the negative range they can represent.
            int half = maxValue >> 1;
            switch (resultType)
            {
                // RAW clips into 0..maxValue: with maxValue 255, -5 gives 0 and 300 gives 255.
                case ImGearConvolutionResults.RAW:
                    if (value < 0)
                        return 0;
                    if (value <= maxValue)
                        return value;
                    return maxValue;

                // ABS folds negatives to their magnitude before capping, so -40 and 40 both give
                // 40 and -300 gives 255 when maxValue is 255.
                case ImGearConvolutionResults.ABS:
                    if (value < 0)
                        value = -value;
                    if (value > maxValue)
                        value = maxValue;
                    return value;

                // SIGNED stores negative results in the upper part of the range, like a
                // two's-complement code: with maxValue 255 (half 127), -1 gives 255, -100 gives
                // 156, and anything at or below -127 gives 129; non-negative results are capped at
                // maxValue.
                case ImGearConvolutionResults.SIGNED:
                    if (value <= -half)
                        return maxValue + 1 - half;
                    if (value < 0)
                        return maxValue + 1 + value;
                    if (value <= maxValue)
                        return value;
                    return maxValue;

                // CENTERED moves zero to half: with maxValue 255, 0 gives 127, -50 gives 77,
                // anything below -127 gives 0 and anything above 127 gives 128 + 127 = 255.
                case ImGearConvolutionResults.CENTERED:
                    if (value < -half)
                        value = -half;
                    else if (value > half)
                        value = half + 1;
                    return value + half;

                // Any other result type yields 0, so each processed sample is written as 0.
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Computes a kernel-driven minimum over the rectangle, in place, with the kernel's nonzero
        /// weights marking the footprint. Binary images keep a 1 only where every footprint sample
        /// is nonzero. Other images take, per column, the smallest sample minus its weight, in the
        /// manner of grayscale erosion. ProcessRow runs once. Then, for each row, PrepareRow must
        /// precede AccumulateRow, which reads the prepared buffers, and WriteOutputRow, which
        /// stores the result. The given image is returned.
        /// </summary>
        public static ImGearDIB ConvolveByteSamples(ImGearDIB inSrcDib, int[,] kernVals, IImGearRectangle rect)
        {
            // The runtime type picks the worker: BinaryDib gets the AND-style byte worker, and any
            // other non-null image is cast to ColorDib, which throws InvalidCastException if it is
            // not one.
            if (inSrcDib is BinaryDib)
            {
                BinaryDib binaryDib = (BinaryDib)inSrcDib;
                ConvolutionKernel kern = new ConvolutionKernel(kernVals, 1d, inSrcDib);
                // The channel range starts at 0 and spans the color space's channel count.
                KernelRowProcessor processor = new KernelRowProcessor(binaryDib, kern, 0, inSrcDib.ColorSpace.ColorChannelCount, rect);
                ByteConvolutionWorker worker = new ByteConvolutionWorker(processor, inSrcDib);
                // ProcessRow is called once, before the loop, which then visits rows m_recttop
                // through m_recttop + m_rectheight - 1.
                processor.ProcessRow();
                for (int row = processor.m_recttop; row < processor.m_recttop + processor.m_rectheight; row++)
                {
                    // PrepareRow(row) must come first, because AccumulateRow reads RowBuffers[ky]
                    // for every kernel row ky and WriteOutputRow stores what it gathered.
                    processor.PrepareRow(row);
                    worker.AccumulateRow(row);
                    worker.WriteOutputRow(row);
                }
                // The same object that came in is returned, modified in place.
                return binaryDib;
            }

            ColorDib colorDib = (ColorDib)inSrcDib;
            ConvolutionKernel colorKern = new ConvolutionKernel(kernVals, 1d, inSrcDib);
            KernelRowProcessor colorProcessor = new KernelRowProcessor(colorDib, colorKern, 0, inSrcDib.ColorSpace.ColorChannelCount, rect);
            // IntSumAccumulator keeps, per column, the minimum of sample minus weight over nonzero
            // kernel positions. Its offsets carry no channel term, so it reads each pixel's first
            // sample, and WriteOutputRow copies the clamped result into all of the pixel's
            // samples.
            IntSumAccumulator colorWorker = new IntSumAccumulator(colorProcessor, inSrcDib);
            colorProcessor.ProcessRow();
            for (int row = colorProcessor.m_recttop; row < colorProcessor.m_recttop + colorProcessor.m_rectheight; row++)
            {
                colorProcessor.PrepareRow(row);
                colorWorker.AccumulateRow(row);
                colorWorker.WriteOutputRow(row);
            }
            return colorDib;
        }

        /// <summary>
        /// Mirrors ConvolveByteSamples with a maximum in place of the minimum. Binary images get a
        /// 1 where any sample under a nonzero weight is nonzero. Other images take, per column, the
        /// largest sample plus its weight, in the manner of grayscale dilation. The same
        /// ProcessRow, PrepareRow, AccumulateRow and WriteOutputRow order applies, and the input
        /// image is returned.
        /// </summary>
        public static ImGearDIB ConvolveBinarySamples(ImGearDIB inSrcDib, int[,] kernVals, IImGearRectangle rect)
        {
            if (inSrcDib is BinaryDib)
            {
                BinaryDib binaryDib = (BinaryDib)inSrcDib;
                ConvolutionKernel kern = new ConvolutionKernel(kernVals, 1d, inSrcDib);
                KernelRowProcessor processor = new KernelRowProcessor(binaryDib, kern, 0, inSrcDib.ColorSpace.ColorChannelCount, rect);
                // BinaryWorker ORs the footprint samples, starting each row from all zeros.
                BinaryWorker worker = new BinaryWorker(processor, inSrcDib);
                processor.ProcessRow();
                for (int row = processor.m_recttop; row < processor.m_recttop + processor.m_rectheight; row++)
                {
                    processor.PrepareRow(row);
                    worker.AccumulateRow(row);
                    worker.WriteOutputRow(row);
                }
                return binaryDib;
            }

            ColorDib colorDib = (ColorDib)inSrcDib;
            ConvolutionKernel colorKern = new ConvolutionKernel(kernVals, 1d, inSrcDib);
            KernelRowProcessor colorProcessor = new KernelRowProcessor(colorDib, colorKern, 0, inSrcDib.ColorSpace.ColorChannelCount, rect);
            // IntConvolutionWorker keeps the per-column maximum of sample plus weight, starting
            // from -2147483647, and clamps on write in the same way as IntSumAccumulator.
            IntConvolutionWorker colorWorker = new IntConvolutionWorker(colorProcessor, inSrcDib);
            colorProcessor.ProcessRow();
            for (int row = colorProcessor.m_recttop; row < colorProcessor.m_recttop + colorProcessor.m_rectheight; row++)
            {
                colorProcessor.PrepareRow(row);
                colorWorker.AccumulateRow(row);
                colorWorker.WriteOutputRow(row);
            }
            return colorDib;
        }

        //
        // Convolve (static)
        //
        // Convolves the channels of the rectangle with the kernel and writes
        // the clamped results back, optionally added to the source samples.
        //
        public static ImGearDIB Convolve(ImGearDIB inSrcDib, int[,] kernVals, double kernNorm, ImGearConvolutionResults resultType, bool addSource, int startChannel, int channelCount, IImGearRectangle rect)
        {
            // Only ColorDib instances get past this cast; any other non-null type throws
            // InvalidCastException before any work is done.
            ColorDib colorDib = (ColorDib)inSrcDib;
            ConvolutionKernel kern = new ConvolutionKernel(kernVals, kernNorm, inSrcDib);
            KernelRowProcessor processor = new KernelRowProcessor(colorDib, kern, startChannel, channelCount, rect);
            PixelAccessorBase accessor = null;

            // CMYK images pick an accessor by bit depth alone, while other color spaces also take
            // the sample sign into account.
            if (colorDib.ColorSpace.Value == ImGearColorSpaceIDs.CMYK)
            {
                switch (colorDib.BitsPerChannel)
                {
                    case 8:
                        accessor = new CmykByteAccessor(processor);
                        break;
                    case 16:
                        accessor = new ScanlineWriter(processor);
                        break;
                    case 32:
                        accessor = new Int32PixelBufferView(processor);
                        break;
                }
            }
            else
            {
                // Multiplying depth by the sign gives a single switch key: signed 16-bit yields
                // -16 and unsigned 16-bit yields 16. Only depths of 8, 16 and 32 select an
                // accessor.
                int sign = 1;
                if (inSrcDib.Signed)
                    sign = -1;
                switch (colorDib.BitsPerChannel * sign)
                {
                    case -32:
                        accessor = new Int32Row(processor);
                        break;
                    case -16:
                        accessor = new Int16PixelBuffer(processor);
                        break;
                    case -8:
                        accessor = new ScanlineBuffers.ByteRowAccumulator(processor);
                        break;
                    case 8:
                        accessor = new ByteAccessor(processor);
                        break;
                    case 16:
                        accessor = new ScanlineBuffers.ShortRowAccumulator(processor);
                        break;
                    case 32:
                        accessor = new Int32PixelBuffer(processor);
                        break;
                }
            }

            // rowLength is the stride used below to reach the row's first sample in the image.
            int rowLength = colorDib.GetRowLength();
            processor.ProcessRow();
            // sums is indexed by absolute column, so it is sized to the full source width. It is
            // reused for every row and channel and cleared before each use.
            int[] sums = new int[processor.m_srcwidth];
            int lastRow = processor.m_recttop + processor.m_rectheight - 1;

            for (int row = processor.m_recttop; row <= lastRow; row++)
            {
                processor.PrepareRow(row);
                // The channel loop runs from m_startchannel to m_endchannel inclusive, and each
                // channel gets its own full pass over the kernel.
                for (int channel = processor.m_startchannel; channel <= processor.m_endchannel; channel++)
                {
                    // Accumulate adds into sums, so leftovers from the previous channel or row
                    // must be cleared first.
                    Array.Clear(sums, 0, sums.Length);
                    // m_Int32max[channel] is the per-channel ceiling handed to ClampResult.
                    int maxValue = processor.m_Int32max[channel];

                    for (int ky = 0; ky < kern.m_Height; ky++)
                    {
                        // SelectBuffer(ky) points the accessor at the row buffer for kernel row
                        // ky, so the Accumulate calls that follow read that row.
                        accessor.SelectBuffer(ky);
                        // offset starts at the channel and moves one pixel (m_actchannelcount
                        // samples) per kernel column, so kernel column kx reads from buffer pixel
                        // m_rectleft + kx onward.
                        int offset = channel;
                        for (int kx = 0; kx < kern.m_Width; kx++)
                        {
                            int weight = kern.m_Kern[ky, kx];
                            // Zero weights are skipped because they would add nothing to any sum.
                            if (weight != 0)
                            {
                                // A 3x3 kernel with every weight nonzero makes nine Accumulate
                                // calls per channel per row, each adding weight times a run of
                                // samples into sums.
                                accessor.Accumulate(offset + processor.m_rectleft * processor.m_actchannelcount, weight, sums);
                            }
                            offset += processor.m_actchannelcount;
                        }
                    }

                    // outOffset addresses this channel of the rectangle's first pixel in the image
                    // row and then advances one pixel per output column.
                    int outOffset = row * rowLength + channel + processor.m_rectleft * processor.m_actchannelcount;
                    int right = processor.m_rectleft + processor.m_rectwidth - 1;
                    for (int x = processor.m_rectleft; x <= right; x++)
                    {
                        // The cast truncates toward zero: a sum of -20 with normalizer 0.125 gives
                        // -2, not -3.
                        int value = (int)(sums[x] * kern.m_Normalizer);
                        // With addSource the scaled response is added on top of the current
                        // sample, which is how ApplySmoothing uses it; e.g. source 100 plus -2
                        // gives 98 before clamping.
                        if (addSource)
                            value += accessor.GetPixel(outOffset);
                        // All sums for this row and channel are gathered before the first
                        // SetPixel, so writes within the row never feed back into its own sums.
                        accessor.SetPixel(outOffset, ClampResult(resultType, maxValue, value));
                        outOffset += processor.m_actchannelcount;
                    }
                }
            }
            return colorDib;
        }

        //
        // BuildEdgeDetectionKern (private)
        //
        // Builds the 3x3 convolution kernel.
        //
        private static int[,] BuildEdgeDetectionKern()
        {
            // The weights total 4 - 8 + 4 = 0, so a flat region gives a response of 0 and only
            // local variation changes the output.
            int[,] m_kern = new int[3,3] {{1, -2, 1}, {-2, 4, -2}, {1, -2, 1} };
            return m_kern;
        }


        //
        // BuildEdgeMapKern (private)
        //
        // Builds the 5x5 convolution kernel.
        //
        static private int[,] BuildEdgeMapKern()
        {
            // These weights also total 0: -16 from the outer ring, +8 from the inner ring and +8
            // at the centre.
            int[,] m_kern = new int[5,5] { {-1,-1,-1,-1,-1}, {-1,0,2,0,-1}, {-1,2,8,2,-1}, {-1,0,2,0,-1}, {-1,-1,-1,-1,-1} };

            return m_kern;
        }

        /// <summary>
        /// Maps level 1 to 7 to a zero-sum kernel and a kernNorm, then calls Convolve with RAW
        /// results and addSource true. Each sample becomes its old value plus the scaled response,
        /// clipped into range. Levels 1 to 4 use the 3x3 kernel with 0.125, 0.25, 0.5 and 0.75;
        /// levels 5 to 7 use the 5x5 kernel with 0.0625, 0.125 and 0.25. Any other level returns
        /// null without touching the image.
        /// </summary>
        public static ImGearDIB ApplySmoothing(ImGearDIB inSrcDib, int level, int startChannel, int channelCount, IImGearRectangle rect)
        {
            switch (level)
            {
                case 1:
                    return Convolve(inSrcDib, BuildEdgeDetectionKern(), 0.125, ImGearConvolutionResults.RAW, true, startChannel, channelCount, rect);
                case 2:
                    return Convolve(inSrcDib, BuildEdgeDetectionKern(), 0.25, ImGearConvolutionResults.RAW, true, startChannel, channelCount, rect);
                case 3:
                    return Convolve(inSrcDib, BuildEdgeDetectionKern(), 0.5, ImGearConvolutionResults.RAW, true, startChannel, channelCount, rect);
                case 4:
                    return Convolve(inSrcDib, BuildEdgeDetectionKern(), 0.75, ImGearConvolutionResults.RAW, true, startChannel, channelCount, rect);
                case 5:
                    return Convolve(inSrcDib, BuildEdgeMapKern(), 0.0625, ImGearConvolutionResults.RAW, true, startChannel, channelCount, rect);
                case 6:
                    return Convolve(inSrcDib, BuildEdgeMapKern(), 0.125, ImGearConvolutionResults.RAW, true, startChannel, channelCount, rect);
                case 7:
                    return Convolve(inSrcDib, BuildEdgeMapKern(), 0.25, ImGearConvolutionResults.RAW, true, startChannel, channelCount, rect);
                default:
                    return null;
            }
        }

        //
        // ApplyLocalStatistics (static)
        //
        // Replaces each sample by the mean of a square window around it.
        //
        public static ImGearDIB ApplyLocalStatistics(ImGearDIB inSrcDib, int size, int startChannel, int channelCount, IImGearRectangle rect)
        {
            int divisor;
            int kernSize;
            // Sizes 0 to 3 give an odd window of 2 * size + 1 and a divisor equal to its area,
            // e.g. size 2 gives 5x5 and 25. Every other value, negative ones included, gives 9x9
            // and 81.
            switch (size)
            {
                case 0:
                    divisor = 1;
                    kernSize = 1;
                    break;
                case 1:
                    divisor = 9;
                    kernSize = 3;
                    break;
                case 2:
                    divisor = 25;
                    kernSize = 5;
                    break;
                case 3:
                    divisor = 49;
                    kernSize = 7;
                    break;
                default:
                    divisor = 81;
                    kernSize = 9;
                    break;
            }

            ColorDib colorDib = (ColorDib)inSrcDib;
            int width = colorDib.Width;
            int height = colorDib.Height;
            // A window larger than the image in a direction is replaced by width / 2 * 2 + 1, e.g.
            // 5 for an image 5 pixels wide; otherwise kernSize is kept.
            int kernWidth = kernSize <= width ? kernSize : width / 2 * 2 + 1;
            int kernHeight = kernSize <= height ? kernSize : height / 2 * 2 + 1;

            // The window is square unless the image forced a smaller side; the mean below divides
            // by divisor itself.
            FilterKernel kern = new FilterKernel(kernWidth, kernHeight, (double)divisor);
            KernelRowProcessor processor = new KernelRowProcessor(colorDib, kern, startChannel, channelCount, rect);
            SumAccumulatorBase accumulator = null;

            // The accessor is chosen by depth for CMYK and by depth times sign otherwise, as in
            // Convolve, so signed 8-bit reads as sbyte and unsigned 16-bit reads as ushort.
            if (colorDib.ColorSpace.Value == ImGearColorSpaceIDs.CMYK)
            {
                switch (colorDib.BitsPerChannel)
                {
                    case 8:
                        accumulator = new ByteSumAccumulatorCopy(processor);
                        break;
                    case 16:
                        accumulator = new UShortWorker(processor);
                        break;
                    case 32:
                        accumulator = new IntWorker(processor);
                        break;
                }
            }
            else
            {
                int sign = 1;
                if (inSrcDib.Signed)
                    sign = -1;
                switch (colorDib.BitsPerChannel * sign)
                {
                    case -32:
                        accumulator = new IntSumAccumulatorRows(processor);
                        break;
                    case -16:
                        accumulator = new ShortSumAccumulator(processor);
                        break;
                    case -8:
                        accumulator = new SignedByteAccumulator(processor);
                        break;
                    case 8:
                        accumulator = new ByteSumAccumulator(processor);
                        break;
                    case 16:
                        accumulator = new UShortSumAccumulator(processor);
                        break;
                    case 32:
                        accumulator = new IntRowSumAccumulator(processor);
                        break;
                }
            }

            // right and bottom are the inclusive last column and row. lastColumn is the distance
            // from the window's first column sum to its last.
            int right = processor.m_rectleft + processor.m_rectwidth - 1;
            int bottom = processor.m_recttop + processor.m_rectheight - 1;
            int lastColumn = kern.m_Width - 1;
            processor.ProcessRow();

            for (int row = processor.m_recttop; row <= bottom; row++)
            {
                processor.PrepareRow(row);
                // AllocTempRows re-reads RowBuffers, so it must follow PrepareRow on every row for
                // the accessor to see that row's buffers.
                accumulator.AllocTempRows();
                for (int channel = processor.m_startchannel; channel <= processor.m_endchannel; channel++)
                {
                    int sum = 0;
                    // Fills m_sums[x] with the vertical sum over all kernel rows at buffer column
                    // x, covering the rectangle plus kernel width - 1 extra columns.
                    accumulator.ComputeColumnSums(channel);
                    // offset addresses this channel of the rectangle's first pixel in the image
                    // row, using m_rasterlength as the stride.
                    int offset = row * processor.m_rasterlength + channel + processor.m_rectleft * processor.m_actchannelcount;

                    // The first window adds the column sums m_rectleft through m_rectleft + width
                    // - 1. Integer division truncates, e.g. a sum of 1000 with divisor 9 stores
                    // 111.
                    for (int x = 0; x < kern.m_Width; x++)
                        sum += accumulator.m_sums[x + processor.m_rectleft];
                    accumulator.SetValue(offset, sum / divisor);

                    // Later windows slide one column: add the entering column sum and drop the
                    // leaving one. With width 3 and m_rectleft 0, x = 1 turns s0+s1+s2 into
                    // s1+s2+s3, so each output costs two steps whatever the window size.
                    for (int x = processor.m_rectleft + 1; x <= right; x++)
                    {
                        sum += accumulator.m_sums[x + lastColumn] - accumulator.m_sums[x - 1];
                        offset += processor.m_actchannelcount;
                        accumulator.SetValue(offset, sum / divisor);
                    }
                }
            }
            return colorDib;
        }

        //
        // ImagCalcRunLengths (static)
        //
        // Partially sorts the buffer so that its median ends up in the middle.
        //
        private static void ImagCalcRunLengths(int[] runbuf)
        {
            //----------------------------------------------------------------
            // selection sort up to the middle of buf
            //----------------------------------------------------------------
            int buflen = runbuf.Length;
            // mid is half the length: for 9 values it is 4, the middle one, and for 4 values it is
            // 2, the upper of the two middle values.
            int mid = buflen >> 1;

            int i = 0;
            // Each pass finds the smallest value from i onward and swaps it into position i. After
            // pass i, the first i + 1 entries are the smallest values in ascending order.
            while (i < buflen)
            {
                int temp    = runbuf[i];
                int smallest = i;
                for (int j = i + 1; j < buflen; j++)
                {
                    if (runbuf[j] < temp)
                    {
                        temp     = runbuf[j];
                        smallest = j;
                    }
                } // current

                //swap
                runbuf[smallest] = runbuf[i];
                runbuf[i]        = temp;
                // Stops once position mid is placed and leaves the rest unsorted; e.g. [5,1,4,2,3]
                // becomes [1,2,3,5,4] after three passes, and runbuf[2] holds 3. An empty buffer
                // skips the loop.
                if (i >= mid)
                    break;

                i++;
            } // sort loop
            return;
        } // end ImagCalcRunLengths

        //
        // ApplyNeighborhoodFilter (static)
        //
        // Replaces each sample by the median of the window around it.
        //
        public static ImGearDIB ApplyNeighborhoodFilter(ImGearDIB inSrcDib, int width, int height, int startChannel, int channelCount, IImGearRectangle rect)
        {
            ColorDib colorDib = (ColorDib)inSrcDib;
            // A window larger than the image is reduced to size / 2 * 2 + 1 as in
            // ApplyLocalStatistics; otherwise the given width and height are used as they are.
            int kernWidth = width <= colorDib.Width ? width : colorDib.Width / 2 * 2 + 1;
            int kernHeight = height <= colorDib.Height ? height : colorDib.Height / 2 * 2 + 1;

            // The normalizer is 1 because a median is picked, not scaled.
            FilterKernel kern = new FilterKernel(kernWidth, kernHeight, 1d);
            KernelRowProcessor processor = new KernelRowProcessor(colorDib, kern, startChannel, channelCount, rect);
            RowAccumulatorBase accumulator = null;

            // Only 8-bit CMYK is handled. Non-CMYK images pick by depth, and the 16-bit accessor
            // reads samples as signed or unsigned by the image's sign. Other depths leave
            // accumulator null, and AllocTempRows then throws.
            if (colorDib.ColorSpace.Value == ImGearColorSpaceIDs.CMYK)
            {
                if (colorDib.BitsPerChannel == 8)
                    accumulator = new ByteRowWorker(processor);
            }
            else
            {
                switch (colorDib.BitsPerChannel)
                {
                    case 8:
                        accumulator = new ByteRowAccumulator(processor);
                        break;
                    case 16:
                        accumulator = new ShortRowAccumulator(processor);
                        break;
                    case 32:
                        accumulator = new IntRowAccumulator(processor);
                        break;
                }
            }

            int bottom = processor.m_recttop + processor.m_rectheight - 1;
            processor.ProcessRow();
            // count is the number of samples per window, e.g. 9 for 3x3, with mid 4. runbuf is
            // shared by every pixel and fully overwritten for each one.
            int count = kernWidth * kernHeight;
            int mid = count >> 1;
            int[] runbuf = new int[count];

            for (int row = processor.m_recttop; row <= bottom; row++)
            {
                processor.PrepareRow(row);
                // AllocTempRows refreshes the accessor's row references after PrepareRow, as the
                // mean filter does.
                accumulator.AllocTempRows();
                for (int channel = processor.m_startchannel; channel <= processor.m_endchannel; channel++)
                {
                    // srcOffset indexes the row buffers and has no row term, while dstOffset adds
                    // row * m_rasterlength to address the image. Both advance one pixel per
                    // column.
                    int srcOffset = processor.m_rectleft * processor.m_actchannelcount + channel;
                    int dstOffset = row * processor.m_rasterlength + srcOffset;

                    for (int x = 0; x < processor.m_rectwidth; x++)
                    {
                        // index starts at -1 and is pre-incremented, so the window fills runbuf[0]
                        // through runbuf[count - 1] in kernel-row order.
                        int index = -1;
                        for (int ky = 0; ky < kern.m_Height; ky++)
                        {
                            // Each kernel row contributes kernel-width samples of this channel,
                            // starting at buffer pixel m_rectleft + x.
                            int end = srcOffset + kern.m_Width * processor.m_actchannelcount;
                            for (int offset = srcOffset; offset < end; offset += processor.m_actchannelcount)
                            {
                                runbuf[++index] = accumulator.GetValue(ky, offset);
                            }
                        }

                        // The partial sort reorders runbuf in place; because each pixel refills it
                        // completely, the order left behind never matters.
                        ImagCalcRunLengths(runbuf);
                        // Reads go through the accessor's row buffers and writes go through the
                        // pixel array m_pixels.
                        accumulator.SetValue(dstOffset, runbuf[mid]);
                        srcOffset += processor.m_actchannelcount;
                        dstOffset += processor.m_actchannelcount;
                    }
                }
            }
            return inSrcDib;
        }

        //
        // ApplySeparableFilter (static)
        //
        // Applies a separable kernel and combines the result with the source
        // samples as the mode asks.
        //
        internal static ImGearDIB ApplySeparableFilter(ImGearDIB inSrcDib, IKernel kernel, EdgeFilterMode mode, int percent, int threshold, int startChannel, int channelCount, IImGearRectangle rect)
        {
            ColorDib colorDib = (ColorDib)inSrcDib;
            KernelRowProcessor processor = new KernelRowProcessor(colorDib, kernel, startChannel, channelCount, rect);
            // ByteWeightWorker casts m_pixels and the row buffers to byte[], so this path needs
            // 8-bit samples and throws InvalidCastException otherwise.
            ByteWeightWorker worker = new ByteWeightWorker(processor);
            int right = processor.m_rectleft + processor.m_rectwidth - 1;
            int bottom = processor.m_recttop + processor.m_rectheight - 1;
            // The vertical and horizontal passes share one normalizer, so the combined sum is
            // divided by its square, e.g. 16 * 16 = 256 for a normalizer of 16.
            double normalizer = kernel.m_Normalizer * kernel.m_Normalizer;
            processor.ProcessRow();
            // columnSums covers the source width plus width / 2 columns on each side, e.g. 4 more
            // for a 5-wide kernel, which is how far AccumulateRow writes past the rectangle.
            int[] columnSums = new int[processor.m_srcwidth + 2 * (processor.m_kern.m_Width / 2)];

            for (int row = processor.m_recttop; row <= bottom; row++)
            {
                processor.PrepareRow(row);
                for (int channel = processor.m_startchannel; channel <= processor.m_endchannel; channel++)
                {
                    int maxValue = processor.m_Int32max[channel];
                    // AccumulateRow adds into columnSums, so it is cleared for each channel.
                    Array.Clear(columnSums, 0, columnSums.Length);

                    // Vertical pass: each nonzero vertical weight adds weight times the samples of
                    // row buffer ky into the column sums.
                    for (int ky = 0; ky < kernel.m_Height; ky++)
                    {
                        int weight = kernel.m_KernY[ky];
                        if (weight != 0)
                            worker.AccumulateRow(columnSums, ky, channel, weight);
                    }

                    int offset = row * processor.m_rasterlength + channel + processor.m_rectleft * processor.m_actchannelcount;
                    for (int x = processor.m_rectleft; x <= right; x++)
                    {
                        int value = 0;
                        // Horizontal pass: output x combines column sums x through x + width - 1,
                        // with column sum x + kx paired with KernX[kx].
                        for (int kx = 0; kx < kernel.m_Width; kx++)
                            value += columnSums[x + kx] * kernel.m_KernX[kx];
                        // The division truncates toward zero.
                        value = (int)(value / normalizer);

                        bool write = true;
                        // source is the pixel's current value, read before anything is written at
                        // this position.
                        int source = worker.GetValue(offset);
                        switch (mode)
                        {
                            // RAW keeps the smoothed value; values above maxValue are capped, and
                            // the write step below also turns negatives into 0.
                            case EdgeFilterMode.RAW:
                                if (value > maxValue)
                                    value = (byte)maxValue;
                                break;

                            // Scales the pixel's difference from its blur by percent / 100 with
                            // integer division, then moves the pixel by that amount less the
                            // threshold. Source 120, blur 100, percent 50, threshold 5 gives 10
                            // and writes 125; source 80, blur 100 gives -10 and writes 75.
                            // Differences strictly inside (-threshold, threshold) leave the pixel
                            // as it is.
                            case EdgeFilterMode.EDGE_ENHANCE:
                                value = (source - value) * percent / 100;
                                if (value >= threshold)
                                    value = source + value - threshold;
                                else if (value <= -threshold)
                                    value = source + value + threshold;
                                else
                                    write = false;
                                break;

                            // Here the negative branch subtracts the difference, so both signs
                            // brighten: source 80, blur 100, percent 50, threshold 5 gives -10 and
                            // writes 85.
                            case EdgeFilterMode.EDGE_MAP:
                                value = (source - value) * percent / 100;
                                if (value >= threshold)
                                    value = source + value - threshold;
                                else if (value <= -threshold)
                                    value = source - value - threshold;
                                else
                                    write = false;
                                break;
                        }

                        // Any other mode leaves value as the smoothed result and writes it. Every
                        // write is clamped into 0..maxValue, e.g. 300 becomes 255 and -7 becomes 0
                        // when maxValue is 255.
                        if (write)
                        {
                            if (value > maxValue)
                                worker.SetValue(offset, maxValue);
                            else if (value >= 0)
                                worker.SetValue(offset, value);
                            else
                                worker.SetValue(offset, 0);
                        }
                        offset += processor.m_actchannelcount;
                    }
                }
            }
            return colorDib;
        }

        /// <summary>
        /// Builds a Gaussian of the given sigma and runs EDGE_ENHANCE, so pixels that differ enough
        /// from their Gaussian blur are pushed further from it, in unsharp-mask style.
        /// </summary>
        public static ImGearDIB ApplyEdgeEnhance(ImGearDIB inSrcDib, double sigma, int percent, int threshold, int startChannel, int channelCount, IImGearRectangle rect)
        {
            IKernel kernel = new GaussianKernel(sigma);
            return ApplySeparableFilter(inSrcDib, kernel, EdgeFilterMode.EDGE_ENHANCE, percent, threshold, startChannel, channelCount, rect);
        }

        /// <summary>
        /// Same Gaussian in RAW mode; percent 1 and threshold 0 are not read there, so the result
        /// is the clamped Gaussian blur of each selected channel.
        /// </summary>
        public static ImGearDIB ApplyRawSmoothing(ImGearDIB inSrcDib, double sigma, int startChannel, int channelCount, IImGearRectangle rect)
        {
            IKernel kernel = new GaussianKernel(sigma);
            return ApplySeparableFilter(inSrcDib, kernel, EdgeFilterMode.RAW, 1, 0, startChannel, channelCount, rect);
        }

        /// <summary>
        /// Hands the image, value and rectangle to GeometryChecker.DetectEdges and returns its
        /// result; the channel arguments are not passed on.
        /// </summary>
        internal static ImGearDIB ApplyEdgeDetectionBase(ImGearDIB inSrcDib, int value, int startChannel, int channelCount, IImGearRectangle rect)
        {
            return GeometryChecker.DetectEdges(inSrcDib, value, rect);
        }

        /// <summary>
        /// Each listed method calls a GrayscaleFilter routine with fixed parameters on the
        /// rectangle. Any other method leaves the image unchanged, and the input image is returned
        /// either way.
        /// </summary>
        internal static ImGearDIB ApplyEdgeDetection(ImGearDIB inSrcDib, ImGearEdgeDetectionMethods method, int startChannel, int channelCount, IImGearRectangle rect)
        {
            switch (method)
            {
                case ImGearEdgeDetectionMethods.MAXGRADIENT:
                    GrayscaleFilter.ApplyRegionDiffusion(inSrcDib, 0.45f, 3, 4, 5, rect);
                    break;
                case ImGearEdgeDetectionMethods.ZEROXC_DERIV2ND:
                    GrayscaleFilter.ApplyRegionDirectionalFilter(inSrcDib, 0.45f, 3, 4, 10, rect);
                    break;
                case ImGearEdgeDetectionMethods.DIFF_RECURSIVE:
                    GrayscaleFilter.ApplyRegionBlur(inSrcDib, 0.3f, 0.3f, 12, 15, 10, 5, rect);
                    break;
            }
            return inSrcDib;
        }

        /// <summary>
        /// Forwards the window size, sensitivity and dynamic range to
        /// SauvolaBinarizer.ApplySauvolaThreshold and returns whatever it returns; channel
        /// arguments are not forwarded.
        /// </summary>
        internal static ImGearDIB ApplyBlur(ImGearDIB inSrcDib, int windowWidth, int windowHeight, double sensitivity, double dynamicRange, int startChannel, int channelCount, IImGearRectangle rect)
        {
            return SauvolaBinarizer.ApplySauvolaThreshold(inSrcDib, windowWidth, windowHeight, sensitivity, dynamicRange, rect);
        }

        /// <summary>
        /// Forwards both factors and the rectangle to ShadingCorrection.ApplyWeightedFilter and
        /// returns its result.
        /// </summary>
        internal static ImGearDIB ApplyAdjustment(ImGearDIB inSrcDib, double factor1, double factor2, int startChannel, int channelCount, IImGearRectangle rect)
        {
            return ShadingCorrection.ApplyWeightedFilter(inSrcDib, factor1, factor2, rect);
        }

        /// <summary>
        /// Forwards the flag and rectangle to ShadingCorrection.RemoveFittedPlane and returns its
        /// result.
        /// </summary>
        internal static ImGearDIB ApplyThresholdByFlag(ImGearDIB inSrcDib, bool flag, int startChannel, int channelCount, IImGearRectangle rect)
        {
            return ShadingCorrection.RemoveFittedPlane(inSrcDib, flag, rect);
        }

        /// <summary>
        /// Sets the three out coefficients from ShadingCorrection.FitPlaneCoefficients over the
        /// rectangle; the channel arguments take no part.
        /// </summary>
        internal static void FitPlane(ImGearDIB inSrcDib, out double coefficientA, out double coefficientB, out double coefficientC, int startChannel, int channelCount, IImGearRectangle rect)
        {
            ShadingCorrection.FitPlaneCoefficients(inSrcDib, out coefficientA, out coefficientB, out coefficientC, rect);
        }

        /// <summary>
        /// Every branch receives the region returned by ImageRegions.ClipToImage rather than rect.
        /// Gradient methods go to GradientEdgeMap. The others build a kernel and call Convolve with
        /// RAW results and addSource false, replacing each sample by its clamped response. Unlisted
        /// methods change nothing, and the input image is returned.
        /// </summary>
        internal static ImGearDIB ApplyEdgeMap(ImGearDIB inSrcDib, ImGearEdgeMapMethods method, int startChannel, int channelCount, IImGearRectangle rect)
        {
            ImGearRectangle region = ImageRegions.ClipToImage(inSrcDib, rect);
            switch (method)
            {
                case ImGearEdgeMapMethods.PREWITT:
                case ImGearEdgeMapMethods.ROBERTS:
                case ImGearEdgeMapMethods.SOBEL:
                    GradientEdgeMap.Apply(inSrcDib, method, startChannel, channelCount, region);
                    break;

                case ImGearEdgeMapMethods.LAPLACIAN:
                    {
                        // Kernel5x5 supplies both the weights and the normalizer handed to
                        // Convolve.
                        Kernel5x5 laplacian = new Kernel5x5(5, 5, 1d, inSrcDib);
                        Convolve(inSrcDib, laplacian.m_Kern, laplacian.m_Normalizer, ImGearConvolutionResults.RAW, false, startChannel, channelCount, region);
                    }
                    break;

                case ImGearEdgeMapMethods.HORIZONTAL:
                case ImGearEdgeMapMethods.VERTICAL:
                case ImGearEdgeMapMethods.DIAG_POS_45:
                case ImGearEdgeMapMethods.DIAG_NEG_45:
                    {
                        // Kernel3x3 receives the method, so one kernel class serves all four
                        // directional cases.
                        Kernel3x3 directional = new Kernel3x3(3, 3, inSrcDib, method);
                        Convolve(inSrcDib, directional.m_Kern, directional.m_Normalizer, ImGearConvolutionResults.RAW, false, startChannel, channelCount, region);
                    }
                    break;

                case ImGearEdgeMapMethods.LOG:
                    {
                        // LOG takes its weights and normalizer from Kernel5x5Alt and goes through
                        // the same Convolve call.
                        Kernel5x5Alt logKern = new Kernel5x5Alt(5, 5, 1d, inSrcDib);
                        Convolve(inSrcDib, logKern.m_Kern, logKern.m_Normalizer, ImGearConvolutionResults.RAW, false, startChannel, channelCount, region);
                    }
                    break;
            }
            return inSrcDib;
        }

        /// <summary>
        /// Mean-filter accessor for unsigned 8-bit samples: reads row buffers as bytes from 0 to
        /// 255 and stores each result as a byte.
        /// </summary>
        internal class ByteSumAccumulator : SumAccumulatorBase
        {
            /// <summary>
            /// References to the processor's row buffers, refreshed by AllocTempRows on every row.
            /// </summary>
            private byte[][] rows;
            private byte[] pixels;

            public ByteSumAccumulator(KernelRowProcessor processor)
                : base(processor)
            {
                // The pixel array is cached once at construction, and every SetValue writes
                // straight into it.
                pixels = (byte[])m_Opt.m_pixels;
            }

            public override void AllocTempRows()
            {
                rows = new byte[m_Opt.RowBuffers.Length][];
                for (int i = 0; i < rows.Length; i++)
                {
                    rows[i] = (byte[])m_Opt.RowBuffers[i];
                }
            }

            /// <summary>
            /// Finds the sample for column x and this channel in kernel row `row`'s buffer at x *
            /// m_actchannelcount + channel.
            /// </summary>
            public override int GetValue(int row, int x, int channel)
            {
                return rows[row][x * m_Opt.m_actchannelcount + channel];
            }

            public override void SetValue(int offset, int value)
            {
                // The byte cast keeps only the low 8 bits of value.
                pixels[offset] = (byte)value;
            }
        } // end ByteSumAccumulator

        /// <summary>
        /// Base for the mean accessors: owns m_sums and builds vertical column sums through the
        /// virtual GetValue, while subclasses supply depth-specific reads and writes. The base
        /// versions do nothing or return 0.
        /// </summary>
        internal class SumAccumulatorBase
        {
            protected KernelRowProcessor m_Opt;
            public int[] m_sums;

            public SumAccumulatorBase(KernelRowProcessor processor)
            {
                m_Opt = processor;
                // Sized to the source width plus twice the kernel width; ComputeColumnSums reaches
                // index m_rectleft + m_rectwidth + width - 2.
                m_sums = new int[m_Opt.m_srcwidth + m_Opt.m_kern.m_Width * 2];
            }

            /// <summary>
            /// For each column from m_rectleft to last, adds that column's sample from every kernel
            /// row; e.g. a 3-row kernel over samples 10, 20 and 30 gives 60.
            /// </summary>
            public void ComputeColumnSums(int channel)
            {
                // Covers the rectangle plus width - 1 extra columns so the final sliding window
                // has every sum it needs: m_rectleft 0, width 10 and a 3-wide kernel give last 11,
                // and output 9 uses sums 9 to 11.
                int last = m_Opt.m_rectleft + m_Opt.m_rectwidth + m_Opt.m_kern.m_Width - 2;
                for (int x = m_Opt.m_rectleft; x <= last; x++)
                {
                    m_sums[x] = 0;
                    for (int row = 0; row < m_Opt.m_kern.m_Height; row++)
                    {
                        m_sums[x] += GetValue(row, x, channel);
                    }
                }
            }

            public virtual void AllocTempRows()
            {
            }

            public virtual int GetValue(int row, int x, int channel)
            {
                return 0;
            }

            public virtual void SetValue(int offset, int value)
            {
            }

            /// <summary>
            /// Returns m_sums[index] directly, with no check beyond the array's own bounds.
            /// </summary>
            public int GetSum(int index)
            {
                return m_sums[index];
            }
        } // end SumAccumulatorBase

        /// <summary>
        /// Minimum worker for non-binary images: tracks, per column, the smallest sample minus
        /// weight and writes it clamped to the sample type.
        /// </summary>
        internal class IntSumAccumulator : ConvolutionWorkerBase
        {
            /// <summary>
            /// One running value per column, indexed by absolute column.
            /// </summary>
            private int[] runs;

            public IntSumAccumulator(KernelRowProcessor processor, ImGearDIB dib)
                : base(processor, dib)
            {
            }

            /// <summary>
            /// The base constructor calls this before this class's constructor body runs, so it may
            /// only use m_Opt, which the base has already set.
            /// </summary>
            public override void AllocTempRows()
            {
                runs = new int[m_Opt.m_srcwidth * m_Opt.m_actchannelcount];
            }

            public override void UpdateSums(int srcrow, int dstrow, int value)
            {
                UpdateRuns(srcrow, dstrow, value);
            }

            /// <summary>
            /// For each rectangle column, compares the buffer sample at dstrow plus one pixel per
            /// column, minus the weight, with the running value. dstrow is the buffer offset
            /// AccumulateRow passes in. Weights 1 and 5 over samples 50 and 40 give 49 and 35,
            /// leaving 35.
            /// </summary>
            public void UpdateRuns(int srcrow, int dstrow, int value)
            {
                //
                // Keep the smallest value per column
                //
                int x = m_Opt.m_rectleft; // left
                int xLimit = x + m_Opt.m_rectwidth; // right
                int step = m_Opt.m_actchannelcount;
                int offset = dstrow;

                int newVal;

                // Bytes per channel picks the buffer type: 2-byte samples are read through a
                // ushort cast, giving 0 to 65535, and 4-byte samples as int.
                switch (m_srcdib_BytesPerChannel)
                {
                    case 1:
                        byte[] singlebuf = (byte[])m_Opt.RowBuffers[srcrow];
                        for (; x < xLimit; offset += step, x++)
                        {
                            newVal = singlebuf[offset] - value;
                            if (runs[x] > newVal)
                            {
                                runs[x] = newVal;
                            }
                        }
                        break;

                    case 2:
                        short[] tmpbuf = (short[])m_Opt.RowBuffers[srcrow];
                        for (; x < xLimit; offset += step, x++)
                        {
                            newVal = (ushort)tmpbuf[offset] - value;
                            if (runs[x] > newVal)
                            {
                                runs[x] = newVal;
                            }
                        }
                        break;

                    case 4:
                        int[] outbuf = (int[])m_Opt.RowBuffers[srcrow];
                        for (; x < xLimit; offset += step, x++)
                        {
                            newVal = outbuf[offset] - value;
                            if (runs[x] > newVal)
                            {
                                runs[x] = newVal;
                            }
                        }
                        break;
                }
            }

            /// <summary>
            /// Writes each column's result into all m_actchannelcount samples of the pixel, clamped
            /// to the sample type: for 8-bit, -5 gives 0 and 300 gives 255; 4-byte results are
            /// written unchanged.
            /// </summary>
            public override void WriteOutputRow(int opRow)
            {
                m_outputOffset = opRow * m_Opt.m_rasterlength + m_Opt.m_rectleft * m_Opt.m_actchannelcount;
                int offset = m_outputOffset;
                int step = m_Opt.m_actchannelcount;
                int xLimit = m_Opt.m_rectleft + m_Opt.m_rectwidth;
                int value;
                int xstep;

                switch (m_srcdib_BytesPerChannel)
                {
                    case 1:
                        {
                            byte[] pixels = (byte[])m_Opt.m_pixels;
                            for (int x = m_Opt.m_rectleft; x < xLimit; x++)
                            {
                                if (runs[x] < 0)
                                    value = 0;
                                else if (runs[x] > 255)
                                    value = 255;
                                else
                                    value = runs[x];
                                byte bVal = (byte)value;
                                for (xstep = 0; xstep < step; xstep++)
                                {
                                    pixels[offset + xstep] = bVal;
                                }
                                offset += m_Opt.m_actchannelcount;
                            }
                        }
                        break;

                    case 2:
                        {
                            short[] shorts = (short[])m_Opt.m_pixels;
                            // Signed 16-bit results clamp to -32768..32767. Unsigned ones clamp to
                            // 0..65535, and the short cast then stores the bit pattern, so 65535
                            // lands as -1.
                            if (m_Opt.m_bSigned)
                            {
                                for (int x = m_Opt.m_rectleft; x < xLimit; x++)
                                {
                                    if (runs[x] < -32768)
                                        value = -32768;
                                    else if (runs[x] > 32767)
                                        value = 32767;
                                    else
                                        value = runs[x];
                                    short sVal = (short)value;
                                    for (xstep = 0; xstep < step; xstep++)
                                    {
                                        shorts[offset + xstep] = sVal;
                                    }
                                    offset += m_Opt.m_actchannelcount;
                                }
                            }
                            else
                            {
                                for (int x = m_Opt.m_rectleft; x < xLimit; x++)
                                {
                                    if (runs[x] < 0)
                                        value = 0;
                                    else if (runs[x] > 65535)
                                        value = 65535;
                                    else
                                        value = runs[x];
                                    short sVal = (short)value;
                                    for (xstep = 0; xstep < step; xstep++)
                                    {
                                        shorts[offset + xstep] = sVal;
                                    }
                                    offset += m_Opt.m_actchannelcount;
                                }
                            }
                        }
                        break;

                    case 4:
                        {
                            int[] ints = (int[])m_Opt.m_pixels;
                            for (int x = m_Opt.m_rectleft; x < xLimit; x++)
                            {
                                value = runs[x];
                                for (xstep = 0; xstep < step; xstep++)
                                {
                                    ints[offset + xstep] = value;
                                }
                                offset += m_Opt.m_actchannelcount;
                            }
                        }
                        break;
                }
            }

            /// <summary>
            /// Every column starts at int.MaxValue, so the first candidate replaces it; with no
            /// nonzero weight the write clamps it, e.g. to 255 for 8-bit samples.
            /// </summary>
            public override void ResetSums()
            {
                for (int i = 0; i < runs.Length; i++)
                {
                    runs[i] = int.MaxValue;
                }
            }
        } // end IntSumAccumulator

        /// <summary>
        /// Binary maximum worker: a column becomes 1 when any footprint sample is nonzero.
        /// </summary>
        internal class BinaryWorker : ConvolutionWorkerBase
        {
            /// <summary>
            /// One byte per column, always 0 or 1.
            /// </summary>
            private byte[] runs;

            public BinaryWorker(KernelRowProcessor processor, ImGearDIB dib)
                : base(processor, dib)
            {
            }

            public override void AllocTempRows()
            {
                runs = new byte[m_Opt.m_srcwidth * m_Opt.m_actchannelcount];
            }

            /// <summary>
            /// A zero weight returns early. Otherwise, the step and offset are scaled by
            /// m_channelsize, which is 1 for 1-bit and 8-bit data.
            /// </summary>
            public override void UpdateSums(int srcrow, int dstrow, int value)
            {
                int x = m_Opt.m_rectleft;
                int xLimit = x + m_Opt.m_rectwidth;
                int step = m_Opt.m_actchannelcount * m_channelsize;
                int offset = dstrow * m_channelsize;
                byte[] singlebuf = (byte[])m_Opt.RowBuffers[srcrow];
                if (value == 0)
                    return;

                while (x < xLimit)
                {
                    // OR: the column stays 1 once set, or becomes 1 when this buffer byte is
                    // nonzero.
                    runs[x] = (byte)((runs[x] == 0 && singlebuf[offset] == 0) ? 0 : 1);
                    offset += step;
                    x++;
                }
            }

            /// <summary>
            /// Copies m_rectwidth entries of runs, starting at column m_rectleft, into a new pixel
            /// array and hands it to m_runsDib.UpdateRowFrom at (m_rectleft, opRow).
            /// </summary>
            public override void WriteOutputRow(int opRow)
            {
                m_outputOffset = opRow * m_Opt.m_rasterlength;
                ImGearPixelArray ary = new ImGearPixelArray(m_Opt.m_rectwidth, m_Opt.m_actchannelcount, 1);
                Array.Copy(runs, m_Opt.m_rectleft, ary.Data, 0, m_Opt.m_rectwidth);
                m_Opt.m_runsDib.UpdateRowFrom(m_Opt.m_rectleft, opRow, ary);
            }

            /// <summary>
            /// Starts from all zeros, so a kernel with no nonzero weight produces an all-zero row.
            /// </summary>
            public override void ResetSums()
            {
                for (int i = 0; i < runs.Length; i++)
                {
                    runs[i] = 0;
                }
            }
        } // end BinaryWorker

        /// <summary>
        /// Maximum worker for non-binary images: tracks, per column, the largest sample plus weight
        /// and writes it clamped in the same way as IntSumAccumulator.
        /// </summary>
        internal class IntConvolutionWorker : ConvolutionWorkerBase
        {
            private int[] runs;

            public IntConvolutionWorker(KernelRowProcessor processor, ImGearDIB dib)
                : base(processor, dib)
            {
            }

            public override void AllocTempRows()
            {
                runs = new int[m_Opt.m_srcwidth * m_Opt.m_actchannelcount];
            }

            public override void UpdateSums(int srcrow, int dstrow, int value)
            {
                UpdateRuns(srcrow, dstrow, value);
            }

            /// <summary>
            /// Weights 1 and 5 over samples 50 and 40 give 51 and 45, leaving 51; 2-byte samples
            /// are read as ushort, as in the minimum worker.
            /// </summary>
            public void UpdateRuns(int srcrow, int dstrow, int value)
            {
                //
                // Keep the largest value per column
                //
                int x = m_Opt.m_rectleft; // left
                int xLimit = x + m_Opt.m_rectwidth; // right
                int step = m_Opt.m_actchannelcount;
                int offset = dstrow;

                int newVal;

                switch (m_srcdib_BytesPerChannel)
                {
                    case 1:
                        byte[] singlebuf = (byte[])m_Opt.RowBuffers[srcrow];
                        for (; x < xLimit; offset += step, x++)
                        {
                            newVal = singlebuf[offset] + value;
                            if (runs[x] < newVal)
                            {
                                runs[x] = newVal;
                            }
                        }
                        break;

                    case 2:
                        short[] tmpbuf = (short[])m_Opt.RowBuffers[srcrow];
                        for (; x < xLimit; offset += step, x++)
                        {
                            newVal = (ushort)tmpbuf[offset] + value;
                            if (runs[x] < newVal)
                            {
                                runs[x] = newVal;
                            }
                        }
                        break;

                    case 4:
                        int[] outbuf = (int[])m_Opt.RowBuffers[srcrow];
                        for (; x < xLimit; offset += step, x++)
                        {
                            newVal = outbuf[offset] + value;
                            if (runs[x] < newVal)
                            {
                                runs[x] = newVal;
                            }
                        }
                        break;
                }
            }

            /// <summary>
            /// Uses the same clamping and replication into every sample of the pixel as
            /// IntSumAccumulator.WriteOutputRow.
            /// </summary>
            public override void WriteOutputRow(int opRow)
            {
                m_outputOffset = opRow * m_Opt.m_rasterlength + m_Opt.m_rectleft * m_Opt.m_actchannelcount;
                int offset = m_outputOffset;
                int step = m_Opt.m_actchannelcount;
                int xLimit = m_Opt.m_rectleft + m_Opt.m_rectwidth;
                int value;
                int xstep;

                switch (m_srcdib_BytesPerChannel)
                {
                    case 1:
                        {
                            byte[] pixels = (byte[])m_Opt.m_pixels;
                            for (int x = m_Opt.m_rectleft; x < xLimit; x++)
                            {
                                if (runs[x] < 0)
                                    value = 0;
                                else if (runs[x] > 255)
                                    value = 255;
                                else
                                    value = runs[x];
                                byte bVal = (byte)value;
                                for (xstep = 0; xstep < step; xstep++)
                                {
                                    pixels[offset + xstep] = bVal;
                                }
                                offset += m_Opt.m_actchannelcount;
                            }
                        }
                        break;

                    case 2:
                        {
                            short[] shorts = (short[])m_Opt.m_pixels;
                            if (m_Opt.m_bSigned)
                            {
                                for (int x = m_Opt.m_rectleft; x < xLimit; x++)
                                {
                                    if (runs[x] < -32768)
                                        value = -32768;
                                    else if (runs[x] > 32767)
                                        value = 32767;
                                    else
                                        value = runs[x];
                                    short sVal = (short)value;
                                    for (xstep = 0; xstep < step; xstep++)
                                    {
                                        shorts[offset + xstep] = sVal;
                                    }
                                    offset += m_Opt.m_actchannelcount;
                                }
                            }
                            else
                            {
                                for (int x = m_Opt.m_rectleft; x < xLimit; x++)
                                {
                                    if (runs[x] < 0)
                                        value = 0;
                                    else if (runs[x] > 65535)
                                        value = 65535;
                                    else
                                        value = runs[x];
                                    short sVal = (short)value;
                                    for (xstep = 0; xstep < step; xstep++)
                                    {
                                        shorts[offset + xstep] = sVal;
                                    }
                                    offset += m_Opt.m_actchannelcount;
                                }
                            }
                        }
                        break;

                    case 4:
                        {
                            int[] ints = (int[])m_Opt.m_pixels;
                            for (int x = m_Opt.m_rectleft; x < xLimit; x++)
                            {
                                value = runs[x];
                                for (xstep = 0; xstep < step; xstep++)
                                {
                                    ints[offset + xstep] = value;
                                }
                                offset += m_Opt.m_actchannelcount;
                            }
                        }
                        break;
                }
            }

            /// <summary>
            /// With no nonzero weight, this start value is what gets written: 0 for 8-bit and
            /// unsigned 16-bit samples, and -32768 for signed 16-bit.
            /// </summary>
            public override void ResetSums()
            {
                for (int i = 0; i < runs.Length; i++)
                {
                    runs[i] = -2147483647;
                }
            }
        } // end IntConvolutionWorker

        /// <summary>
        /// Shared driver for the minimum and maximum workers: AccumulateRow walks the kernel, and
        /// subclasses define how one kernel position updates the running values and how a row is
        /// written.
        /// </summary>
        internal class ConvolutionWorkerBase
        {
            protected KernelRowProcessor m_Opt;
            /// <summary>
            /// Bytes per channel come from (bits + 7) / 8: 1 for 1-bit or 8-bit samples, 2 for
            /// 16-bit and 4 for 32-bit.
            /// </summary>
            protected int m_srcdib_BytesPerChannel;
            public int m_channelsize;
            public int m_outputOffset;

            public ConvolutionWorkerBase(KernelRowProcessor processor, ImGearDIB dib)
            {
                // m_Opt is set before AllocTempRows because the override runs from here, before
                // the derived constructor body, and reads m_Opt.
                m_Opt = processor;
                m_srcdib_BytesPerChannel = (dib.BitsPerChannel + 7) / 8;
                m_channelsize = m_srcdib_BytesPerChannel;
                m_outputOffset = 0;
                // The running buffer is allocated once; each AccumulateRow clears it through
                // ResetSums.
                AllocTempRows();
            }

            /// <summary>
            /// Resets the running values, then for each nonzero weight at (ky, kx) calls
            /// UpdateSums(ky, (m_rectleft + kx) * m_actchannelcount, weight). The first argument
            /// selects the kernel row's buffer and the second is a buffer offset.
            /// </summary>
            public void AccumulateRow(int row)
            {
                // The cast needs a ConvolutionKernel, which is what both callers build.
                ConvolutionKernel kernel = (ConvolutionKernel)m_Opt.m_kern;
                ResetSums();
                for (int ky = 0; ky < kernel.m_Height; ky++)
                {
                    int offset = m_Opt.m_rectleft * m_Opt.m_actchannelcount;
                    for (int kx = 0; kx < kernel.m_Width; kx++)
                    {
                        int value = kernel.m_Kern[ky, kx];
                        if (value != 0)
                        {
                            UpdateSums(ky, offset, value);
                        }
                        offset += m_Opt.m_actchannelcount;
                    }
                }
            }

            public virtual void AllocTempRows()
            {
            }

            public virtual void UpdateSums(int srcrow, int dstrow, int value)
            {
            }

            public virtual void WriteOutputRow(int opRow)
            {
            }

            public virtual void ResetSums()
            {
            }
        } // end ConvolutionWorkerBase

        /// <summary>
        /// Binary minimum worker: a column stays 1 only while every footprint sample is nonzero.
        /// </summary>
        internal class ByteConvolutionWorker : ConvolutionWorkerBase
        {
            private byte[] runs;

            public ByteConvolutionWorker(KernelRowProcessor processor, ImGearDIB dib)
                : base(processor, dib)
            {
            }

            public override void AllocTempRows()
            {
                runs = new byte[m_Opt.m_srcwidth * m_Opt.m_actchannelcount];
            }

            /// <summary>
            /// A zero weight clears every rectangle column. Otherwise the running value is ANDed
            /// with whether the buffer byte is nonzero.
            /// </summary>
            public override void UpdateSums(int srcrow, int dstrow, int value)
            {
                int x = m_Opt.m_rectleft;
                int xLimit = x + m_Opt.m_rectwidth;
                int step = m_Opt.m_actchannelcount * m_channelsize;
                int offset = dstrow * m_channelsize;
                byte[] singlebuf = (byte[])m_Opt.RowBuffers[srcrow];

                if (value == 0)
                {
                    while (x < xLimit)
                    {
                        runs[x++] = 0;
                    }
                    return;
                }

                while (x < xLimit)
                {
                    // Once a column is 0 it stays 0 for the rest of the row.
                    runs[x] = (byte)((runs[x] == 0 || singlebuf[offset] == 0) ? 0 : 1);
                    offset += step;
                    x++;
                }
            }

            public override void WriteOutputRow(int opRow)
            {
                m_outputOffset = opRow * m_Opt.m_rasterlength;
                ImGearPixelArray ary = new ImGearPixelArray(m_Opt.m_rectwidth, m_Opt.m_actchannelcount, 1);
                Array.Copy(runs, m_Opt.m_rectleft, ary.Data, 0, m_Opt.m_rectwidth);
                m_Opt.m_runsDib.UpdateRowFrom(m_Opt.m_rectleft, opRow, ary);
            }

            /// <summary>
            /// Starts from all ones, so a kernel with no nonzero weight produces an all-one row.
            /// </summary>
            public override void ResetSums()
            {
                for (int i = 0; i < runs.Length; i++)
                {
                    runs[i] = 1;
                }
            }
        } // end ByteConvolutionWorker

        /// <summary>
        /// Mean accessor for signed 8-bit samples.
        /// </summary>
        internal class SignedByteAccumulator : SumAccumulatorBase
        {
            private byte[][] rows;
            private byte[] pixels;

            public SignedByteAccumulator(KernelRowProcessor processor)
                : base(processor)
            {
                pixels = (byte[])m_Opt.m_pixels;
            }

            public override void AllocTempRows()
            {
                rows = new byte[m_Opt.RowBuffers.Length][];
                for (int i = 0; i < rows.Length; i++)
                {
                    rows[i] = (byte[])m_Opt.RowBuffers[i];
                }
            }

            public override int GetValue(int row, int x, int channel)
            {
                // The sbyte cast reads values from -128 to 127, so negative samples lower the sum.
                return (sbyte)rows[row][x * m_Opt.m_actchannelcount + channel];
            }

            public override void SetValue(int offset, int value)
            {
                // The byte cast stores the low 8 bits, so -3 is stored as 253 and reads back as
                // -3.
                pixels[offset] = (byte)value;
            }
        } // end SignedByteAccumulator

        /// <summary>
        /// 16-bit access for the median filter. Samples are read as signed shorts in signed
        /// images and as unsigned values otherwise.
        /// </summary>
        internal class ShortRowAccumulator : RowAccumulatorBase
        {
            private short[][] rows;
            private short[] pixels;

            public ShortRowAccumulator(KernelRowProcessor processor)
                : base(processor)
            {
                pixels = (short[])m_Opt.m_pixels;
            }

            public override void AllocTempRows()
            {
                rows = new short[m_Opt.RowBuffers.Length][];
                for (int i = 0; i < rows.Length; i++)
                {
                    rows[i] = (short[])m_Opt.RowBuffers[i];
                }
            }

            public override int GetValue(int row, int offset)
            {
                return m_Opt.m_bSigned ? rows[row][offset] : (ushort)rows[row][offset];
            }

            public override void SetValue(int offset, int value)
            {
                // The short cast keeps the low 16 bits, so an unsigned median of 65535 is stored
                // as -1 and reads back as 65535.
                pixels[offset] = (short)value;
            }
        } // end ShortRowAccumulator

        /// <summary>
        /// Median accessor for 32-bit samples; reads and writes are mapped so that plain int
        /// comparison orders them by the image's sign.
        /// </summary>
        internal class IntRowAccumulator : RowAccumulatorBase
        {
            private int[][] rows;
            private int[] pixels;

            public IntRowAccumulator(KernelRowProcessor processor)
                : base(processor)
            {
                pixels = (int[])m_Opt.m_pixels;
            }

            public override void AllocTempRows()
            {
                rows = new int[m_Opt.RowBuffers.Length][];
                for (int i = 0; i < rows.Length; i++)
                {
                    rows[i] = (int[])m_Opt.RowBuffers[i];
                }
            }

            // Unsigned samples have their top bit flipped, so they sort by unsigned value.
            public override int GetValue(int row, int offset)
            {
                // Unsigned 0 reads as int.MinValue and 0xFFFFFFFF (-1 as an int) reads as
                // int.MaxValue.
                return m_Opt.m_bSigned ? rows[row][offset] : rows[row][offset] ^ int.MinValue;
            }

            public override void SetValue(int offset, int value)
            {
                // Flipping the top bit again undoes the mapping for unsigned images, so
                // int.MinValue is stored as 0.
                pixels[offset] = m_Opt.m_bSigned ? value : value ^ int.MinValue;
            }
        } // end IntRowAccumulator

        /// <summary>
        /// 8-bit worker for the separable filter: builds weighted column sums from row buffers and
        /// reads and writes image bytes.
        /// </summary>
        internal class ByteWeightWorker : WorkerBase
        {
            private byte[] pixels;

            public ByteWeightWorker(KernelRowProcessor processor)
                : base(processor)
            {
                pixels = (byte[])processor.m_pixels;
            }

            /// <summary>
            /// Adds weight times the byte sample of row buffer `row` into sums[x] for columns
            /// m_rectleft to last, reading this channel one pixel apart.
            /// </summary>
            public override void AccumulateRow(int[] sums, int row, int channel, int weight)
            {
                byte[] singlebuf = (byte[])m_Opt.RowBuffers[row];
                // last reaches 2 * (width / 2) columns past the rectangle: m_rectleft 0, width 10
                // and a 5-wide kernel give 13, enough for output 9, which uses columns 9 to 13.
                int last = m_Opt.m_rectleft + m_Opt.m_rectwidth - 1 + 2 * (m_Opt.m_kern.m_Width / 2);
                int offset = m_Opt.m_rectleft * m_Opt.m_actchannelcount + channel;
                for (int x = m_Opt.m_rectleft; x <= last; x++)
                {
                    sums[x] = sums[x] + singlebuf[offset] * weight;
                    offset += m_Opt.m_actchannelcount;
                }
            }

            public override void SetValue(int offset, int value)
            {
                pixels[offset] = (byte)value;
            }

            /// <summary>
            /// Reads the current image byte, which ApplySeparableFilter uses as the source value.
            /// </summary>
            public override int GetValue(int offset)
            {
                return pixels[offset];
            }
        } // end ByteWeightWorker

        /// <summary>
        /// Base for separable-filter workers; the default members do nothing or return 0.
        /// </summary>
        internal class WorkerBase
        {
            public KernelRowProcessor m_Opt;

            public WorkerBase(KernelRowProcessor processor)
            {
                m_Opt = processor;
            }

            public virtual void AccumulateRow(int[] sums, int row, int channel, int weight)
            {
            }

            public virtual void SetValue(int offset, int value)
            {
            }

            public virtual int GetValue(int offset)
            {
                return 0;
            }
        } // end WorkerBase

        /// <summary>
        /// Used for 8-bit CMYK in the mean filter; it overrides nothing and behaves exactly as
        /// ByteSumAccumulator.
        /// </summary>
        internal class ByteSumAccumulatorCopy : ByteSumAccumulator
        {
            public ByteSumAccumulatorCopy(KernelRowProcessor processor)
                : base(processor)
            {
            }
        } // end ByteSumAccumulatorCopy

        /// <summary>
        /// Median accessor for 8-bit samples: reads bytes as 0 to 255 whatever the image's sign and
        /// stores the low 8 bits.
        /// </summary>
        internal class ByteRowAccumulator : RowAccumulatorBase
        {
            private byte[][] rows;
            private byte[] pixels;

            public ByteRowAccumulator(KernelRowProcessor processor)
                : base(processor)
            {
                pixels = (byte[])m_Opt.m_pixels;
            }

            public override void AllocTempRows()
            {
                rows = new byte[m_Opt.RowBuffers.Length][];
                for (int i = 0; i < rows.Length; i++)
                {
                    rows[i] = (byte[])m_Opt.RowBuffers[i];
                }
            }

            public override int GetValue(int row, int offset)
            {
                return rows[row][offset];
            }

            public override void SetValue(int offset, int value)
            {
                pixels[offset] = (byte)value;
            }
        } // end ByteRowAccumulator

        /// <summary>
        /// Mean accessor for unsigned 16-bit samples; results are stored through a short cast that
        /// keeps the bit pattern.
        /// </summary>
        internal class UShortSumAccumulator : SumAccumulatorBase
        {
            private short[][] rows;
            private short[] pixels;

            public UShortSumAccumulator(KernelRowProcessor processor)
                : base(processor)
            {
                pixels = (short[])m_Opt.m_pixels;
            }

            public override void AllocTempRows()
            {
                rows = new short[m_Opt.RowBuffers.Length][];
                for (int i = 0; i < rows.Length; i++)
                {
                    rows[i] = (short[])m_Opt.RowBuffers[i];
                }
            }

            public override int GetValue(int row, int x, int channel)
            {
                // The ushort cast reads values from 0 to 65535 instead of the signed short range.
                return (ushort)rows[row][x * m_Opt.m_actchannelcount + channel];
            }

            public override void SetValue(int offset, int value)
            {
                pixels[offset] = (short)value;
            }
        } // end UShortSumAccumulator

        /// <summary>
        /// Base for the median accessors. Unlike SumAccumulatorBase, GetValue takes a full buffer
        /// offset that already includes the channel, not a column and channel.
        /// </summary>
        internal class RowAccumulatorBase
        {
            public KernelRowProcessor m_Opt;

            public RowAccumulatorBase(KernelRowProcessor processor)
            {
                m_Opt = processor;
            }

            public virtual void AllocTempRows()
            {
            }

            public virtual int GetValue(int row, int offset)
            {
                return 0;
            }

            public virtual void SetValue(int offset, int value)
            {
            }
        } // end RowAccumulatorBase

        /// <summary>
        /// Mean accessor chosen for signed 32-bit samples; values are read and written as plain
        /// int.
        /// </summary>
        internal class IntSumAccumulatorRows : SumAccumulatorBase
        {
            private int[][] rows;
            private int[] pixels;

            public IntSumAccumulatorRows(KernelRowProcessor processor)
                : base(processor)
            {
                pixels = (int[])m_Opt.m_pixels;
            }

            public override void AllocTempRows()
            {
                rows = new int[m_Opt.RowBuffers.Length][];
                for (int i = 0; i < rows.Length; i++)
                {
                    rows[i] = (int[])m_Opt.RowBuffers[i];
                }
            }

            public override int GetValue(int row, int x, int channel)
            {
                return rows[row][x * m_Opt.m_actchannelcount + channel];
            }

            public override void SetValue(int offset, int value)
            {
                pixels[offset] = value;
            }
        } // end IntSumAccumulatorRows

        /// <summary>
        /// Mean accessor chosen for unsigned 32-bit samples and the base of IntWorker; it reads and
        /// writes plain int in the same way as IntSumAccumulatorRows.
        /// </summary>
        internal class IntRowSumAccumulator : SumAccumulatorBase
        {
            private int[][] rows;
            private int[] pixels;

            public IntRowSumAccumulator(KernelRowProcessor processor)
                : base(processor)
            {
                pixels = (int[])m_Opt.m_pixels;
            }

            public override void AllocTempRows()
            {
                rows = new int[m_Opt.RowBuffers.Length][];
                for (int i = 0; i < rows.Length; i++)
                {
                    rows[i] = (int[])m_Opt.RowBuffers[i];
                }
            }

            public override int GetValue(int row, int x, int channel)
            {
                return rows[row][x * m_Opt.m_actchannelcount + channel];
            }

            public override void SetValue(int offset, int value)
            {
                pixels[offset] = value;
            }
        } // end IntRowSumAccumulator

        /// <summary>
        /// Mean accessor for signed 16-bit samples, read as short values from -32768 to 32767.
        /// </summary>
        internal class ShortSumAccumulator : SumAccumulatorBase
        {
            private short[][] rows;
            private short[] pixels;

            public ShortSumAccumulator(KernelRowProcessor processor)
                : base(processor)
            {
                pixels = (short[])m_Opt.m_pixels;
            }

            public override void AllocTempRows()
            {
                rows = new short[m_Opt.RowBuffers.Length][];
                for (int i = 0; i < rows.Length; i++)
                {
                    rows[i] = (short[])m_Opt.RowBuffers[i];
                }
            }

            public override int GetValue(int row, int x, int channel)
            {
                return rows[row][x * m_Opt.m_actchannelcount + channel];
            }

            public override void SetValue(int offset, int value)
            {
                pixels[offset] = (short)value;
            }
        } // end ShortSumAccumulator

        /// <summary>
        /// Used for 16-bit CMYK in the mean filter; it overrides nothing and behaves as
        /// UShortSumAccumulator.
        /// </summary>
        internal class UShortWorker : UShortSumAccumulator
        {
            public UShortWorker(KernelRowProcessor processor)
                : base(processor)
            {
            }
        } // end UShortWorker

        /// <summary>
        /// Used for 32-bit CMYK in the mean filter; it overrides nothing and behaves as
        /// IntRowSumAccumulator.
        /// </summary>
        internal class IntWorker : IntRowSumAccumulator
        {
            public IntWorker(KernelRowProcessor processor)
                : base(processor)
            {
            }
        } // end IntWorker

        /// <summary>
        /// Used for 8-bit CMYK in the median filter; it overrides nothing and behaves as
        /// ByteRowAccumulator.
        /// </summary>
        internal class ByteRowWorker : ByteRowAccumulator
        {
            public ByteRowWorker(KernelRowProcessor processor)
                : base(processor)
            {
            }
        } // end ByteRowWorker
    } // end class ConvolutionFilter
} // namespace
