using System;
using ImageGear.Core;
using ToolkitModules;
using App.Contrast;
using FormatCodecs;
using App.Imaging;
using ImageScaling;
using App.Flags;
using StringDecoding;
using BinaryFilters;

namespace ImageGear.Processing
{
  /// <summary>
  /// Summary description for ImGearRasterProcessingVerifier.
  /// </summary>
  public sealed class ImGearRasterProcessingVerifier
  {
    internal ImGearRasterProcessingVerifier()
    {
    }

    /// <summary>
    /// Shared first gate for every check in this class. False for a null page or an empty DIB; a
    /// non-null page also goes through the module license check first.
    /// </summary>
    internal bool HasImageData(ImGearRasterPage page)
    {
      if (page == null)
        return false;

      // The license check runs only after the null test, so a null page returns false without
      // touching licensing; a non-null page must pass the CORE module check before its data is
      // inspected.
      ImGearLicense.RequireLicense(ToolkitModule.CORE, StringDecoder5.GetString(492986882));
      return !page.DIB.IsEmpty();
    }

    /// <summary>
    /// Blur is refused for binary DIBs and allowed for any other DIB with data.
    /// </summary>
    public bool CanApplyGaussianBlur(ImGearRasterPage page) {
      if (this.HasImageData(page))
        if (!(page.DIB is BinaryDib))
          return true;
      return false;
    }

    public bool CanApplyBlend(ImGearRasterPage page, ImGearRasterPage pageToBlendWith)
    {
      if (!HasImageData(page))
        return false;

      if (!HasImageData(pageToBlendWith))
        return false;

      // Masking with ColorMask compares only the colour part of the space ID, so two pages whose
      // IDs differ outside that mask still count as the same space here.
      ImGearColorSpaceIDs pageCSID = page.DIB.ColorSpace.Value & ImGearColorSpaceIDs.ColorMask;
      ImGearColorSpaceIDs blendPageCSID = pageToBlendWith.DIB.ColorSpace.Value & ImGearColorSpaceIDs.ColorMask;

      if(pageCSID != blendPageCSID)
        return false;

      // Only the first ColorChannelCount depths of the first page are compared, so a differing
      // extra channel on either page, such as alpha, does not block the blend. For example, RGB
      // 8-8-8 against RGB 8-8-8 plus an alpha channel compares three entries and passes.
      return ArrayHelper.Compare(page.DIB.ChannelDepths, pageToBlendWith.DIB.ChannelDepths, page.DIB.ColorSpace.ColorChannelCount) == 0;
    }

    /// <summary>
    /// Verifies whether ApplyColorReduce method is applicable to the input data.
    /// </summary>
    /// <param name="page">The input data of processing.</param>
    /// <param name="allowIndexedImages">True if source image can be indexed.</param>
    /// <returns>True if ApplyColorReduce method is applicable to the input data, otherwise False.</returns>
    [Obsolete("CanApplyColorReduce method will be removed from the public API in a future release. Use CanApplyReduce method instead.")]
    public bool CanApplyColorReduce(ImGearRasterPage page, bool allowIndexedImages) {
      if (!this.HasImageData(page))
        return false;

      if (! (page.DIB is ColorDib))
        return false;

      ImGearColorSpaceIDs sourceCSID = page.DIB.ColorSpace.Value & ImGearColorSpaceIDs.ColorMask;
      bool result = false;
      switch (sourceCSID)
      {
        case ImGearColorSpaceIDs.RGB:
          if (page.DIB.ChannelDepths[0] == 8)
            if (page.DIB.ChannelDepths[1] == 8)
              if (page.DIB.ChannelDepths[2] == 8)
                result = true;
          break;
        case ImGearColorSpaceIDs.Gy:
          result = false;
          break;
        case ImGearColorSpaceIDs.I:
          if (allowIndexedImages)
            result = true;
          break;
        default:
          break;
      }

      return result;
    }

    /// <summary>
    /// Verifies whether Reduce method is applicable to the input data.
    /// </summary>
    /// <param name="page">The input data of processing.</param>
    /// <param name="reductionMethod">The method of processing to use</param>
    /// <returns>True if Reduce method is applicable to the input data, otherwise False.</returns>
    public bool CanApplyReduce(ImGearRasterPage page, ImGearReductionMethods reductionMethod) {
      if (!this.HasImageData(page))
        return false;

      // The null and length tests guard the BitsPerChannel read and ReductionHelper from a colour
      // DIB without channel depths.
      if (( !(page.DIB is ColorDib)) || (page.DIB.ChannelDepths == null) || (page.DIB.ChannelDepths.Length < 1))
        return false;

      // A DIB with one bit per channel is already at the lowest depth, so every method, SCALE
      // included, returns false for it.
      if (page.DIB.BitsPerChannel > 1)
        switch (reductionMethod) {
          // Octree, popularity and median build a palette and pass false as the third argument to
          // ReductionHelper, unlike the dithering methods below.
          case ImGearReductionMethods.OCTREE:
            return ReductionHelper.CanReduce(page.DIB, new ImGearColorSpace(ImGearColorSpaceIDs.I), false, false);
          case ImGearReductionMethods.POPULARITY:
            return ReductionHelper.CanReduce(page.DIB, new ImGearColorSpace(ImGearColorSpaceIDs.I), false, false);
          case ImGearReductionMethods.MEDIAN:
            return ReductionHelper.CanReduce(page.DIB, new ImGearColorSpace(ImGearColorSpaceIDs.I), false, false);
          // Halftone, diffuse, Bayer and bitonal all pass true as the third argument; the target
          // is always the indexed colour space.
          case ImGearReductionMethods.HALFTONE:
            return ReductionHelper.CanReduce(page.DIB, new ImGearColorSpace(ImGearColorSpaceIDs.I), true, false);
          case ImGearReductionMethods.DIFFUSE:
          return ReductionHelper.CanReduce(page.DIB, new ImGearColorSpace(ImGearColorSpaceIDs.I), true, false);
          case ImGearReductionMethods.BAYER:
            return ReductionHelper.CanReduce(page.DIB, new ImGearColorSpace(ImGearColorSpaceIDs.I), true, false);
          // SCALE skips ReductionHelper and is accepted for any colour DIB deeper than one bit per
          // channel.
          case ImGearReductionMethods.SCALE:
            return true;
          case ImGearReductionMethods.BITONAL:
            return ReductionHelper.CanReduce(page.DIB, new ImGearColorSpace(ImGearColorSpaceIDs.I), true, false);
          // Unknown method values fall through to false.
          default:
            break;
        }

      return false;
    }



    /// <summary>
    /// Verifies whether ConvertColorSpace method is applicable to the input data.
    /// </summary>
    /// <param name="page">The input data of processing.</param>
    /// <param name="space">Goal Color Space.</param>
    /// <returns>True if ConvertColorSpace method is applicable to the input data, otherwise False.</returns>
    public bool CanApplyConvertColorSpace(ImGearRasterPage page, ImGearColorSpace space)
    {
      // Whether the conversion exists is left entirely to ColorConverterFactory, given the page's
      // current space and the target space.
      if (this.HasImageData(page))
        return ColorConverterFactory.CanConvert(page.DIB.ColorSpace, space);

      return false;
    }

    /// <summary>
    /// Verifies whether Merge method is applicable to the input data.
    /// </summary>
    /// <param name="page">The input data of processing.</param>
    /// <param name="pageToMergeWith">Input ImGearDIB object to merge with.</param>
    /// <returns>True if Merge method is applicable to the input data, otherwise False.</returns>
    public bool CanApplyMerge(ImGearRasterPage page, ImGearRasterPage pageToMergeWith)
    {
      if (!HasImageData(page))
        return false;

      if (!HasImageData(pageToMergeWith))
           return false;

      ImGearColorSpace csSrc = page.DIB.ColorSpace;
      if (!csSrc.Equals(pageToMergeWith.DIB.ColorSpace))
        return false;

      // Colour spaces must match exactly, not just in the masked colour part; a paletted source is
      // accepted only when its palette is grayscale.
      if (page.DIB.Palette != null)
        return PaletteUtil.IsGrayscale(page.DIB.Palette);

      return true;
    }

    /// <summary>
    /// Verifies whether ApplyTransform method (with LUT) is applicable to the input data.
    /// </summary>
    /// <param name="page">The input data of processing.</param>
    /// <returns>True if ApplyTransform method is applicable to the input data, otherwise False.</returns>
    public bool CanApplyTransformWithLUT(ImGearRasterPage page)
    {
      if (!HasImageData(page))
        return false;

      if (page.DIB is ColorDib)
        return true;

      return false;
    }

    /// <summary>
    /// Verifies whether ApplyBlend method is applicable to the input data.
    /// </summary>
     /// <param name="page">The input data of processing.</param>
     /// <param name="alpha">Alpha component of the input data.</param>
    /// <returns>True if ApplyBlend method is applicable to the input data, otherwise False.</returns>
    public bool CanApplyBlendWithAlpha(ImGearRasterPage page, ImGearRasterPage alpha)
    {
      if (!HasImageData(page))
        return false;

      if (!HasImageData(alpha))
        return false;

      ImGearColorSpace csAlpha = alpha.DIB.ColorSpace;
      // The second page must carry an alpha channel; after that, as in CanApplyBlend, only the
      // masked colour space and the colour channel depths have to match.
      if (!csAlpha.ContainsAlpha)
        return false;

      ImGearColorSpaceIDs pageCSID = page.DIB.ColorSpace.Value & ImGearColorSpaceIDs.ColorMask;
      ImGearColorSpaceIDs alphaCSID = alpha.DIB.ColorSpace.Value & ImGearColorSpaceIDs.ColorMask;

      if (pageCSID != alphaCSID)
        return false;

      // The comparison covers ColorChannelCount entries taken from the first page, so the alpha
      // channel depth itself is not compared.
      return ArrayHelper.Compare(page.DIB.ChannelDepths, alpha.DIB.ChannelDepths, page.DIB.ColorSpace.ColorChannelCount) == 0;
    }

    /// <summary>
    /// Verifies whether ApplyInvertContrast method is applicable to the input data.
    /// </summary>
    /// <param name="page">The input data of processing.</param>
    /// <returns>True if ApplyInvertContrast method is applicable to the input data, otherwise False.</returns>
    public bool CanApplyInvertContrast(ImGearRasterPage page) {
      // Delegates with AUTO so the analyzers pick the mode themselves.
      return this.CanApplyInvertContrast(page, ImGearContrastModes.AUTO);
    }

    /// <summary>
    /// Verifies whether ApplyInvertContrast method is applicable to the input data.
    /// </summary>
    /// <param name="page">The input data of processing.</param>
    /// <param name="mode">suggested contrast mode to use</param>
    /// <returns>True if ApplyInvertContrast method is applicable to the input data, otherwise False.</returns>
    public bool CanApplyInvertContrast(ImGearRasterPage page, ImGearContrastModes mode) {
      // Binary DIBs are judged by ContrastChecker and all other DIBs by ContrastAnalyzer; a page
      // without image data reaches the final false.
      if (!HasImageData(page));
      else if (!(page.DIB is BinaryDib)) {
        // ContrastAnalyzer receives mode by reference, but the value it may write back does not
        // leave this method.
        return ContrastAnalyzer.CanApply(page.DIB, ref mode);
      } else {
        return ContrastChecker.CanInvert(page.DIB, mode);
      }
      return false;
    }

    /// <summary>
    /// Verifies whether ApplyAdjustContrast method is applicable to the input data.
    /// </summary>
    /// <param name="page">The input data of processing.</param>
    /// <returns>True if ApplyAdjustContrast method is applicable to the input data, otherwise False.</returns>
    public bool CanApplyAdjustContrast(ImGearRasterPage page) {
      return this.CanApplyAdjustContrast(page, ImGearContrastModes.AUTO);
    }

    /// <summary>
    /// Verifies whether ApplyAdjustContrast method is applicable to the input data.
    /// </summary>
    /// <param name="page">The input data of processing.</param>
    /// <param name="mode">suggested contrast mode to use</param>
    /// <returns>True if ApplyAdjustContrast method is applicable to the input data, otherwise False.</returns>
    public bool CanApplyAdjustContrast(ImGearRasterPage page, ImGearContrastModes mode) {
      // The analyzer runs only for colour DIBs with data, since && stops at the first false test.
      return (this.HasImageData(page) && (page.DIB is ColorDib) &&
        ContrastAnalyzer.CanApply(page.DIB, ref mode));
    }

    /// <summary>
    /// Verifies whether ApplyStretchContrast method is applicable to the input data.
    /// </summary>
    /// <param name="page">The input data of processing.</param>
    /// <returns>True if ApplyStretchContrast method is applicable to the input data, otherwise False.</returns>
    public bool CanApplyStretchContrast(ImGearRasterPage page) {
      return this.CanApplyStretchContrast(page, ImGearContrastModes.AUTO);
    }

    /// <summary>
    /// Verifies whether ApplyStretchContrast method is applicable to the input data.
    /// </summary>
    /// <param name="page">The input data of processing.</param>
    /// <param name="mode">suggested contrast mode to use</param>
    /// <returns>True if ApplyStretchContrast method is applicable to the input data, otherwise False.</returns>
    public bool CanApplyStretchContrast(ImGearRasterPage page, ImGearContrastModes mode) {
      return (this.HasImageData(page) && (page.DIB is ColorDib) && ContrastAnalyzer.CanApply(page.DIB, ref mode));
    }

    /// <summary>
    /// Verifies whether ApplyEqualizeContrast method is applicable to the input data.
    /// </summary>
    /// <param name="page">The input data of processing.</param>
    /// <returns>True if ApplyEqualizeContrast method is applicable to the input data, otherwise False.</returns>
    public bool CanApplyEqualizeContrast(ImGearRasterPage page) {
      return this.CanApplyEqualizeContrast(page, ImGearContrastModes.AUTO);
    }

    /// <summary>
    /// Verifies whether ApplyEqualizeContrast method is applicable to the input data.
    /// </summary>
    /// <param name="page">The input data of processing.</param>
    /// <param name="mode">suggested contrast mode to use</param>
    /// <returns>True if ApplyEqualizeContrast method is applicable to the input data, otherwise False.</returns>
    public bool CanApplyEqualizeContrast(ImGearRasterPage page, ImGearContrastModes mode) {
      // Equalization also caps depth at 16 bits per channel, checked after the analyzer accepts
      // the mode.
      return (this.HasImageData(page) && (page.DIB is ColorDib) && (ContrastAnalyzer.CanApply(page.DIB, ref mode)) && (page.DIB.BitsPerChannel <= 16));
    }


    /// <summary>
    /// Verifies whether ApplyDemosaic method is applicable to the input data.
    /// </summary>
    /// <param name="page">The input data of processing.</param>
    /// <returns>True if ApplyDemosaic method is applicable to the input data, otherwise False.</returns>
    public bool CanApplyDemosaic(ImGearRasterPage page)
    {
      if (!HasImageData(page))
        return false;

      if (!(page.DIB is ColorDib))
        return false;

      // Paletted colour DIBs are refused, so only direct-colour data is accepted.
      if (page.DIB.Palette != null)
        return false;

      return true;
    }    

    /// <summary>
    /// Verifies whether ApplyCrypt method is applicable to the input data.
    /// </summary>
    /// <param name="page"> The input data of processing.</param>
    /// <param name="password"> The password that will be used.</param>
    /// <returns>True if ApplyCrypt method is applicable to the input data , otherwise False.</returns>
    public bool CanApplyCrypt(ImGearRasterPage page, string password){

      // Only the password length is checked; the page argument plays no part in the result.
      if( password.Length <= 0 )
         return false;

      return true;
    }


    /// <summary>
    /// Verifies whether ApplyDespeckle method is applicable to the input data.
    /// </summary>
    /// <param name="page"> The input data of processing.</param>
    /// <returns>True if ApplyDespeckle method is applicable to the input data , otherwise False.</returns>
    public bool CanApplyDespeckle(ImGearRasterPage page)
    {
      // Despeckle, skew detection and deskew accept binary DIBs only, the reverse of the
      // colour-only filters below.
      if (HasImageData(page))
        return (page.DIB is BinaryDib);
      return  false;
    }

    /// <summary>
    /// Verifies whether ApplyFindSkewAngle method is applicable to the input data.
    /// </summary>
    /// <param name="page"> The input data of processing.</param>
    /// <returns>True if ApplyFindSkewAngle method is applicable to the input data , otherwise False.</returns>
    public bool CanApplyFindSkewAngle(ImGearRasterPage page)
    {
      if (HasImageData(page))
        return (page.DIB is BinaryDib);
      return false;
    }

    /// <summary>
    /// Verifies whether ApplyDeskew method is applicable to the input data.
    /// </summary>
    /// <param name="page"> The input data of processing.</param>
    /// <returns>True if ApplyDeskew method is applicable to the input data , otherwise False.</returns>
    public bool CanApplyDeskew(ImGearRasterPage page)
    {
      if (HasImageData(page))
        return (page.DIB is BinaryDib);
      return false;
    }

    /// <summary>
    /// Verifies whether ApplyConvolve method is applicable to the input data.
    /// </summary>
    /// <param name="page"> The input data of processing.</param>
    /// <returns>True if ApplyConvolve method is applicable to the input data , otherwise False.</returns>
    public bool CanApplyConvolve(ImGearRasterPage page)
    {
      // Convolution, sharpening, median, unsharp mask and smoothing all take any colour DIB with
      // data, with no depth or palette limit here.
      if (HasImageData(page))
        return (page.DIB is ColorDib);
      return false;
    }

    /// <summary>
    /// Verifies whether ApplySharpen method is applicable to the input data.
    /// </summary>
    /// <param name="page"> The input data of processing.</param>
    /// <returns>True if ApplySharpen method is applicable to the input data , otherwise False.</returns>
    public bool CanApplySharpen(ImGearRasterPage page)
    {
      if (HasImageData(page))
        return (page.DIB is ColorDib);
      return false;
    }

    /// <summary>
    /// Verifies whether ApplyFilterWithMedian method is applicable to the input data.
    /// </summary>
    /// <param name="page"> The input data of processing.</param>
    /// <returns>True if ApplyFilterWithMedian method is applicable to the input data , otherwise False.</returns>
    public bool CanApplyFilterWithMedian(ImGearRasterPage page) {
      if (HasImageData(page))
        return (page.DIB is ColorDib);
      return false;
    }

    /// <summary>
    /// Verifies whether ApplyFilterWithUnsharpMask method is applicable to the input data.
    /// </summary>
    /// <param name="page"> The input data of processing.</param>
    /// <returns>True if ApplyFilterWithUnsharpMask method is applicable to the input data , otherwise False.</returns>
    public bool CanApplyFilterWithUnsharpMask(ImGearRasterPage page) {
      if (HasImageData(page))
        return (page.DIB is ColorDib);
      return false;
    }

    /// <summary>
    /// Verifies whether ApplySmooth method is applicable to the input data.
    /// </summary>
    /// <param name="page"> The input data of processing.</param>
    /// <returns>True if ApplySmooth method is applicable to the input data , otherwise False.</returns>
    public bool CanApplySmooth(ImGearRasterPage page) {
      if (HasImageData(page))
        return (page.DIB is ColorDib);
      return false;
    }

    /// <summary>
    /// Verifies whether ApplyCalculateStatistics method is applicable to the input data.
    /// </summary>
    /// <param name="page"> The input data of processing.</param>
    /// <returns>True if ApplyCalculateStatistics method is applicable to the input data , otherwise False.</returns>
    public bool CanApplyCalculateStatistics(ImGearRasterPage page)
    {
      if (!HasImageData(page))
        return false;

      if (!(page.DIB is ColorDib))
        return false;

      return true;
    }

    /// <summary>
    /// Verifies whether ApplyErode method is applicable to the input data.
    /// </summary>
    /// <param name="page"> The input data of processing.</param>
    /// <returns>True if ApplyErode method is applicable to the input data , otherwise False.</returns>
    public bool CanApplyErode(ImGearRasterPage page)
    {
      if(page == null)
            return false;
      // The colour space ID is read before HasImageData runs; the non-null page test above it
      // comes first.
      ImGearColorSpaceIDs csId = page.DIB.ColorSpace.Value & ImGearColorSpaceIDs.ColorMask;

      if (!HasImageData(page))
         return false;

      // A grayscale space is accepted directly; any other space is accepted only if its palette is
      // judged grayscale by PaletteUtil.
      if(csId == ImGearColorSpaceIDs.Gy)
            return true;

      return PaletteUtil.IsGrayscale(page.DIB.Palette);
    }

   /// <summary>
    /// Verifies whether ApplyDilate method is applicable to the input data.
   /// </summary>
    /// <param name="page"> The input data of processing.</param>
    /// <returns>True if ApplyDilate method is applicable to the input data , otherwise False.</returns>
    public bool CanApplyDilate(ImGearRasterPage page)
    {
      if (page == null)
          return false;

      // Dilate, open and close repeat the erode rule: grayscale space, or a palette that
      // PaletteUtil judges grayscale.
      ImGearColorSpaceIDs csId = page.DIB.ColorSpace.Value & ImGearColorSpaceIDs.ColorMask;

      if (!HasImageData(page))
        return false; 

      if (csId == ImGearColorSpaceIDs.Gy)
        return true;

      return PaletteUtil.IsGrayscale(page.DIB.Palette);
    }

    /// <summary>
    /// Verifies whether ApplyOpen method is applicable to the input data.
    /// </summary>
    /// <param name="page"> The input data of processing.</param>
    /// <returns>True if ApplyOpen method is applicable to the input data , otherwise False.</returns>
    public bool CanApplyOpen(ImGearRasterPage page)
    {
        if (page == null)
            return false;

        ImGearColorSpaceIDs csId = page.DIB.ColorSpace.Value & ImGearColorSpaceIDs.ColorMask;

        if (!HasImageData(page))
            return false;

        if (csId == ImGearColorSpaceIDs.Gy)
            return true;

        return PaletteUtil.IsGrayscale(page.DIB.Palette);
    }

    /// <summary>
    /// Verifies whether ApplyClose method is applicable to the input data.
    /// </summary>
    /// <param name="page"> The input data of processing.</param>
    /// <returns>True if ApplyClose method is applicable to the input data , otherwise False.</returns>
    public bool CanApplyClose(ImGearRasterPage page)
    {
      if (page == null)
          return false;

      ImGearColorSpaceIDs csId = page.DIB.ColorSpace.Value & ImGearColorSpaceIDs.ColorMask;

      if (!HasImageData(page))
          return false;

      if (csId == ImGearColorSpaceIDs.Gy)
          return true;

      return PaletteUtil.IsGrayscale(page.DIB.Palette);
    }

    /// <summary>
    /// Checks if filter method is applicable to input data.
    /// </summary>
    /// <param name="page"> The input data of processing.</param>
    /// <returns>True if ApplyGeomDespeckle method is applicable to the input data, otherwise False.</returns>
    public bool CanApplyGeomDespeckle(ImGearRasterPage page) {

      if (!HasImageData(page))
        return false;

      if (!(page.DIB is ColorDib))
        return false;

      // After the colour-DIB test, support for the geometric despeckle is left to GeometryChecker.
      return GeometryChecker.IsSupported(page.DIB);
      }

    /// <summary>
    /// Verifies whether ApplyEnhanceLocal method is applicable to input data.
    /// </summary>
    /// <param name="page"> The input data of processing.</param>
    /// <returns>True if ApplyEnhanceLocal method is applicable to the input data , otherwise False.</returns>
    public bool CanApplyEnhanceLocal(ImGearRasterPage page) {
      if (!HasImageData(page))
        return false;

      // Local enhancement needs a colour DIB that SauvolaBinarizer reports as eight-bit grayscale.
      if ((page.DIB is ColorDib))
        return SauvolaBinarizer.IsEightBitGrayscale(page.DIB);
      return false;
    }

    /// <summary>
    /// Verifies whether ApplyAddTilt method is applicable to the input data.
    /// </summary>
    /// <param name="page"> The input data of processing.</param>
    /// <returns>True if ApplyAddTilt method is applicable to the input data , otherwise False.</returns>
    public bool CanApplyAddTilt(ImGearRasterPage page) {
      if (!HasImageData(page))
        return false;

      if (!(page.DIB is ColorDib))
        return false;

      // Adding, finding and removing tilt share one rule: a colour DIB with a single grayscale
      // channel, as ShadingCorrection reports.
      return ShadingCorrection.IsSingleChannelGrayscale(page.DIB);
    }

    /// <summary>
    /// Verifies whether ApplyFindTilt method is applicable to the input data.
    /// </summary>
    /// <param name="page"> The input data of processing.</param>
    /// <returns>True if ApplyFindTilt method is applicable to the input data , otherwise False.</returns>
    public bool CanApplyFindTilt(ImGearRasterPage page) {
      if (!HasImageData(page))
        return false;

      if (!(page.DIB is ColorDib))
        return false;

      return ShadingCorrection.IsSingleChannelGrayscale(page.DIB);
    }

    /// <summary>
    /// Verifies whether ApplyRemoveTilt method is applicable to the input data.
    /// </summary>
    /// <param name="page"> The input data of processing.</param>
    /// <returns>True if ApplyRemoveTilt method is applicable to the input data , otherwise False.</returns>
    public bool CanApplyRemoveTilt(ImGearRasterPage page) {
      if (!HasImageData(page))
        return false;

      if (!(page.DIB is ColorDib))
        return false;

      return ShadingCorrection.IsSingleChannelGrayscale(page.DIB);
    }

    /// <summary>
    /// Verifies whether ApplyTabulateHistogram method is applicable to the input data.
    /// </summary>
    /// <param name="page">The input data of processing.</param>
    /// <returns>True if ApplyTabulateHistogram method is applicable to the input data, otherwise False.</returns>
    public bool CanApplyTabulateHistogram(ImGearRasterPage page) {
      // The histogram accepts any page with image data, binary or colour.
      if (!HasImageData(page))
        return false;

      return true;
    }
  }
}
