/*
 * Turns arc, ellipse and elliptical-arc records into ImageGear vector entities, and stores two
 * marker attributes. Each geometry reader works in the same order. It creates the entity, picks a
 * container, adds the entity, consumes a long-form length word, reads scaled coordinates, sets
 * position, radii, rotation, angles and direction, then applies styles. The container is the open
 * figure's, possibly after starting a new region, or else the parent block's. State is shared
 * through the current figure handle, the drawing and the current and default attribute sets; a
 * closed shape inside a figure is bracketed by region changes.
 */
using ImageGear.Core;
using ImageGear.Vector;
using System;
using App.Strings;
using Dwf;

namespace App.Dxf.Arcs {
    internal partial class VectorEntityReader : ElementHandlerBase {
        /// <summary>
        /// Reads a circular arc given by three points and adds it to the drawing.
        /// </summary>
        /// <param name="reader"> The record reader.</param>
        /// <param name="length"> The length of the element.</param>
        /// <param name="parent"> The block that receives the arc outside a figure.</param>
        /// <param name="elementId"> The identifier of the element.</param>
        private void ReadThreePointArc(ToolkitModules.FileHandle reader, int length, nint parent, ushort elementId) {
            // A nonzero hFigure means a figure is open; the arc then goes into the figure's
            // container and gets edge styling instead of line styling.
            nint hFigure = currentFigure;
            nint hArcAbv = IntPtr.Zero;
            nint hContentAbv = IntPtr.Zero;

            int regionCount = 0;
            int entityCount = 0;

            // The entity is created and added to its container before any geometry is read, so
            // every property set below lands on an entity already placed.
            NativeVectorMethods.DrwngCreateEntity(
                drawing, ImGearVectEntities.ARC, App.Plotting.LineNames.GetString(1539843567),
                ref hArcAbv);

            if (hFigure != IntPtr.Zero) {
                NativeVectorMethods.FigureGetEntityCont(hFigure, ref hContentAbv);

                // For the variant with a close type (16832), a non-empty figure container means
                // earlier entities exist. The region index is then set to the current region count
                // and the container re-fetched, so the arc goes into the newly selected region's
                // container.
                if (elementId == 16832) {
                    NativeVectorMethods.EntContGetCount(hContentAbv, ref entityCount);

                    if (entityCount != 0) {
                        NativeVectorMethods.FigureGetRegionCount(hFigure, ref regionCount);
                        NativeVectorMethods.FigureSetRegion(hFigure, regionCount);
                        NativeVectorMethods.FigureGetEntityCont(hFigure, ref hContentAbv);
                    }
                }
            } else {
                // Outside a figure the arc goes straight into the parent block's container.
                NativeVectorMethods.BlockGetEntityCont(parent, ref hContentAbv);
            }

            NativeVectorMethods.EntContAddEntity(hContentAbv, hArcAbv);

            // A length of 31 or more means a 16-bit length word follows; it is consumed here so
            // the next reads start at the coordinates.
            if (length >= 31)
                length = (ushort)ReadInt16Value(reader);

            ImGearVectorPoint3D center = new ImGearVectorPoint3D();
            float centerX, centerY;

            center.m_z = 0;

            // Three points on the circle: the start (x1,y1), a point on the arc (x2,y2) used only
            // for direction, and the end (x3,y3).
            float x1 = ReadScaledFloat(reader), y1 = ReadScaledFloat(reader),
                  x2 = ReadScaledFloat(reader), y2 = ReadScaledFloat(reader),
                  x3 = ReadScaledFloat(reader), y3 = ReadScaledFloat(reader);

            // centerY is the intersection of the perpendicular bisectors of chords P1P2 and P2P3,
            // each written as x = mid x + slope * (y - mid y), so slope1 and slope2 are dx/dy. A
            // vertical chord has a horizontal bisector, so its midpoint y is the answer. Equal
            // slopes mean collinear points, and the P1P2 midpoint is used. Example:
            // (1,0),(0,1),(-1,0) give slopes 1 and -1, and centerY = (-1-1+1+1)/4 = 0.
            if (IsNearZero(x1 - x2)) {
                centerY = (y1 + y2) / 2f;
            } else if (IsNearZero(x2 - x3)) {
                centerY = (y2 + y3) / 2f;
            } else {
                float slope1 = -(y1 - y2) / (x1 - x2);
                float slope2 = -(y2 - y3) / (x2 - x3);

                if (AreNearlyEqual(slope1, slope2))
                    centerY = (y1 + y2) / 2f;
                else
                    centerY = (x3 - x1 - (y2 + y3) * slope2 + (y1 + y2) * slope1)
                            / (2f * (slope1 - slope2));
            }

            // centerX is found the same way with x and y swapped: the slopes are dy/dx and a
            // horizontal chord gives its midpoint x directly. For the same points the slopes are 1
            // and -1 and centerX = (0-0-1+1)/4 = 0, so the center is the origin and the radius
            // below is 1.
            if (IsNearZero(y1 - y2)) {
                centerX = (x1 + x2) / 2f;
            } else if (IsNearZero(y2 - y3)) {
                centerX = (x2 + x3) / 2f;
            } else {
                float slope1 = -(x1 - x2) / (y1 - y2);
                float slope2 = -(x2 - x3) / (y2 - y3);

                if (AreNearlyEqual(slope1, slope2))
                    centerX = (x1 + x2) / 2f;
                else
                    centerX = (y3 - y1 - (x3 + x2) * slope2 + (x1 + x2) * slope1)
                            / (2f * (slope1 - slope2));
            }

            center.m_x = centerX;
            center.m_y = centerY;

            // The start and end angles below are computed from offsets to this center.
            NativeVectorMethods.EntMove(
                hArcAbv, center.m_x, center.m_y, center.m_z, 0);

            float dx = x1 - centerX;
            float dy = y1 - centerY;

            NativeVectorMethods.ArcSetStartAngle(
                hArcAbv, (float)ElementHandlerBase.AngleOf(dy, dx));

            NativeVectorMethods.ArcSetEndAngle(
                hArcAbv, (float)ElementHandlerBase.AngleOf(y3 - centerY, x3 - centerX));

            // The radius is the distance from the center to the start point; it is set on both
            // axes, making the arc circular.
            float radius = (float)Math.Sqrt(dx * dx + dy * dy);

            NativeVectorMethods.ArcSetRadiusY(hArcAbv, radius);

            // The atan2 angles are unwrapped so angle1 <= angle2 <= angle3. A counterclockwise
            // sweep from the start through the middle point then stays within one turn; if it
            // exceeds 2π, the middle point is not on that path and the arc is marked clockwise.
            // Example: (1,0),(0,-1),(-1,0) give 0, 3π/2, 3π and are marked; (1,0),(0,1),(-1,0)
            // give 0, π/2, π and leave the flag untouched.
            float angle1 = (float)Math.Atan2(y1 - centerY, x1 - centerX);
            float angle2 = (float)Math.Atan2(y2 - centerY, x2 - centerX);
            float angle3 = (float)Math.Atan2(y3 - centerY, x3 - centerX);

            while (angle2 < angle1)
                angle2 += (float)(2.0 * Math.PI);

            while (angle3 < angle2)
                angle3 += (float)(2.0 * Math.PI);

            if (angle3 - angle1 > 2.0 * Math.PI)
                NativeVectorMethods.ArcSetClockwise(hArcAbv, -1);

            NativeVectorMethods.ArcSetRadiusX(hArcAbv, radius);

            // Only the 16832 variant carries a close type, read after the coordinates; 0 selects
            // SECTOR and any other value SEGMENT. It always gets edge styling, and fill only
            // outside a figure.
            if (elementId == 16832) {
                ushort closeType = (ushort)ReadInt16Value(reader);

                NativeVectorMethods.ArcSetCloseType(
                    hArcAbv, closeType == 0 ? ImGearVectArcCloseType.SECTOR : ImGearVectArcCloseType.SEGMENT);

                ApplyEdgeStyle(hArcAbv);

                if (hFigure == IntPtr.Zero)
                    ApplyFillStyle(hArcAbv);
            } else if (hFigure != IntPtr.Zero) {
                ApplyEdgeStyle(hArcAbv);
            } else {
                // An open arc outside a figure is drawn as a line from the current line
                // attributes, with the width scaled by m_lineWidthMode and the line color
                // converted for the draw color.
                ApplyLineStyle(hArcAbv, ScaleLineWidth(m_lineWidthMode, currentAttributes.line.width), currentAttributes.line.type);

                ImGearVectorColorEx color = ToVectorColor(ref currentAttributes.line.color);

                NativeVectorMethods.EntSetDrawColor(hArcAbv, ref color);
            }

            // The region index is set to the region count again after the closed arc, matching the
            // step before it, so the arc is bracketed by region changes.
            if (hFigure != IntPtr.Zero && elementId == 16832) {
                NativeVectorMethods.FigureGetRegionCount(hFigure, ref regionCount);
                NativeVectorMethods.FigureSetRegion(hFigure, regionCount);
            }
        }

        /// <summary>
        /// Reads a circular arc given by its center, start and end vectors and radius
        /// and adds it to the drawing.
        /// </summary>
        /// <param name="reader"> The record reader.</param>
        /// <param name="length"> The length of the element.</param>
        /// <param name="parent"> The block that receives the arc outside a figure.</param>
        /// <param name="elementId"> The identifier of the element.</param>
        private void ReadCenterAngleArc(ToolkitModules.FileHandle reader, int length, nint parent, ushort elementId) {
            nint hFigure = currentFigure;
            nint hArcAbv = IntPtr.Zero;
            nint hContentAbv = IntPtr.Zero;

            int regionCount = 0;
            int entityCount = 0;

            // Container selection matches the three-point reader, with 16896 as the variant that
            // may start a new region and reads a close type.
            NativeVectorMethods.DrwngCreateEntity(
                drawing, ImGearVectEntities.ARC, App.Plotting.LineNames.GetString(1539843563),
                ref hArcAbv);

            if (hFigure != IntPtr.Zero) {
                NativeVectorMethods.FigureGetEntityCont(hFigure, ref hContentAbv);

                if (elementId == 16896) {
                    NativeVectorMethods.EntContGetCount(hContentAbv, ref entityCount);

                    if (entityCount != 0) {
                        NativeVectorMethods.FigureGetRegionCount(hFigure, ref regionCount);
                        NativeVectorMethods.FigureSetRegion(hFigure, regionCount);
                        NativeVectorMethods.FigureGetEntityCont(hFigure, ref hContentAbv);
                    }
                }
            } else {
                NativeVectorMethods.BlockGetEntityCont(parent, ref hContentAbv);
            }

            NativeVectorMethods.EntContAddEntity(hContentAbv, hArcAbv);

            if (length >= 31)
                length = (ushort)ReadInt16Value(reader);

            ImGearVectorPoint3D center = new ImGearVectorPoint3D();

            center.m_z = 0;
            // The center is read first and the entity moved there at once. The next four values
            // are start and end vectors relative to the center, so their Math.Atan2 angles
            // (radians in -π..π) need no center subtraction.
            center.m_x = ReadScaledFloat(reader);
            center.m_y = ReadScaledFloat(reader);

            NativeVectorMethods.EntMove(
                hArcAbv, center.m_x, center.m_y, center.m_z, 0);

            float startX = ReadScaledFloat(reader), startY = ReadScaledFloat(reader),
                  endX = ReadScaledFloat(reader), endY = ReadScaledFloat(reader);

            NativeVectorMethods.ArcSetStartAngle(
                hArcAbv, (float) Math.Atan2(startY, startX));

            NativeVectorMethods.ArcSetEndAngle(
                hArcAbv, (float) Math.Atan2(endY, endX));

            // The radius follows the vectors and is set on both axes. Example: vectors (1,0) and
            // (0,1) with radius 2 give start 0, end π/2 and radius 2.
            float radius = ReadScaledFloat(reader);

            NativeVectorMethods.ArcSetRadiusY(hArcAbv, radius);
            NativeVectorMethods.ArcSetRadiusX(hArcAbv, radius);

            // 17024 is the only id here that sets the clockwise flag; other ids leave it as the
            // entity has it.
            if (elementId == 17024)
                NativeVectorMethods.ArcSetClockwise(hArcAbv, -1);

            // For 16896 the close type is the last value, read after the radius; 0 selects SECTOR,
            // anything else SEGMENT.
            if (elementId == 16896) {
                ushort closeType = (ushort)ReadInt16Value(reader);

                NativeVectorMethods.ArcSetCloseType(
                    hArcAbv, closeType == 0 ? ImGearVectArcCloseType.SECTOR : ImGearVectArcCloseType.SEGMENT);
            }

            // Inside a figure: edge style and, for 16896, the trailing region change, then return
            // so the block styling below is skipped.
            if (hFigure != IntPtr.Zero) {
                ApplyEdgeStyle(hArcAbv);

                if (elementId == 16896) {
                    NativeVectorMethods.FigureGetRegionCount(hFigure, ref regionCount);
                    NativeVectorMethods.FigureSetRegion(hFigure, regionCount);
                }
                return;
            }

            // Outside a figure every variant gets fill style, line style and draw color, unlike
            // the three-point reader, which splits these by element id.
            ApplyFillStyle(hArcAbv);
            ApplyLineStyle(hArcAbv, ScaleLineWidth(m_lineWidthMode, currentAttributes.line.width), currentAttributes.line.type);

            ImGearVectorColorEx color = ToVectorColor(ref currentAttributes.line.color);

            NativeVectorMethods.EntSetDrawColor(hArcAbv, ref color);
        }

        /// <summary>
        /// Reads an ellipse given by its center and two conjugate diameter endpoints
        /// and adds it to the drawing.
        /// </summary>
        /// <param name="reader"> The record reader.</param>
        /// <param name="length"> The length of the element.</param>
        /// <param name="parent"> The block that receives the ellipse outside a figure.</param>
        private void ReadEllipse(ToolkitModules.FileHandle reader, int length, nint parent) {
            nint hFigure = currentFigure;
            nint hArcAbv = IntPtr.Zero;
            nint hContentAbv = IntPtr.Zero;

            int regionCount = 0;
            int entityCount = 0;

            // An ELLIPSE entity is created. With no element id, a non-empty figure container
            // always moves the ellipse to a new region.
            NativeVectorMethods.DrwngCreateEntity(
                drawing,
                ImGearVectEntities.ELLIPSE, App.Plotting.LineNames.GetString(1539843552),
                ref hArcAbv);

            if (hFigure != IntPtr.Zero) {
                NativeVectorMethods.FigureGetEntityCont(hFigure, ref hContentAbv);
                NativeVectorMethods.EntContGetCount(hContentAbv, ref entityCount);

                if (entityCount != 0) {
                    NativeVectorMethods.FigureGetRegionCount(hFigure, ref regionCount);
                    NativeVectorMethods.FigureSetRegion(hFigure, regionCount);
                    NativeVectorMethods.FigureGetEntityCont(hFigure, ref hContentAbv);
                }
            } else {
                NativeVectorMethods.BlockGetEntityCont(parent, ref hContentAbv);
            }

            NativeVectorMethods.EntContAddEntity(hContentAbv, hArcAbv);

            if (length >= 31)
                length = (ushort)ReadInt16Value(reader);

            ImGearVectorPoint3D center = new ImGearVectorPoint3D();

            center.m_z = 0;
            center.m_x = ReadScaledFloat(reader);
            center.m_y = ReadScaledFloat(reader);

            // Two conjugate semi-diameter endpoints, P = (rectLeft, rectTop) and Q = (rectRight,
            // rectBottom), made relative to the center below. Points on the ellipse are P cos t +
            // Q sin t.
            float rectLeft = ReadScaledFloat(reader), rectTop = ReadScaledFloat(reader),
                  rectRight = ReadScaledFloat(reader), rectBottom = ReadScaledFloat(reader);

            // offsetting of the points by the center
            rectLeft -= center.m_x;
            rectTop -= center.m_y;
            rectRight -= center.m_x;
            rectBottom -= center.m_y;

            // majorAxisLength holds the dot product P·Q. When nonzero, the axes lie where |P cos t
            // + Q sin t| is extreme, giving tan²t + r·tan t − 1 = 0 with r = (|P|² − |Q|²) / P·Q.
            // angleB and angleA are the two roots; their tangents multiply to −1, so they are a
            // quarter turn apart. When P·Q is near zero, P and Q are already perpendicular and are
            // kept as the axes.
            float majorAxisLength = (rectLeft * rectRight) + (rectTop * rectBottom);
            float cosA, sinA, cosB, sinB;

            if (!IsNearZero(majorAxisLength)) {
                float ratioTmp = ((rectLeft * rectLeft) + (rectTop * rectTop)
                                 - (rectRight * rectRight) - (rectBottom * rectBottom))
                               / majorAxisLength;
                float exponent = (float) Math.Sqrt((ratioTmp * ratioTmp) / 4f + 1f);
                float angleB   = (float) Math.Atan(-ratioTmp / 2f + exponent);
                float angleA   = (float) Math.Atan(-ratioTmp / 2f - exponent);

                cosB = (float) Math.Cos(angleB);
                sinB = (float) Math.Sin(angleB);
                cosA = (float) Math.Cos(angleA);
                sinA = (float) Math.Sin(angleA);
            } else {
                cosA = 1f;
                sinA = 0f;
                cosB = 0f;
                sinB = 1f;
            }

            // Calculate Minor and Major Axis
            float xA = rectLeft * cosA + rectRight * sinA;
            float yA = rectTop * cosA + rectBottom * sinA;
            float xB = rectLeft * cosB + rectRight * sinB;
            float yB = rectTop * cosB + rectBottom * sinB;

            // A and B are the ellipse points at the two root parameters, i.e. the axis vectors;
            // their lengths become radius X and radius Y. Example: P = (3,0), Q = (0,2) has P·Q =
            // 0, so A = (3,0), B = (0,2), radii 3 and 2, and rotation 0.
            NativeVectorMethods.EllipseSetRadiusX(
                hArcAbv, (float) Math.Sqrt((xA * xA) + (yA * yA)));
            NativeVectorMethods.EllipseSetRadiusY(
                hArcAbv, (float) Math.Sqrt((xB * xB) + (yB * yB)));

            // The entity is rotated by the direction of A about axis (0,0,1), then moved to the
            // center.
            float angle = (float) Math.Atan2(yA, xA);

            NativeVectorMethods.EntRotate(hArcAbv, angle, 0f, 0f, 1f, 0);
            NativeVectorMethods.EntMove(
                hArcAbv, center.m_x, center.m_y, center.m_z, 0);

            // Ellipses always get edge style. Outside a figure they also get fill and return
            // early; inside one the region index is set to the region count after the ellipse.
            ApplyEdgeStyle(hArcAbv);

            if (hFigure == IntPtr.Zero) {
                ApplyFillStyle(hArcAbv);
                return;
            }

            NativeVectorMethods.FigureGetRegionCount(hFigure, ref regionCount);
            NativeVectorMethods.FigureSetRegion(hFigure, regionCount);
        }

        /// <summary>
        /// Reads an elliptical arc given by its center, two conjugate diameter endpoints
        /// and start and end vectors and adds it to the drawing.
        /// </summary>
        /// <param name="reader"> The record reader.</param>
        /// <param name="length"> The length of the element.</param>
        /// <param name="parent"> The block that receives the arc outside a figure.</param>
        /// <param name="elementId"> The identifier of the element.</param>
        private void ReadEllipticalArc(ToolkitModules.FileHandle reader, int length, nint parent, ushort elementId) {
            nint hFigure = currentFigure;
            nint hArcAbv = IntPtr.Zero;
            nint hContentAbv = IntPtr.Zero;

            int regionCount = 0;
            int entityCount = 0;

            // Same entity type and name as the three-point reader; 16992 is the variant that may
            // start a new region and reads a close type.
            NativeVectorMethods.DrwngCreateEntity(
                drawing, ImGearVectEntities.ARC, App.Plotting.LineNames.GetString(1539843567),
                ref hArcAbv);

            if (hFigure != IntPtr.Zero) {
                NativeVectorMethods.FigureGetEntityCont(hFigure, ref hContentAbv);

                if (elementId == 16992) {
                    NativeVectorMethods.EntContGetCount(hContentAbv, ref entityCount);

                    if (entityCount != 0) {
                        NativeVectorMethods.FigureGetRegionCount(hFigure, ref regionCount);
                        NativeVectorMethods.FigureSetRegion(hFigure, regionCount);
                        NativeVectorMethods.FigureGetEntityCont(hFigure, ref hContentAbv);
                    }
                }
            } else {
                NativeVectorMethods.BlockGetEntityCont(parent, ref hContentAbv);
            }

            NativeVectorMethods.EntContAddEntity(hContentAbv, hArcAbv);

            if (length >= 31)
                length = (ushort)ReadInt16Value(reader);

            ImGearVectorPoint3D endpt1 = new ImGearVectorPoint3D();
            double majorAxisLength;
            float rectLeft, rectRight, rectTop, rectBottom;

            // endpt1 holds the center read from the stream; the arc is moved there after rotation.
            endpt1.m_z = 0;
            endpt1.m_x = ReadScaledFloat(reader);
            endpt1.m_y = ReadScaledFloat(reader);

            rectLeft = ReadScaledFloat(reader);
            rectTop = ReadScaledFloat(reader);
            rectRight = ReadScaledFloat(reader);
            rectBottom = ReadScaledFloat(reader);

            // offsetting of the points by the center
            rectLeft -= endpt1.m_x;
            rectTop -= endpt1.m_y;
            rectRight -= endpt1.m_x;
            rectBottom -= endpt1.m_y;

            // Start and end vectors come after the diameter endpoints and are taken as offsets
            // from the center.
            double startDx = ReadScaledFloat(reader);
            double startDy = ReadScaledFloat(reader);
            double endDx = ReadScaledFloat(reader);
            double endDy = ReadScaledFloat(reader);

            // The same root computation as ReadEllipse, in double. xCenter/yCenter hold the cos
            // and sin of the root −r/2 + √(r²/4+1), and xMinor/yMinor those of −r/2 − √(r²/4+1).
            // In the perpendicular case (x, y) becomes P and (xMajor, yMajor) becomes Q.
            majorAxisLength = (rectLeft * rectRight) + (rectTop * rectBottom);

            double xCenter, yCenter, xMinor, yMinor;

            if (!IsNearZero((float)majorAxisLength)) {
                // Calculating Major Axis Vector to get Ellipse Ratio
                double ratioTmp = ((rectLeft * rectLeft) + (rectTop * rectTop)
                                  - (rectRight * rectRight) - (rectBottom * rectBottom))
                                / majorAxisLength;
                double exponent = Math.Sqrt((ratioTmp * ratioTmp) / 4.0 + 1.0);
                double angle1   = Math.Atan(-ratioTmp / 2.0 + exponent);
                double angle2   = Math.Atan(-ratioTmp / 2.0 - exponent);

                xCenter = Math.Cos(angle1);
                yCenter = Math.Sin(angle1);
                xMinor  = Math.Cos(angle2);
                yMinor  = Math.Sin(angle2);
            } else {
                xMinor  = 1.0;
                yMinor  = 0.0;
                xCenter = 0.0;
                yCenter = 1.0;
            }

            // Calculate Minor and Major Axis
            double x = rectLeft * xMinor + rectRight * yMinor;
            double y = rectTop * xMinor + rectBottom * yMinor;
            double xMajor = rectLeft * xCenter + rectRight * yCenter;
            double yMajor = rectTop * xCenter + rectBottom * yCenter;

            // Radius X is the length of (x, y) and radius Y that of (xMajor, yMajor), the same
            // pairing ReadEllipse uses with angleA and angleB; the rotation is the direction of
            // (x, y).
            NativeVectorMethods.ArcSetRadiusX(
                hArcAbv, (float) Math.Sqrt((x * x) + (y * y)));
            NativeVectorMethods.ArcSetRadiusY(
                hArcAbv, (float) Math.Sqrt((xMajor * xMajor) + (yMajor * yMajor)));

            double angle = Math.Atan2(y, x);

            NativeVectorMethods.EntRotate(
                hArcAbv, (float) angle, 0f, 0f, 1f, 0);
            NativeVectorMethods.EntMove(
                hArcAbv, endpt1.m_x, endpt1.m_y, endpt1.m_z, 0);

            //Calculate Start and end angle of an ellipse
            double firstAngle = ElementHandlerBase.AngleOf(rectTop, rectLeft);
            double secondAngle = ElementHandlerBase.AngleOf(rectBottom, rectRight);
            double endAngle = ElementHandlerBase.AngleOf(endDy, endDx);
            double startAngle = ElementHandlerBase.AngleOf(startDy, startDx);

            // Direction comes from the turn from P to Q. The arc is set clockwise (-1) when
            // secondAngle exceeds firstAngle by more than π, or falls below it by less than π.
            // Otherwise, including equal angles, it is set to 0. Example: angles 0 then π/2 give
            // 0; 0 then 3π/2 give -1.
            if (secondAngle > firstAngle) {
                if (secondAngle - firstAngle > Math.PI)
                    NativeVectorMethods.ArcSetClockwise(hArcAbv, -1);
                else
                    NativeVectorMethods.ArcSetClockwise(hArcAbv, 0);
            } else {
                if (secondAngle < firstAngle && firstAngle - secondAngle < Math.PI)
                    NativeVectorMethods.ArcSetClockwise(hArcAbv, -1);
                else
                    NativeVectorMethods.ArcSetClockwise(hArcAbv, 0);
            }

            // The rotation angle is subtracted so start and end are measured from the rotated
            // entity's own X axis instead of the drawing's.
            NativeVectorMethods.ArcSetStartAngle(
                hArcAbv, (float) (startAngle - angle));
            NativeVectorMethods.ArcSetEndAngle(
                hArcAbv, (float) (endAngle - angle));

            // For 16992 the close type is the final value in the record; 0 selects SECTOR,
            // anything else SEGMENT. Styling then follows the same split as the three-point
            // reader.
            if (elementId == 16992) {
                ushort closeType = (ushort)ReadInt16Value(reader);

                NativeVectorMethods.ArcSetCloseType(
                    hArcAbv, closeType == 0 ? ImGearVectArcCloseType.SECTOR : ImGearVectArcCloseType.SEGMENT);

                ApplyEdgeStyle(hArcAbv);

                if (hFigure == IntPtr.Zero)
                    ApplyFillStyle(hArcAbv);
            } else if (hFigure != IntPtr.Zero) {
                ApplyEdgeStyle(hArcAbv);
            } else {
                // An open elliptical arc outside a figure takes the current line style, scaled
                // width and line color.
                ApplyLineStyle(hArcAbv, ScaleLineWidth(m_lineWidthMode, currentAttributes.line.width), currentAttributes.line.type);

                ImGearVectorColorEx color = ToVectorColor(ref currentAttributes.line.color);

                NativeVectorMethods.EntSetDrawColor(hArcAbv, ref color);
            }

            // The trailing region change closes the bracket opened before the closed arc was
            // added.
            if (hFigure != IntPtr.Zero && elementId == 16992) {
                NativeVectorMethods.FigureGetRegionCount(hFigure, ref regionCount);
                NativeVectorMethods.FigureSetRegion(hFigure, regionCount);
            }
        }

        /// <summary>
        /// Reads the marker bundle index.
        /// </summary>
        /// <param name="reader"> The record reader.</param>
        /// <param name="length"> The length of the element.</param>
        /// <param name="parent"> The parent handle.</param>
        private void SetMarkerBundleIndex(ToolkitModules.FileHandle reader, int length, nint parent)
        {
            // The long-form length word, when present, must be consumed before the value so the
            // read starts at the index.
            if (length >= 31)
                length = (ushort)ReadInt16Value(reader);

            // InDefaults chooses whether defaultAttributes or currentAttributes receives the
            // value; the index is read at m_indexPrecision width.
            if (InDefaults)
                defaultAttributes.marker.bundleindex = ReadVariableInt(reader, m_indexPrecision);
            else
                currentAttributes.marker.bundleindex = ReadVariableInt(reader, m_indexPrecision);
        }

        /// <summary>
        /// Reads the marker type.
        /// </summary>
        /// <param name="reader"> The record reader.</param>
        /// <param name="length"> The length of the element.</param>
        /// <param name="parent"> The parent handle.</param>
        private void SetMarkerType(ToolkitModules.FileHandle reader, int length, nint parent) {
            // The length word is consumed first, as in the other readers.
            if (length >= 31)
                length = (ushort)ReadInt16Value(reader);

            // The marker type is also read at m_indexPrecision and written to the attribute set
            // that InDefaults selects.
            if (InDefaults)
                defaultAttributes.marker.type = ReadVariableInt(reader, m_indexPrecision);
            else
                currentAttributes.marker.type = ReadVariableInt(reader, m_indexPrecision);
        }
    }
}
