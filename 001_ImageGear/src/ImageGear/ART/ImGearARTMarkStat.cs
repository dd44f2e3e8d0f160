using System;
using ImageGear.Core;

namespace ImageGear.ART
{
    /// <summary>
    /// The ImGearARTMarkStat class contains functions for calculating properties of marks.
    /// </summary>
    /// <remarks>
    /// An instance of this class can be obtained by using the ImGearARTMark.Stat property.
    /// </remarks>
    [Obsolete("This class will be removed from the public API in a future release. Please use the ImGearARTMarkStatistics class instead.")]
    public abstract class ImGearARTMarkStat
    {
        //--------------------------------------------------------------------------------
        // C O N S T R U C T O R
        //
        internal ImGearARTMarkStat(ImGearARTMark mark) { _mark = mark; }
        //--------------------------------------------------------------------------------
        // Protected Members
        //
        /// <summary>This field will be removed from the public API in a future release.</summary>
        [Obsolete("_mark is an internal property which will be removed from the public API in a future release.")]
        protected ImGearARTMark _mark;


        /// <summary>This field will be removed from the public API in a future release.</summary>
        [Obsolete("ELLIPSE_PERIMETER_CONSTANT is an internal property which will be removed from the public API in a future release.")]
        protected static double ELLIPSE_PERIMETER_CONSTANT = Math.Log(2.0) / Math.Log(Math.PI / 2.0);
        //--------------------------------------------------------------------------------
        // Public Properties
        //
        public ImGearARTMark Mark
        {
            get { return _mark; }
        }

        //--------------------------------------------------------------------------------
        // Public methods
        //

        /// <summary>
        /// BoundsArea operator computes the area of the bounding rectangle for the specified
        /// object.
        /// </summary>
        /// <returns>The area value that is returned is of type Double.</returns>
        public double BoundsArea
        {
            get
            {
                ImGearRectangle rectangle = _mark.Bounds;
                // Width times height of the mark's bounds; zero-sized bounds give 0.
                return rectangle.Width * _mark.Bounds.Height;
            }
        }


        /// <summary>
        /// BoundsPerimeter operator computes the sum of all sides of the bounding rectangle 
        /// for the specified object.
        /// </summary>
        /// <returns>Returns the perimeter value that is of type Double.</returns>
        public double BoundsPerimeter
        {
            get
            {
                // Twice the sum of width and height; for example, bounds of 3 by 4 give 14.
                return 2.0 * (_mark.Bounds.Width + _mark.Bounds.Height);
            }
        }

        /// <summary>
        /// Create operator creates a new ImGearARTMarkStat-derived object for the object 
        /// type of the specified object.
        /// </summary>
        /// <param name="mark">[in] The mark for which to create a stats object (type is ImGearARTMark).</param>
        /// <returns>Returns a ImGearARTMarkStat object on success, else null.</returns>
        public static ImGearARTMarkStat Create(ImGearARTMark mark)
        {
            // Runs before the switch so the library is set up before any stats object is built.
            ImGearART.m_init();

            ImGearARTMarkStat stat = null;

            ImGearErrorCodes nErrorCode = ImGearErrorCodes.SUCCESS;

            // Each mark type maps to the stats class that knows its geometry; a type not listed
            // gets null plus a warning.
            switch (mark.Type)
            {
                // Selection marks get no stats object, and no warning either, unlike unknown
                // types.
                case ImGearARTMarkType.SELECT:     // Not valid for selected marks
                    break;

                case ImGearARTMarkType.RECTANGLE:
                case ImGearARTMarkType.HOLLOW_RECTANGLE:
                case ImGearARTMarkType.FILLED_RECTANGLE:
                case ImGearARTMarkType.TEXT:
                case ImGearARTMarkType.TYPED_TEXT:
                case ImGearARTMarkType.TEXT_FROM_FILE:
                case ImGearARTMarkType.TEXT_STAMP:
                case ImGearARTMarkType.ATTACH_A_NOTE:
                case ImGearARTMarkType.IMAGE:
                case ImGearARTMarkType.IMAGE_EMBEDDED:
                case ImGearARTMarkType.IMAGE_REFERENCE:
                case ImGearARTMarkType.ELLIPSE:
                case ImGearARTMarkType.HOLLOW_ELLIPSE:
                case ImGearARTMarkType.FILLED_ELLIPSE:
                case ImGearARTMarkType.CALLOUT:
                case ImGearARTMarkType.HOTSPOT:
                case ImGearARTMarkType.REDACTION:
                case ImGearARTMarkType.ENCRYPTION:
                case ImGearARTMarkType.BUTTON:
                case ImGearARTMarkType.PIN_UP_TEXT:
                case ImGearARTMarkType.HIGHLIGHTER:
                case ImGearARTMarkType.RICH_TEXT:
                case ImGearARTMarkType.POLYGON:
                case ImGearARTMarkType.HOLLOW_POLYGON:
                case ImGearARTMarkType.FILLED_POLYGON:
                case ImGearARTMarkType.AUDIO:
                    stat = new ImGearARTShapeMarkStat(mark);
                    break;

                case ImGearARTMarkType.FREEHAND_LINE:
                case ImGearARTMarkType.LINE:
                case ImGearARTMarkType.POLYLINE:
                case ImGearARTMarkType.POLYRULER:
                case ImGearARTMarkType.ARROW:
                case ImGearARTMarkType.CURVE:
                case ImGearARTMarkType.PROTRACTOR:
                case ImGearARTMarkType.RULER:
                    stat = new ImGearARTLineMarkStat(mark);
                    break;

                case ImGearARTMarkType.POINT:
                    stat = new ImGearARTPointMarkStat(mark);
                    break;

                default:
                    nErrorCode = ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE;
                    break;
            }

            // Only unmatched types warn; the method still returns null rather than throwing.
            if (nErrorCode != ImGearErrorCodes.SUCCESS)
            {
                ImGearWarning.Report(nErrorCode, Utilities.TextResolver.DecodeString(305715145) + mark.Type.ToString());

            }

            return stat;
        }

        /// <summary>This method will be removed from the public API in a future release.</summary>
        [Obsolete("EllipseArea is an internal method which will be removed from the public API in a future release.")]
        protected static double EllipseArea(double width, double height)
        {
            // Width and height are full diameters, so this is pi times the two radii; for example,
            // 4 by 2 gives 2*pi.
            return Math.PI * width * height / 4;
        }

        /// <summary>This method will be removed from the public API in a future release.</summary>
        [Obsolete("EllipsePerimeter is an internal method which will be removed from the public API in a future release.")]
        protected static double EllipsePerimeter(double width, double height)
        {
            double radiusX = width / 2;
            double radiusY = height / 2;
            // Generalised mean of the radii with exponent ln2/ln(pi/2), about 1.53; the exponent
            // is chosen so a circle gives exactly 2*pi*r.
            double x = Math.Pow(radiusX, ELLIPSE_PERIMETER_CONSTANT) + Math.Pow(radiusY, ELLIPSE_PERIMETER_CONSTANT);
            // Example: width 2, height 2 gives radii 1 and 1, x = 2, and 4 * 2^(ln(pi/2)/ln2) = 4
            // * pi/2 = 2*pi.
            return 4 * Math.Pow(x, 1 / ELLIPSE_PERIMETER_CONSTANT);
        }

        /// <summary>This method will be removed from the public API in a future release.</summary>
        [Obsolete("PolygonArea is an internal method which will be removed from the public API in a future release.")]
        protected static double PolygonArea(ImGearPoint[] points)
        {
            // Input may not be logically closed

            int i;
            double area = 0;
            for (i = 0; i < points.Length; i++)
            {
                // Wrapping to index 0 closes the polygon even when the last point does not repeat
                // the first.
                int ii = (i + 1) % points.Length;
                double x1 = points[i].X, x2 = points[ii].X;
                double y1 = points[i].Y - points[ii].Y;
                // Each edge adds a signed trapezoid against the Y axis; edges going opposite ways
                // cancel, leaving the enclosed area.
                double areaOfTrapezoid = y1 * (x1 + x2) / 2;
                area += areaOfTrapezoid;
            }

            // The sign depends on winding order, so the absolute value makes clockwise and
            // counter-clockwise input agree. An empty array gives 0; self-crossing polygons net
            // out overlapping parts.
            return Math.Abs(area);
        }

        /// <summary>This method will be removed from the public API in a future release.</summary>
        [Obsolete("PolygonPerimeter is an internal method which will be removed from the public API in a future release.")]
        protected static double PolygonPerimeter(ImGearPoint[] points, bool close)
        {
            double perimeter = 0;
            // Sums only the edges between consecutive points; zero or one point gives 0.
            for (int i = 1; i < points.Length; i++)
            {
                ImGearPoint diff = new ImGearPoint(points[i], points[i - 1]);
                perimeter += diff.GetLength();
            }

            // An open polyline has no closing edge back to the start.
            if (!close)
            {
                return perimeter;
            }

            // add in the last piece of the perimeter
            ImGearPoint diff2 = new ImGearPoint(
                points[points.Length - 1], points[0]);
            // Closing edge from the last point back to the first. An empty array reaches this line
            // and fails on indexing when close is true.
            perimeter += diff2.GetLength();
            return perimeter;
        }
    }
}
