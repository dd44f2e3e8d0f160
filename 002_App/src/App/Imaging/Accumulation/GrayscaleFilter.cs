using System;
using System.Collections.Generic;
using App.Contrast;
using BinaryFilters;
using FormatCodecs;
using ImageGear.Core;

namespace App.Imaging.Accumulation
{
    /// <summary>
    /// The three edge detectors of ConvolutionFilter.ApplyEdgeDetection, on 8-bit single-channel
    /// grayscale images. Each turns the region into an edge map in place: 255 on edge pixels, 0
    /// elsewhere; pixels outside the region stay, but are read as neighbours. Candidates are kept
    /// by hysteresis: a chain of 8-connected candidates whose strength reaches lowThreshold stays
    /// when one of its pixels reaches highThreshold and it holds at least minEdgeLength pixels.
    /// Strengths are in gray levels (per pixel for the gradient detectors).
    /// </summary>
    internal sealed class GrayscaleFilter
    {
        private GrayscaleFilter()
        {
        }

        /// <summary>
        /// Maximum gradient (Canny): Gaussian smoothing with sigma (linear diffusion up to time
        /// sigma * sigma / 2), the gradient by central differences, and the pixels where its
        /// magnitude is a maximum across the edge, along the gradient direction.
        /// </summary>
        public static ImGearDIB ApplyRegionDiffusion(ImGearDIB dib, float sigma, int lowThreshold, int highThreshold, int minEdgeLength, IImGearRectangle rect)
        {
            ColorDib gray = CheckImage(dib);
            if (!(sigma > 0f))
                ImGearException.ThrowError(ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE);
            ImGearRectangle region = ImageRegions.ClipToImage(dib, rect);
            if (region.Width <= 0 || region.Height <= 0)
                return dib;
            int width = dib.Width;
            int height = dib.Height;
            float[] smooth = Smooth(ReadImage(gray), width, height, sigma);
            float[] magnitude = new float[width * height];
            int[] direction = new int[width * height];
            Gradient(smooth, width, height, magnitude, direction);
            float[] strength = new float[width * height];
            for (int y = region.Top; y <= region.Bottom; y++)
            {
                for (int x = region.Left; x <= region.Right; x++)
                {
                    int index = y * width + x;
                    float value = magnitude[index];
                    int dx = StepX[direction[index]];
                    int dy = StepY[direction[index]];
                    // A tie across a symmetric edge keeps the pixel on the lower side only.
                    if (value > 0f && value >= At(magnitude, width, height, x - dx, y - dy) && value > At(magnitude, width, height, x + dx, y + dy))
                        strength[index] = value;
                }
            }
            WriteEdges(gray, region, Hysteresis(strength, width, region, lowThreshold, highThreshold, minEdgeLength));
            return dib;
        }

        /// <summary>
        /// Zero crossings of the second derivative (Haralick): after the same Gaussian smoothing,
        /// the second derivative along the gradient direction, d2 = (gx² gxx + 2 gx gy gxy +
        /// gy² gyy) / (gx² + gy²), changes sign across an edge. The pixel of the crossing pair
        /// nearer to zero becomes the candidate, with the gradient magnitude as its strength.
        /// </summary>
        public static ImGearDIB ApplyRegionDirectionalFilter(ImGearDIB dib, float sigma, int lowThreshold, int highThreshold, int minEdgeLength, IImGearRectangle rect)
        {
            ColorDib gray = CheckImage(dib);
            if (!(sigma > 0f))
                ImGearException.ThrowError(ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE);
            ImGearRectangle region = ImageRegions.ClipToImage(dib, rect);
            if (region.Width <= 0 || region.Height <= 0)
                return dib;
            int width = dib.Width;
            int height = dib.Height;
            float[] smooth = Smooth(ReadImage(gray), width, height, sigma);
            float[] magnitude = new float[width * height];
            int[] direction = new int[width * height];
            Gradient(smooth, width, height, magnitude, direction);
            float[] second = new float[width * height];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    float centre = smooth[y * width + x];
                    float gx = (At(smooth, width, height, x + 1, y) - At(smooth, width, height, x - 1, y)) / 2f;
                    float gy = (At(smooth, width, height, x, y + 1) - At(smooth, width, height, x, y - 1)) / 2f;
                    float gxx = At(smooth, width, height, x + 1, y) - 2f * centre + At(smooth, width, height, x - 1, y);
                    float gyy = At(smooth, width, height, x, y + 1) - 2f * centre + At(smooth, width, height, x, y - 1);
                    float gxy = (At(smooth, width, height, x + 1, y + 1) - At(smooth, width, height, x - 1, y + 1)
                        - At(smooth, width, height, x + 1, y - 1) + At(smooth, width, height, x - 1, y - 1)) / 4f;
                    float norm = gx * gx + gy * gy;
                    if (norm > 0f)
                        second[y * width + x] = (gx * gx * gxx + 2f * gx * gy * gxy + gy * gy * gyy) / norm;
                }
            }
            float[] strength = new float[width * height];
            for (int y = region.Top; y <= region.Bottom; y++)
            {
                for (int x = region.Left; x <= region.Right; x++)
                {
                    int index = y * width + x;
                    if (magnitude[index] <= 0f)
                        continue;
                    // The step is turned to point up the gradient: a rising edge has d2 > 0 below
                    // its middle and d2 < 0 above it.
                    int dx = StepX[direction[index]];
                    int dy = StepY[direction[index]];
                    float gx = At(smooth, width, height, x + 1, y) - At(smooth, width, height, x - 1, y);
                    float gy = At(smooth, width, height, x, y + 1) - At(smooth, width, height, x, y - 1);
                    if (gx * dx + gy * dy < 0f)
                    {
                        dx = -dx;
                        dy = -dy;
                    }
                    float value = second[index];
                    float ahead = At(second, width, height, x + dx, y + dy);
                    float behind = At(second, width, height, x - dx, y - dy);
                    if ((value >= 0f && ahead < 0f && value <= -ahead) || (value < 0f && behind > 0f && -value < behind))
                        strength[index] = magnitude[index];
                }
            }
            WriteEdges(gray, region, Hysteresis(strength, width, region, lowThreshold, highThreshold, minEdgeLength));
            return dib;
        }

        /// <summary>
        /// Difference of a recursive filter (Shen-Castan): the infinite symmetric exponential
        /// filter, run forwards and backwards along rows with smoothingX and along columns with
        /// smoothingY (each in (0, 1), larger is smoother), minus the image gives a band-limited
        /// Laplacian. Its zero crossings, taken on the positive (darker) side, are the candidates;
        /// their strength is the adaptive gradient: in a square of side windowSize (the next odd
        /// side for an even one) centred on the pixel, the mean of the image where the Laplacian
        /// is negative minus the mean where it is positive.
        /// </summary>
        public static ImGearDIB ApplyRegionBlur(ImGearDIB dib, float smoothingX, float smoothingY, int lowThreshold, int highThreshold, int windowSize, int minEdgeLength, IImGearRectangle rect)
        {
            ColorDib gray = CheckImage(dib);
            if (!(smoothingX > 0f && smoothingX < 1f && smoothingY > 0f && smoothingY < 1f) || windowSize < 2)
                ImGearException.ThrowError(ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE);
            ImGearRectangle region = ImageRegions.ClipToImage(dib, rect);
            if (region.Width <= 0 || region.Height <= 0)
                return dib;
            int width = dib.Width;
            int height = dib.Height;
            float[] image = ReadImage(gray);
            float[] smooth = (float[])image.Clone();
            for (int y = 0; y < height; y++)
                ExponentialFilter(smooth, y * width, 1, width, smoothingX);
            for (int x = 0; x < width; x++)
                ExponentialFilter(smooth, x, width, height, smoothingY);
            // The sign of the Laplacian; values within a hundredth of a level count as zero, so a
            // flat area has no sign.
            sbyte[] sign = new sbyte[width * height];
            for (int i = 0; i < sign.Length; i++)
            {
                float laplacian = smooth[i] - image[i];
                sign[i] = (sbyte)(laplacian > 0.01f ? 1 : (laplacian < -0.01f ? -1 : 0));
            }
            int half = windowSize / 2;
            float[] strength = new float[width * height];
            for (int y = region.Top; y <= region.Bottom; y++)
            {
                for (int x = region.Left; x <= region.Right; x++)
                {
                    int index = y * width + x;
                    if (sign[index] <= 0 || !(IsCrossing(sign, smooth, width, height, x, y, 1, 0) || IsCrossing(sign, smooth, width, height, x, y, -1, 0)
                        || IsCrossing(sign, smooth, width, height, x, y, 0, 1) || IsCrossing(sign, smooth, width, height, x, y, 0, -1)))
                        continue;
                    double positiveSum = 0.0;
                    double negativeSum = 0.0;
                    int positiveCount = 0;
                    int negativeCount = 0;
                    for (int wy = Math.Max(0, y - half); wy <= Math.Min(height - 1, y + half); wy++)
                    {
                        for (int wx = Math.Max(0, x - half); wx <= Math.Min(width - 1, x + half); wx++)
                        {
                            int w = wy * width + wx;
                            if (sign[w] > 0)
                            {
                                positiveSum += image[w];
                                positiveCount++;
                            }
                            else if (sign[w] < 0)
                            {
                                negativeSum += image[w];
                                negativeCount++;
                            }
                        }
                    }
                    strength[index] = (float)Math.Abs(negativeSum / negativeCount - positiveSum / positiveCount);
                }
            }
            WriteEdges(gray, region, Hysteresis(strength, width, region, lowThreshold, highThreshold, minEdgeLength));
            return dib;
        }

        // Neighbour steps of the four gradient directions: across columns, the rising diagonal,
        // across rows, the falling diagonal (y grows downwards).
        private static readonly int[] StepX = new int[] { 1, 1, 0, -1 };
        private static readonly int[] StepY = new int[] { 0, 1, 1, 1 };

        private static ColorDib CheckImage(ImGearDIB dib)
        {
            if (!SauvolaBinarizer.IsEightBitGrayscale(dib) || !(dib is ColorDib))
                ImGearException.ThrowError(ImGearErrorCodes.REQUIRE_8BIT_GRAYSCALE_1CHANNEL);
            return (ColorDib)dib;
        }

        private static float[] ReadImage(ColorDib dib)
        {
            byte[] pixels = (byte[])dib.m_Pixels;
            float[] image = new float[dib.Width * dib.Height];
            for (int y = 0; y < dib.Height; y++)
            {
                int offset = dib.GetRowOffset(y);
                for (int x = 0; x < dib.Width; x++)
                    image[y * dib.Width + x] = pixels[offset + x];
            }
            return image;
        }

        private static void WriteEdges(ColorDib dib, ImGearRectangle region, bool[] edges)
        {
            byte[] pixels = (byte[])dib.m_Pixels;
            for (int y = region.Top; y <= region.Bottom; y++)
            {
                int offset = dib.GetRowOffset(y);
                for (int x = region.Left; x <= region.Right; x++)
                    pixels[offset + x] = (byte)(edges[y * dib.Width + x] ? 255 : 0);
            }
        }

        /// <summary>
        /// The sample at (x, y), the nearest edge pixel for points outside the image.
        /// </summary>
        private static float At(float[] data, int width, int height, int x, int y)
        {
            x = Math.Min(Math.Max(x, 0), width - 1);
            y = Math.Min(Math.Max(y, 0), height - 1);
            return data[y * width + x];
        }

        /// <summary>
        /// True when the Laplacian turns negative at the neighbour (x + dx, y + dy) while the
        /// filtered image rises towards it, as it does across a true edge (sign correspondence);
        /// a crossing made by noise fails this half the time.
        /// </summary>
        private static bool IsCrossing(sbyte[] sign, float[] smooth, int width, int height, int x, int y, int dx, int dy)
        {
            int nx = x + dx;
            int ny = y + dy;
            if (nx < 0 || ny < 0 || nx >= width || ny >= height || sign[ny * width + nx] >= 0)
                return false;
            return smooth[ny * width + nx] > smooth[y * width + x];
        }

        /// <summary>
        /// Separable Gaussian of the given sigma, reaching 3 sigma on each side.
        /// </summary>
        private static float[] Smooth(float[] image, int width, int height, float sigma)
        {
            int radius = Math.Max(1, (int)Math.Ceiling(3.0 * sigma));
            float[] weights = new float[2 * radius + 1];
            float total = 0f;
            for (int i = -radius; i <= radius; i++)
            {
                weights[i + radius] = (float)Math.Exp(-(i * i) / (2.0 * sigma * sigma));
                total += weights[i + radius];
            }
            for (int i = 0; i < weights.Length; i++)
                weights[i] /= total;
            float[] rows = new float[image.Length];
            float[] result = new float[image.Length];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    float sum = 0f;
                    for (int i = -radius; i <= radius; i++)
                        sum += weights[i + radius] * At(image, width, height, x + i, y);
                    rows[y * width + x] = sum;
                }
            }
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    float sum = 0f;
                    for (int i = -radius; i <= radius; i++)
                        sum += weights[i + radius] * At(rows, width, height, x, y + i);
                    result[y * width + x] = sum;
                }
            }
            return result;
        }

        /// <summary>
        /// Central-difference gradient: its magnitude, and its direction folded to one of the four
        /// StepX / StepY directions.
        /// </summary>
        private static void Gradient(float[] smooth, int width, int height, float[] magnitude, int[] direction)
        {
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    float gx = (At(smooth, width, height, x + 1, y) - At(smooth, width, height, x - 1, y)) / 2f;
                    float gy = (At(smooth, width, height, x, y + 1) - At(smooth, width, height, x, y - 1)) / 2f;
                    int index = y * width + x;
                    magnitude[index] = (float)Math.Sqrt(gx * gx + gy * gy);
                    if (gx < 0f || (gx == 0f && gy < 0f))
                    {
                        gx = -gx;
                        gy = -gy;
                    }
                    // The angle now lies in (-90, 90]; sectors of 45 degrees centred on 0, 45, 90
                    // and -45.
                    double angle = Math.Atan2(gy, gx) * 180.0 / Math.PI;
                    if (angle > 67.5 || angle <= -67.5)
                        direction[index] = 2;
                    else if (angle > 22.5)
                        direction[index] = 1;
                    else if (angle > -22.5)
                        direction[index] = 0;
                    else
                        direction[index] = 3;
                }
            }
        }

        /// <summary>
        /// The infinite symmetric exponential filter over count samples from start, step apart:
        /// a causal and an anticausal first-order pass, weights (1 - b) b^|k| / (1 + b) in all.
        /// The ends repeat the end samples, so a flat line stays flat.
        /// </summary>
        private static void ExponentialFilter(float[] data, int start, int step, int count, float b)
        {
            float[] forward = new float[count];
            float[] backward = new float[count];
            float previous = data[start];
            for (int i = 0; i < count; i++)
            {
                previous = (1f - b) * data[start + i * step] + b * previous;
                forward[i] = previous;
            }
            previous = data[start + (count - 1) * step];
            for (int i = count - 1; i >= 0; i--)
            {
                previous = (1f - b) * data[start + i * step] + b * previous;
                backward[i] = previous;
            }
            for (int i = 0; i < count; i++)
                data[start + i * step] = (forward[i] + backward[i] - (1f - b) * data[start + i * step]) / (1f + b);
        }

        /// <summary>
        /// Hysteresis and length test over the candidates (nonzero strength) of the region.
        /// </summary>
        private static bool[] Hysteresis(float[] strength, int width, ImGearRectangle region, int lowThreshold, int highThreshold, int minEdgeLength)
        {
            bool[] edges = new bool[strength.Length];
            bool[] visited = new bool[strength.Length];
            List<int> chain = new List<int>();
            Stack<int> pending = new Stack<int>();
            for (int y = region.Top; y <= region.Bottom; y++)
            {
                for (int x = region.Left; x <= region.Right; x++)
                {
                    int seed = y * width + x;
                    if (visited[seed] || strength[seed] <= 0f || strength[seed] < lowThreshold)
                        continue;
                    chain.Clear();
                    bool strong = false;
                    visited[seed] = true;
                    pending.Push(seed);
                    while (pending.Count > 0)
                    {
                        int index = pending.Pop();
                        chain.Add(index);
                        if (strength[index] >= highThreshold)
                            strong = true;
                        int cx = index % width;
                        int cy = index / width;
                        for (int ny = Math.Max(region.Top, cy - 1); ny <= Math.Min(region.Bottom, cy + 1); ny++)
                        {
                            for (int nx = Math.Max(region.Left, cx - 1); nx <= Math.Min(region.Right, cx + 1); nx++)
                            {
                                int next = ny * width + nx;
                                if (!visited[next] && strength[next] > 0f && strength[next] >= lowThreshold)
                                {
                                    visited[next] = true;
                                    pending.Push(next);
                                }
                            }
                        }
                    }
                    if (strong && chain.Count >= minEdgeLength)
                    {
                        foreach (int index in chain)
                            edges[index] = true;
                    }
                }
            }
            return edges;
        }
    }
}
