using System;
using App.Contrast;
using FormatCodecs;
using ImageGear.Core;
using ImageScaling;

namespace ImageGear.Processing
{
  public sealed partial class ImGearRasterProcessing
  {
    /// <summary>
    /// Inverts the contrast of the image of a page, choosing between palette and pixels itself.
    /// </summary>
    /// <param name="page">The page to invert.</param>
    public static void InvertContrast(ImGearRasterPage page)
    {
      InvertContrast(page, ImGearContrastModes.AUTO);
    }

    /// <summary>
    /// Inverts the contrast of the image of a page: each colour sample becomes its maximum minus
    /// itself. PALETTE inverts the palette entries instead; AUTO does so for an indexed image.
    /// A 1-bit image swaps black and white.
    /// </summary>
    /// <param name="page">The page to invert.</param>
    /// <param name="mode">Whether the palette or the pixels change.</param>
    public static void InvertContrast(ImGearRasterPage page, ImGearContrastModes mode)
    {
      CheckLicense();
      if (!verifier.CanApplyInvertContrast(page, mode))
        Refuse();

      ImGearDIB dib = page.DIB;
      if (dib is BinaryDib)
      {
        if (mode == ImGearContrastModes.PALETTE)
        {
          ImGearRGBQuad[] palette = dib.Palette;
          for (int i = 0; i < palette.Length; i++)
            palette[i] = new ImGearRGBQuad(255 - palette[i].Red, 255 - palette[i].Green, 255 - palette[i].Blue);
        }
        else
          ArgumentGuard.Invert((BinaryDib)dib);
        return;
      }
      page.DIB = ContrastProcessor.ApplyInvertedContrast(dib, mode, 0, GetColorChannelCount(dib) - 1, GetBounds(page), true);
    }

    /// <summary>
    /// Adjusts the contrast of the image of a page linearly: each colour sample becomes
    /// sample * gain + bias, clamped.
    /// </summary>
    /// <param name="page">The page to adjust.</param>
    /// <param name="gain">The factor of each sample.</param>
    /// <param name="bias">The constant added after scaling.</param>
    public static void AdjustContrast(ImGearRasterPage page, double gain, double bias)
    {
      AdjustContrast(page, gain, bias, ImGearContrastModes.AUTO);
    }

    /// <summary>
    /// Adjusts the contrast of the image of a page linearly: each colour sample becomes
    /// sample * gain + bias, clamped; PALETTE changes the palette entries instead.
    /// </summary>
    /// <param name="page">The page to adjust.</param>
    /// <param name="gain">The factor of each sample.</param>
    /// <param name="bias">The constant added after scaling.</param>
    /// <param name="mode">Whether the palette or the pixels change.</param>
    public static void AdjustContrast(ImGearRasterPage page, double gain, double bias, ImGearContrastModes mode)
    {
      CheckLicense();
      if (!verifier.CanApplyAdjustContrast(page, mode))
        Refuse();

      ImGearDIB dib = page.DIB;
      page.DIB = ContrastProcessor.ApplyLinearContrast(dib, mode, gain, bias, 0, GetColorChannelCount(dib) - 1, GetBounds(page), true);
    }

    /// <summary>
    /// Adjusts the contrast of the image of a page by a gamma curve: each colour sample, as a
    /// fraction of its maximum, is raised to the power gamma; PALETTE changes the palette
    /// entries instead.
    /// </summary>
    /// <param name="page">The page to adjust.</param>
    /// <param name="gamma">The exponent of the curve.</param>
    /// <param name="mode">Whether the palette or the pixels change.</param>
    public static void AdjustContrast(ImGearRasterPage page, double gamma, ImGearContrastModes mode)
    {
      CheckLicense();
      if (!verifier.CanApplyAdjustContrast(page, mode))
        Refuse();

      ImGearDIB dib = page.DIB;
      page.DIB = ContrastProcessor.ApplyGammaContrast(dib, mode, gamma, 0, GetColorChannelCount(dib) - 1, GetBounds(page), true);
    }

    /// <summary>
    /// Stretches the samples of the image of a page over the full range of their depth.
    /// </summary>
    /// <param name="page">The page to stretch.</param>
    public static void StretchContrast(ImGearRasterPage page)
    {
      StretchContrast(page, ImGearContrastModes.AUTO);
    }

    /// <summary>
    /// Stretches the samples of the image of a page, or its palette entries, over the full range
    /// of their depth.
    /// </summary>
    /// <param name="page">The page to stretch.</param>
    /// <param name="mode">Whether the palette or the pixels change.</param>
    public static void StretchContrast(ImGearRasterPage page, ImGearContrastModes mode)
    {
      CheckLicense();
      if (!verifier.CanApplyStretchContrast(page, mode))
        Refuse();

      ImGearDIB dib = page.DIB;
      page.DIB = ContrastProcessor.ApplyRangeContrast(dib, mode, 0, GetColorChannelCount(dib) - 1, GetBounds(page), true);
    }

    /// <summary>
    /// Equalizes the histogram of the image of a page.
    /// </summary>
    /// <param name="page">The page to equalize.</param>
    public static void EqualizeContrast(ImGearRasterPage page)
    {
      EqualizeContrast(page, ImGearContrastModes.AUTO);
    }

    /// <summary>
    /// Equalizes the histogram of the image of a page, or of its palette entries, so that the
    /// values are spread evenly; 16 bits a channel at most.
    /// </summary>
    /// <param name="page">The page to equalize.</param>
    /// <param name="mode">Whether the palette or the pixels change.</param>
    public static void EqualizeContrast(ImGearRasterPage page, ImGearContrastModes mode)
    {
      CheckLicense();
      if (!verifier.CanApplyEqualizeContrast(page, mode))
        Refuse();

      ImGearDIB dib = page.DIB;
      page.DIB = ContrastProcessor.ApplyHistogramEqualization(dib, mode, 0, GetColorChannelCount(dib) - 1, GetBounds(page));
    }

    /// <summary>
    /// Looks every colour sample of the image of a page (inside its region of interest) up in a
    /// table: each sample becomes lookupTable[sample]. Alpha and extra channels stay.
    /// </summary>
    /// <param name="page">The page to transform.</param>
    /// <param name="lookupTable">The table, with an entry for every value of the samples.</param>
    public static void ApplyTransform(ImGearRasterPage page, ImGearLUT lookupTable)
    {
      CheckLicense();
      if (lookupTable == null || !verifier.CanApplyTransformWithLUT(page))
        Refuse();

      ImGearDIB dib = page.DIB;
      page.DIB = ContrastProcessor.ApplyPixelProcessor(dib, new LookupProcessor(lookupTable, GetColorChannelCount(dib)), GetBounds(page));
    }

    /// <summary>
    /// Hands the pixels of <see cref="ApplyTransform"/> through the table.
    /// </summary>
    private sealed class LookupProcessor : IImGearPixelProcessor
    {
      private readonly ImGearLUT table;
      private readonly int channels;

      public LookupProcessor(ImGearLUT table, int channels)
      {
        this.table = table;
        this.channels = channels;
      }

      public void ProcessPixel(ImGearPixel pixel)
      {
        int count = Math.Min(channels, pixel.ChannelCount);
        for (int channel = 0; channel < count; channel++)
          pixel[channel] = table[pixel[channel]];
      }
    }
  }
}
