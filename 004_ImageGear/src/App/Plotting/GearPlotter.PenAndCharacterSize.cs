/*
 * Handles the plotter's pen width, character size, slant and width-type commands. Each one reads
 * its numeric arguments through ReadFloatParam and writes the result into shared plotter state:
 * the pen thickness table, the current font or the width type. The width type set by ReadWidthType
 * decides how ComputePenThickness reads later widths. A nested decoder turns variable-length byte
 * groups into signed integers.
 */
using ToolkitModules;

namespace App.Plotting
{
  internal partial class GearPlotter
  {
    private void ComputePenThickness(FileHandle stream) {
      float width = 0.0f;
      float penNumber = 0.0f;
      GetParamResult result = this.ReadFloatParam(stream, ref width);
      int pen = this.PenIndex;
      float deviceWidth = this.m_nXMax - this.m_nXMin;
      float deviceHeight = this.m_nYMax - this.m_nYMin;
      float scaleX = deviceWidth / (this.m_nXMaxScale - this.m_nXMinScale);
      float scaleY = deviceHeight / (this.m_nYMaxScale - this.m_nYMinScale);
      // The reciprocal of the length of the device-per-user scale vector. For example, a 1000x1000
      // device with user scale 0..100 on both axes gives scaleX = scaleY = 10 and unit =
      // 1/sqrt(200) ≈ 0.0707.
      float unit = (float) (1.0 / System.Math.Sqrt((double) (scaleX * scaleX + scaleY * scaleY)));

      // With no width argument the current pen is reset to a default: 0.35 when the width type is
      // 0, otherwise a tenth of unit.
      if (result == GetParamResult.GETPARAM_NOT_READ) {
        if (pen < 0 || pen >= this.m_fPenThickness.Length)
          return;
        if (this.m_nWidthType == 0)
          this.m_fPenThickness[pen] = 0.35f;
        else
          this.m_fPenThickness[pen] = (float) (unit * 0.1);
        return;
      }

      // A second argument names the pen explicitly and is rounded by adding 0.5, so 2.6 becomes
      // pen 3. Without it the current PenIndex is used.
      if (result == GetParamResult.GETPARAM_READ_AND_CONTINUE) {
        this.ReadFloatParam(stream, ref penNumber);
        pen = (int) (penNumber + 0.5);
      }

      // An out-of-range pen is ignored and the table stays unchanged.
      if (pen < 0 || pen >= this.m_fPenThickness.Length)
        return;

      // Width type 0 example: width 0.5 with unit 0.0707 gives 0.5 * 0.0707 / 0.025 ≈ 1.41. Type 1
      // just multiplies by unit.
      if (this.m_nWidthType == 0)
        this.m_fPenThickness[pen] = (float) (width * unit / 0.025);
      else
        this.m_fPenThickness[pen] = unit * width;
    }

    private void ReadCharacterSize(FileHandle stream) {
      float Param1 = 0.0f;
      float Param2 = 0.0f;
      // Runs only when a second argument follows the first. With zero or one argument the current
      // font is left as it was.
      if (this.ReadFloatParam(stream, ref Param1) != GetParamResult.GETPARAM_READ_AND_CONTINUE)
        return;
      this.ReadFloatParam(stream, ref Param2);
      // This is user units per device unit, the inverse of the ratio in ComputePenThickness. Both
      // width and height use the Y ratio: Param2 0.2 with scaleY 0.1 gives height 0.2 * 0.1 * 10 /
      // 0.025 = 8.
      float scaleY = (this.m_nYMaxScale - this.m_nYMinScale) / (this.m_nYMax - this.m_nYMin);
      this.m_CurFont.height = (float) (Param2 * scaleY * 10f / 0.025);
      this.m_CurFont.width = (float) (Param1 * scaleY * 10f / 0.025);
    }

    private void ReadCharacterSizePercent(FileHandle stream) {
      float Param1 = 0.0f;
      float Param2 = 0.0f;
      if (this.ReadFloatParam(stream, ref Param1) != GetParamResult.GETPARAM_READ_AND_CONTINUE)
        return;
      this.ReadFloatParam(stream, ref Param2);
      // Sizes are percentages of each axis' user range, so Param2 2 over a 0..100 Y range gives
      // height 2.
      this.m_CurFont.height = Param2 * (this.m_nYMaxScale - this.m_nYMinScale) / 100f;
      this.m_CurFont.width = Param1 * (this.m_nXMaxScale - this.m_nXMinScale) / 100f;
    }

    private void ReadFontSlant(FileHandle stream) {
      float Param = 0.0f;
      // The argument is a tangent and is stored as an angle in radians, so 1 becomes about 0.785.
      if (this.ReadFloatParam(stream, ref Param) == GetParamResult.GETPARAM_NOT_READ)
        this.m_CurFont.slant = 0.0f;
      else
        this.m_CurFont.slant = (float) System.Math.Atan((double) Param);
    }

    private void ReadWidthType(FileHandle stream) {
      float Param = 0.0f;
      // Type 1 is set only when a value of at least 0.5 is read. A missing or smaller value gives
      // type 0.
      if (this.ReadFloatParam(stream, ref Param) != GetParamResult.GETPARAM_NOT_READ && !((double) Param < 0.5))
        this.m_nWidthType = 1;
      else
        this.m_nWidthType = 0;
    }

    /// <summary>
    /// Decodes a number sent as a run of digit bytes below lowLimit, each worth value - 63, and
    /// ended by one byte at or above lowLimit.
    /// </summary>
    private class PlotCommandState {
      private int blockSize;
      private byte lowLimit;
      private byte highLimit;
      private int shift;
      private byte[] buffer = new byte[1024];

      public PlotCommandState() {
        this.SetCodeParameters(8);
      }

      public byte GetHighLimit() {
        return this.highLimit;
      }

      /// <summary>
      /// 8 bits selects base 64 with terminators 191..254. Any other value selects base 32 with
      /// terminators 95..126.
      /// </summary>
      public void SetCodeParameters(int bits) {
        if (bits == 8) {
          this.blockSize = 64;
          this.lowLimit = 191;
          this.highLimit = 254;
          this.shift = 6;
        }
        else {
          this.blockSize = 32;
          this.lowLimit = 95;
          this.highLimit = 126;
          this.shift = 5;
        }
      }

      public int DecodeValue(FileHandle reader, byte value) {
        int count = 0;
        // At most 1023 digit bytes may come before the terminator, otherwise InvalidDataException
        // is thrown.
        while (value < this.lowLimit) {
          if (count >= this.buffer.Length - 1)
            throw new System.IO.InvalidDataException();
          this.buffer[count++] = (byte) (value - 63);
          value = reader.ReadByte();
        }
        this.buffer[count] = (byte) (value - this.lowLimit);

        int result = 0;
        // The first byte is the least significant digit and the terminator the most. In 8-bit
        // mode, bytes 65 then 192 give digits 2 and 1, and the multiplier goes 4096 → 64 → 1, so
        // result = 1*64 + 2 = 66.
        int multiplier = this.blockSize << (this.shift * count);
        for (int i = count; i >= 0; i--) {
          multiplier >>= this.shift;
          result += this.buffer[i] * multiplier;
        }

        // The low bit is the sign: 66 decodes to 33 and 67 to -33.
        if ((result & 1) == 0)
          return result / 2;
        return -(result - 1) / 2;
      }
    }

    public enum HpglInstruction {
      HPGL_INST_AA = 0,
      HPGL_INST_AF = 1,
      HPGL_INST_AR = 2,
      HPGL_INST_AT = 3,
      HPGL_INST_BP = 4,
      HPGL_INST_BR = 5,
      HPGL_INST_BZ = 6,
      HPGL_INST_CA = 7,
      HPGL_INST_CI = 8,
      HPGL_INST_CP = 9,
      HPGL_INST_CS = 10,
      HPGL_INST_DC = 11,
      HPGL_INST_DP = 12,
      HPGL_INST_DF = 13,
      HPGL_INST_DI = 14,
      HPGL_INST_DR = 15,
      HPGL_INST_DT = 16,
      HPGL_INST_EA = 17,
      HPGL_INST_EP = 18,
      HPGL_INST_ER = 19,
      HPGL_INST_EW = 20,
      HPGL_INST_FP = 21,
      HPGL_INST_FT = 22,
      HPGL_INST_IM = 23,
      HPGL_INST_IN = 24,
      HPGL_INST_IP = 25,
      HPGL_INST_IW = 26,
      HPGL_INST_LB = 27,
      HPGL_INST_LT = 28,
      HPGL_INST_OA = 29,
      HPGL_INST_OC = 30,
      HPGL_INST_OD = 31,
      HPGL_INST_OE = 32,
      HPGL_INST_OF = 33,
      HPGL_INST_OH = 34,
      HPGL_INST_OI = 35,
      HPGL_INST_OO = 36,
      HPGL_INST_OP = 37,
      HPGL_INST_OS = 38,
      HPGL_INST_PA = 39,
      HPGL_INST_PC = 40,
      HPGL_INST_PD = 41,
      HPGL_INST_PE = 42,
      HPGL_INST_PM = 43,
      HPGL_INST_PR = 44,
      HPGL_INST_PS = 45,
      HPGL_INST_PT = 46,
      HPGL_INST_PU = 47,
      HPGL_INST_PW = 48,
      HPGL_INST_RA = 49,
      HPGL_INST_RO = 50,
      HPGL_INST_RR = 51,
      HPGL_INST_SA = 52,
      HPGL_INST_SC = 53,
      HPGL_INST_SD = 54,
      HPGL_INST_SI = 55,
      HPGL_INST_SL = 56,
      HPGL_INST_SM = 57,
      HPGL_INST_SP = 58,
      HPGL_INST_SR = 59,
      HPGL_INST_SS = 60,
      HPGL_INST_TL = 61,
      HPGL_INST_UC = 62,
      HPGL_INST_UL = 63,
      HPGL_INST_VS = 64,
      HPGL_INST_WG = 65,
      HPGL_INST_WU = 66,
      HPGL_INST_XT = 67,
      HPGL_INST_YT = 68,
      HPGL_INST_ESC = 69,
      HPGL_INST_PG = 70,
      HPGL_INSTR_CO = 71,
      HPGL_INST_LAST = 72,
    }

    /// <summary>
    /// The callers above branch on these outcomes: a value read with more to follow, a value read
    /// as the last one, or nothing read.
    /// </summary>
    private enum GetParamResult {
      GETPARAM_READ_AND_CONTINUE = 0,
      GETPARAM_READ_AND_FINISH = 1,
      GETPARAM_NOT_READ = 2,
    }
  }
}
