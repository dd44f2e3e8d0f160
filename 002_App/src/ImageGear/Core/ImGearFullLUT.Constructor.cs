using System;
using FormatPlugins;

namespace ImageGear.Core
{
  public partial class ImGearFullLUT
  {
    /// <summary>
    /// Entries are stored in the smallest element that holds the output depth: byte up to 8 bits,
    /// short up to 16 and int above. The table has one entry per input value, 1 &lt;&lt;
    /// inputDepth, all 0. Without allocateTable Table stays null for the caller to set.
    /// </summary>
    internal ImGearFullLUT(int inputDepth, bool inputIsSigned, int outputDepth, bool outputIsSigned, bool allocateTable)
    {
      // The entry count 1 << inputDepth must stay a positive int.
      if (inputDepth < 1 || inputDepth > 30)
      {
        ImGearException.ThrowError(ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE);
      }
      if (outputDepth < 1 || outputDepth > 32)
      {
        ImGearException.ThrowError(ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE);
      }

      this.inputDepth = inputDepth;
      this.inputIsSigned = inputIsSigned;
      this.outputDepth = outputDepth;
      this.outputIsSigned = outputIsSigned;
      elementSize = BitDepthUtil.GetStorageDepth(outputDepth);

      if (allocateTable)
      {
        Table = ImGearPixelArray.CreateStorage(1 << inputDepth, outputDepth);
      }
    }
  }
}
