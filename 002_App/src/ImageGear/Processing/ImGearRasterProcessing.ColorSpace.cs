using System;
using App.Flags;
using ImageGear.Core;

namespace ImageGear.Processing
{
  public sealed partial class ImGearRasterProcessing
  {
    /// <summary>
    /// Converts the image of a page into another colour space. The colour channels get the depth
    /// of the source, at most the deepest the target space takes; alpha and extra channels are
    /// kept where the target has them.
    /// </summary>
    /// <param name="page">The page to convert.</param>
    /// <param name="space">The target colour space.</param>
    public static void ConvertColorSpace(ImGearRasterPage page, ImGearColorSpace space)
    {
      CheckLicense();
      if (!verifier.CanApplyConvertColorSpace(page, space))
        Refuse();

      ImGearDIB dib = page.DIB;
      int[] depths = ConverterFactory.Instance.BuildOutputChannels(dib.ColorSpace, dib.ChannelDepths, space);
      if (depths == null)
        Refuse();
      ConvertImage(page, space, depths);
    }

    /// <summary>
    /// Gives the channels of the image of a page new depths in the same colour space, scaling
    /// the samples.
    /// </summary>
    /// <param name="page">The page to change.</param>
    /// <param name="channelDepths">The new depth of each channel.</param>
    public static void ChangeChannelDepths(ImGearRasterPage page, int[] channelDepths)
    {
      CheckLicense();
      if (channelDepths == null || page == null || !verifier.CanApplyConvertColorSpace(page, page.DIB.ColorSpace))
        Refuse();
      if (!ImGearColorSpace.AreChannelsValid(page.DIB.ColorSpace, channelDepths))
        ImGearException.ThrowError(ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE, string.Empty, channelDepths.Length);

      ConvertImage(page, new ImGearColorSpace(page.DIB.ColorSpace.Value), (int[])channelDepths.Clone());
    }

    /// <summary>
    /// Removes the alpha channel or an extra channel from the image of a page; the colour
    /// channels can't be removed.
    /// </summary>
    /// <param name="page">The page to change.</param>
    /// <param name="channel">The index of the channel.</param>
    public static void RemoveChannel(ImGearRasterPage page, int channel)
    {
      CheckLicense();
      if (page == null || !verifier.HasImageData(page))
        Refuse();

      ColorConverterFactory.RemoveChannel(page, channel);
    }

    private static void ConvertImage(ImGearRasterPage page, ImGearColorSpace space, int[] depths)
    {
      ImGearDIB dib = page.DIB;
      ColorConverterFactory.ConverterOptions options = default(ColorConverterFactory.ConverterOptions);
      options.Raw = false;
      ColorConverter converter = ColorConverterFactory.Create(dib.ColorSpace, dib.Palette, dib.ChannelDepths, space, depths, options, default(ColorConverter.ConverterFlags));
      converter.Apply(page);
    }
  }
}
