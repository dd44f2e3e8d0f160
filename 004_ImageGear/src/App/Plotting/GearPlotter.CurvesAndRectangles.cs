/*
 * Reads numeric parameters from a reader through ReadFloatParam and either updates line-style
 * state or builds vector entities in the current drawing: NURBS and Bezier curves, outlined and
 * filled rectangles, sector arcs and rotated blocks. Every drawing method follows the same
 * sequence: get the entity container of m_hCurBlock, create the entity, add it to that container,
 * style it, then add vertices starting at the current position m_fXPos/m_fYPos. Entities are
 * created only while m_bPenDown is set and m_bIgnore is clear. BeginRotatedBlock changes
 * m_hCurBlock, so it decides which block receives every entity created after it.
 */
using System;
using ImageGear.Vector;
using Dwf;
using App.Strings;

namespace App.Plotting
{
    partial class GearPlotter
    {
        #region Private functions
        /// <summary>
        /// Sets the active line style from the next parameter and can also set the dash pattern
        /// length. It keeps one level of history in m_nPrevLineStyle/m_fPrevLinePatternLen so that
        /// a later style of 99 can restore the style that was active before.
        /// </summary>
        void SetLineStyle(ToolkitModules.FileHandle reader)
        {
            float nXSize, nDashLen, xTemp, yTemp;

            float fDialog = 0.0f;
            // The read status chooses the branch: 2 sets style 100 and leaves the history pair
            // untouched, 0 means a dash length may follow, and any other status sets only the
            // style.
            int i = (int)ReadFloatParam(reader, ref fDialog);
            if (i == 2)
            {
                m_nLineStyle = 100;
                return;
            }

            int tmpStyle = (int)fDialog;
            // Style 99 swaps back the saved style and pattern length without saving the current
            // ones. A second 99 in a row therefore restores the same saved pair again; it does not
            // toggle back.
            if (tmpStyle == 99)
            {
                m_nLineStyle = m_nPrevLineStyle;
                m_fLinePatternLen = m_fPrevLinePatternLen;
                return;
            }

            // The outgoing style and length are saved before being overwritten. This is the pair
            // that a later 99 restores.
            m_nPrevLineStyle = m_nLineStyle;
            m_fPrevLinePatternLen = m_fLinePatternLen;
            m_nLineStyle = tmpStyle;

            // Only a status of 0 reads a dash length. With any other status m_fLinePatternLen
            // keeps its old value even though the style has changed.
            if (i == 0)
            {
                // The dash length is relative to the diagonal of the scale range. For example, X
                // and Y ranges of 1000 each give a diagonal of about 1414.2, and the default 0.04
                // gives a pattern length of about 56.57.
                xTemp = m_nXMaxScale - m_nXMinScale;
                yTemp = m_nYMaxScale - m_nYMinScale;
                nXSize = (float)Math.Sqrt(xTemp * xTemp + yTemp * yTemp);
                // Default used when the read leaves nDashLen unchanged.
                nDashLen = 0.04f;
                ReadFloatParam(reader, ref nDashLen);
                m_fLinePatternLen = nDashLen * nXSize;
            }
        }

        /// <summary>
        /// Consumes a pen-pattern parameter list from the reader without changing any plotter
        /// state. It reads up to 20 values into a local buffer and then drains any remaining values
        /// so the reader is positioned after the command.
        /// </summary>
        void ReadPenPattern(ToolkitModules.FileHandle reader)
        {
            int nPatternType;
            float fDialog = 0.0f;

            float[] fCustomPattern = new float[20];

            int i = (int)ReadFloatParam(reader, ref fDialog);
            // A first read with status 1 or 2 ends the command with nothing more consumed.
            if (i == 2 || i == 1)
                return;

            for (nPatternType = 0; nPatternType < 20; nPatternType += 1)
            {
                // Each value goes into the next buffer slot. Status 2 returns at once; status 1
                // stops the loop after counting the slot just read.
                i = (int)ReadFloatParam(reader, ref fCustomPattern[nPatternType]);
                if (i == 2)
                    return;

                if (i == 1)
                {
                    // Counts the final slot. If the twentieth read (index 19) ends with status 1,
                    // the count becomes 20, so the draining loop below still runs.
                    nPatternType += 1;
                    break;
                }
            }

            // Fewer than 20 slots used means the list has ended and there is nothing left to
            // drain.
            if (nPatternType < 20)
                return;

            // Reads and discards values for as long as the status is 0.
            while (ReadFloatParam(reader, ref fDialog) == 0)
            {
                ;
            }
        }

        /// <summary>
        /// Builds a NURBS curve whose first vertex is the current position. It then appends one
        /// vertex per pair of relative offsets until a read returns a nonzero status. The pen
        /// position advances through MoveTo even when no entity is being built.
        /// </summary>
        void DrawSplineCurve(ToolkitModules.FileHandle reader)
        {
            IntPtr hBlocks = IntPtr.Zero, hRect = IntPtr.Zero, hVertexes = IntPtr.Zero;
            ImGearVectorColorEx pen;
            ImGearVectorVertex vertexes;

            // One vertex struct is reused for every point. z and flags are set once here, and only
            // x/y change per vertex.
            vertexes = new ImGearVectorVertex();
            vertexes.m_point.m_z = 0.0f;
            vertexes.m_flags = 0;

            float fDialog = 0.0f, fDialog2 = 0.0f;
            int nDialog = 0, i;

            if (m_bPenDown)
            {
                if (!m_bIgnore)
                {
                    // The new curve goes into the entity container of the current block, which
                    // BeginRotatedBlock may have redirected to a rotated block.
                    NativeVectorMethods.BlockGetEntityCont(m_hCurBlock, ref hBlocks);
                    NativeVectorMethods.DrwngCreateEntity(DrawingHandle, ImGearVectEntities.NURBS_CURVE, LineNames.GetString(1539843552), ref hRect);
                    NativeVectorMethods.EntContAddEntity(hBlocks, hRect);
                    // Line type, thickness for the pen at PenIndex, and current color are applied
                    // before any vertices are added.
                    NativeVectorMethods.EntSetLineTypeIndex(hRect, GetLinePattern());
                    NativeVectorMethods.EntSetLineThickness(hRect, m_fPenThickness[PenIndex]);
                    pen = CurrentColor();
                    NativeVectorMethods.EntSetDrawColor(hRect, ref pen);
                    NativeVectorMethods.NurbsCurveGetVertexCont(hRect, ref hVertexes);
                    // VertexContCreateVertexEx1 returns the new vertex index in nDialog, and
                    // VertexContSetVertexValue writes the point at that index.
                    NativeVectorMethods.VertexContCreateVertexEx1(hVertexes, ref nDialog);
                    vertexes.m_point.m_x = m_fXPos;
                    vertexes.m_point.m_y = m_fYPos;
                    NativeVectorMethods.VertexContSetVertexValue(hVertexes, nDialog, ref vertexes);
                }
            }
            // The vertex container is fetched again here, outside the pen check.
            NativeVectorMethods.NurbsCurveGetVertexCont(hRect, ref hVertexes);
            while (true)
            {
                i = (int)ReadFloatParam(reader, ref fDialog);
                if (i == 0)
                {
                    i = (int)ReadFloatParam(reader, ref fDialog2);
                    // Offsets are relative. For example, at (10,20) an input of 5,-2 moves to
                    // (15,18). The vertex then takes m_fXPos/m_fYPos as MoveTo leaves them.
                    MoveTo(m_fXPos + fDialog, m_fYPos + fDialog2);
                    if (m_bPenDown && !m_bIgnore)
                    {
                        NativeVectorMethods.VertexContCreateVertexEx1(hVertexes, ref nDialog);
                        vertexes.m_point.m_x = m_fXPos;
                        vertexes.m_point.m_y = m_fYPos;
                        NativeVectorMethods.VertexContSetVertexValue(hVertexes, nDialog, ref vertexes);
                    }
                }
                // The loop ends on a nonzero status from either read. When the first read of a
                // pair is 0 but the second is not, the move and its vertex are still made before
                // the loop exits.
                if (i != 0)
                    break;
            }
        }

        /// <summary>
        /// Builds a Bezier curve from the current position followed by absolute points read in
        /// pairs. When reading ends, it sets the curve degree from the number of points collected.
        /// </summary>
        void DrawBezierCurve(ToolkitModules.FileHandle reader)
        {
            IntPtr hBlocks = IntPtr.Zero, hRect = IntPtr.Zero;
            ImGearVectorColorEx pen;
            ImGearVectorPoint3D vertexes;

            vertexes = new ImGearVectorPoint3D();
            vertexes.m_z = 0.0f;

            float fDialog = 0.0f, fDialog2 = 0.0f;
            // j receives the point count after the loop.
            int nDialog = 0, j = 0;
            if (m_bPenDown)
            {
                if (!m_bIgnore)
                {
                    NativeVectorMethods.BlockGetEntityCont(m_hCurBlock, ref hBlocks);
                    NativeVectorMethods.DrwngCreateEntity(DrawingHandle, ImGearVectEntities.BEZIER_CURVE, LineNames.GetString(1539843559), ref hRect);
                    NativeVectorMethods.EntContAddEntity(hBlocks, hRect);
                    NativeVectorMethods.EntSetLineTypeIndex(hRect, GetLinePattern());
                    NativeVectorMethods.EntSetLineThickness(hRect, m_fPenThickness[PenIndex]);
                    pen = CurrentColor();
                    NativeVectorMethods.EntSetDrawColor(hRect, ref pen);
                    vertexes.m_x = m_fXPos;
                    vertexes.m_y = m_fYPos;
                    NativeVectorMethods.BezierCurveAddPoint(hRect, ref vertexes);
                }
            }
            while (true)
            {
                nDialog = (int)ReadFloatParam(reader, ref fDialog);
                if (nDialog == 0)
                {
                    nDialog = (int)ReadFloatParam(reader, ref fDialog2);
                    // Unlike the spline, these coordinates are absolute. MoveTo is called with the
                    // values as read.
                    MoveTo(fDialog, fDialog2);
                    if (m_bPenDown && !m_bIgnore)
                    {
                        vertexes.m_x = m_fXPos;
                        vertexes.m_y = m_fYPos;
                        // Each point added is the position after MoveTo, so points and pen
                        // position stay in step.
                        NativeVectorMethods.BezierCurveAddPoint(hRect, ref vertexes);
                    }
                }
                if (nDialog != 0)
                    break;
            }

            // The degree is the point count minus one. For example, a start point plus three read
            // pairs gives 4 points and degree 3, so a single segment passes through all control
            // points. Rendering uses 20 steps.
            NativeVectorMethods.BezierCurveGetPointCount(hRect, ref j);
            NativeVectorMethods.BezierCurveSetDegree(hRect, j - 1);
            NativeVectorMethods.BezierCurveSetStepCount(hRect, 20);
        }

        /// <summary>
        /// Outlines a rectangle as a closed polyline, with one corner at the current position and
        /// the opposite corner at the absolute point read from the reader. The current position is
        /// not changed.
        /// </summary>
        void DrawPolylineBoxAbsolute(ToolkitModules.FileHandle reader)
        {
            float fDialog = 0.0f, fDialog2 = 0.0f;
            int nDialog = 0;

            IntPtr hBlocks = IntPtr.Zero, hRect = IntPtr.Zero, hVertexes = IntPtr.Zero;
            ImGearVectorColorEx pen;
            ImGearVectorVertex vertexes;

            vertexes = new ImGearVectorVertex();
            vertexes.m_point.m_z = 0.0f;
            vertexes.m_flags = 0;

            // Both corner values are read before the pen check, so the reader moves past them
            // whether or not anything is drawn.
            ReadFloatParam(reader, ref fDialog);
            ReadFloatParam(reader, ref fDialog2);

            if (m_bPenDown)
            {
                if (!m_bIgnore)
                {
                    NativeVectorMethods.BlockGetEntityCont(m_hCurBlock, ref hBlocks);
                    NativeVectorMethods.DrwngCreateEntity(DrawingHandle, ImGearVectEntities.POLYLINE, LineNames.GetString(1539843564), ref hRect);
                    NativeVectorMethods.EntContAddEntity(hBlocks, hRect);
                    NativeVectorMethods.EntSetLineTypeIndex(hRect, GetLinePattern());
                    NativeVectorMethods.EntSetLineThickness(hRect, m_fPenThickness[PenIndex]);
                    pen = CurrentColor();
                    NativeVectorMethods.EntSetDrawColor(hRect, ref pen);
                    // Five vertices trace the rectangle and close it by repeating the start. For
                    // example, from (10,20) with a corner of (40,50): (10,20), (40,20), (40,50),
                    // (10,50), (10,20).
                    NativeVectorMethods.PolylineGetVertexCont(hRect, ref hVertexes);
                    NativeVectorMethods.VertexContCreateVertexEx1(hVertexes, ref nDialog);
                    vertexes.m_point.m_x = m_fXPos;
                    vertexes.m_point.m_y = m_fYPos;
                    NativeVectorMethods.VertexContSetVertexValue(hVertexes, nDialog, ref vertexes);
                    NativeVectorMethods.VertexContCreateVertexEx1(hVertexes, ref nDialog);
                    vertexes.m_point.m_x = fDialog;
                    vertexes.m_point.m_y = m_fYPos;
                    NativeVectorMethods.VertexContSetVertexValue(hVertexes, nDialog, ref vertexes);
                    NativeVectorMethods.VertexContCreateVertexEx1(hVertexes, ref nDialog);
                    vertexes.m_point.m_x = fDialog;
                    vertexes.m_point.m_y = fDialog2;
                    NativeVectorMethods.VertexContSetVertexValue(hVertexes, nDialog, ref vertexes);
                    NativeVectorMethods.VertexContCreateVertexEx1(hVertexes, ref nDialog);
                    vertexes.m_point.m_x = m_fXPos;
                    vertexes.m_point.m_y = fDialog2;
                    NativeVectorMethods.VertexContSetVertexValue(hVertexes, nDialog, ref vertexes);
                    NativeVectorMethods.VertexContCreateVertexEx1(hVertexes, ref nDialog);
                    vertexes.m_point.m_x = m_fXPos;
                    vertexes.m_point.m_y = m_fYPos;
                    NativeVectorMethods.VertexContSetVertexValue(hVertexes, nDialog, ref vertexes);
                }
            }
        }

        /// <summary>
        /// Same closed five-vertex outline as DrawPolylineBoxAbsolute, but the two values read are
        /// the width and height added to the current position.
        /// </summary>
        void DrawPolylineBox(ToolkitModules.FileHandle reader)
        {
            float fDialog, fDialog2;
            fDialog = 0.0f;
            fDialog2 = 0.0f;

            IntPtr hBlocks = IntPtr.Zero, hRect = IntPtr.Zero, hVertexes = IntPtr.Zero;
            ImGearVectorColorEx pen;
            ImGearVectorVertex vertexes;

            pen = new ImGearVectorColorEx();
            vertexes = new ImGearVectorVertex();
            vertexes.m_point.m_z = 0.0f;
            vertexes.m_flags = 0;

            int nDialog = 0;

            // These reads are unconditional, for the same reason as in the absolute form.
            ReadFloatParam(reader, ref fDialog);
            ReadFloatParam(reader, ref fDialog2);

            if (m_bPenDown)
            {
                if (!m_bIgnore)
                {
                    NativeVectorMethods.BlockGetEntityCont(m_hCurBlock, ref hBlocks);
                    NativeVectorMethods.DrwngCreateEntity(DrawingHandle, ImGearVectEntities.POLYLINE, LineNames.GetString(1539843559), ref hRect);
                    NativeVectorMethods.EntContAddEntity(hBlocks, hRect);
                    NativeVectorMethods.EntSetLineTypeIndex(hRect, GetLinePattern());
                    NativeVectorMethods.EntSetLineThickness(hRect, m_fPenThickness[PenIndex]);
                    pen = CurrentColor();
                    NativeVectorMethods.EntSetDrawColor(hRect, ref pen);
                    NativeVectorMethods.PolylineGetVertexCont(hRect, ref hVertexes);
                    NativeVectorMethods.VertexContCreateVertexEx1(hVertexes, ref nDialog);
                    vertexes.m_point.m_x = m_fXPos;
                    vertexes.m_point.m_y = m_fYPos;
                    NativeVectorMethods.VertexContSetVertexValue(hVertexes, nDialog, ref vertexes);
                    // Offsets can be negative, which draws the box to the left of or below the
                    // current position. For example, from (10,20) with 5,3 the vertices are
                    // (10,20), (15,20), (15,23), (10,23), (10,20).
                    NativeVectorMethods.VertexContCreateVertexEx1(hVertexes, ref nDialog);
                    vertexes.m_point.m_x = m_fXPos + fDialog;
                    vertexes.m_point.m_y = m_fYPos;
                    NativeVectorMethods.VertexContSetVertexValue(hVertexes, nDialog, ref vertexes);
                    NativeVectorMethods.VertexContCreateVertexEx1(hVertexes, ref nDialog);
                    vertexes.m_point.m_x = m_fXPos + fDialog;
                    vertexes.m_point.m_y = m_fYPos + fDialog2;
                    NativeVectorMethods.VertexContSetVertexValue(hVertexes, nDialog, ref vertexes);
                    NativeVectorMethods.VertexContCreateVertexEx1(hVertexes, ref nDialog);
                    vertexes.m_point.m_x = m_fXPos;
                    vertexes.m_point.m_y = m_fYPos + fDialog2;
                    NativeVectorMethods.VertexContSetVertexValue(hVertexes, nDialog, ref vertexes);
                    NativeVectorMethods.VertexContCreateVertexEx1(hVertexes, ref nDialog);
                    vertexes.m_point.m_x = m_fXPos;
                    vertexes.m_point.m_y = m_fYPos;
                    NativeVectorMethods.VertexContSetVertexValue(hVertexes, nDialog, ref vertexes);
                }
            }
        }

        /// <summary>
        /// Draws a filled rectangle whose size is relative to the current position. It styles the
        /// entity with the fill type from GetFillStyle and the current color as the fill color, not
        /// with line settings.
        /// </summary>
        void DrawFilledRectangle(ToolkitModules.FileHandle reader)
        {
            float fDialog = 0.0f, fDialog2 = 0.0f;
            // The width and height are consumed before the pen check, so the reader stays aligned
            // even when nothing is created.
            ReadFloatParam(reader, ref fDialog);
            ReadFloatParam(reader, ref fDialog2);
            IntPtr hBlocks = IntPtr.Zero, hRect = IntPtr.Zero, hVertexes = IntPtr.Zero;
            ImGearVectorVertex vertexes;

            vertexes = new ImGearVectorVertex();
            vertexes.m_point.m_z = 0.0f;
            vertexes.m_flags = 0;

            int nDialog = 0;
            ImGearVectorColorEx pen;

            if (m_bPenDown)
            {
                if (!m_bIgnore)
                {
                    NativeVectorMethods.BlockGetEntityCont(m_hCurBlock, ref hBlocks);
                    NativeVectorMethods.DrwngCreateEntity(DrawingHandle, ImGearVectEntities.POLYLINE, LineNames.GetString(1539843567), ref hRect);
                    NativeVectorMethods.EntContAddEntity(hBlocks, hRect);
                    // Fill type and fill color take the place of the line type, thickness and draw
                    // color that the outline methods set.
                    NativeVectorMethods.EntSetFillTypeIndex(hRect, GetFillStyle());
                    pen = CurrentColor();
                    NativeVectorMethods.EntSetFillColor(hRect, ref pen);
                    NativeVectorMethods.PolylineGetVertexCont(hRect, ref hVertexes);
                    // The vertex sequence is the same as in DrawPolylineBox: start corner, +width,
                    // +width/+height, +height, then back to start.
                    NativeVectorMethods.VertexContCreateVertexEx1(hVertexes, ref nDialog);
                    vertexes.m_point.m_x = m_fXPos;
                    vertexes.m_point.m_y = m_fYPos;
                    NativeVectorMethods.VertexContSetVertexValue(hVertexes, nDialog, ref vertexes);
                    NativeVectorMethods.VertexContCreateVertexEx1(hVertexes, ref nDialog);
                    vertexes.m_point.m_x = m_fXPos + fDialog;
                    vertexes.m_point.m_y = m_fYPos;
                    NativeVectorMethods.VertexContSetVertexValue(hVertexes, nDialog, ref vertexes);
                    NativeVectorMethods.VertexContCreateVertexEx1(hVertexes, ref nDialog);
                    vertexes.m_point.m_x = m_fXPos + fDialog;
                    vertexes.m_point.m_y = m_fYPos + fDialog2;
                    NativeVectorMethods.VertexContSetVertexValue(hVertexes, nDialog, ref vertexes);
                    NativeVectorMethods.VertexContCreateVertexEx1(hVertexes, ref nDialog);
                    vertexes.m_point.m_x = m_fXPos;
                    vertexes.m_point.m_y = m_fYPos + fDialog2;
                    NativeVectorMethods.VertexContSetVertexValue(hVertexes, nDialog, ref vertexes);
                    NativeVectorMethods.VertexContCreateVertexEx1(hVertexes, ref nDialog);
                    vertexes.m_point.m_x = m_fXPos;
                    vertexes.m_point.m_y = m_fYPos;
                    NativeVectorMethods.VertexContSetVertexValue(hVertexes, nDialog, ref vertexes);
                    // m_nFillPattern is reset only after a rectangle is actually created. When the
                    // pen is up or m_bIgnore is set, it keeps its value.
                    m_nFillPattern = 0;
                }
            }
        }

        /// <summary>
        /// Filled counterpart of DrawPolylineBoxAbsolute. The corner opposite the current position
        /// is the absolute point read from the reader.
        /// </summary>
        void DrawFilledRectangleAbsolute(ToolkitModules.FileHandle reader)
        {
            float fDialog = 0.0f, fDialog2 = 0.0f;
            IntPtr hBlocks = IntPtr.Zero, hRect = IntPtr.Zero, hVertexes = IntPtr.Zero;
            ImGearVectorVertex vertexes;

            vertexes = new ImGearVectorVertex();
            vertexes.m_point.m_z = 0.0f;
            vertexes.m_flags = 0;

            int nDialog = 0;

            ReadFloatParam(reader, ref fDialog);
            ReadFloatParam(reader, ref fDialog2);

            ImGearVectorColorEx pen;

            if (m_bPenDown)
            {
                if (!m_bIgnore)
                {
                    NativeVectorMethods.BlockGetEntityCont(m_hCurBlock, ref hBlocks);
                    NativeVectorMethods.DrwngCreateEntity(DrawingHandle, ImGearVectEntities.POLYLINE, LineNames.GetString(1539843563), ref hRect);
                    NativeVectorMethods.EntContAddEntity(hBlocks, hRect);
                    // Styled with fill type and fill color, like DrawFilledRectangle.
                    NativeVectorMethods.EntSetFillTypeIndex(hRect, GetFillStyle());
                    pen = CurrentColor();
                    NativeVectorMethods.EntSetFillColor(hRect, ref pen);
                    NativeVectorMethods.PolylineGetVertexCont(hRect, ref hVertexes);
                    NativeVectorMethods.VertexContCreateVertexEx1(hVertexes, ref nDialog);
                    vertexes.m_point.m_x = m_fXPos;
                    vertexes.m_point.m_y = m_fYPos;
                    NativeVectorMethods.VertexContSetVertexValue(hVertexes, nDialog, ref vertexes);
                    NativeVectorMethods.VertexContCreateVertexEx1(hVertexes, ref nDialog);
                    // For example, from (10,20) with a corner of (40,50) the vertices are (10,20),
                    // (40,20), (40,50), (10,50), (10,20).
                    vertexes.m_point.m_x = fDialog;
                    vertexes.m_point.m_y = m_fYPos;
                    NativeVectorMethods.VertexContSetVertexValue(hVertexes, nDialog, ref vertexes);
                    NativeVectorMethods.VertexContCreateVertexEx1(hVertexes, ref nDialog);
                    vertexes.m_point.m_x = fDialog;
                    vertexes.m_point.m_y = fDialog2;
                    NativeVectorMethods.VertexContSetVertexValue(hVertexes, nDialog, ref vertexes);
                    NativeVectorMethods.VertexContCreateVertexEx1(hVertexes, ref nDialog);
                    vertexes.m_point.m_x = m_fXPos;
                    vertexes.m_point.m_y = fDialog2;
                    NativeVectorMethods.VertexContSetVertexValue(hVertexes, nDialog, ref vertexes);
                    NativeVectorMethods.VertexContCreateVertexEx1(hVertexes, ref nDialog);
                    vertexes.m_point.m_x = m_fXPos;
                    vertexes.m_point.m_y = m_fYPos;
                    NativeVectorMethods.VertexContSetVertexValue(hVertexes, nDialog, ref vertexes);
                    // Same reset as in the relative form, applied only when the entity was
                    // created.
                    m_nFillPattern = 0;
                }
            }
        }

        /// <summary>
        /// Applies the current line type, pen thickness and color to the polygon already held in
        /// m_hCurpolygon. It reads nothing from the reader, and it does nothing when no polygon is
        /// held, when the pen is up, or when m_bIgnore is set.
        /// </summary>
        void EdgePolygon(ToolkitModules.FileHandle reader)
        {
            ImGearVectorColorEx pen;

            if (m_bPenDown)
            {
                if (m_hCurpolygon != IntPtr.Zero)
                {
                    if (!m_bIgnore)
                    {
                        IntPtr hVectPolygon = m_hCurpolygon;
                        NativeVectorMethods.EntSetLineTypeIndex(hVectPolygon, GetLinePattern());
                        NativeVectorMethods.EntSetLineThickness(hVectPolygon, m_fPenThickness[PenIndex]);
                        pen = CurrentColor();
                        NativeVectorMethods.EntSetDrawColor(hVectPolygon, ref pen);
                    }
                }
            }
        }

        /// <summary>
        /// Sets which block receives later entities. It always returns to m_hContent first, and
        /// when a nonzero angle in degrees is given it creates a rotated child block and makes that
        /// the current block.
        /// </summary>
        void BeginRotatedBlock(ToolkitModules.FileHandle reader)
        {
            float fDialog = 0.0f;
            // The angle is read before the m_bIgnore check, so it is consumed even when the
            // command is skipped.
            int nDialog = (int)ReadFloatParam(reader, ref fDialog);

            IntPtr hBlocks = IntPtr.Zero, hRect = IntPtr.Zero;

            if (m_bIgnore)
                return;

            // Resetting to m_hContent first means rotated blocks do not nest. Each call starts
            // again from the top-level content, and any earlier rotated block stops receiving
            // entities.
            m_hCurBlock = m_hContent;
            NativeVectorMethods.BlockGetEntityCont(m_hCurBlock, ref hBlocks);

            // Status 2 leaves the top-level content as the current block without rotation.
            if (nDialog == 2)
                return;
            // An angle of exactly 0 also leaves the content as current, so no empty block is
            // created.
            if (fDialog != 0f)
            {
                NativeVectorMethods.DrwngCreateEntity(DrawingHandle, ImGearVectEntities.BLOCK, LineNames.GetString(1539843552), ref hRect);
                NativeVectorMethods.EntContAddEntity(hBlocks, hRect);
                // The new block becomes the target of every drawing method until the next call
                // here.
                m_hCurBlock = hRect;

                // Degrees are converted to radians, and the rotation axis is the z axis (0,0,1).
                // For example, 90 becomes about 1.5708.
                NativeVectorMethods.EntRotate(hRect, (float)(fDialog * Math.PI / 180.0), 0f, 0f, 1f, -1);
            }
        }

        /// <summary>
        /// Draws a pie-slice arc centred on the current position. The parameters are radius, start
        /// angle and sweep angle, all in degrees except the radius, followed by one optional
        /// trailing value.
        /// </summary>
        void DrawWedge(ToolkitModules.FileHandle reader)
        {
            int nDialog;

            float fPenThickness, fPenPosition, fPenDetail, fRadius;
            fPenDetail = 0f;
            fRadius = 0f;
            fPenThickness = 0f;
            fPenPosition = 0f;

            IntPtr hCurPaletteEntry = IntPtr.Zero;
            ImGearVectorColorEx pen;
            ImGearVectorPoint3D center;

            pen = new ImGearVectorColorEx();
            center = new ImGearVectorPoint3D();

            // The reads run in a fixed order: radius, start angle, sweep. They happen before the
            // pen check so the reader stays aligned.
            ReadFloatParam(reader, ref fRadius);
            ReadFloatParam(reader, ref fPenPosition);
            nDialog = (int)ReadFloatParam(reader, ref fPenThickness);
            // The fourth value is consumed only when the sweep read returned status 0.
            if (nDialog == 0)
            {
                ReadFloatParam(reader, ref fPenDetail);
            }

            if (m_bPenDown)
            {
                if (!m_bIgnore)
                {
                    IntPtr hCurPaletteOne = IntPtr.Zero;
                    NativeVectorMethods.BlockGetEntityCont(m_hCurBlock, ref hCurPaletteOne);
                    NativeVectorMethods.DrwngCreateEntity(DrawingHandle, ImGearVectEntities.ARC, LineNames.GetString(1539843564), ref hCurPaletteEntry);
                    {
                        NativeVectorMethods.EntContAddEntity(hCurPaletteOne, hCurPaletteEntry);
                        NativeVectorMethods.EntSetLineTypeIndex(hCurPaletteEntry, GetLinePattern());
                        NativeVectorMethods.EntSetLineThickness(hCurPaletteEntry, m_fPenThickness[PenIndex]);
                        pen = CurrentColor();
                        NativeVectorMethods.EntSetDrawColor(hCurPaletteEntry, ref pen);
                        center.m_x = m_fXPos;
                        center.m_y = m_fYPos;
                        center.m_z = 0.0f;
                        // The arc is moved so that its centre lies on the current pen position.
                        NativeVectorMethods.EntMove(hCurPaletteEntry, center.m_x, center.m_y, center.m_z, 0);
                        // Equal X and Y radii make the arc circular.
                        NativeVectorMethods.ArcSetRadiusX(hCurPaletteEntry, fRadius);
                        NativeVectorMethods.ArcSetRadiusY(hCurPaletteEntry, fRadius);
                    }
                    // End angle = start + sweep, converted to radians. For example, start 30 with
                    // sweep 60 gives 0.5236 to 1.5708. A negative sweep puts the end angle before
                    // the start angle.
                    NativeVectorMethods.ArcSetStartAngle(hCurPaletteEntry, (float)(fPenPosition * Math.PI / 180.0));
                    NativeVectorMethods.ArcSetEndAngle(hCurPaletteEntry, (float)((fPenPosition + fPenThickness) * Math.PI / 180.0));
                    // The sector close type joins both ends of the arc to its centre, so the shape
                    // is closed as a wedge.
                    NativeVectorMethods.ArcSetCloseType(hCurPaletteEntry, ImGearVectArcCloseType.SECTOR);
                }
            }
        }
        #endregion Private functions
    }
}
