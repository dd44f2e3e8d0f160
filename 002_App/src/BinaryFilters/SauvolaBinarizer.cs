/*
 * Performs an in-place local contrast adjustment on an 8-bit, one-channel grayscale image inside a
 * clipped region. Each interior pixel's difference from its window mean is scaled by k times the
 * region's global mean, divided by the window's standard deviation, or by range when the deviation
 * is below range. Arguments are validated first, and the region is then copied out as bytes.
 * Border pixels whose windows would leave the region are copied unchanged. The new values are
 * clamped to the channel range and written back into the image, which is returned.
 */
using System;
using App.Contrast;
using ImageGear.Core;
using StringDecoding;

namespace BinaryFilters
{
    internal class SauvolaBinarizer
    {
        public SauvolaBinarizer()
        {
        }

        /// <summary>
        /// Requires k in [0, 1], a range that is not negative, odd window sizes, and a window no
        /// larger than the clipped region in either direction; each failure throws.
        /// </summary>
        public static ImGearDIB ApplySauvolaThreshold(ImGearDIB image, int windowWidth, int windowHeight, double k, double range, IImGearRectangle region)
        {
            ImGearRectangle imGearRectangle = default(ImGearRectangle);
            if (!IsEightBitGrayscale(image))
            {
                ImGearException.ThrowError(ImGearErrorCodes.REQUIRE_8BIT_GRAYSCALE_1CHANNEL);
            }
            if (k < 0.0 || k > 1.0)
            {
                string message = StringDecryptor2.GetDecodedString(492986913) + k.ToString(StringDecoder5.GetString(492986915)) + StringDecoder5.GetString(492986914);
                ImGearException.ThrowError(ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE, message);
            }
            if (range < 0.0)
            {
                string message = App.Strings.StringDecoder.Decode(492986913) + range.ToString(App.Strings.StringDecoder.Decode(492986943)) + App.Strings.StringDecoder.Decode(492986942);
                ImGearException.ThrowError(ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE, message);
            }
            // Odd sizes give the window a single centre pixel.
            if (windowWidth % 2 == 0 || windowHeight % 2 == 0)
            {
                string message = StringDecoder5.GetString(492986915) + windowWidth + StringDecoder5.GetString(492986914) + windowHeight + StringDecoder5.GetString(492986913);
                ImGearException.ThrowError(ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE, message);
            }
            imGearRectangle = ImageRegions.ClipToImage(image, region);
            if (windowWidth > imGearRectangle.Width || windowHeight > imGearRectangle.Height)
            {
                ImGearException.ThrowError(ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE, App.Strings.StringDecoder.Decode(492986941));
            }
            // The copied area is indexed row-major with the region width as stride, one byte per
            // pixel.
            int stride = imGearRectangle.Width;
            int regionHeight = imGearRectangle.Height;
            int area = stride * regionHeight;
            // One less than the number of window positions per row: the first position is handled
            // before the column loop, and columnCount more follow.
            int columnCount = stride - windowWidth;
            // E.g. a region 10 rows high with a 3-row window gives 8 window rows, centred on rows
            // 1 through 8.
            int rowCount = regionHeight - windowHeight + 1;
            int sourceColumn = 0;
            int targetColumn = 0;
            int halfWidth = windowWidth / 2;
            int halfHeight = windowHeight / 2;
            float[] result = new float[area];
            float[] window = new float[windowWidth * windowHeight];
            window.Initialize();
            ImGearPixelArray pixels = image.GetAreaCopy(imGearRectangle.Left, imGearRectangle.Bottom, imGearRectangle.Right, imGearRectangle.Top);
            byte[] data = (byte[])pixels.Data;
            CopyBorders(image, windowWidth, windowHeight, data, result, imGearRectangle);
            float sum = 0f;
            for (int index = 0; index < area; index++)
            {
                sum += data[index];
            }
            // Mean of all pixels in the clipped region, shared by every window's factor.
            float globalMean = sum / area;
            // Each window is refilled from data and summed from scratch at every position, so cost
            // grows with region area times window area.
            for (int row = 0; row < rowCount; row++)
            {
                for (int y = 0; y < windowHeight; y++)
                {
                    for (int x = 0; x < windowWidth; x++)
                    {
                        window[y * windowWidth + x] = data[stride * (row + y) + x];
                    }
                }
                float windowSum = 0f;
                float windowSquares = 0f;
                for (int index = 0; index < windowWidth * windowHeight; index++)
                {
                    float value = window[index];
                    windowSum += value;
                    windowSquares += value * value;
                }
                float localMean = windowSum / (windowWidth * windowHeight);
                // Variance as mean of squares minus squared mean; rounding can make it slightly
                // negative, so it is floored at zero before the square root.
                float variance = windowSquares / (windowWidth * windowHeight) - localMean * localMean;
                float deviation = (float)Math.Sqrt(Math.Max(variance, 0f));
                float factor;
                // A deviation below range uses range as the divisor, which caps the gain; e.g. k
                // 0.5, global mean 100 and range 10 give factor 5 for any deviation under 10,
                // while a deviation of 20 gives 2.5. With range 0, a flat window has deviation 0,
                // fails both tests and gets factor 1.
                if (deviation < range)
                {
                    factor = (float)(k * globalMean / range);
                }
                else
                {
                    factor = deviation > 0f ? (float)k * globalMean / deviation : 1f;
                }
                // The output is the centre pixel's distance from the local mean, scaled by factor
                // and added back to the mean; e.g. factor 2, pixel 120 and mean 100 give 140.
                // sourceColumn and targetColumn step together along the row and are reset after
                // it.
                float pixel = factor * (data[stride * (row + halfHeight) + halfWidth + sourceColumn++] - localMean) + localMean;
                result[stride * (row + halfHeight) + halfWidth + targetColumn++] = pixel;
                for (int column = 0; column < columnCount; column++)
                {
                    for (int y = 0; y < windowHeight; y++)
                    {
                        for (int x = 0; x < windowWidth; x++)
                        {
                            // Reads the window at column+1 of the current window row; the trailing
                            // +1 accounts for the first position having been handled before this
                            // loop.
                            window[x + y * windowWidth] = data[x + y * stride + column + row * stride + 1];
                        }
                    }
                    windowSum = 0f;
                    windowSquares = 0f;
                    for (int index = 0; index < windowWidth * windowHeight; index++)
                    {
                        float value = window[index];
                        windowSum += value;
                        windowSquares += value * value;
                    }
                    localMean = windowSum / (windowWidth * windowHeight);
                    variance = windowSquares / (windowWidth * windowHeight) - localMean * localMean;
                    deviation = (float)Math.Sqrt(Math.Max(variance, 0f));
                    if (deviation < range)
                    {
                        factor = (float)(k * globalMean / range);
                    }
                    else
                    {
                        factor = deviation > 0f ? (float)k * globalMean / deviation : 1f;
                    }
                    pixel = factor * (data[stride * (row + halfHeight) + halfWidth + sourceColumn++] - localMean) + localMean;
                    result[stride * (row + halfHeight) + halfWidth + targetColumn++] = pixel;
                }
                sourceColumn = 0;
                targetColumn = 0;
            }
            // Results are written into data, the array taken from pixels, which is then written
            // back to the same region.
            ClampToBytes(image.BitsPerChannel, data, result);
            image.UpdateAreaFrom(imGearRectangle.Left, imGearRectangle.Bottom, imGearRectangle.Right, imGearRectangle.Top, pixels);
            return image;
        }

        /// <summary>
        /// Copies the top and bottom halfHeight rows and the left and right halfWidth columns of
        /// the remaining rows, the pixels no window centre reaches, so they keep their source
        /// values. E.g. width 10 with a 3x3 window copies rows 0 and height-1 plus columns 0 and 9.
        /// </summary>
        private static void CopyBorders(ImGearDIB image, int windowWidth, int windowHeight, byte[] source, float[] target, IImGearRectangle rectangle)
        {
            int width = rectangle.Width;
            int height = rectangle.Height;
            int halfWidth = windowWidth / 2;
            int halfHeight = windowHeight / 2;
            target.Initialize();
            for (int i = 0; i < halfHeight; i++)
            {
                int j = 0;
                while (j < width)
                {
                    int index = width * i + j;
                    target[index] = source[index];
                    index = width * (height - halfHeight + i) + j;
                    target[index] = source[index];
                    j++;
                }
            }
            int lastRow = height - halfHeight;
            for (int row = halfHeight; row < lastRow; row++)
            {
                int column = 0;
                while (column < halfWidth)
                {
                    int index = width * row + column;
                    target[index] = source[index];
                    index = width * row + (width - halfWidth) + column;
                    target[index] = source[index];
                    column++;
                }
            }
        }

        /// <summary>
        /// Clamps each value to [0, 2^bitsPerChannel - 1] and truncates it to a byte; e.g. at 8
        /// bits, 300.7 becomes 255, -4 becomes 0 and 12.9 becomes 12. Arrays of different lengths
        /// throw before anything is written.
        /// </summary>
        private static void ClampToBytes(int bitsPerChannel, byte[] target, float[] values)
        {
            float num = (1 << bitsPerChannel) - 1;
            float num2 = 0f;
            if (target.Length != values.Length)
            {
                ImGearException.ThrowError(ImGearErrorCodes.INVALID_IMAGE_DIMENSIONS);
            }
            int num3 = 0;
            while (num3 < values.Length)
            {
                float num4 = values[num3];
                if (num4 > num)
                {
                    num4 = num;
                }
                else if (num4 < num2)
                {
                    num4 = num2;
                }
                target[num3] = (byte)num4;
                num3++;
            }
        }

        /// <summary>
        /// True only for the Gy color space with one channel and a bit depth of 8.
        /// </summary>
        public static bool IsEightBitGrayscale(ImGearDIB image)
        {
            int bitDepth = image.BitDepth;
            if (image.ColorSpace.Value == ImGearColorSpaceIDs.Gy && image.ChannelCount == 1 && bitDepth == 8)
            {
                return true;
            }
            return false;
        }
    }
}
