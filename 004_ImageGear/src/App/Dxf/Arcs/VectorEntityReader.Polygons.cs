/*
 * Turns shape records read from a stream into ImageGear vector entities on the drawing. The shapes
 * are closed polygons, multi-contour polylines with per-vertex edge codes, open styled polylines,
 * rectangles and circles. Most methods follow one sequence. They create the entity, add it either
 * to the current figure's entity container or to the block's, replace a header of 31 or more with
 * a following 16-bit word, and write the geometry. They then apply the edge style and finish with
 * either a figure region step or a fill. The methods share currentFigure, drawing,
 * currentAttributes and the precision helpers.
 */
namespace App.Dxf.Arcs {
    using ImageGear.Vector;
    using System;
    using Dwf;
    using App.Strings;

    internal partial class VectorEntityReader : ElementHandlerBase {
        /// <summary>
        /// Builds one closed contour from a run of point records. Goes into the current figure
        /// (currentFigure) when one is set, otherwise into the given block. Edge style is always applied, but
        /// fill only for block entities.
        /// </summary>
        private void ParsePolylineRecords(ToolkitModules.FileHandle reader, int header, IntPtr block) {
            // Copies currentFigure once, so the choice of container and the closing region step
            // both test the same value.
            IntPtr figure = currentFigure;
            IntPtr entity = IntPtr.Zero;
            IntPtr entityCont = IntPtr.Zero;
            IntPtr vertexCont = IntPtr.Zero;
            int regionCount = 0;
            int entityCount = 0;
            int consumed = 0;
            int scale = 0;
            int vertexIndex = 0;
            float pointX = 0;
            float pointY = 0;
            float firstX = 0;
            float firstY = 0;

            ImGearVectorVertex vertex = new ImGearVectorVertex();
            vertex.m_point.m_z = 0;
            vertex.m_flags = 0;
            NativeVectorMethods.DrwngCreateEntity(drawing, ImGearVectEntities.POLYLINEEX, App.Plotting.LineNames.GetString(1539843567), ref entity);
            if (figure != IntPtr.Zero) {
                NativeVectorMethods.FigureGetEntityCont(figure, ref entityCont);
                NativeVectorMethods.EntContGetCount(entityCont, ref entityCount);
                // When the figure already holds entities, its region is set to the current region
                // count, and the container is fetched again so the new entity goes into the
                // container the figure reports after that change.
                if (entityCount != 0) {
                    NativeVectorMethods.FigureGetRegionCount(figure, ref regionCount);
                    NativeVectorMethods.FigureSetRegion(figure, regionCount);
                    NativeVectorMethods.FigureGetEntityCont(figure, ref entityCont);
                }
            }
            else {
                NativeVectorMethods.BlockGetEntityCont(block, ref entityCont);
            }
            NativeVectorMethods.EntContAddEntity(entityCont, entity);
            // A header of 31 or more means the real value follows as a 16-bit word. The ushort
            // cast keeps it in 0..65535, so bit 15 (32768) can act as a continuation flag and the
            // low 15 bits (32767) as a byte length.
            if (header >= 31) {
                header = (ushort)ReadInt16Value(reader);
            }

            NativeVectorMethods.PolylineExSetContour(entity, 0);
            NativeVectorMethods.PolylineExGetVertexCont(entity, ref vertexCont);
            scale = GetVdcPrecision();
            // TryReadPoint updates header and consumed by reference as it crosses partitions, and
            // pointIndex only serves to remember the first point for closing the contour.
            for (int pointIndex = 0; TryReadPoint(reader, scale, ref header, ref consumed, ref pointX, ref pointY); ++pointIndex) {
                vertex.m_point.m_x = pointX;
                vertex.m_point.m_y = pointY;
                NativeVectorMethods.VertexContCreateVertexEx1(vertexCont, ref vertexIndex);
                NativeVectorMethods.VertexContSetVertexValue(vertexCont, vertexIndex, ref vertex);
                if (pointIndex == 0) {
                    firstX = pointX;
                    firstY = pointY;
                }
            }
            // Appends a copy of the first point, so the contour ends where it began; for points
            // (1,1),(4,1),(4,3) the stored vertices are those three plus (1,1).
            vertex.m_point.m_x = firstX;
            vertex.m_point.m_y = firstY;
            NativeVectorMethods.VertexContCreateVertexEx1(vertexCont, ref vertexIndex);
            NativeVectorMethods.VertexContSetVertexValue(vertexCont, vertexIndex, ref vertex);

            ApplyEdgeStyle(entity);
            // Inside a figure, the region index is set again after the shape is added; the fill is
            // then left to the figure rather than set on this entity.
            if (figure != IntPtr.Zero) {
                NativeVectorMethods.FigureGetRegionCount(figure, ref regionCount);
                NativeVectorMethods.FigureSetRegion(figure, regionCount);
            }
            else {
                ApplyFillStyle(entity);
            }
        }

        /// <summary>
        /// Reads a polygon set in which each point is followed by a 16-bit edge code. Codes 0 and 2
        /// mark the vertex edge as hidden, and codes 2 and 3 close the current contour by repeating
        /// its vertex 0, then open a new contour for the points that follow.
        /// </summary>
        private void ParsePolylineExRecords(ToolkitModules.FileHandle reader, int header, IntPtr block) {
            IntPtr figure = IntPtr.Zero;
            IntPtr entity = IntPtr.Zero;
            IntPtr entityCont = IntPtr.Zero;
            IntPtr vertexCont = IntPtr.Zero;
            int regionCount = 0;
            int contourCount = 0;
            int vertexCount = 0;
            int entityCount = 0;
            ushort edgeCode = 0;
            int consumed = 0;
            int scale = 0;
            float pointX = 0;
            float pointY = 0;
            int vertexIndex = 0;
            int remaining = 0;

            figure = currentFigure;
            ImGearVectorVertex vertex = new ImGearVectorVertex();
            vertex.m_flags = 0;
            vertex.m_point.m_z = 0;
            NativeVectorMethods.DrwngCreateEntity(drawing, ImGearVectEntities.POLYLINEEX, App.Plotting.LineNames.GetString(1539843552), ref entity);
            if (figure != IntPtr.Zero) {
                NativeVectorMethods.FigureGetEntityCont(figure, ref entityCont);
                NativeVectorMethods.EntContGetCount(entityCont, ref entityCount);
                if (entityCount != 0) {
                    NativeVectorMethods.FigureGetRegionCount(figure, ref regionCount);
                    NativeVectorMethods.FigureSetRegion(figure, regionCount);
                    NativeVectorMethods.FigureGetEntityCont(figure, ref entityCont);
                }
            }
            else {
                NativeVectorMethods.BlockGetEntityCont(block, ref entityCont);
            }

            NativeVectorMethods.EntContAddEntity(entityCont, entity);
            // Contour 0 is selected before the vertex container is fetched, so the first points go
            // into the first contour.
            NativeVectorMethods.PolylineExSetContour(entity, 0);
            if (header >= 31) {
                header = (ushort)ReadInt16Value(reader);
            }

            NativeVectorMethods.PolylineExGetVertexCont(entity, ref vertexCont);
            consumed = 0;
            scale = GetVdcPrecision();
            pointX = 0;
            pointY = 0;
            vertexIndex = 0;
            // consumed counts bytes used in the current partition; it is shared with TryReadPoint
            // and is increased here when an edge code is read.
            while (TryReadPoint(reader, scale, ref header, ref consumed, ref pointX, ref pointY)) {
                vertex.m_point.m_x = pointX;
                vertex.m_point.m_y = pointY;
                NativeVectorMethods.VertexContCreateVertexEx1(vertexCont, ref vertexIndex);
                NativeVectorMethods.VertexContSetVertexValue(vertexCont, vertexIndex, ref vertex);

                // Bytes left in this partition after the point. Fewer than 2 cannot hold an edge
                // code, so they are skipped and the code is read from the next partition. Example:
                // header 0x800C and consumed 11 give remaining 1, so one byte is skipped and a new
                // header is read.
                remaining = (header & 32767) - consumed;
                if (remaining < 2) {
                    reader.Seek(remaining, FormatCapabilities.StreamPosition.CURRENT);
                    // With bit 15 clear there is no further partition, so the loop ends and the
                    // last point gets no edge code.
                    if ((header & 32768) == 0) {
                        break;
                    }
                    header = (ushort)ReadInt16Value(reader);
                    consumed = 0;
                }

                edgeCode = (ushort)ReadInt16Value(reader);
                // Keeps consumed in step with the stream, so TryReadPoint and the remaining check
                // above see the true offset.
                consumed += 2;
                if (edgeCode == 0 || edgeCode == 2) {
                    NativeVectorMethods.VertexContSetHiddenEx1(vertexCont, vertexIndex, -1);
                }
                if (edgeCode == 2 || edgeCode == 3) {
                    NativeVectorMethods.VertexContGetCount(vertexCont, ref vertexCount);
                    if (vertexCount != 0) {
                        ImGearVectorVertex firstVertex = new ImGearVectorVertex();
                        // Vertex 0 of the current vertex container is the first point of the
                        // contour being closed, because the container is re-fetched each time a
                        // contour starts.
                        NativeVectorMethods.VertexContGetVertexValue(vertexCont, 0, ref firstVertex);
                        NativeVectorMethods.VertexContCreateVertexEx1(vertexCont, ref vertexIndex);
                        NativeVectorMethods.VertexContSetVertexValue(vertexCont, vertexIndex, ref firstVertex);
                        // The new contour's index equals the current contour count, and the
                        // container is fetched again so later vertices go into that contour.
                        NativeVectorMethods.PolylineExGetContourCount(entity, ref contourCount);
                        NativeVectorMethods.PolylineExSetContour(entity, contourCount);
                        NativeVectorMethods.PolylineExGetVertexCont(entity, ref vertexCont);
                    }
                }
            }

            ApplyEdgeStyle(entity);
            if (figure != IntPtr.Zero) {
                NativeVectorMethods.FigureGetRegionCount(figure, ref regionCount);
                NativeVectorMethods.FigureSetRegion(figure, regionCount);
                // Returning here skips the fill, which is applied only to entities placed directly
                // in the block.
                return;
            }
            ApplyFillStyle(entity);
        }

        /// <summary>
        /// Reads an open polyline into the block only, with no figure or region handling. Its color
        /// and line width come from the current line state (currentAttributes.line) and are not set by
        /// ApplyEdgeStyle.
        /// </summary>
        private void ParseStyledPolylineRecords(ToolkitModules.FileHandle reader, int header, IntPtr block) {
            IntPtr entity = IntPtr.Zero;
            IntPtr entityCont = IntPtr.Zero;
            IntPtr vertexCont = IntPtr.Zero;
            int pointCount = 0;
            int pointIndex = 0;
            int vertexIndex = 0;
            ImGearVectorVertex vertex = new ImGearVectorVertex();
            ImGearVectorColorEx color;

            vertex.m_flags = 0;
            vertex.m_point.m_z = 0;
            // Created as POLYLINE, unlike the POLYLINEEX entities above, so its vertices come from
            // PolylineGetVertexCont and it has no contours.
            NativeVectorMethods.DrwngCreateEntity(drawing, ImGearVectEntities.POLYLINE, App.Plotting.LineNames.GetString(1539843567), ref entity);
            NativeVectorMethods.BlockGetEntityCont(block, ref entityCont);
            NativeVectorMethods.EntContAddEntity(entityCont, entity);
            if (header >= 31) {
                header = (ushort)ReadInt16Value(reader);
            }

            // The first variable-width integer is read and discarded; only the second, the point
            // count, is used.
            ReadVariableInt(reader, integerPrecision);
            pointCount = ReadVariableInt(reader, integerPrecision);
            NativeVectorMethods.PolylineGetVertexCont(entity, ref vertexCont);
            // Walks header-delimited partitions. Points are read while the stream position is
            // within the partition's length and fewer than pointCount points have been read. Bit
            // 15 of the header decides whether another partition header follows.
            while (true) {
                long start = reader.Position;
                // Low 15 bits give the partition length in bytes; for header 0x8020 this is 32
                // bytes, with another partition after it.
                int length = header & 32767;
                while (reader.Position - start < length && pointIndex < pointCount) {
                    vertex.m_point.m_x = ReadScaledFloat(reader);
                    vertex.m_point.m_y = ReadScaledFloat(reader);
                    NativeVectorMethods.VertexContCreateVertexEx1(vertexCont, ref vertexIndex);
                    NativeVectorMethods.VertexContSetVertexValue(vertexCont, vertexIndex, ref vertex);
                    pointIndex++;
                }
                if ((header & 32768) == 0) {
                    break;
                }
                header = (ushort)ReadInt16Value(reader);
            }

            // Color and thickness come from currentAttributes.line, and the width is passed
            // through ScaleLineWidth with m_lineWidthMode.
            color = ToVectorColor(ref currentAttributes.line.color);
            NativeVectorMethods.EntSetLineThickness(entity, ScaleLineWidth(m_lineWidthMode, currentAttributes.line.width));
            NativeVectorMethods.EntSetDrawColor(entity, ref color);
        }

        /// <summary>
        /// Reads a rectangle as four scaled values (left, bottom, right, top) and stores it as a
        /// closed five-vertex polyline. Edge style is always applied, while the fill is applied
        /// only outside a figure.
        /// </summary>
        private void ParseRectangleRecords(ToolkitModules.FileHandle reader, int header, IntPtr block) {
            IntPtr figure = IntPtr.Zero;
            IntPtr entity = IntPtr.Zero;
            IntPtr entityCont = IntPtr.Zero;
            IntPtr vertexCont = IntPtr.Zero;
            int regionCount = 0;
            int entityCount = 0;
            int vertexIndex = 0;
            float left;
            float bottom;
            float right;
            float top;

            ImGearVectorVertex vertex = new ImGearVectorVertex();
            figure = currentFigure;
            vertex.m_flags = 0;
            vertex.m_point.m_z = 0;
            NativeVectorMethods.DrwngCreateEntity(drawing, ImGearVectEntities.POLYLINE, App.Plotting.LineNames.GetString(1539843557), ref entity);
            if (figure != IntPtr.Zero) {
                NativeVectorMethods.FigureGetEntityCont(figure, ref entityCont);
                NativeVectorMethods.EntContGetCount(entityCont, ref entityCount);
                if (entityCount != 0) {
                    NativeVectorMethods.FigureGetRegionCount(figure, ref regionCount);
                    NativeVectorMethods.FigureSetRegion(figure, regionCount);
                    NativeVectorMethods.FigureGetEntityCont(figure, ref entityCont);
                }
            }
            else {
                NativeVectorMethods.BlockGetEntityCont(block, ref entityCont);
            }

            NativeVectorMethods.EntContAddEntity(entityCont, entity);
            if (header >= 31) {
                header = (ushort)ReadInt16Value(reader);
            }

            left = ReadScaledFloat(reader);
            bottom = ReadScaledFloat(reader);
            right = ReadScaledFloat(reader);
            top = ReadScaledFloat(reader);
            NativeVectorMethods.PolylineGetVertexCont(entity, ref vertexCont);

            // Vertices run (left,bottom), (left,top), (right,top), (right,bottom), then back to
            // (left,bottom). For 0,0,10,5 this gives (0,0),(0,5),(10,5),(10,0),(0,0).
            vertex.m_point.m_x = left;
            vertex.m_point.m_y = bottom;
            NativeVectorMethods.VertexContCreateVertexEx1(vertexCont, ref vertexIndex);
            NativeVectorMethods.VertexContSetVertexValue(vertexCont, vertexIndex, ref vertex);
            vertex.m_point.m_x = left;
            vertex.m_point.m_y = top;
            NativeVectorMethods.VertexContCreateVertexEx1(vertexCont, ref vertexIndex);
            NativeVectorMethods.VertexContSetVertexValue(vertexCont, vertexIndex, ref vertex);
            vertex.m_point.m_x = right;
            vertex.m_point.m_y = top;
            NativeVectorMethods.VertexContCreateVertexEx1(vertexCont, ref vertexIndex);
            NativeVectorMethods.VertexContSetVertexValue(vertexCont, vertexIndex, ref vertex);
            vertex.m_point.m_x = right;
            vertex.m_point.m_y = bottom;
            NativeVectorMethods.VertexContCreateVertexEx1(vertexCont, ref vertexIndex);
            NativeVectorMethods.VertexContSetVertexValue(vertexCont, vertexIndex, ref vertex);
            vertex.m_point.m_x = left;
            vertex.m_point.m_y = bottom;
            NativeVectorMethods.VertexContCreateVertexEx1(vertexCont, ref vertexIndex);
            NativeVectorMethods.VertexContSetVertexValue(vertexCont, vertexIndex, ref vertex);

            ApplyEdgeStyle(entity);
            if (figure != IntPtr.Zero) {
                NativeVectorMethods.FigureGetRegionCount(figure, ref regionCount);
                NativeVectorMethods.FigureSetRegion(figure, regionCount);
                return;
            }
            ApplyFillStyle(entity);
        }

        /// <summary>
        /// Reads a circle as a center and one radius and stores it as an ELLIPSE entity whose two
        /// radii are equal. It follows the same figure-or-block placement as the other closed
        /// shapes.
        /// </summary>
        private void ParseEllipseRecords(ToolkitModules.FileHandle reader, int header, IntPtr block) {
            IntPtr figure = IntPtr.Zero;
            IntPtr entity = IntPtr.Zero;
            IntPtr entityCont = IntPtr.Zero;
            int regionCount = 0;
            int entityCount = 0;
            ImGearVectorPoint3D center = new ImGearVectorPoint3D();
            float radius;

            figure = currentFigure;
            NativeVectorMethods.DrwngCreateEntity(drawing, ImGearVectEntities.ELLIPSE, App.Plotting.LineNames.GetString(1539843559), ref entity);
            if (figure != IntPtr.Zero) {
                NativeVectorMethods.FigureGetEntityCont(figure, ref entityCont);
                NativeVectorMethods.EntContGetCount(entityCont, ref entityCount);
                if (entityCount != 0) {
                    NativeVectorMethods.FigureGetRegionCount(figure, ref regionCount);
                    NativeVectorMethods.FigureSetRegion(figure, regionCount);
                    NativeVectorMethods.FigureGetEntityCont(figure, ref entityCont);
                }
            }
            else {
                NativeVectorMethods.BlockGetEntityCont(block, ref entityCont);
            }

            NativeVectorMethods.EntContAddEntity(entityCont, entity);
            if (header >= 31) {
                header = (ushort)ReadInt16Value(reader);
            }

            center.m_x = ReadScaledFloat(reader);
            center.m_y = ReadScaledFloat(reader);
            center.m_z = 0;
            // Moves the entity to the read center before the radii are set; z is always 0.
            NativeVectorMethods.EntMove(entity, center.m_x, center.m_y, center.m_z, 0);
            radius = ReadScaledFloat(reader);
            // Both axes get the same radius, so the ellipse is drawn as a circle.
            NativeVectorMethods.EllipseSetRadiusX(entity, radius);
            NativeVectorMethods.EllipseSetRadiusY(entity, radius);

            ApplyEdgeStyle(entity);
            if (figure != IntPtr.Zero) {
                NativeVectorMethods.FigureGetRegionCount(figure, ref regionCount);
                NativeVectorMethods.FigureSetRegion(figure, regionCount);
                return;
            }
            ApplyFillStyle(entity);
        }
    }
}
