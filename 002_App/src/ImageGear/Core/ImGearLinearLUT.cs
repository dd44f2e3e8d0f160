using System;
using FormatPlugins;
using ImageDataDescriptors;
using ImageGear.Processing;

namespace ImageGear.Core
{
  /// <summary>
  /// Computes each output as index * Slope + Intercept, rounded and clamped to the output range,
  /// without storing a table. Entries cannot be set; only Slope and Intercept change the mapping.
  /// </summary>
  public class ImGearLinearLUT : ImGearLUT
  {
    private int inputDepth;
    private int outputDepth;
    private bool inputIsSigned;
    private bool outputIsSigned;
    private double slope;
    private double intercept;
    /// <summary>
    /// Output bounds are fixed in the constructor from outputDepth and outputIsSigned, and every
    /// lookup clamps to them.
    /// </summary>
    private long minValue;
    private long maxValue;
    public ImGearLinearLUT(int inputDepth, bool inputIsSigned, int outputDepth, bool outputIsSigned)
    {
      this.inputDepth = inputDepth;
      this.outputDepth = outputDepth;
      this.inputIsSigned = inputIsSigned;
      this.outputIsSigned = outputIsSigned;

      // Slope 1 and intercept 0 map each index to itself, within the output range.
      slope = 1;
      intercept = 0;
      if (outputIsSigned)
      {
        minValue = BitDepthUtil.GetMinValue(outputDepth);
        maxValue = BitDepthUtil.GetMaxValue(outputDepth);
      }
      else
      {
        minValue = BitDepthUtil.GetMinUValue(outputDepth);
        maxValue = BitDepthUtil.GetMaxUValue(outputDepth);
      }
    }

    #region LUT Manipulation

    /// <summary>
    /// Gets and Sets the slope for this LUT
    /// </summary>
    /// <category>LUT Manipulation</category>
    /// <remarks>For information on how the LinearLUT calculates values, see the remarks for the <see cref="Intercept"/> property</remarks>
    public double Slope
    {
      get { return slope; }
      set { slope = value; }
    }

    /// <summary>
    /// Gets and Sets the intercept for this LUT
    /// </summary>
    /// <category>LUT Manipulation</category>
    /// <remarks>For every index into the LUT (which depends on the input depth of the LUT), the value calculated is based off of multiplying
    /// <para />
    /// the index value by the slope and then by adding the intercept to that value and finally rounding that real number to the closest integer.
    /// <para />
    /// For example, assume for an unsigned 8-bit LUT, the slope is 1 and intercept is 0 (when a LUT is created these will be the defaults).
    /// <para />
    /// The index value, 255, into this LUT corresponds to 255*1+0 = 255 (since 255 is in the range of an unsigned 8-bit image, no clipping occurs)
    /// <para />
    /// An example of the linear function of this LinearLUT is y=slopeX+intercept (where slope and intercept are the properties of this LUT).
    /// <para />
    /// Using the example above, the linear function would be y=(1)(255)+(0)
    /// <para />
    /// Now consider setting the slope to -1 and the intercept to 255 for the instance of this LUT. The linear function then becomes y=(-1)(255)+(255).
    /// <para />
    /// The value at index 0 calculates to (-1)(0)+255 = 255. Therefore this LUT is a complement LUT since the index value 255 yields the value 0 (and since the unsigned 8-bit LUT will clip values< 0, the final value will be a 0) in the table.</remarks>
    public double Intercept
    {
      get { return intercept; }
      set { intercept = value; }
    }
    #endregion LUT Manipulation

    #region LUT Creation

    /// <summary>
    /// Gets the current input depth of the LinearLUT
    /// </summary>
    public override int InputDepth
    {
      get { return inputDepth; }
    }

    /// <summary>
    /// Gets the current output depth of the LinearLUT
    /// </summary>
    public override int OutputDepth
    {
      get { return outputDepth; }
    }

    /// <summary>
    /// Gets a value determining whether the input to this LUT is a signed value.
    /// </summary>
    public override bool InputIsSigned
    {
      get { return inputIsSigned; }
    }

    /// <summary>
    /// Gets a value determining whether the output of this LUT is a signed value.
    /// </summary>
    public override bool OutputIsSigned
    {
      get { return outputIsSigned; }
    }

    /// <summary>
    /// Creates an exact copy of this LinearLUT
    /// </summary>
    /// <returns>Exact copy of this LinearLUT</returns>
    public override ImGearLUT Clone()
    {
      ImGearLinearLUT lut = new ImGearLinearLUT(inputDepth, inputIsSigned, outputDepth, outputIsSigned);
      lut.Slope = slope;
      lut.Intercept = intercept;
      return lut;
    }
    #endregion LUT Creation

    #region LUT Indexer

    /// <summary>
    /// Gets and Sets a value at a specified index in this LinearLUT
    /// </summary>
    /// <param name="index">The index to retrieve or set</param>
    /// <remarks>Setting a value is not supported for a LinearLUT and reports an <see cref="ImGearException"/>.
    /// <para />
    /// For every index into the LUT, the value calculated is based off of multiplying the index value by the slope and then by adding the intercept to that value and finally rounding that real number to the closest integer. The result is clipped to the range of the output depth.</remarks>
    /// <category>LUT Manipulation</category>
    public override int this[int index]
    {
      get
      {
        long result;

        // The cast truncates toward zero, so adding 0.5 rounds halves up for non-negative sums
        // (2.5 gives 3, 2.4 gives 2). A negative sum such as -1.7 gives -1.
        result = (long)(index * slope + intercept + 0.5);

        result = ColorLimits.Clamp(minValue, result, maxValue);

        // Only reachable when the output range is wider than int, such as a 32-bit unsigned
        // output. Such values throw here instead of wrapping, while the long indexer returns them
        // unchanged.
        if (result > Int32.MaxValue)
        {
          ImGearException.ThrowError(ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE,
                                      "resulting index out of range for 32 bit integer");
        }
        if (result < Int32.MinValue)
        {
          ImGearException.ThrowError(ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE,
                                      "resulting index out of range for 32 bit integer");
        }

        return (int)result;
      }

      set
      {
        // Entries are derived from Slope and Intercept, so writes always throw.
        ImGearException.ThrowError(ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE,
                                    "LinearLUT not supported in set");
      }
    }

    /// <summary>
    /// Gets and Sets a value at a specified index in this LinearLUT
    /// </summary>
    /// <param name="index">The index to retrieve or set</param>
    /// <remarks>Setting a value is not supported for a LinearLUT and reports an <see cref="ImGearException"/>.
    /// <para />
    /// For every index into the LUT, the value calculated is based off of multiplying the index value by the slope and then by adding the intercept to that value and finally rounding that real number to the closest integer. The result is clipped to the range of the output depth.</remarks>
    /// <category>LUT Manipulation</category>
    public override long this[long index]
    {
      get
      {
        // Same rounding and clamping as the int indexer, without the 32-bit range check.
        long result = (long)(index * slope + intercept + 0.5);

        return ColorLimits.Clamp(minValue, result, maxValue);
      }

      set
      {
        ImGearException.ThrowError(ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE,
                                    "LinearLUT not supported in set");
      }
    }

    #endregion LUT Indexer

    #region LUT Concatenation

    /// <summary>
    /// Concatenates a given LUT to this instance
    /// </summary>
    /// <param name="lookupTable">The LUT to concatenate</param>
    /// <remarks>This function creates a new instance of a LinearLUT which applies this LUT first and then lookupTable. Only concatenation with another LinearLUT is supported.
    /// <para />
    /// When concatenating a LUT onto another LUT, you need to ensure that the input depth of the concatenating LUT matches the output depth of the lookup table.</remarks>
    /// <returns>Returns a newly created instance of a LinearLUT based off the two LinearLUT's concatenated together</returns>
    /// <category>LUT Manipulation</category>
    public override ImGearLUT Concatenate(ImGearLUT lookupTable)
    {
      ImGearLinearLUT result = null;

      if (!(lookupTable is ImGearLinearLUT))
      {
        ImGearException.ThrowError(ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE,
                                    "LinearLUT only supports concatenating with other LinearLUT");
      }
      if (OutputDepth != lookupTable.InputDepth)
      {
        ImGearException.ThrowError(ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE);
      }
      if (OutputIsSigned != lookupTable.InputIsSigned)
      {
        ImGearException.ThrowError(ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE);
      }

      // The result takes this LUT's input depth and signedness, and lookupTable's output depth,
      // signedness and bounds.
      ImGearLinearLUT slut = (ImGearLinearLUT)lookupTable;
      result = new ImGearLinearLUT(inputDepth, inputIsSigned, slut.OutputDepth, slut.OutputIsSigned);

      // Applying y = s1*x + i1 and then s2*y + i2 gives slope s1*s2 and intercept i1*s2 + i2. Two
      // complement LUTs (slope -1, intercept 255) thus combine to slope 1, intercept 0. The first
      // LUT's rounding and clamping are not part of the composed line. Results match applying both
      // in turn only where the first output is integral and within range.
      result.Slope = slope * slut.Slope;
      result.Intercept = intercept * slut.Slope + slut.Intercept;

      return result;
    }
    #endregion LUT Concatenation

    #region Miscellaneous Methods
    /// <summary>
    /// Copies a <see cref="ImGearLUT">LUT</see> instance to this instance of LinearLUT
    /// </summary>
    /// <param name="lookupTable"><see cref="ImGearLUT">LUT</see> to base this LUT off of</param>
    public override void CopyFrom(ImGearLUT lookupTable)
    {
      ImGearLinearLUT lut;
      if (!(lookupTable is ImGearLinearLUT))
      {
        ImGearException.ThrowError(ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE, "");
      }
      lut = (ImGearLinearLUT)lookupTable;
      // Depths must match. Signedness, slope and intercept are then taken from lookupTable, while
      // the output bounds set at construction stay as they are.
      if (inputDepth != lut.InputDepth)
      {
        ImGearException.ThrowError(ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE, "");
      }
      if (outputDepth != lut.OutputDepth)
      {
        ImGearException.ThrowError(ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE, "");
      }

      inputIsSigned = lut.InputIsSigned;
      outputIsSigned = lut.OutputIsSigned;
      slope = lut.Slope;
      intercept = lut.Intercept;
    }

    internal override Array GetRawData()
    {
      // There is no backing array; the values exist only as Slope and Intercept.
      ImGearException.ThrowError(ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE, "ImGearLinearLUT doesn't support ArrayTable in getter");
      return null;
    }

    internal override ImGearChannelStatistics GetChannelStatistics()
    {
      // Min64 and Max64 receive the input indices of the lowest and highest outputs, not the
      // output values.
      long startIndex, endIndex, low, high, lowest, highest;
      bool reverse;
      bool isSigned = InputIsSigned;

      if (isSigned)
      {
        startIndex = BitDepthUtil.GetMinValue(InputDepth);
        endIndex = BitDepthUtil.GetMaxValue(InputDepth);
      }
      else
      {
        startIndex = BitDepthUtil.GetMinUValue(InputDepth);
        endIndex = BitDepthUtil.GetMaxUValue(InputDepth);
      }

      low = startIndex;
      // The scan covers startIndex through endIndex, so high starts at the last
      // scanned index.
      high = endIndex;
      lowest = Int64.MaxValue;
      // Unsigned scans start highest at 0, so an all-zero output leaves high at endIndex.
      highest = isSigned ? Int64.MinValue : 0;
      // Compares the outputs at the first and last scanned index to see whether the line falls. A
      // falling line stops at the output minimum, a rising or flat one at the output maximum.
      reverse = (this[low] > this[high]);

      for (long index = startIndex; index <= endIndex; ++index)
      {
        long value = this[index];
        if (value > highest)
        {
          highest = value;
          high = index;
        }
        if (value < lowest)
        {
          lowest = value;
          low = index;
        }
        // Once the clamp bound is reached, every later index gives the same value, so the scan can
        // stop. With unsigned 8-bit input, a 0..255 output range, slope 2 and intercept 0, index
        // 128 gives 256.5, clamped to 255. The loop ends there with high 128 and low 0.
        if (value == (reverse ? minValue : maxValue))
        {
          break;
        }
      }

      ImGearChannelStatistics stats = new ImGearChannelStatistics();

      stats.Min64 = low;
      stats.Max64 = high;
      return stats;
    }

    #endregion Miscellaneous Methods
  }
}
