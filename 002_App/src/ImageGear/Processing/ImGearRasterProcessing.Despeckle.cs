using System;
using BinaryFilters;
using ImageGear.Core;
using ImageScaling;

namespace ImageGear.Processing
{
  public sealed partial class ImGearRasterProcessing
  {
    /// <summary>
    /// Removes specks from a 1-bit image: each pixel takes the colour of the majority of a
    /// width by height window around it.
    /// </summary>
    /// <param name="page">The page to clean.</param>
    /// <param name="width">The width of the window.</param>
    /// <param name="height">The height of the window.</param>
    public static void Despeckle(ImGearRasterPage page, int width, int height)
    {
      CheckLicense();
      if (!verifier.CanApplyDespeckle(page))
        Refuse();

      page.DIB = MajorityFilter.ApplyMajorityFilter((BinaryDib)page.DIB, GetBounds(page), width, height);
    }
  }
}
