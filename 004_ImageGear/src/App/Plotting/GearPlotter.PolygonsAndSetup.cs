/*
 * Handlers here each read their numeric parameters through ReadFloatParam, then either update
 * plotter state shared across calls or add a vector entity to the current block. The shared fields
 * carry values from one handler to the next: the pen position, pen-down and ignore flags, plot
 * window m_nXMin..m_nYMax, scaling window m_nXMinScale..m_nYMaxScale, tick lengths, fill settings,
 * font and palette. Drawing handlers get the entity container of m_hCurBlock, create an entity in
 * DrawingHandle, append it, then set its style and geometry. BeginPolygon creates and records
 * m_hCurpolygon, which FillPolygon later styles. A ReadFloatParam result of 2 is handled as a
 * missing parameter, and further values are read only after a result of 0.
 */
using System;
using ImageGear.Vector;
using Dwf;
using App.Strings;
using ToolkitModules;
using FormatCapabilities;

namespace App.Plotting
{
  internal partial class GearPlotter
  {
    /// <summary>
    /// Reads radius, start angle and sweep, plus a fourth value only when the sweep read returns 0.
    /// It then adds a sector arc centered on the pen position, filled with the current fill style
    /// and color.
    /// </summary>
    void DrawFilledWedge(FileHandle reader)
    {
      float radius = 0f;
      float startAngle = 0f;
      float sweepAngle = 0f;
      float chordAngle = 0f;
      IntPtr arc = IntPtr.Zero;
      IntPtr entityCont = IntPtr.Zero;

      //read the wedge parameters
      ReadFloatParam(reader, ref radius);
      ReadFloatParam(reader, ref startAngle);
      if ((int)ReadFloatParam(reader, ref sweepAngle) == 0)
      {
        ReadFloatParam(reader, ref chordAngle);
      }

      // All parameters are consumed before this check, so the reader is positioned past them even
      // when no wedge is drawn.
      if (!m_bPenDown || m_bIgnore)
      {
        return;
      }

      //get the current block we're working on
      NativeVectorMethods.BlockGetEntityCont(m_hCurBlock, ref entityCont);

      //create a new Arc entity
      NativeVectorMethods.DrwngCreateEntity(DrawingHandle, ImGearVectEntities.ARC, LineNames.GetString(1539843559), ref arc);

      //append the new arc to the current block
      NativeVectorMethods.EntContAddEntity(entityCont, arc);

      NativeVectorMethods.EntSetFillTypeIndex(arc, GetFillStyle());

      ImGearVectorColorEx color = CurrentColor();
      NativeVectorMethods.EntSetFillColor(arc, ref color);

      //move the arc to the pen position
      ImGearVectorPoint3D center = new ImGearVectorPoint3D();
      center.m_x = m_fXPos;
      center.m_y = m_fYPos;
      center.m_z = 0.0f;
      NativeVectorMethods.EntMove(arc, center.m_x, center.m_y, center.m_z, 0);

      //set the arc's radius
      NativeVectorMethods.ArcSetRadiusX(arc, radius);
      NativeVectorMethods.ArcSetRadiusY(arc, radius);

      //set the arc's start and end angles
      NativeVectorMethods.ArcSetStartAngle(arc, (float)(startAngle * Math.PI / 180.0));
      NativeVectorMethods.ArcSetEndAngle(arc, (float)((startAngle + sweepAngle) * Math.PI / 180.0));

      //set the arc's closing type to a pie
      NativeVectorMethods.ArcSetCloseType(arc, ImGearVectArcCloseType.SECTOR);
    }

    /// <summary>
    /// With no parameter, ticks reset to 1.0 positive and 0 negative. Otherwise the first value
    /// sets the positive length, and the negative length is read only after a result of 0; if that
    /// read is skipped, m_fTicklenneg keeps its previous value.
    /// </summary>
    void ReadTickLength(FileHandle reader)
    {
      float tickPos = 0f;
      float tickNeg = 0f;
      int result;

      result = (int)ReadFloatParam(reader, ref tickPos);
      if (result == 2)
      {
        m_fTicklen = 1.0f;
        m_fTicklenneg = 0.0f;
      }
      else
      {
        m_fTicklen = tickPos;
        if (result == 0)
        {
          ReadFloatParam(reader, ref tickNeg);
          m_fTicklenneg = tickNeg;
        }
      }
    }

    void ReadFontAngle(FileHandle reader)
    {
      float run = 0.0f;
      float rise = 0.0f;
      ReadFloatParam(reader, ref run);
      ReadFloatParam(reader, ref rise);

      // Atan2 gives the run/rise direction in radians in any quadrant and tolerates a run of 0;
      // for example, run 1 and rise 1 give about 0.785.
      m_CurFont.angle = (float)(Math.Atan2(rise, run));
    }

    /// <summary>
    /// Like ReadFontAngle, but run and rise are weighted by the absolute widths of the scaling
    /// window; run starts at 1 and rise at 0 before the reads.
    /// </summary>
    void SetFontAngleFromScale(FileHandle reader)
    {
      float run;
      float rise;
      float xRange;
      float yRange;

      run = 1.0f;
      rise = 0.0f;
      ReadFloatParam(reader, ref run);
      ReadFloatParam(reader, ref rise);

      xRange = m_nXMaxScale - m_nXMinScale;
      yRange = m_nYMaxScale - m_nYMinScale;
      if (xRange < 0)
      {
        xRange = -xRange;
      }
      if (yRange < 0)
      {
        yRange = -yRange;
      }
      // For example, an x range of 100, a y range of 50 and run = rise = 1 give Atan2(50, 100),
      // about 0.464 rather than 0.785.
      m_CurFont.angle = (float)(Math.Atan2(yRange * rise, xRange * run));
    }

    /// <summary>
    /// The mode is truncated to int: 0 starts a polyline in the current block, 1 closes the current
    /// contour, 2 clears m_nPolygonMode, and other values do nothing. The mode is read before the
    /// m_bIgnore check, so it is consumed in both cases.
    /// </summary>
    void BeginPolygon(FileHandle reader)
    {
      float mode = 0.0f;
      IntPtr polygon = IntPtr.Zero;
      IntPtr entityCont = IntPtr.Zero;
      IntPtr vertexCont = IntPtr.Zero;
      int vertexCount = 0;
      int contourCount;

      ReadFloatParam(reader, ref mode);
      if (m_bIgnore)
      {
        return;
      }

      //get the current block we're working on
      NativeVectorMethods.BlockGetEntityCont(m_hCurBlock, ref entityCont);
      switch ((int)mode)
      {
        case 0:
          //start a new polygon
          NativeVectorMethods.DrwngCreateEntity(DrawingHandle, ImGearVectEntities.POLYLINEEX, LineNames.GetString(1539843552), ref polygon);
          NativeVectorMethods.EntContAddEntity(entityCont, polygon);
          m_hCurpolygon = polygon;

          m_nPolygonMode = 1;

          // The pen position at polygon start is kept for later use by the polygon state.
          m_nPolygonXPos = m_fXPos;
          m_nPolygonYPos = m_fYPos;
          break;

        case 1:
          //close the current subpolygon
          if (m_hCurpolygon != IntPtr.Zero)
          {
            contourCount = 0;
            polygon = m_hCurpolygon;
            NativeVectorMethods.PolylineExGetContourCount(polygon, ref contourCount);
            NativeVectorMethods.PolylineExGetVertexCont(polygon, ref vertexCont);
            NativeVectorMethods.VertexContGetCount(vertexCont, ref vertexCount);
            // A contour is marked only when the polyline already holds vertices, and the current
            // contour count is passed to it; the pen is lifted either way while a polygon exists.
            if (vertexCount != 0)
            {
              NativeVectorMethods.PolylineExSetContour(polygon, contourCount);
            }
            m_bPenDown = false;
          }
          break;

        case 2:
          //leave polygon mode
          m_nPolygonMode = 0;
          break;

        default:
          break;
      }
    }

    /// <summary>
    /// The pattern is stored truncated to int. Patterns 3 and 4 then read spacing and angle, and
    /// pattern 10 reads spacing only, each only after a result of 0. Other patterns read nothing
    /// more, so earlier spacing and angle remain.
    /// </summary>
    void ReadFillPattern(FileHandle reader)
    {
      int result;
      int pattern;
      float value = 0.0f;

      result = (int)ReadFloatParam(reader, ref value);

      m_nFillPattern = (int)value;
      pattern = m_nFillPattern;
      if (pattern == 3 || pattern == 4)
      {
        if (result == 0)
        {
          ReadFloatParam(reader, ref m_fFillSpacing);
          ReadFloatParam(reader, ref m_fFillAngle);
        }
      }
      else
      {
        if (pattern == 10 && result == 0)
        {
          ReadFloatParam(reader, ref m_fFillSpacing);
        }
      }
    }

    /// <summary>
    /// Styles the polygon most recently started by BeginPolygon with the current fill style and
    /// color, then sets m_nFillPattern to 0. With no polygon, the pattern is left untouched.
    /// </summary>
    void FillPolygon(FileHandle reader)
    {
      IntPtr polygon;
      ImGearVectorColorEx color;

      if (m_hCurpolygon == IntPtr.Zero)
      {
        //no polygon to fill
        return;
      }
      polygon = m_hCurpolygon;
      NativeVectorMethods.EntSetFillTypeIndex(polygon, GetFillStyle());

      color = CurrentColor();
      NativeVectorMethods.EntSetFillColor(polygon, ref color);
      m_nFillPattern = 0;
    }

    /// <summary>
    /// Character advance is 1.5 times the font width, and line advance is twice the font height.
    /// For example, width 100 and 2 spaces move X by 300, and height 140 and 1 line move Y by 280.
    /// </summary>
    void AdvanceText(FileHandle reader)
    {
      float spaces = 0.0f;
      float lines = 0.0f;
      float charWidth;

      if ((int)ReadFloatParam(reader, ref spaces) == 2)
      {
        //no parameters: carriage return and line feed
        m_fTextXPos = m_fTextPrevXPos;
        // With no parameters, X returns to the last saved X and Y drops one line spacing below the
        // last saved Y.
        m_fTextYPos = m_fTextPrevYPos - 2.0f * m_CurFont.height;
        m_fTextPrevYPos = m_fTextYPos;
        return;
      }

      charWidth = (float)(1.5 * m_CurFont.width);
      ReadFloatParam(reader, ref lines);

      m_fTextXPos += spaces * charWidth;
      m_fTextPrevXPos = m_fTextXPos;

      m_fTextYPos += 2.0f * lines * m_CurFont.height;
      m_fTextPrevYPos = m_fTextYPos;
    }

    /// <summary>
    /// The 0.35 thickness goes to whichever pen was selected before this call, and pen 1 is
    /// selected afterwards. The font width becomes 140 * 10 / 12, about 116.67. The plot and
    /// scaling windows are set equal, so later ReadScale ratios start at 1.
    /// </summary>
    void ResetPlotter(FileHandle reader)
    {
      m_bPenDown = false;

      m_fXPos = 0;
      m_fYPos = 0;
      m_nWidthType = 0;
      m_fPenThickness[PenIndex] = 0.35f;
      PenIndex = 1;

      m_CurFont.height = 140f;
      m_CurFont.width = (float)(m_CurFont.height * 10.0 / 12.0);
      ApplyCurrentFont();

      m_nXMin = 0;
      m_nYMin = 0;
      m_nXMax = 8128f;
      m_nYMax = 10160f;
      m_nXMinScale = 0.0f;
      m_nYMinScale = 0.0f;
      m_nXMaxScale = 8128f;
      m_nYMaxScale = 10160f;
    }

    void ReadPenSpacing(FileHandle reader)
    {
      // A missing value restores the default spacing of 0.35; otherwise the value just read is
      // kept.
      if ((int)ReadFloatParam(reader, ref m_fPenSpace) == 2)
      {
        m_fPenSpace = 0.35f;
      }
    }

    /// <summary>
    /// Missing parameters are judged from the second read. If only the maximums are missing, the
    /// new minimums are paired with the previous maximums. On every non-ignored path, the scaling
    /// window is then copied from the plot window, so earlier scaling bounds are replaced.
    /// </summary>
    void ReadPlotWindow(FileHandle reader)
    {
      float xMin;
      float yMin;
      float xMax;
      float yMax;
      xMin = 0;
      yMin = 0;
      xMax = 0;
      yMax = 0;

      if (m_bIgnore)
      {
        return;
      }

      ReadFloatParam(reader, ref xMin);
      if ((int)ReadFloatParam(reader, ref yMin) == 2)
      {
        //no parameters, use the default window
        m_nXMin = 0;
        m_nYMin = 0;
        m_nXMax = 8128f;
        m_nYMax = 10160f;
      }
      else
      {
        //save the minimums
        m_nXMin = xMin;
        m_nYMin = yMin;

        //read in the maximums
        ReadFloatParam(reader, ref xMax);
        // If the y maximum is missing, neither maximum changes, even though an x maximum was read.
        if ((int)ReadFloatParam(reader, ref yMax) != 2)
        {
          m_nXMax = xMax;
          m_nYMax = yMax;
        }
      }

      m_nXMinScale = m_nXMin;
      m_nYMinScale = m_nYMin;
      m_nXMaxScale = m_nXMax;
      m_nYMaxScale = m_nYMax;
    }

    /// <summary>
    /// Reads the x pair, then the y pair, then a type; each step happens only if the previous pair
    /// was complete, and a missing pair keeps the prior scaling bounds. The type stays 0 unless
    /// read. Type 2 stops here; otherwise the current block is scaled per axis by plot-window size
    /// over scaling-window size.
    /// </summary>
    void ReadScale(FileHandle reader)
    {
      float xMin = 0;
      float yMin = 0;
      float xMax = 0;
      float yMax = 0;
      float scaleType = 0;
      float xRatio;
      float yRatio;
      float absX;
      float absY;

      if (m_bIgnore)
      {
        return;
      }

      ReadFloatParam(reader, ref xMin);
      if ((int)ReadFloatParam(reader, ref xMax) != 2)
      {
        m_nXMinScale = xMin;
        m_nXMaxScale = xMax;
        ReadFloatParam(reader, ref yMin);
        if ((int)ReadFloatParam(reader, ref yMax) != 2)
        {
          m_nYMinScale = yMin;
          m_nYMaxScale = yMax;
          ReadFloatParam(reader, ref scaleType);
        }
      }

      //point factor scaling leaves the block as it is
      if (IsEqual(scaleType, 2f))
      {
        return;
      }

      // For example, a plot window of 0..8128 and scaling bounds of 0..1000 give an xRatio of
      // 8.128.
      xRatio = (m_nXMax - m_nXMin) / (m_nXMaxScale - m_nXMinScale);
      yRatio = (m_nYMax - m_nYMin) / (m_nYMaxScale - m_nYMinScale);
      if (IsEqual(scaleType, 1f))
      {
        //isotropic scaling
        absX = Math.Abs(xRatio);
        absY = Math.Abs(yRatio);
        // Type 1 brings x to the magnitude of y while keeping the sign of x; for example, xRatio 8
        // and yRatio -4 give 8 * 4 / 8 = 4.
        if (!IsEqual(absX, absY))
        {
          xRatio *= absY / absX;
        }
      }

      // Each axis is scaled in its own call with 1.0 on the other axes, and a ratio equal to 1
      // skips its call.
      if (!IsEqual(xRatio, 1f))
      {
        NativeVectorMethods.EntScale(m_hCurBlock, xRatio, 1.0f, 1.0f, -1);
      }
      if (!IsEqual(yRatio, 1f))
      {
        NativeVectorMethods.EntScale(m_hCurBlock, 1.0f, yRatio, 1.0f, -1);
      }
    }

    /// <summary>
    /// Skipped when the pen is up or input is ignored. Otherwise it adds a horizontal line through
    /// the pen position, reaching m_fTicklenneg times the x scaling range to the left and
    /// m_fTicklen times it to the right, styled with the current line pattern, pen thickness and
    /// color.
    /// </summary>
    void DrawHorizontalTicks(FileHandle reader)
    {
      IntPtr line = IntPtr.Zero;
      IntPtr entityCont = IntPtr.Zero;
      ImGearVectorPoint3D point = new ImGearVectorPoint3D();
      point.m_z = 0.0f;
      ImGearVectorColorEx color;
      float range;

      if (!m_bPenDown || m_bIgnore)
      {
        return;
      }

      //get the current block we're working on
      NativeVectorMethods.BlockGetEntityCont(m_hCurBlock, ref entityCont);

      //create a new line entity
      NativeVectorMethods.DrwngCreateEntity(DrawingHandle, ImGearVectEntities.EASYLINE, LineNames.GetString(1539843552), ref line);

      //append the new line to the current block
      NativeVectorMethods.EntContAddEntity(entityCont, line);

      NativeVectorMethods.EntSetLineTypeIndex(line, GetLinePattern());

      //set it's thickness
      NativeVectorMethods.EntSetLineThickness(line, m_fPenThickness[PenIndex]);

      //set the line's color
      color = CurrentColor();
      NativeVectorMethods.EntSetDrawColor(line, ref color);

      // Taking the absolute range keeps the positive tick length on the right even for a reversed
      // scaling window; for example, bounds of 1000..0 still give a range of 1000.
      range = m_nXMaxScale - m_nXMinScale;
      if (range < 0)
      {
        range = -range;
      }

      point.m_x = m_fXPos - m_fTicklenneg * range;
      point.m_y = m_fYPos;
      NativeVectorMethods.EasyLineSetStartPoint(line, ref point);
      point.m_x = m_fXPos + m_fTicklen * range;
      point.m_y = m_fYPos;
      NativeVectorMethods.EasyLineSetEndPoint(line, ref point);
    }

    /// <summary>
    /// Mirrors DrawHorizontalTicks along y, using the absolute y scaling range, so ticks run down
    /// by m_fTicklenneg and up by m_fTicklen times that range.
    /// </summary>
    void DrawVerticalTicks(FileHandle reader)
    {
      IntPtr line = IntPtr.Zero;
      IntPtr entityCont = IntPtr.Zero;
      ImGearVectorPoint3D point = new ImGearVectorPoint3D();
      point.m_z = 0.0f;
      ImGearVectorColorEx color;
      float range;

      if (!m_bPenDown || m_bIgnore)
      {
        return;
      }

      //get the current block we're working on
      NativeVectorMethods.BlockGetEntityCont(m_hCurBlock, ref entityCont);

      //create a new line entity
      NativeVectorMethods.DrwngCreateEntity(DrawingHandle, ImGearVectEntities.EASYLINE, LineNames.GetString(1539843557), ref line);

      //append the new line to the current block
      NativeVectorMethods.EntContAddEntity(entityCont, line);

      NativeVectorMethods.EntSetLineTypeIndex(line, GetLinePattern());

      //set it's thickness
      NativeVectorMethods.EntSetLineThickness(line, m_fPenThickness[PenIndex]);

      //set the line's color
      color = CurrentColor();
      NativeVectorMethods.EntSetDrawColor(line, ref color);

      range = m_nYMaxScale - m_nYMinScale;
      if (range < 0)
      {
        range = -range;
      }

      point.m_x = m_fXPos;
      point.m_y = m_fYPos - m_fTicklenneg * range;
      NativeVectorMethods.EasyLineSetStartPoint(line, ref point);
      point.m_x = m_fXPos;
      point.m_y = m_fYPos + m_fTicklen * range;
      NativeVectorMethods.EasyLineSetEndPoint(line, ref point);
    }

    /// <summary>
    /// Consumes bytes until a letter, compared after upper-casing, or EscapeChar appears. Text
    /// between double quotes is skipped whole, so letters inside quotes do not end the skip.
    /// </summary>
    void SkipComment(FileHandle reader)
    {
      byte current;

      while (true)
      {
        current = reader.ReadByte();
        current = (byte)(char.ToUpper((char)current));

        //a command letter or an escape ends the field; step back so it is read again
        if ((current >= 'A' && current <= 'Z') || current == EscapeChar)
        {
          reader.Seek(-1L, StreamPosition.CURRENT);
          return;
        }

        //skip quoted text
        if (current == '"')
        {
          do
          {
            current = reader.ReadByte();
          }
          while (current != '"');
        }
      }
    }

    /// <summary>
    /// Discards one value, plus a second only after a result of 0.
    /// </summary>
    void SkipField(FileHandle reader)
    {
      float first = 0f;
      float second = 0f;

      if ((int)ReadFloatParam(reader, ref first) == 0)
      {
        ReadFloatParam(reader, ref second);
      }
    }

    /// <summary>
    /// A missing pen number, or one outside m_Palette, changes nothing. For pens other than 0, red,
    /// green and blue are set in that order, stopping at the first missing value, so later channels
    /// keep their old values.
    /// </summary>
    void SetPaletteEntry(FileHandle reader)
    {
      float pen = 0f;
      float red = 0f;
      float green = 0f;
      float blue = 0f;
      int index;
      byte level;

      if ((int)ReadFloatParam(reader, ref pen) == 2)
      {
        return;
      }

      index = (int)pen;
      if (index < 0 || index >= m_Palette.Length)
      {
        return;
      }

      // Pen 0 reads no color values: any nonzero m_nBkColor gives white (255), and zero gives
      // black.
      if (index == 0)
      {
        //pen 0 takes the background color
        level = (byte)(m_nBkColor != 0 ? 255 : 0);
        m_Palette[index].Red = level;
        m_Palette[index].Green = level;
        m_Palette[index].Blue = level;
        return;
      }

      if ((int)ReadFloatParam(reader, ref red) == 2)
      {
        return;
      }
      m_Palette[index].Red = (byte)red;
      if ((int)ReadFloatParam(reader, ref green) != 2)
      {
        m_Palette[index].Green = (byte)green;
        if ((int)ReadFloatParam(reader, ref blue) != 2)
        {
          m_Palette[index].Blue = (byte)blue;
        }
      }

      //a black pen on a black background is drawn white
      if (m_Palette[index].Red == 0 && m_Palette[index].Green == 0 && m_Palette[index].Blue == 0 && m_nBkColor == 0)
      {
        m_Palette[index].Red = 255;
        m_Palette[index].Green = 255;
        m_Palette[index].Blue = 255;
      }
    }
  }
}
