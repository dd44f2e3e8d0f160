using System;
using App.Imaging.Accumulation;
using ImageGear.Core;

namespace ImageGear.Processing
{
  public sealed partial class ImGearRasterProcessing
  {
    /// <summary>
    /// Convolves the colour channels of the image of a page with a kernel.
    /// </summary>
    /// <param name="page">The page to filter.</param>
    /// <param name="kernel">The weights, rows by columns, centred on each sample.</param>
    /// <param name="normalizer">The sum of the weights is divided by this.</param>
    /// <param name="resultType">How a result outside the range of the samples is brought into it.</param>
    /// <param name="addSource">True to add the result to the source sample.</param>
    public static void Convolve(ImGearRasterPage page, int[,] kernel, double normalizer, ImGearConvolutionResults resultType, bool addSource)
    {
      CheckLicense();
      if (kernel == null || !verifier.CanApplyConvolve(page))
        Refuse();

      ImGearDIB dib = page.DIB;
      page.DIB = ConvolutionFilter.Convolve(dib, kernel, normalizer, resultType, addSource, 0, GetColorChannelCount(dib), GetBounds(page));
    }

    /// <summary>
    /// Sharpens the image of a page by adding the response of a zero-sum kernel: levels 1 to 4
    /// use a 3x3 kernel, 5 to 7 a 5x5 one, each level stronger.
    /// </summary>
    /// <param name="page">The page to sharpen.</param>
    /// <param name="level">The strength, 1 to 7.</param>
    public static void Sharpen(ImGearRasterPage page, int level)
    {
      CheckLicense();
      if (!verifier.CanApplySharpen(page) || level < 1 || level > 7)
        Refuse();

      ImGearDIB dib = page.DIB;
      page.DIB = ConvolutionFilter.ApplySmoothing(dib, level, 0, GetColorChannelCount(dib), GetBounds(page));
    }

    /// <summary>
    /// Replaces each sample of the image of a page by the median of a window around it.
    /// </summary>
    /// <param name="page">The page to filter.</param>
    /// <param name="width">The width of the window.</param>
    /// <param name="height">The height of the window.</param>
    public static void FilterWithMedian(ImGearRasterPage page, int width, int height)
    {
      CheckLicense();
      if (!verifier.CanApplyFilterWithMedian(page))
        Refuse();

      ImGearDIB dib = page.DIB;
      page.DIB = ConvolutionFilter.ApplyNeighborhoodFilter(dib, width, height, 0, GetColorChannelCount(dib), GetBounds(page));
    }

    /// <summary>
    /// Sharpens the image of a page by unsharp masking: the difference between each sample and
    /// its Gaussian blur, times percent / 100, is added where it reaches threshold.
    /// </summary>
    /// <param name="page">The page to sharpen.</param>
    /// <param name="sigma">The spread of the Gaussian blur.</param>
    /// <param name="percent">The gain of the difference.</param>
    /// <param name="threshold">The smallest difference that changes a sample.</param>
    public static void FilterWithUnsharpMask(ImGearRasterPage page, double sigma, int percent, int threshold)
    {
      CheckLicense();
      if (!verifier.CanApplyFilterWithUnsharpMask(page))
        Refuse();

      ImGearDIB dib = page.DIB;
      page.DIB = ConvolutionFilter.ApplyEdgeEnhance(dib, sigma, percent, threshold, 0, GetColorChannelCount(dib), GetBounds(page));
    }

    /// <summary>
    /// Smooths the image of a page: each sample becomes the mean of a square window around it,
    /// 1x1 for size 0, 3x3 for 1, 5x5 for 2, 7x7 for 3 and 9x9 beyond.
    /// </summary>
    /// <param name="page">The page to smooth.</param>
    /// <param name="size">The size of the window.</param>
    public static void Smooth(ImGearRasterPage page, int size)
    {
      CheckLicense();
      if (!verifier.CanApplySmooth(page))
        Refuse();

      ImGearDIB dib = page.DIB;
      page.DIB = ConvolutionFilter.ApplyLocalStatistics(dib, size, 0, GetColorChannelCount(dib), GetBounds(page));
    }

    /// <summary>
    /// Blurs the image of a page with a Gaussian kernel.
    /// </summary>
    /// <param name="page">The page to blur.</param>
    /// <param name="sigma">The spread of the kernel.</param>
    public static void GaussianBlur(ImGearRasterPage page, double sigma)
    {
      CheckLicense();
      if (!verifier.CanApplyGaussianBlur(page))
        Refuse();

      ImGearDIB dib = page.DIB;
      page.DIB = ConvolutionFilter.ApplyRawSmoothing(dib, sigma, 0, GetColorChannelCount(dib), GetBounds(page));
    }

    /// <summary>
    /// Erodes the image of a page with the nonzero cells of a kernel as the structuring element:
    /// a 1-bit image keeps white only where the whole element covers white, a gray image takes
    /// the minimum of sample minus weight.
    /// </summary>
    /// <param name="page">The page to erode.</param>
    /// <param name="kernel">The structuring element, rows by columns.</param>
    public static void Erode(ImGearRasterPage page, int[,] kernel)
    {
      CheckLicense();
      if (kernel == null || !verifier.CanApplyErode(page))
        Refuse();

      page.DIB = ConvolutionFilter.ConvolveByteSamples(page.DIB, kernel, GetBounds(page));
    }

    /// <summary>
    /// Dilates the image of a page with the nonzero cells of a kernel as the structuring element:
    /// a 1-bit image gets white where the element covers any white, a gray image takes the
    /// maximum of sample plus weight.
    /// </summary>
    /// <param name="page">The page to dilate.</param>
    /// <param name="kernel">The structuring element, rows by columns.</param>
    public static void Dilate(ImGearRasterPage page, int[,] kernel)
    {
      CheckLicense();
      if (kernel == null || !verifier.CanApplyDilate(page))
        Refuse();

      page.DIB = ConvolutionFilter.ConvolveBinarySamples(page.DIB, kernel, GetBounds(page));
    }

    /// <summary>
    /// Opens the image of a page: erodes, then dilates with the same element, which removes
    /// bright details smaller than the element.
    /// </summary>
    /// <param name="page">The page to open.</param>
    /// <param name="kernel">The structuring element, rows by columns.</param>
    public static void Open(ImGearRasterPage page, int[,] kernel)
    {
      CheckLicense();
      if (kernel == null || !verifier.CanApplyOpen(page))
        Refuse();

      IImGearRectangle region = GetBounds(page);
      page.DIB = ConvolutionFilter.ConvolveByteSamples(page.DIB, kernel, region);
      page.DIB = ConvolutionFilter.ConvolveBinarySamples(page.DIB, kernel, region);
    }

    /// <summary>
    /// Closes the image of a page: dilates, then erodes with the same element, which fills dark
    /// details smaller than the element.
    /// </summary>
    /// <param name="page">The page to close.</param>
    /// <param name="kernel">The structuring element, rows by columns.</param>
    public static void Close(ImGearRasterPage page, int[,] kernel)
    {
      CheckLicense();
      if (kernel == null || !verifier.CanApplyClose(page))
        Refuse();

      IImGearRectangle region = GetBounds(page);
      page.DIB = ConvolutionFilter.ConvolveBinarySamples(page.DIB, kernel, region);
      page.DIB = ConvolutionFilter.ConvolveByteSamples(page.DIB, kernel, region);
    }

    /// <summary>
    /// Removes specks from the image of a page by their geometry.
    /// </summary>
    /// <param name="page">The page to clean.</param>
    /// <param name="size">The size of the specks removed.</param>
    public static void GeomDespeckle(ImGearRasterPage page, int size)
    {
      CheckLicense();
      if (!verifier.CanApplyGeomDespeckle(page))
        Refuse();

      ImGearDIB dib = page.DIB;
      page.DIB = ConvolutionFilter.ApplyEdgeDetectionBase(dib, size, 0, GetColorChannelCount(dib), GetBounds(page));
    }

    /// <summary>
    /// Marks the edges of the image of a page by one of the edge detection methods.
    /// </summary>
    /// <param name="page">The page to filter.</param>
    /// <param name="method">The edge detection method.</param>
    public static void DetectEdges(ImGearRasterPage page, ImGearEdgeDetectionMethods method)
    {
      CheckLicense();
      if (!verifier.CanApplyConvolve(page))
        Refuse();

      ImGearDIB dib = page.DIB;
      page.DIB = ConvolutionFilter.ApplyEdgeDetection(dib, method, 0, GetColorChannelCount(dib), GetBounds(page));
    }

    /// <summary>
    /// Replaces the image of a page by its edge map: gradient (Prewitt, Roberts, Sobel),
    /// Laplacian, directional or Laplacian of Gaussian.
    /// </summary>
    /// <param name="page">The page to filter.</param>
    /// <param name="method">The edge map method.</param>
    public static void EdgeMap(ImGearRasterPage page, ImGearEdgeMapMethods method)
    {
      CheckLicense();
      if (!verifier.CanApplyConvolve(page))
        Refuse();

      ImGearDIB dib = page.DIB;
      page.DIB = ConvolutionFilter.ApplyEdgeMap(dib, method, 0, GetColorChannelCount(dib), GetBounds(page));
    }
  }
}
