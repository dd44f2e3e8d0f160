using System;
using App.Imaging.Accumulation;
using DisplayRendering;
using FormatCodecs;
using ImageGear.Core;
using StringDecoding;
using ToolkitModules;

namespace ImageGear.Processing
{
  /// <summary>
  /// Pixel processing of raster pages: contrast, filters, morphology, colour reduction and
  /// conversion, merging, local enhancement, tilt, despeckle and scrambling. Every call first
  /// checks the licence (with no valid licence it throws NOT_LICENSED), then asks
  /// <see cref="Verifier"/> whether the operation applies to the page, and refuses with
  /// IP_FUNCTION_NOT_APPLICABLE_TO_DIB when it does not. A page with a region of interest is
  /// processed inside the bounds of that region, where the operation works on a region; the
  /// page is changed in place.
  /// </summary>
  public sealed partial class ImGearRasterProcessing
  {
    private static readonly ImGearRasterProcessingVerifier verifier = new ImGearRasterProcessingVerifier();

    private ImGearRasterProcessing()
    {
    }

    /// <summary>
    /// The checks that tell beforehand whether an operation applies to a page.
    /// </summary>
    public static ImGearRasterProcessingVerifier Verifier
    {
      get { return verifier; }
    }

    /// <summary>
    /// Reduces the image of a page to an indexed image with a palette of colorCount entries.
    /// </summary>
    /// <param name="page">The page to reduce: RGB, gray or indexed, more than 1 bit a channel.</param>
    /// <param name="reductionMethod">How the palette is chosen and the pixels mapped onto it.</param>
    /// <param name="colorCount">The size of the palette, 2 to 256; BITONAL takes 2.</param>
    /// <param name="options">The settings of the methods; null for the defaults.</param>
    public static void Reduce(ImGearRasterPage page, ImGearReductionMethods reductionMethod, int colorCount, ImGearReductionOptions options)
    {
      CheckLicense();
      if (!verifier.CanApplyReduce(page, reductionMethod))
        Refuse();

      page.DIB = ReductionHelper.Reduce(page.DIB, reductionMethod, colorCount, options);
    }

    /// <summary>
    /// Merges the image of another page into the image of a page: the pixels of pageToMergeWith
    /// (inside its region of interest, if it has one) are combined by mode with the pixels of
    /// page from (left, top) on. Both pages must have the same colour space.
    /// </summary>
    /// <param name="page">The page that receives the merge.</param>
    /// <param name="pageToMergeWith">The page merged in.</param>
    /// <param name="left">The column of page where the merged pixels start.</param>
    /// <param name="top">The row of page where the merged pixels start.</param>
    /// <param name="mode">How two pixels are combined.</param>
    public static void Merge(ImGearRasterPage page, ImGearRasterPage pageToMergeWith, int left, int top, ImGearMergeModes mode)
    {
      CheckLicense();
      // The merger works on packed samples; 1-bit run-length images have none.
      if (!verifier.CanApplyMerge(page, pageToMergeWith) || !(page.DIB is ColorDib) || !(pageToMergeWith.DIB is ColorDib))
        Refuse();

      ImGearDIB source = pageToMergeWith.DIB;
      page.DIB = ImageMerger.MergeImages((ColorDib)page.DIB, (ColorDib)source, left, top, mode,
        0, source.ColorSpace.ColorChannelCount - 1, GetBounds(pageToMergeWith));
    }

    /// <summary>
    /// Scrambles (encrypt true) or unscrambles (encrypt false) the image of a page, or its region
    /// of interest, with a password. Unscrambling with the same password and region restores
    /// the pixels.
    /// </summary>
    /// <param name="page">The page to scramble or unscramble.</param>
    /// <param name="password">The password; it must not be empty.</param>
    /// <param name="encrypt">True to scramble, false to unscramble.</param>
    public static void Crypt(ImGearRasterPage page, string password, bool encrypt)
    {
      CheckLicense();
      if (page == null || password == null || !verifier.HasImageData(page) || !verifier.CanApplyCrypt(page, password))
        Refuse();

      ImageScrambler scrambler = new ImageScrambler(page.DIB, password, GetBounds(page));
      page.DIB = encrypt ? scrambler.Encrypt() : scrambler.Decrypt();
    }

    /// <summary>
    /// Stretches the contrast of an 8-bit gray image by its local mean and deviation (Sauvola).
    /// </summary>
    /// <param name="page">The page to enhance.</param>
    /// <param name="windowWidth">The odd width of the window around each pixel.</param>
    /// <param name="windowHeight">The odd height of the window around each pixel.</param>
    /// <param name="k">The weight of the local deviation, from 0 to 1.</param>
    /// <param name="range">The dynamic range of the deviation, not negative.</param>
    public static void EnhanceLocal(ImGearRasterPage page, int windowWidth, int windowHeight, double k, double range)
    {
      CheckLicense();
      if (!verifier.CanApplyEnhanceLocal(page))
        Refuse();

      page.DIB = ConvolutionFilter.ApplyBlur(page.DIB, windowWidth, windowHeight, k, range, 0, GetColorChannelCount(page.DIB), GetBounds(page));
    }

    /// <summary>
    /// Adds a linear tilt to a gray image: each sample grows by columnWeight per column and
    /// rowWeight per row.
    /// </summary>
    /// <param name="page">The page to tilt.</param>
    /// <param name="columnWeight">The change per column.</param>
    /// <param name="rowWeight">The change per row.</param>
    public static void AddTilt(ImGearRasterPage page, double columnWeight, double rowWeight)
    {
      CheckLicense();
      if (!verifier.CanApplyAddTilt(page))
        Refuse();

      page.DIB = ConvolutionFilter.ApplyAdjustment(page.DIB, columnWeight, rowWeight, 0, GetColorChannelCount(page.DIB), GetBounds(page));
    }

    /// <summary>
    /// Fits a plane to the samples of a gray image: sample ≈ slopeX * column + slopeY * row +
    /// offset.
    /// </summary>
    /// <param name="page">The page to measure.</param>
    /// <param name="slopeX">The change per column.</param>
    /// <param name="slopeY">The change per row.</param>
    /// <param name="offset">The value of the plane at the origin.</param>
    public static void FindTilt(ImGearRasterPage page, out double slopeX, out double slopeY, out double offset)
    {
      CheckLicense();
      if (!verifier.CanApplyFindTilt(page))
        Refuse();

      ConvolutionFilter.FitPlane(page.DIB, out slopeX, out slopeY, out offset, 0, GetColorChannelCount(page.DIB), GetBounds(page));
    }

    /// <summary>
    /// Subtracts the plane fitted to the samples of a gray image, which flattens uneven shading.
    /// </summary>
    /// <param name="page">The page to flatten.</param>
    /// <param name="removeOffset">True to subtract the offset of the plane too.</param>
    public static void RemoveTilt(ImGearRasterPage page, bool removeOffset)
    {
      CheckLicense();
      if (!verifier.CanApplyRemoveTilt(page))
        Refuse();

      page.DIB = ConvolutionFilter.ApplyThresholdByFlag(page.DIB, removeOffset, 0, GetColorChannelCount(page.DIB), GetBounds(page));
    }

    /// <summary>
    /// The bounds of the region of interest of a page, or its whole image.
    /// </summary>
    private static ImGearRectangle GetBounds(ImGearRasterPage page)
    {
      return (page.ROI == null) ? page.DIB.GetBounds() : page.ROI.BoundRectangle;
    }

    /// <summary>
    /// The number of colour channels of an image: the channels an operation works on, leaving
    /// alpha and extra channels alone.
    /// </summary>
    private static int GetColorChannelCount(ImGearDIB dib)
    {
      return Math.Min(dib.ChannelCount, dib.ColorSpace.ColorChannelCount);
    }

    private static void CheckLicense()
    {
      ImGearLicense.RequireLicense(ToolkitModule.CORE, StringDecoder5.GetString(492986882));
    }

    private static void Refuse()
    {
      ImGearException.ThrowError(ImGearErrorCodes.IP_FUNCTION_NOT_APPLICABLE_TO_DIB);
    }
  }
}
