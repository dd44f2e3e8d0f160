/*
 * Reads plotter commands from a byte stream and turns them into vector drawing entities, keeping
 * the plotter's state in fields shared across calls. The pen position lives in m_fXPos/m_fYPos and
 * is updated through MoveTo. m_bPenDown decides whether motion draws. m_bAbsolute, set by
 * PlotAbsolute and ParseMoveDrawCommand, also controls how PenDown and PenUp read their
 * coordinates. When m_bIgnore is set, no entities are created but positions still advance. While
 * polygon mode is active and m_hCurpolygon is set, drawn vertices go into that existing polyline
 * instead of a new one.
 */
using System;
using App.Strings;
using Dwf;
using ImageGear;
using Vector = ImageGear.Vector;

namespace App.Plotting
{
    internal partial class GearPlotter
    {
        /// <summary>
        /// Parses a comma-, space- or semicolon-separated list of alternating key and value
        /// integers up to the semicolon and applies each pair to m_DesFont. For example "1,5,4,12;"
        /// sets nID to 5 and height to 12.
        /// </summary>
        private void ParseFontCommand(ToolkitModules.FileHandle reader)
        {
            char ch = '\0';
            CommandBuffer[0] = '\0';

            // expectKey flips between 1 (the next token is a key) and 0 (the next token is that
            // key's value); kind holds the pending key.
            Int32 length = 0, expectKey = 1, kind = 0;

            String fontName = null;

            // The loop ends only after the token closed by the semicolon has been handled, so the
            // last value is still applied.
            for (; ch != Semicolon;)
            {
                ch = (char)reader.ReadByte();
                CommandBuffer[length++] = ch;
                // Ordinary bytes just accumulate in CommandBuffer; only a separator triggers token
                // processing.
                if (ch != ',' && ch != ' ' && ch != Semicolon)
                    continue;

                // The separator is overwritten with a terminator so the buffer reads as the token
                // alone, and length is reset so the next token is written from the start of the
                // buffer.
                CommandBuffer[length - 1] = '\0';
                length = 0;
                if (expectKey == 1)
                {
                    // A key is only remembered here; nothing changes until its value arrives, so a
                    // key directly before the semicolon is dropped.
                    kind = System.Convert.ToInt32(ToNullTerminatedString(CommandBuffer));
                    expectKey = 0;
                    continue;
                }

                Int32 value = System.Convert.ToInt32(ToNullTerminatedString(CommandBuffer));

                expectKey = 1;
                // Keys with no case here, such as 2, consume their value and have no effect.
                switch (kind)
                {
                    case 0x0001:
                        m_DesFont.nID = value;
                        break;
                    case 0x0003:
                        // Width is stored as 2.54 divided by the value, so a value of 10 gives a
                        // width of 0.254.
                        m_DesFont.width = (float)(2.54 / value);
                        break;
                    case 0x0004:
                        m_DesFont.height = value;
                        break;
                    case 0x0005:
                        m_DesFont.bItalic = value;
                        break;
                    case 0x0006:
                        m_DesFont.bWeight = value;
                        break;
                    case 0x0007:
                        {
                            // Maps a numeric font code to a name from the string table; several
                            // codes resolve to the same entry.
                            if (value == 4099)
                            {
                                fontName = LineNames.GetString(1539843562);
                            }
                            else if (value == 4101)
                            {
                                fontName = LineNames.GetString(1539843574);
                            }
                            else if (value == 4102)
                            {
                                fontName = LineNames.GetString(1539843575);
                            }
                            else if (value == 4113)
                            {
                                fontName = LineNames.GetString(1539843563);
                            }
                            else if (value == 4116)
                            {
                                fontName = LineNames.GetString(1539843561);
                            }
                            else if (value == 4140)
                            {
                                fontName = LineNames.GetString(1539843573);
                            }
                            else if (value == 4148)
                            {
                                fontName = LineNames.GetString(1539843570);
                            }
                            else if (value == 4168)
                            {
                                fontName = LineNames.GetString(1539843561);
                            }
                            else if (value == 4197)
                            {
                                fontName = LineNames.GetString(1539843561);
                            }
                            else if (value == 4297)
                            {
                                fontName = LineNames.GetString(1539843565);
                            }
                            else if (value == 4362)
                            {
                                fontName = LineNames.GetString(1539843562);
                            }
                            else if (value == 16602)
                            {
                                fontName = LineNames.GetString(1539843574);
                            }
                            else if (value == 16686)
                            {
                                fontName = LineNames.GetString(1539843563);
                            }
                            else if (value == 31402)
                            {
                                fontName = LineNames.GetString(1539843574);
                            }
                            // An unmatched code leaves szName as it was. fontName is not reset
                            // between pairs, so a later unmatched code in the same command
                            // reapplies the name found earlier.
                            if (fontName != null)
                            {
                                m_DesFont.szName = fontName.ToCharArray(0, fontName.Length);
                            }
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Draws from the current position through each following coordinate pair and leaves the
        /// pen down. Coordinates are relative when the last plot command switched m_bAbsolute off.
        /// </summary>
        private void PenDown(ToolkitModules.FileHandle reader)
        {
            float   xValue = 0f, 
                    yValue = 0f;
            Int32 status;

            nint
                entity = IntPtr.Zero,
                entityCont = IntPtr.Zero,
                vertexCont = IntPtr.Zero;

            int vertexIndex = 0;

            Vector.ImGearVectorVertex vert = new Vector.ImGearVectorVertex();
            Vector.ImGearVectorColorEx colorEx;
            vert.m_point.m_z = 0f;
            vert.m_flags = 0;

            // Keeps reading pairs while the x read reports 0; a nonzero status from the y read
            // ends the loop only after that point has been handled.
            for (; (status = (int)ReadFloatParam(reader, ref xValue)) == 0;)
            {
                status = (int)ReadFloatParam(reader, ref yValue);
                // In relative mode the pair is an offset; for example, position (10,20) plus (5,5)
                // targets (15,25).
                if (!m_bAbsolute)
                {
                    xValue += m_fXPos;
                    yValue += m_fYPos;
                }
                // With drawing suppressed, only the position update below runs.
                if (!m_bIgnore)
                {
                    NativeVectorMethods.BlockGetEntityCont(m_hCurBlock, ref entityCont);
                    // entity is set on the first drawn point, so this setup and the start vertex
                    // happen only once per call.
                    if (entity == IntPtr.Zero)
                    {
                        // In polygon mode the vertices are appended to the open polygon's vertex
                        // container.
                        if (m_hCurpolygon != IntPtr.Zero && m_nPolygonMode != 0)
                        {
                            entity = m_hCurpolygon;
                            NativeVectorMethods.PolylineExGetVertexCont(entity, ref vertexCont);
                        }
                        else
                        {
                            // A new polyline takes the current line pattern, the thickness of the
                            // selected pen and the current color.
                            NativeVectorMethods.DrwngCreateEntity(DrawingHandle, Vector.ImGearVectEntities.POLYLINE, LineNames.GetString(1539843567), ref entity);
                            NativeVectorMethods.EntContAddEntity(entityCont, entity);
                            NativeVectorMethods.EntSetLineTypeIndex(entity, GetLinePattern());
                            NativeVectorMethods.EntSetLineThickness(entity, m_fPenThickness[PenIndex]);
                            colorEx = CurrentColor();
                            NativeVectorMethods.EntSetDrawColor(entity, ref colorEx);
                            NativeVectorMethods.PolylineGetVertexCont(entity, ref vertexCont);
                        }
                        // The starting vertex at the current position is added only if the pen was
                        // already down or no polygon is open.
                        if (m_bPenDown || m_nPolygonMode == 0)
                        {
                            NativeVectorMethods.VertexContCreateVertexEx1(vertexCont, ref vertexIndex);
                            vert.m_point.m_x = m_fXPos;
                            vert.m_point.m_y = m_fYPos;
                            NativeVectorMethods.VertexContSetVertexValue(vertexCont, vertexIndex, ref vert);
                        }
                    }
                    // Each pair adds one vertex at the target point to the same container.
                    NativeVectorMethods.VertexContCreateVertexEx1(vertexCont, ref vertexIndex);
                    vert.m_point.m_x = xValue;
                    vert.m_point.m_y = yValue;
                    NativeVectorMethods.VertexContSetVertexValue(vertexCont, vertexIndex, ref vert);
                }
                // The position advances even when drawing is suppressed, so later relative moves
                // stay consistent.
                MoveTo(xValue, yValue);
                if (status != 0)
                    break;
            }
            // Set after the loop, so a later PlotAbsolute or ParseMoveDrawCommand draws lines.
            m_bPenDown = true;
        }

        /// <summary>
        /// Lifts the pen and moves through each coordinate pair without creating vertices.
        /// </summary>
        private void PenUp(ToolkitModules.FileHandle reader)
        {
            Int32 status;
            float xValue = 0f, 
                yValue = 0f;

            nint entity = IntPtr.Zero, vertexCont = IntPtr.Zero;

            m_bPenDown = false;
            // In polygon mode the polygon's last vertex, if there is one, is passed to
            // VertexContSetHiddenEx1 with -1 before moving on.
            if (m_hCurpolygon != IntPtr.Zero && m_nPolygonMode != 0)
            {
                entity = m_hCurpolygon;
                NativeVectorMethods.PolylineExGetVertexCont(entity, ref vertexCont);
                int count = 0;
                NativeVectorMethods.VertexContGetCount(vertexCont, ref count);
                if (count > 0)
                    NativeVectorMethods.VertexContSetHiddenEx1(vertexCont, count - 1, -1);
            }
            // Only the last pair read matters for the final position, because each pair just calls
            // MoveTo.
            for (; (status = (int)ReadFloatParam(reader, ref xValue)) == 0;)
            {
                status = (int)ReadFloatParam(reader, ref yValue);
                if (!m_bAbsolute)
                {
                    xValue += m_fXPos;
                    yValue += m_fYPos;
                }
                MoveTo(xValue, yValue);
                if (status != 0)
                    break;
            }
        }

        /// <summary>
        /// Selects the pen from one numeric parameter and resets the pen spacing to 0.35.
        /// </summary>
        private void SetPenNumber(ToolkitModules.FileHandle reader)
        {
            float value = 0.0f;

            ReadFloatParam(reader, ref value);

            // The float is truncated, so 2.7 selects pen 2; PenIndex later indexes m_fPenThickness
            // when polylines are created.
            PenIndex = (int)value;
            m_fPenSpace = 0.35f;
        }

        /// <summary>
        /// Reads a label up to the text terminator or a line break, places it as a text entity at
        /// the text position, and advances that position by the label's width along the font angle.
        /// </summary>
        private void DrawText(ToolkitModules.FileHandle reader)
        {
            Byte ch;
            Byte terminator;
            Byte[] textBytes = null;
            Char[] textChars = null;
            String text = null;
            Single textWidth = 0.0f;
            Int32 count = 0;
            nint entity = IntPtr.Zero, textObj = IntPtr.Zero, entityCont = IntPtr.Zero;

            terminator = m_Term;
            // The first pass only counts the label's bytes; the bytes themselves are fetched after
            // seeking back.
            for (reader.SkipSeparators(); ;)
            {
                ch = reader.ReadByte();

                // The label ends at the terminator, a line feed or a carriage return.
                if (ch == terminator || ch == 0x0A || ch == 0x0D)
                {
                    // reset the read pointer to the begining...
                    reader.Seek(-(count + 1), FormatCapabilities.StreamPosition.CURRENT);
                    // The buffer holds one extra zero byte so the native text calls receive a
                    // terminated string. The read stops before the terminator, which stays in the
                    // stream as the next byte.
                    textBytes = new Byte[count + 1];
                    reader.Read(textBytes, 0, count);
                    textBytes[count] = 0;
                    // Each byte maps directly to the char of the same code, with no encoding
                    // conversion.
                    textChars = new Char[count];

                    count = 0;
                    for (; count < textChars.Length; count++)
                    {
                        textChars[count] = (Char)textBytes[count];
                    }
                    text = new String(textChars);
                    break;
                }
                count++;
            }
            // With drawing suppressed, the width is estimated as the font width times the
            // character count, so the text position still advances.
            if (m_bIgnore)
            {
                textWidth = m_CurFont.width * text.Length;
            }
            else
            {
                NativeVectorMethods.BlockGetEntityCont(m_hCurBlock, ref entityCont);
                NativeVectorMethods.DrwngCreateEntity(DrawingHandle, Vector.ImGearVectEntities.TEXT, LineNames.GetString(1539843567), ref entity);
                NativeVectorMethods.EntContAddEntity(entityCont, entity);
                ImageGear.Vector.ImGearVectorPoint3D imGearVectorPoint3D = default(ImageGear.Vector.ImGearVectorPoint3D);
                imGearVectorPoint3D.m_x = (float)m_fTextXPos;
                imGearVectorPoint3D.m_y = (float)m_fTextYPos;
                imGearVectorPoint3D.m_z = 0f;
                // The new text entity is moved from its origin to the current text position.
                NativeVectorMethods.EntMove(entity, imGearVectorPoint3D.m_x, imGearVectorPoint3D.m_y, imGearVectorPoint3D.m_z, 0);
                NativeVectorMethods.TextGetTextObj(entity, 0, ref textObj);
                // Both font height and width are divided by 1.24 before they are passed to the
                // text object.
                NativeVectorMethods.TextObjSetFontHeight(textObj, (float)((double)m_CurFont.height / 1.24));
                NativeVectorMethods.TextObjSetFontWidth(textObj, (float)((double)m_CurFont.width / 1.24));
                NativeVectorMethods.TextObjSetText(textObj, textBytes);
                // The character-up direction is the negated font angle plus the slant, and the
                // baseline follows the font angle.
                NativeVectorMethods.TextObjSetCharUp(textObj, -m_CurFont.angle + m_CurFont.slant);
                NativeVectorMethods.TextObjSetColor(textObj, CurrentColor());
                NativeVectorMethods.TextObjSetCharBase(textObj, m_CurFont.angle);
                NativeVectorMethods.TextSetBaseline(entity, m_CurFont.angle);
                // The measured width replaces the zero initial value and drives the advance below.
                NativeVectorMethods.TextObjGetTextWidth(textObj, textBytes, ref textWidth);
            }
            // The start of this label is kept as the previous text position before the position
            // moves.
            m_fTextPrevXPos = m_fTextXPos;
            m_fTextPrevYPos = m_fTextYPos;
            // Math.Cos and Math.Sin take radians; with angle 0 and width 10 the text x grows by 10
            // and y stays the same.
            m_fTextXPos += textWidth * (Single)Math.Cos(m_CurFont.angle);
            m_fTextYPos += textWidth * (Single)Math.Sin(m_CurFont.angle);
        }

        /// <summary>
        /// Switches to absolute coordinates and, when the pen is down, draws one polyline through
        /// the given points, moving to each in turn.
        /// </summary>
        private void PlotAbsolute(ToolkitModules.FileHandle reader)
        {
            float   xValue = 0f,
                    yValue = 0f;
            Int32 status;

            nint    entity = IntPtr.Zero,
                    entityCont = IntPtr.Zero,
                    vertexCont = IntPtr.Zero;

            int vertexIndex = 0;

            Vector.ImGearVectorVertex vert = new Vector.ImGearVectorVertex();
            Vector.ImGearVectorColorEx colorEx;
            vert.m_point.m_z = 0f;
            vert.m_flags = 0;
            // m_bAbsolute persists after this call, so later PenDown and PenUp calls also treat
            // their pairs as absolute.
            m_bAbsolute = true;

            for (; (status = (int)ReadFloatParam(reader, ref xValue)) == 0;)
            {
                status = (int)ReadFloatParam(reader, ref yValue);
                // Status 2 on the y read means no usable y value was read, so the method returns
                // without moving.
                if (status == 2)
                    return;
                // With the pen up, or drawing suppressed, the loop only moves the position.
                if (m_bPenDown && !m_bIgnore)
                {
                    NativeVectorMethods.BlockGetEntityCont(m_hCurBlock, ref entityCont);
                    if (entity == IntPtr.Zero)
                    {
                        if (m_hCurpolygon != IntPtr.Zero && m_nPolygonMode != 0)
                        {
                            entity = m_hCurpolygon;
                            NativeVectorMethods.PolylineExGetVertexCont(entity, ref vertexCont);
                        }
                        else
                        {
                            NativeVectorMethods.DrwngCreateEntity(DrawingHandle, Vector.ImGearVectEntities.POLYLINE, LineNames.GetString(1539843567), ref entity);
                            NativeVectorMethods.EntContAddEntity(entityCont, entity);
                            NativeVectorMethods.EntSetLineTypeIndex(entity, GetLinePattern());
                            NativeVectorMethods.EntSetLineThickness(entity, m_fPenThickness[PenIndex]);
                            colorEx = CurrentColor();
                            NativeVectorMethods.EntSetDrawColor(entity, ref colorEx);
                            NativeVectorMethods.PolylineGetVertexCont(entity, ref vertexCont);
                        }
                        // Unlike PenDown, the starting vertex at the current position is always
                        // added for the first drawn point, polygon or not.
                        NativeVectorMethods.VertexContCreateVertexEx1(vertexCont, ref vertexIndex);
                        vert.m_point.m_x = m_fXPos;
                        vert.m_point.m_y = m_fYPos;
                        NativeVectorMethods.VertexContSetVertexValue(vertexCont, vertexIndex, ref vert);
                    }
                    NativeVectorMethods.VertexContCreateVertexEx1(vertexCont, ref vertexIndex);
                    vert.m_point.m_x = (float)xValue;
                    vert.m_point.m_y = (float)yValue;
                    NativeVectorMethods.VertexContSetVertexValue(vertexCont, vertexIndex, ref vert);
                }
                // The position is updated before the status check, so the final pair is still
                // applied.
                MoveTo(xValue, yValue);
                if (status != 0)
                    return;
            }
        }

        /// <summary>
        /// Switches to relative coordinates and, when the pen is down, draws a polyline through
        /// each offset added to the running position.
        /// </summary>
        private void ParseMoveDrawCommand(ToolkitModules.FileHandle reader)
        {
            float   xOffset = 0f, 
                    yOffset = 0f;
            Int32 status;

            nint    entity = IntPtr.Zero,
                    entityCont = IntPtr.Zero,
                    vertexCont = IntPtr.Zero;

            int vertexIndex = 0;

            Vector.ImGearVectorVertex vert = new Vector.ImGearVectorVertex();
            Vector.ImGearVectorColorEx colorEx = new Vector.ImGearVectorColorEx();
            // Clearing m_bAbsolute makes later PenDown and PenUp calls read their pairs as
            // offsets.
            m_bAbsolute = false;
            vert.m_point.m_z = 0f;
            vert.m_flags = 0;

            for (; (status = (int)ReadFloatParam(reader, ref xOffset)) == 0;)
            {
                status = (int)ReadFloatParam(reader, ref yOffset);
                // An incomplete pair stops processing without moving.
                if (status == 2)
                    break;
                if (m_bPenDown && !m_bIgnore)
                {
                    NativeVectorMethods.BlockGetEntityCont(m_hCurBlock, ref entityCont);
                    if (entity == IntPtr.Zero)
                    {
                        if (m_hCurpolygon != IntPtr.Zero && m_nPolygonMode != 0)
                        {
                            entity = m_hCurpolygon;
                            NativeVectorMethods.PolylineExGetVertexCont(entity, ref vertexCont);
                        }
                        else
                        {
                            // Creates the polyline exactly as PlotAbsolute does, except that a
                            // different string-table entry is passed as the entity name.
                            NativeVectorMethods.DrwngCreateEntity(DrawingHandle, Vector.ImGearVectEntities.POLYLINE, 
                                    LineNames.GetString(1539843563),
                                    ref entity);
                            NativeVectorMethods.EntContAddEntity(entityCont, entity);
                            NativeVectorMethods.EntSetLineTypeIndex(entity, GetLinePattern());
                            NativeVectorMethods.EntSetLineThickness(entity, m_fPenThickness[PenIndex]);
                            colorEx = CurrentColor();
                            NativeVectorMethods.EntSetDrawColor(entity, ref colorEx);
                            NativeVectorMethods.PolylineGetVertexCont(entity, ref vertexCont);
                        }
                        NativeVectorMethods.VertexContCreateVertexEx1(vertexCont, ref vertexIndex);
                        vert.m_point.m_x = m_fXPos;
                        vert.m_point.m_y = m_fYPos;
                        NativeVectorMethods.VertexContSetVertexValue(vertexCont, vertexIndex, ref vert);
                    }
                    NativeVectorMethods.VertexContCreateVertexEx1(vertexCont, ref vertexIndex);
                    // The offset is added to the position left by the previous pair; for example,
                    // position (10,20) with offset (5,-3) adds a vertex at (15,17).
                    vert.m_point.m_x = m_fXPos + xOffset;
                    vert.m_point.m_y = m_fYPos + yOffset;
                    NativeVectorMethods.VertexContSetVertexValue(vertexCont, vertexIndex, ref vert);
                }
                // Moving here makes the next offset start from this point, so a sequence of
                // offsets forms a connected path.
                MoveTo(m_fXPos + xOffset, m_fYPos + yOffset);
                if (status != 0)
                    break;
            }
        }

    }
}
