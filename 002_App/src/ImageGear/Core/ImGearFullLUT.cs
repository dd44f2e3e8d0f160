using System;
using FormatPlugins;
using ImageGear.Processing;

namespace ImageGear.Core
{
  public partial class ImGearFullLUT : ImGearLUT
  {
    /// <summary>
    /// Element type must match elementSize: byte[] for 8, short[] for 16, int[] for 32. Every
    /// indexer casts Table by that size.
    /// </summary>
    public Array Table;

    private int inputDepth;
    private int outputDepth;
    private bool inputIsSigned;
    private bool outputIsSigned;
    private int elementSize;
    /// <summary>
    /// Filled on first use by GetTableIndex(int) and reused for every later int lookup.
    /// </summary>
    private uint? inputMaskLen = null;

    public ImGearFullLUT(int inputDepth, bool inputIsSigned, int outputDepth, bool outputIsSigned)
      : this(inputDepth, inputIsSigned, outputDepth, outputIsSigned, true)
    {
    }

    /// <summary>
    /// Each ushort is narrowed to short before storing, so 65535 arrives as -1. The int indexer
    /// then narrows again to the element size. table must hold at least Table.Length entries, and
    /// any extra entries are ignored.
    /// </summary>
    internal ImGearFullLUT(int inputDepth, int outputDepth, ushort[] table)
      : this(inputDepth, false, outputDepth, false, true)
    {
      for (int i = 0; i < Table.Length; i++)
      {
        this[i] = (short)table[i];
      }
    }

    internal override Array GetRawData()
    {
      return Table;
    }

    #region LUT Creation

    /// <summary>
    /// Copies a <see cref="ImGearLUT"/> into this instance
    /// </summary>
    /// <param name="lookupTable"><see cref="ImGearLUT"/> to base this LUT off of</param>
    public override void CopyFrom(ImGearLUT lookupTable)
    {
      // Only the input depth and element size must match. Output depth and signedness are not
      // compared and stay unchanged, and only entries are copied.
      if(!(lookupTable is ImGearFullLUT))
      {
        ImGearException.ThrowError(ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE, "");
      }
      ImGearFullLUT lut = (ImGearFullLUT)lookupTable;
      if (inputDepth != lookupTable.InputDepth)
      {
        ImGearException.ThrowError(ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE, "");
      }
      if (elementSize != lut.elementSize)
      {
        ImGearException.ThrowError(ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE, "");
      }

      // Goes through the indexer, so each entry that actually changes raises a Table property
      // change.
      for (int i = 0; i < Table.Length; i++)
      {
          this[i] = lut[i];
      }
    }

    public override ImGearLUT Clone()
    {
      ImGearFullLUT lut = new ImGearFullLUT(inputDepth, inputIsSigned, outputDepth, outputIsSigned, false);
      if (Table != null)
      {
        // Entries go into a separate array, so later writes to the clone never reach this table.
        lut.Table = (Array)Table.Clone();
      }
      return lut;
    }

    /// <summary>
    /// Gets the input depth of the LUT processing in bits per pixel
    /// </summary>
    /// <category>LUT Processing</category>
    public override int InputDepth
    {
      get { return inputDepth; }
    }

    /// <summary>
    /// Gets the output depth of the LUT processing in bits per pixel
    /// </summary>
    /// <category>LUT Processing</category>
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

    #endregion LUT Creation

    #region LUT Indexer
    /// <summary>
    /// Gets the index into the table for a given input value.
    /// </summary>
    /// <param name="inputValue">Input value to get table index for.</param>
    /// <returns>The position in the table that the input value makes up.</returns>
    /// <remarks>This does not need to properly mod the value as there is undefined behavior (e.g. signed values for an unsigned input depth). Therefore this routine just assumes the value can be bit masked.</remarks>
    public uint GetTableIndex(int inputValue)
    {
      if (!inputMaskLen.HasValue)
      {
        inputMaskLen = BitDepthUtil.GetBitMask(inputDepth);
      }

      // Keeps only the mask bits, so negative and oversized inputs wrap into the table. With a
      // mask of 0xFF, -1 selects index 255 and 256 selects index 0.
      int maskedVal = inputValue & (int)inputMaskLen.Value;

      return (uint)maskedVal;
    }

    /// <summary>
    /// Gets the index into the table for a given input value
    /// </summary>
    /// <param name="inputValue">Input value to get table index for</param>
    /// <returns>The position in the table that the input value makes up</returns>
    public uint GetTableIndex(long inputValue)
    {
      // Unlike the int overload, this applies no mask. Signed negatives count back from the end,
      // so with 256 entries -1 maps to 255 and -128 to 128. Other values are used as they are, and
      // any outside the table make the array access throw.
      if (inputIsSigned)
      {
        if (inputValue < 0)
        {
          return (uint)(Table.Length + inputValue);
        }
        else
        {
          return (uint)(inputValue);
        }
      }
      else
      {
        return (uint)(inputValue);
      }
    }

    /// <summary>
    /// Gets or Sets a value in the LUT for the given index
    /// </summary>
    /// <param name="index">Index to get or set</param>
    /// <category>LUT Manipulation</category>
    public override int this[int index]
    {
      get
      {
        uint tableIndex = GetTableIndex(index);

        // Sizes other than 8, 16 and 32 read as 0 here, and the setter does nothing for them.
        switch (elementSize)
        {
          case 8:
            return ((byte[])Table)[tableIndex];

          case 16:
            // Entries are sign-extended, so a 16-bit value of 65535 comes back as -1. Callers
            // wanting unsigned values must mask with ushort.
            return ((short[])Table)[tableIndex];

          case 32:
            return ((int[])Table)[tableIndex];

          default:
            return 0;
        }
      }
      set
      {
        uint tableIndex = GetTableIndex(index);

        switch (elementSize)
        {
          case 8:
            // Values are narrowed to the element width before comparing and storing, e.g. 300
            // becomes 44 in a byte table. A change event fires only when the stored entry differs.
            if (((byte[])Table)[tableIndex] != (byte)value)
            {
              ((byte[])Table)[tableIndex] = (byte)value;
              OnPropertyChanged("Table");
            }
            break;

          case 16:
            if (((short[])Table)[tableIndex] != (short)value)
            {
              ((short[])Table)[tableIndex] = (short)value;
              OnPropertyChanged("Table");
            }
            break;

          case 32:
            if (((int[])Table)[tableIndex] != (int)value)
            {
              ((int[])Table)[tableIndex] = (int)value;
              OnPropertyChanged("Table");
            }
            break;
        }
      }
    }

    /// <summary>
    /// Gets or Sets a value in the LUT for the given index
    /// </summary>
    /// <param name="index">Index to get or set</param>
    public override long this[long index]
    {
      get
      {
        uint tableIndex = GetTableIndex(index);

        switch (elementSize)
        {
          case 8:
            return (long)((byte[])Table)[tableIndex];

          case 16:
            return (long)((short[])Table)[tableIndex];

          case 32:
            return (long)((int[])Table)[tableIndex];

          default:
            return 0;
        }
      }
      set
      {
        uint tableIndex = GetTableIndex(index);

        switch (elementSize)
        {
          case 8:
            if (((byte[])Table)[tableIndex] != (byte)value)
            {
              ((byte[])Table)[tableIndex] = (byte)value;
              OnPropertyChanged("Table");
            }
            break;

          case 16:
            if (((short[])Table)[tableIndex] != (short)value)
            {
              ((short[])Table)[tableIndex] = (short)value;
              OnPropertyChanged("Table");
            }
            break;

          case 32:
            if (((int[])Table)[tableIndex] != (int)value)
            {
              ((int[])Table)[tableIndex] = (int)value;
              OnPropertyChanged("Table");
            }
            break;
        }
      }
    }
    #endregion LUT Indexer

    #region LUT Concatenation
    /// <summary>
    /// Concatenates a given LUT to the end of this instance
    /// </summary>
    /// <param name="lookupTable">The LUT to concatenate</param>
    /// <returns>The concatenated value as a <see cref="ImGearLUT"/></returns>
    /// <category>LUT Manipulation</category>
    /// <remarks>When concatenating a LUT onto another LUT, you need to ensure that the input depth of the concatenating LUT matches the output depth of the lookup table.</remarks>
    public override ImGearLUT Concatenate(ImGearLUT lookupTable)
    {
      // The other LUT's input must accept this LUT's output, so depth and signedness must both
      // match.
      if (OutputDepth != lookupTable.InputDepth)
      {
        ImGearException.ThrowError(ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE);
      }
      if (OutputIsSigned != lookupTable.InputIsSigned)
      {
        ImGearException.ThrowError(ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE);
      }

      // The result keeps this LUT's input depth and signedness, and takes the other LUT's output
      // depth and signedness, since its entries are the other LUT's outputs.
      ImGearFullLUT result = new ImGearFullLUT(InputDepth, InputIsSigned, lookupTable.OutputDepth, lookupTable.OutputIsSigned);

      // Makes one pass per table slot: an 8-bit input gives 1 << 8 = 256 iterations. InputDepth
      // must stay below 31 for this shift to yield a positive count.
      for (int i = 0, inputCount = 1 << InputDepth; i < inputCount; i++)
      {
        result[i] = lookupTable[this[i]];
      }

      return result;
    }

    #endregion LUT Concatenation

    #region Miscellaneous
    /// <summary>
    /// Reads every entry of the table for the current element size.
    /// </summary>
    internal void ScanZeroEntries()
    {
      switch(elementSize)
      {
        case 8:
          {
            byte[] t = (byte[])Table;
            int indexLeading = 0;
            while (indexLeading < Table.Length)
            {
              byte entry = t[indexLeading];
              indexLeading++;
            }
          }
          break;

        case 16:
          {
            short[] t = (short[])Table;
            int indexLeading = 0;
            while (indexLeading < Table.Length)
            {
              short entry = t[indexLeading];
              indexLeading++;
            }
          }
          break;

        case 32:
          {
            int[] t = (int[])Table;
            int indexLeading = 0;
            while (indexLeading < Table.Length)
            {
              int entry = t[indexLeading];
              indexLeading++;
            }
          }
          break;
      }
    }

    /// <summary>
    /// Min64 and Max64 receive the input indices of the smallest and largest entries, not the entry
    /// values. On ties the first index found is kept.
    /// </summary>
    internal override ImGearChannelStatistics GetChannelStatistics()
    {
      int indexStart, indexEnd, minValue, maxValue, min, max;
      bool isSigned = InputIsSigned;
      uint tableStart;

      if (isSigned)
      {
        // A negative minimum such as -128 survives the round trip through uint back to int.
        tableStart = (uint)BitDepthUtil.GetMinValue(InputDepth);
      }
      else
      {
        tableStart = BitDepthUtil.GetMinUValue(InputDepth);
      }

      indexStart = (int)tableStart;
      indexEnd = indexStart + Table.Length;
      min = indexStart;
      // If no entry beats the starting extremes, as in an all-zero unsigned table, max stays at
      // the last index.
      max = indexEnd - 1;
      minValue = int.MaxValue;
      maxValue = isSigned ? int.MinValue : 0;

      for (int index = indexStart; index < indexEnd; index++)
      {
        // Unsigned entries are read through ushort, so 16-bit values above 32767 compare as large:
        // a stored -1 counts as 65535.
        int value = (isSigned || elementSize != 16) ? this[index] : (ushort)this[index];
        if (value > maxValue)
        {
          maxValue = value;
          max = index;
        }
        if (value < minValue)
        {
          minValue = value;
          min = index;
        }
      }

      ImGearChannelStatistics stats = new ImGearChannelStatistics();
      stats.Min64 = min;
      stats.Max64 = max;
      return stats;
    }

    #endregion
  }
}
