/*
 * Computes size statistics for an annotation mark: bounding-box area and perimeter, shape area,
 * perimeter and length, each converted from pixels into a chosen measurement unit. Setting Unit or
 * Resolution rebuilds four reduced X and Y scale fractions in UpdateAspects, and each computed
 * statistic sends its pixel values through ToXUnits, ToYUnits or the two-axis ToUnit(double),
 * which use those fractions. The mark's Type picks the formula: bounding box, ellipse, a shoelace
 * sum over polygon points, point-to-point distances, or a sampled cardinal spline for curves.
 * Subscriptions made when the mark is assigned pass property and point events to handlers that
 * compare the cached bounds size and raise PropertyChanged for the affected statistics. The
 * constructor starts in the Pixel unit, whose factors are 1 and need no resolution.
 */
using System;
using ImageGear.Core;
using Utilities;

namespace ImageGear.ART
{
    /// <summary>
    /// This class represents the statistics for an ART Mark. 
    /// It calculates such things as the area and perimeter 
    /// of the ART Mark. Subclass this object while creating 
    /// new ART Marks to get accurate statistics on new Marks. 
    /// </summary>
    public class ImGearARTMarkStatistics : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Creates a new ImGearARTMarkStatistics object for the specified ART Mark.
        /// </summary>
        /// <param name="mark">
        /// The ART Mark for which statistics shall be calculated.
        /// </param>
        public ImGearARTMarkStatistics(ImGearARTMark mark)
        {
            // Assigning through the Mark setter caches the current bounds and subscribes to the
            // mark's events before any unit is chosen.
            this.Mark = mark;
            // The Pixel branch of UpdateAspects reads no resolution values, so statistics work
            // before Resolution is ever set; this assignment also raises PropertyChanged with an
            // empty name.
            this.Unit = ImGearARTMeasurementUnit.Pixel;
            // Runs after Unit, so a protractor's cached length is computed with the aspect
            // fractions at 1 rather than with the zero-valued fields present when the Mark setter
            // first ran it.
            this.UpdateEventHandlers();
        }

        /// <summary>
        /// Notifies a client that a property value has changed. This event is 
        /// raised when properties of the Mark are changed, or if the unit
        /// is switched.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged on this statistics object. By the usual convention an empty name
        /// means every property may have changed, and Unit and Resolution both use that form.
        /// </summary>
        private void TriggerPropertyChanged(string name)
        {
            // Copying the delegate to a local means the null check and the call use the same
            // subscriber list, even if a handler is removed between them.
            System.ComponentModel.PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                System.ComponentModel.PropertyChangedEventArgs args = new System.ComponentModel.PropertyChangedEventArgs(name);
                handler(this, args);
            }
        }

        /// <summary>
        /// Holds the resolution after the Resolution setter has moved it to meters; UpdateAspects
        /// reads its numerators and denominators for every unit except Pixel.
        /// </summary>
        private ImageGear.Core.ImGearResolution m_resolution;

        private ImGearARTMeasurementUnit m_unit;

        /// <summary>
        /// These four fields hold reduced fractions. X units per pixel is m_aspectNumerator /
        /// m_xDenominator, and Y units per pixel is m_yNumerator / m_yDenominator. UpdateAspects
        /// sets all four to 1 for the Pixel unit.
        /// </summary>
        private ulong m_aspectNumerator;

        private ulong m_xDenominator;
        private ulong m_yNumerator;
        private ulong m_yDenominator;

        /// <summary>
        /// Width and height seen at the last size check; CheckIfMarkHasChangedDimensions compares
        /// against it and replaces it when the size differs.
        /// </summary>
        private ImageGear.Core.IImGearRectangle m_curBounds;
        /// <summary>
        /// Cached protractor length, used to detect a change in arm length that leaves the bounds
        /// size unchanged.
        /// </summary>
        private double m_length;

        private ImGearARTMark m_mark;

        /// <summary>
        /// Gets or sets the unit in which the statistics will be calculated.
        /// </summary>
        public ImGearARTMeasurementUnit Unit
        {
            get { return m_unit; }
            set 
            {
                this.m_unit = value;
                // The aspect fractions depend on the unit, so they are rebuilt before listeners
                // hear that all statistics changed.
                this.UpdateAspects();
                this.TriggerPropertyChanged(String.Empty);
            }
        }

        /// <summary>
        /// Gets or sets the resolution on the basis of which the ART Mark
        /// statistics shall be calculated.
        /// </summary>
        public ImageGear.Core.IImGearResolution Resolution
        {
            get
            {
                return this.m_resolution;
            }

            set
            {
                // The incoming values are copied into the stored resolution, so the steps below
                // edit m_resolution and the getter returns the meter-based result, not the values
                // passed in.
                m_resolution.Units = value.Units;
                m_resolution.XNumerator = value.XNumerator;
                m_resolution.XDenominator = value.XDenominator;
                m_resolution.YNumerator = value.YNumerator;
                m_resolution.YDenominator = value.YDenominator;

                // The resolution counts as unknown only when both numerators are zero. For
                // example, 0/0 by 0/0 in any unit becomes 300/1 by 300/1 inches before the meter
                // conversion.
                if (m_resolution.XNumerator == 0 && m_resolution.YNumerator == 0)
                {
                    // assume unknown, 300 dpi
                    m_resolution.XNumerator = m_resolution.YNumerator = 300;
                    m_resolution.YDenominator = m_resolution.XDenominator = 1;
                    m_resolution.Units = ImGearResolutionUnits.INCHES;
                }

                // With NO_ABS units only the X:Y ratio is meaningful. Y is pinned to 300 per inch
                // and X keeps the same ratio, scaled by 1000000 to keep six decimals. For X 2/1
                // and Y 1/1, X becomes 600000000/1000000 (600) and Y 300000000/1000000 (300).
                if (m_resolution.Units == ImGearResolutionUnits.NO_ABS)
                {
                    m_resolution.XNumerator =
                        (int)(300000000.0
                            * ((double)m_resolution.XNumerator / (double)m_resolution.XDenominator)
                            / ((double)m_resolution.YNumerator / (double)m_resolution.YDenominator));
                    m_resolution.XDenominator = 1000000;
                    m_resolution.YNumerator = 300000000;
                    m_resolution.YDenominator = 1000000;
                    m_resolution.Units = ImGearResolutionUnits.INCHES;
                }

                // All later conversions assume meter based resolution, so this runs after the
                // defaults above and before UpdateAspects.
                m_resolution.ConvertUnits(ImGearResolutionUnits.METERS);
                
                // The scale fractions come from the resolution, so they must be rebuilt after the
                // meter conversion; listeners then get one empty-name notification covering every
                // statistic.
                this.UpdateAspects();
                this.TriggerPropertyChanged(String.Empty);
            }
        }

        /// <summary>
        /// Gets the area of the rectangular bounding box of the ART Mark. 
        /// The ImGearARTMarkStatistics.Unit property determines the unit 
        /// in which the area is calculated.
        /// </summary>
        public virtual double BoundsArea
        {
            get
            {
                // Width times height is scaled once by both the X and Y factors. With 2 units per
                // pixel on X and 3 on Y, a 10 by 5 pixel box gives 50 × 2 × 3 = 300.
                return this.ToUnit(this.Mark.Bounds.Width * this.Mark.Bounds.Height);
            }
        }

        /// <summary>
        /// Gets the perimeter of the rectangular bounding box the ART Mark. 
        /// The ImGearARTMarkStatistics.Unit property determines the unit in 
        /// which the perimeter is calculated.
        /// </summary>
        // note to implementors: Don't just multiply Area by two, but sum the width and 
        // height separately.
        public virtual double BoundsPerimeter
        {
            get
            {
                // With factors 2 and 3, a 10 by 5 pixel box gives 2 × (20 + 15) = 70, because each
                // side is scaled only by its own axis factor.
                double sum = 0.0;
                sum += this.ToXUnits(this.Mark.Bounds.Width);
                sum += this.ToYUnits(this.Mark.Bounds.Height);
                return 2 * sum;
            }
        }

        /// <summary>
        /// Gets the area of the ART Mark. The ImGearARTMarkStatistics.Unit 
        /// property determines the unit in which the area is calculated. 
        /// </summary>
        public virtual double Area
        {
            get
            {
                // The mark type picks the formula. Bounding-box types use BoundsArea, ellipses
                // treat their width and height as diameters, polygons and closed polylines or
                // freehand lines use the shoelace sum over their points, and line-like types, open
                // shapes and any unlisted type give 0.
                switch (this.Mark.Type)
                {
                    case ImGearARTMarkType.RECTANGLE:
                    case ImGearARTMarkType.IMAGE_EMBEDDED:
                    case ImGearARTMarkType.IMAGE_REFERENCE:
                    case ImGearARTMarkType.HOLLOW_RECTANGLE:
                    case ImGearARTMarkType.FILLED_RECTANGLE:
                    case ImGearARTMarkType.TYPED_TEXT:
                    case ImGearARTMarkType.TEXT_FROM_FILE:
                    case ImGearARTMarkType.TEXT_STAMP:
                    case ImGearARTMarkType.ATTACH_A_NOTE:
                    case ImGearARTMarkType.AUDIO:
                    case ImGearARTMarkType.HOTSPOT:
                    case ImGearARTMarkType.REDACTION:
                    case ImGearARTMarkType.ENCRYPTION:
                    case ImGearARTMarkType.BUTTON:
                    case ImGearARTMarkType.PIN_UP_TEXT:
                    case ImGearARTMarkType.HIGHLIGHTER:
                    case ImGearARTMarkType.RICH_TEXT:
                    case ImGearARTMarkType.CALLOUT:
                    case ImGearARTMarkType.TEXT:
                    case ImGearARTMarkType.IMAGE:
                        {
                            return this.BoundsArea;
                        }
                    case ImGearARTMarkType.ELLIPSE:
                        {
                            // The cast relies on Type matching the concrete class; if they differ,
                            // the cast throws InvalidCastException.
                            ImGearARTEllipse ellipse = (ImGearARTEllipse)this.Mark;
                            return this.EllipseAreaToUnit(ellipse.Width, ellipse.Height);
                        }
                    case ImGearARTMarkType.HOLLOW_ELLIPSE:
                        {
                            ImGearARTHollowEllipse ellipse = (ImGearARTHollowEllipse)this.Mark;
                            return this.EllipseAreaToUnit(ellipse.Width, ellipse.Height);
                        }
                    case ImGearARTMarkType.FILLED_ELLIPSE:
                        {
                            ImGearARTFilledEllipse ellipse = (ImGearARTFilledEllipse)this.Mark;
                            return this.EllipseAreaToUnit(ellipse.Width, ellipse.Height);
                        }
                    case ImGearARTMarkType.POLYGON:
                        {
                            return this.ToUnit(((ImGearARTPolygon)this.Mark).Points);
                        }
                    case ImGearARTMarkType.HOLLOW_POLYGON:
                        {
                            return this.ToUnit(((ImGearARTHollowPolygon)this.Mark).Points);
                        }
                    case ImGearARTMarkType.FILLED_POLYGON:
                        {
                            return this.ToUnit(((ImGearARTFilledPolygon)this.Mark).Points);
                        }
                    // Straight and open line-like marks enclose nothing, so they report no area.
                    case ImGearARTMarkType.LINE: // INTENTIONALLY FALL THROUGH
                    case ImGearARTMarkType.ARROW: // INTENTIONALLY FALL THROUGH
                    case ImGearARTMarkType.RULER: // INTENTIONALLY FALL THROUGH
                    case ImGearARTMarkType.PROTRACTOR: // INTENTIONALLY FALL THROUGH
                    case ImGearARTMarkType.POINT: // INTENTIONALLY FALL THROUGH
                    case ImGearARTMarkType.CURVE:
                        {
                            return 0.0;
                        }
                    case ImGearARTMarkType.POLYLINE:
                        {
                            ImGearARTPolyline polyline = (ImGearARTPolyline)this.Mark;
                            // An open polyline encloses nothing, so only a closed one gets the
                            // shoelace area of its points.
                            if (polyline.IsClosed)
                            {
                                return this.ToUnit(polyline.Points);
                            }
                            else
                            {
                                return 0.0;
                            }
                        }
                    case ImGearARTMarkType.FREEHAND_LINE:
                        {
                            ImGearARTFreeLine line = (ImGearARTFreeLine)this.Mark;
                            if (line.IsClosed)
                            {
                                return this.ToUnit(line.Points);
                            }
                            else
                            {
                                return 0.0;
                            }
                        }
                }
                return 0.0;
            }
        }

        /// <summary>
        /// Gets the perimeter of the ART Mark. The Unit property determines the unit
        /// in which the perimeter is calculated.
        /// </summary>
        public virtual double Perimeter
        {
            get
            {
                // Ellipses use the power-mean approximation, box-shaped marks use twice the summed
                // sides, and polygons or closed polylines use the closed chain of points.
                // FREEHAND_LINE is grouped with the zero-result types here, so it gives 0 whether
                // or not IsClosed is set.
                switch (this.Mark.Type)
                {
                    case ImGearARTMarkType.ELLIPSE:
                        {
                            ImGearARTEllipse ellipse = (ImGearARTEllipse)this.Mark;
                            return this.EllipsePerimeterToUnit(ellipse.Width, ellipse.Height);
                        }
                    case ImGearARTMarkType.FILLED_ELLIPSE:
                        {
                            ImGearARTFilledEllipse ellipse = (ImGearARTFilledEllipse)this.Mark;
                            return this.EllipsePerimeterToUnit(ellipse.Width, ellipse.Height);
                        }
                    case ImGearARTMarkType.HOLLOW_ELLIPSE:
                        {
                            ImGearARTHollowEllipse ellipse = (ImGearARTHollowEllipse)this.Mark;
                            return this.EllipsePerimeterToUnit(ellipse.Width, ellipse.Height);
                        }
                    case ImGearARTMarkType.RECTANGLE:
                    case ImGearARTMarkType.IMAGE_EMBEDDED:
                    case ImGearARTMarkType.IMAGE_REFERENCE:
                    case ImGearARTMarkType.HOLLOW_RECTANGLE:
                    case ImGearARTMarkType.FILLED_RECTANGLE:
                    case ImGearARTMarkType.TYPED_TEXT:
                    case ImGearARTMarkType.TEXT_FROM_FILE:
                    case ImGearARTMarkType.TEXT_STAMP:
                    case ImGearARTMarkType.ATTACH_A_NOTE:
                    case ImGearARTMarkType.AUDIO:
                    case ImGearARTMarkType.HOTSPOT:
                    case ImGearARTMarkType.REDACTION:
                    case ImGearARTMarkType.ENCRYPTION:
                    case ImGearARTMarkType.BUTTON:
                    case ImGearARTMarkType.PIN_UP_TEXT:
                    case ImGearARTMarkType.HIGHLIGHTER:
                    case ImGearARTMarkType.RICH_TEXT:
                    case ImGearARTMarkType.CALLOUT:
                    case ImGearARTMarkType.TEXT:
                    case ImGearARTMarkType.IMAGE:
                        {
                            return this.BoundsPerimeter;
                        }
                    case ImGearARTMarkType.POLYGON:
                        {
                            // Passing true adds the segment from the last point back to the first,
                            // so a triangle (0,0), (3,0), (3,4) in pixels measures 3 + 4 + 5 = 12.
                            return this.ToUnit(((ImGearARTPolygon)this.Mark).Points, true);
                        }
                    case ImGearARTMarkType.HOLLOW_POLYGON:
                        {
                            return this.ToUnit(((ImGearARTHollowPolygon)this.Mark).Points, true);
                        }
                    case ImGearARTMarkType.FILLED_POLYGON:
                        {
                            return this.ToUnit(((ImGearARTFilledPolygon)this.Mark).Points, true);
                        }
                    case ImGearARTMarkType.POLYLINE:
                        {
                            ImGearARTPolyline polyline = (ImGearARTPolyline)this.Mark;
                            // Only a closed polyline has a perimeter here; an open one still
                            // reports its path through Length.
                            if (polyline.IsClosed)
                            {
                                return this.ToUnit(polyline.Points, true);
                            }
                            else
                            {
                                return 0.0;
                            }
                        }

                    case ImGearARTMarkType.LINE: // INTENTIONALLY FALL THROUGH
                    case ImGearARTMarkType.FREEHAND_LINE: // INTENTIONALLY FALL THROUGH
                    case ImGearARTMarkType.ARROW: // INTENTIONALLY FALL THROUGH
                    case ImGearARTMarkType.RULER: // INTENTIONALLY FALL THROUGH
                    case ImGearARTMarkType.PROTRACTOR: // INTENTIONALLY FALL THROUGH
                    case ImGearARTMarkType.POINT: // INTENTIONALLY FALL THROUGH
                    case ImGearARTMarkType.CURVE:
                        {
                            return 0.0;
                        }
                }
                return 0.0;
            }
        }

        /// <summary>
        /// Gets the length of the ART Mark. The ImGearARTMarkStatistics.Unit 
        /// property determines the unit in which the length is calculated.
        /// </summary>
        public virtual double Length
        {
            get
            {
                // Length is defined for line-like marks. Lines, arrows and rulers use the straight
                // distance between their ends, polylines, freehand lines and polyrulers sum their
                // segments, curves use the sampled spline, and protractors add both arms.
                // Area-type marks and unlisted types give 0.
                switch (this.Mark.Type)
                {
                    case ImGearARTMarkType.LINE:
                        {
                            ImGearARTLine line = (ImGearARTLine)this.Mark;
                            return this.ToUnit(line.StartPoint, line.EndPoint);
                        }
                    case ImGearARTMarkType.FREEHAND_LINE:
                        {
                            ImGearARTFreeLine freehand = (ImGearARTFreeLine)this.Mark;
                            // The closing segment from the last point to the first is counted only
                            // when the freehand line is closed.
                            return this.ToUnit(freehand.Points, freehand.IsClosed);
                        }
                    case ImGearARTMarkType.CURVE:
                        {
                            return this.ToUnit();
                        }
                    case ImGearARTMarkType.ARROW:
                        {
                            ImGearARTArrow arrow = (ImGearARTArrow)this.Mark;
                            return this.ToUnit(arrow.StartPoint, arrow.EndPoint);
                        }
                    case ImGearARTMarkType.RULER:
                        {
                            ImGearARTRuler ruler = (ImGearARTRuler)this.Mark;
                            return this.ToUnit(ruler.StartPoint, ruler.EndPoint);
                        }

                    case ImGearARTMarkType.POLYRULER:
                        {
                            ImGearARTPolyRuler ruler = (ImGearARTPolyRuler)this.Mark;
                            // A polyruler is always measured as an open chain, so no closing
                            // segment is added.
                            return this.ToUnit(ruler.Points, false);
                        }

                    case ImGearARTMarkType.PROTRACTOR:
                        {
                            ImGearARTProtractor p = (ImGearARTProtractor)this.Mark;
                            // Each arm runs from the head point to one end, and the result is
                            // their summed length, not an angle. For example, head (0,0), start
                            // (3,4) and end (6,8) in pixels give 5 + 10 = 15.
                            double slope1 = this.ToUnit(p.StartPoint, p.HeadPoint);
                            double slope2 = this.ToUnit(p.EndPoint, p.HeadPoint);
                            return slope1 + slope2;
                        }
                    case ImGearARTMarkType.POLYLINE:
                        {
                            ImGearARTPolyline polyline = (ImGearARTPolyline)this.Mark;
                            return this.ToUnit(polyline.Points, polyline.IsClosed);
                        }
                    case ImGearARTMarkType.RECTANGLE: // INTENTIONALLY FALL THROUGH
                    case ImGearARTMarkType.ELLIPSE: // INTENTIONALLY FALL THROUGH
                    case ImGearARTMarkType.HOLLOW_RECTANGLE: // INTENTIONALLY FALL THROUGH
                    case ImGearARTMarkType.FILLED_RECTANGLE: // INTENTIONALLY FALL THROUGH
                    case ImGearARTMarkType.HOLLOW_ELLIPSE: // INTENTIONALLY FALL THROUGH
                    case ImGearARTMarkType.FILLED_ELLIPSE: // INTENTIONALLY FALL THROUGH
                    case ImGearARTMarkType.POLYGON: // INTENTIONALLY FALL THROUGH
                    case ImGearARTMarkType.HOLLOW_POLYGON: // INTENTIONALLY FALL THROUGH
                    case ImGearARTMarkType.FILLED_POLYGON: // INTENTIONALLY FALL THROUGH
                    case ImGearARTMarkType.TYPED_TEXT: // INTENTIONALLY FALL THROUGH
                    case ImGearARTMarkType.TEXT_FROM_FILE: // INTENTIONALLY FALL THROUGH
                    case ImGearARTMarkType.TEXT_STAMP: // INTENTIONALLY FALL THROUGH
                    case ImGearARTMarkType.ATTACH_A_NOTE: // INTENTIONALLY FALL THROUGH
                    case ImGearARTMarkType.AUDIO: // INTENTIONALLY FALL THROUGH
                    case ImGearARTMarkType.REDACTION: // INTENTIONALLY FALL THROUGH
                    case ImGearARTMarkType.ENCRYPTION: // INTENTIONALLY FALL THROUGH
                    case ImGearARTMarkType.BUTTON: // INTENTIONALLY FALL THROUGH
                    case ImGearARTMarkType.PIN_UP_TEXT: // INTENTIONALLY FALL THROUGH
                    case ImGearARTMarkType.HIGHLIGHTER: // INTENTIONALLY FALL THROUGH
                    case ImGearARTMarkType.RICH_TEXT: // INTENTIONALLY FALL THROUGH
                    case ImGearARTMarkType.HOTSPOT: // INTENTIONALLY FALL THROUGH
                    case ImGearARTMarkType.CALLOUT:
                        {
                            return 0.0;
                        }
                }
                return 0.0;
            }
        }

        /// <summary>
        /// Approximates a curve's length by treating each pair of neighbouring points as a cardinal
        /// spline segment. Each segment is sampled with M at steps of 0.01 in t, every sample is
        /// converted to units, and the straight distances between successive samples are summed.
        /// Fewer than two points give 0, and exactly two give their straight distance. The cast
        /// requires the mark to be a curve.
        /// </summary>
        internal double ToUnit() // for ImGearARTCurve
        {
            double sum = 0.0;
            
            ImGearARTCurve curve = (ImGearARTCurve)this.Mark;
            ImageGear.Core.ImGearPoint[] points = curve.Points;
            double tension = curve.Tension;

            if (points.Length < 2)
                return 0.0;

            // cardinal spline algorithm
            // 1 segment for 2 points
            if (points.Length == 2)
                return this.ToUnit(points[0], points[1]);

            // The outer loop runs once per segment, so there are count − 1 segments in all.
            int count = points.Length;
            for (int i = 0; i < count - 1; i++)
            {
                // The four indices form the control window around the segment from p1 to p2, and
                // clamping at the ends repeats the first or last point. With 4 points, i = 0 uses
                // 0,0,1,2, i = 1 uses 0,1,2,3 and i = 2 uses 1,2,3,3.
                int p0 = i - 1;
                int p1 = i;
                int p2 = i + 1;
                int p3 = i + 2;

                if (p0 < 0)
                    p0 = 0;
                if (p2 > count - 1)
                    p2 = count - 1;
                if (p3 > count - 1)
                    p3 = count - 1;

                // P0(Xp0,Yp0), P1(Xp1,Yp1), P2(Xp2,Yp2), P3(Xp3,Yp3)
                ImageGear.Core.ImGearPoint pts0 = points[p0];
                ImageGear.Core.ImGearPoint pts1 = points[p1];
                ImageGear.Core.ImGearPoint pts2 = points[p2];
                ImageGear.Core.ImGearPoint pts3 = points[p3];

                // Sampling starts from P1 itself. Because M at t = 0 returns P1, the first sample
                // adds no length.
                ImageGear.Core.ImGearDoublePoint lastPoint = new ImGearDoublePoint(this.ToXUnits(pts1.X), this.ToYUnits(pts1.Y));
                for (double t = 0.0; t <= 1.0; t += 0.01)
                {
                    // Interpolation runs in pixel coordinates and only each sample is scaled. This
                    // matches scaling the control points first, because the per-axis conversion is
                    // linear.
                    double Xt = M(t, pts0.X, pts1.X, pts2.X, pts3.X, tension);
                    double Yt = M(t, pts0.Y, pts1.Y, pts2.Y, pts3.Y, tension);
                    ImageGear.Core.ImGearDoublePoint p = new ImageGear.Core.ImGearDoublePoint(this.ToXUnits(Xt), this.ToYUnits(Yt));
                    // Each chord is measured between already-converted points, so unequal X and Y
                    // factors are applied before the distance is taken.
                    sum += new ImageGear.Core.ImGearDoublePoint(lastPoint, p).GetLength();
                    lastPoint = p;
                }
            }

            return sum;
        }

        /// <summary>
        /// Evaluates one coordinate of a cubic Hermite segment that runs from P1 at t = 0 to P2 at
        /// t = 1, with end tangents tau·(P2−P0) and tau·(P3−P1). With tau 0.5 and points 0, 0, 10,
        /// 10, the tangents are both 5 and the value at t = 0.5 is 0 + 5 + 0.625 − 0.625 = 5.
        /// </summary>
        private static double M(double t, double P0, double P1, double P2, double P3,
            double tau)
        {
            double a = tau * (P2 - P0);
            double b = tau * (P3 - P1);
            double t2 = t * t;
            double t3 = t2 * t;

            return (2.0 * t3 - 3.0 * t2 + 1.0) * P1 +
                    (-2.0 * t3 + 3.0 * t2) * P2 +
                    (t3 - 2.0 * t2 + t) * a +
                    (t3 - t2) * b;
        }

        /// <summary>
        /// Gets a reference to the ART Mark for these statistics. 
        /// </summary>
        protected ImGearARTMark Mark
        {
            get
            {
                return m_mark;
            }
            // Each assignment re-caches the bounds and subscribes this object to the new mark's
            // events through UpdateEventHandlers.
            private set
            {
                m_mark = value;
                this.UpdateEventHandlers();
            }
        }

        /// <summary>
        /// Units per pixel along X, for example 1.0 for Pixel, or 2.0 once UpdateAspects stores
        /// 2/1.
        /// </summary>
        protected double AspectX
        {
            get
            {
                return (double)this.m_aspectNumerator / (double)this.m_xDenominator;
            }
        }

        /// <summary>
        /// Units per pixel along Y, built from the Y fraction exactly as AspectX uses the X
        /// fraction.
        /// </summary>
        protected double AspectY
        {
            get
            {
                return (double)this.m_yNumerator / (double)this.m_yDenominator;
            }
        }

        /// <summary>
        /// Caches the mark's bounds and, for a protractor, its length. It then subscribes
        /// Mark_PropertyChanged for every mark, and the point handlers for point-based types, so
        /// that statistics notifications follow edits. It reads Length, so for a protractor the
        /// aspect fractions need to be set before it runs.
        /// </summary>
        private void UpdateEventHandlers()
        {
            // These cached bounds are the baseline for the first size comparison after an edit.
            this.m_curBounds = (ImGearRectangle)this.Mark.Bounds;
            this.m_length = 0.0;
            if (this.Mark.Type == ImGearARTMarkType.PROTRACTOR)
            {
                // NOTE: Length of ImGearARTProtractor is calculated 
                // differently and has to be recalculated if start,
                // end, and head points are all changed.
                m_length = this.Length;
            }

            this.Mark.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(Mark_PropertyChanged);

            // Polygons, polylines, freehand lines, curves and polyrulers report point edits
            // through separate events. All of them go to UpdatePoints, which chooses notifications
            // by type; other mark types get only the property subscription above.
            switch (this.Mark.Type)
            {
                case ImGearARTMarkType.POLYGON:
                {
                    ImGearARTPolygon polygon = (ImGearARTPolygon)this.Mark;
                    polygon.PointAdded += new ImGearARTMarkPointEventHandler(Polygon_PointChanged);
                    polygon.PointChanged += new ImGearARTMarkPointEventHandler(Polygon_PointChanged);
                    polygon.PointsRemoved += new ImGearARTMarkEventHandler(Polygon_PointsRemoved);
                    break;
                }
                case ImGearARTMarkType.FILLED_POLYGON:
                {
                    ImGearARTFilledPolygon polygon = (ImGearARTFilledPolygon)this.Mark;
                    polygon.PointAdded += new ImGearARTMarkPointEventHandler(Polygon_PointChanged);
                    polygon.PointChanged += new ImGearARTMarkPointEventHandler(Polygon_PointChanged);
                    polygon.PointsRemoved += new ImGearARTMarkEventHandler(Polygon_PointsRemoved);
                    break;
                }
                case ImGearARTMarkType.POLYLINE:
                {
                    ImGearARTPolyline polyline = (ImGearARTPolyline)this.Mark;
                    polyline.PointAdded += new ImGearARTMarkPointEventHandler(Polygon_PointChanged);
                    polyline.PointChanged += new ImGearARTMarkPointEventHandler(Polygon_PointChanged);
                    polyline.PointsRemoved += new ImGearARTMarkEventHandler(Polygon_PointsRemoved);
                    break;
                }
                case ImGearARTMarkType.FREEHAND_LINE:
                {
                    ImGearARTFreeLine line = (ImGearARTFreeLine)this.Mark;
                    line.PointAdded += new ImGearARTMarkPointEventHandler(Polygon_PointChanged);
                    line.PointChanged += new ImGearARTMarkPointEventHandler(Polygon_PointChanged);
                    line.PointsRemoved += new ImGearARTMarkEventHandler(Polygon_PointsRemoved);
                    break;
                }
                case ImGearARTMarkType.HOLLOW_POLYGON:
                {
                    ImGearARTHollowPolygon polygon = (ImGearARTHollowPolygon)this.Mark;
                    polygon.PointAdded += new ImGearARTMarkPointEventHandler(Polygon_PointChanged);
                    polygon.PointChanged += new ImGearARTMarkPointEventHandler(Polygon_PointChanged);
                    polygon.PointsRemoved += new ImGearARTMarkEventHandler(Polygon_PointsRemoved);
                    break;
                }

                case ImGearARTMarkType.CURVE:
                {
                    ImGearARTCurve curve = (ImGearARTCurve)this.Mark;
                    curve.PointAdded += new ImGearARTMarkPointEventHandler(Polygon_PointChanged);
                    curve.PointChanged += new ImGearARTMarkPointEventHandler(Polygon_PointChanged);
                    curve.PointsRemoved += new ImGearARTMarkEventHandler(Polygon_PointsRemoved);
                    break;
                }

                case ImGearARTMarkType.POLYRULER:
                {
                    ImGearARTPolyRuler polygon = (ImGearARTPolyRuler)this.Mark;
                    polygon.PointAdded += new ImGearARTMarkPointEventHandler(Polygon_PointChanged);
                    polygon.PointChanged += new ImGearARTMarkPointEventHandler(Polygon_PointChanged);
                    polygon.PointsRemoved += new ImGearARTMarkEventHandler(Polygon_PointsRemoved);
                    break;
                }
            }
        }

        /// <summary>
        /// Returns true for marks whose Area and Perimeter come from the bounding box or the
        /// ellipse size, so a size change is enough to announce them again. Line-based and
        /// point-based marks, and unlisted types, return false, and their updates come from the
        /// point handlers and the name checks below.
        /// </summary>
        private bool RequiresUpdate (ImGearARTMarkType type)
        {
            switch (this.m_mark.Type)
            {
                case ImGearARTMarkType.RECTANGLE:
                case ImGearARTMarkType.IMAGE_EMBEDDED:
                case ImGearARTMarkType.IMAGE_REFERENCE:
                case ImGearARTMarkType.HOLLOW_RECTANGLE:
                case ImGearARTMarkType.FILLED_RECTANGLE:
                case ImGearARTMarkType.TYPED_TEXT:
                case ImGearARTMarkType.TEXT_FROM_FILE:
                case ImGearARTMarkType.TEXT_STAMP:
                case ImGearARTMarkType.ATTACH_A_NOTE:
                    return true;
                case ImGearARTMarkType.LINE:
                case ImGearARTMarkType.FREEHAND_LINE:
                    return false;

                case ImGearARTMarkType.ELLIPSE:
                case ImGearARTMarkType.HOLLOW_ELLIPSE:
                case ImGearARTMarkType.FILLED_ELLIPSE:
                case ImGearARTMarkType.AUDIO:
                case ImGearARTMarkType.HOTSPOT:
                case ImGearARTMarkType.REDACTION:
                case ImGearARTMarkType.ENCRYPTION:
                case ImGearARTMarkType.BUTTON:
                case ImGearARTMarkType.PIN_UP_TEXT:
                case ImGearARTMarkType.HIGHLIGHTER:
                case ImGearARTMarkType.RICH_TEXT:
                case ImGearARTMarkType.CALLOUT:
                    return true;
                case ImGearARTMarkType.ARROW:
                case ImGearARTMarkType.RULER:
                case ImGearARTMarkType.PROTRACTOR:
                case ImGearARTMarkType.POINT:
                case ImGearARTMarkType.CURVE:
                    return false;
                case ImGearARTMarkType.POLYGON:
                case ImGearARTMarkType.HOLLOW_POLYGON:
                case ImGearARTMarkType.POLYLINE:
                case ImGearARTMarkType.FILLED_POLYGON:
                    return false;

                case ImGearARTMarkType.TEXT:
                case ImGearARTMarkType.IMAGE:
                    return true;

                case ImGearARTMarkType.POLYRULER:
                    return false;
            }
            return false;
        }

        /// <summary>
        /// Turns a property change on the mark into notifications on this object, driven by the
        /// cached bounds size and, for protractors, the cached length.
        /// </summary>
        private void Mark_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // This one property name is dropped before any check, so an edit reported under it
            // never updates the cached size.
            if (e.PropertyName == TextResolver.DecodeString(305715192))
            {
                return;
            }

            // For bounds-driven types, a change in size raises two extra notifications.
            // CheckIfMarkHasChangedDimensions also stores the new size, so once a change is
            // recorded here the check below returns false for the same event.
            if (RequiresUpdate(((ImGearARTMark)sender).Type) && this.CheckIfMarkHasChangedDimensions())
            {
                this.TriggerPropertyChanged(TextResolver.DecodeString(305715195));
                this.TriggerPropertyChanged(TextResolver.DecodeString(305715192));
            }

            // These three names trigger a size check for every type. If the size is unchanged, a
            // protractor still compares its recomputed length with the cache, because moving an
            // arm end can keep the bounds size yet change the length.
            if (e.PropertyName == TextResolver.DecodeString(305715194)
                || e.PropertyName == TextResolver.DecodeString(305715173)
                || e.PropertyName == TextResolver.DecodeString(305715197))
            {
                if (this.CheckIfMarkHasChangedDimensions())
                {
                    this.TriggerPropertyChanged(TextResolver.DecodeString(305715195));
                    if (Mark.Type == ImGearARTMarkType.PROTRACTOR)
                    {
                        // Refreshing the cache here stops a later event with no resize from
                        // reporting the same length change again.
                        this.m_length = Length;
                    }
                    this.TriggerPropertyChanged(TextResolver.DecodeString(305715175));
                    this.TriggerPropertyChanged(TextResolver.DecodeString(305715194));
                }
                else if (Mark.Type == ImGearARTMarkType.PROTRACTOR)
                {
                    if (Length != this.m_length)
                    {
                        this.TriggerPropertyChanged(TextResolver.DecodeString(305715196));
                        this.m_length = Length;
                    }
                }
            }
        }

        /// <summary>
        /// Point removal, point addition and point change all lead to UpdatePoints; the event
        /// arguments are not used.
        /// </summary>
        private void Polygon_PointsRemoved(object sender, ImGearARTMarkEventArgs e)
        {
            UpdatePoints();
        }

        private void Polygon_PointChanged(object sender, ImGearARTMarkPointEventArgs e)
        {
            UpdatePoints();
        }

        /// <summary>
        /// Chooses notifications by mark type after a point edit. Every branch calls
        /// CheckIfMarkHasChangedDimensions, even where the result is ignored, so the cached size
        /// stays current for the next comparison. The default branch serves curves and polyrulers,
        /// the remaining types that subscribe to point events.
        /// </summary>
        private void UpdatePoints()
        {
            switch (this.Mark.Type)
            {
                case ImGearARTMarkType.FILLED_POLYGON: // intentionally fall through
                case ImGearARTMarkType.HOLLOW_POLYGON: // intentionally fall through
                case ImGearARTMarkType.POLYGON:
                {
                    // Any point edit can change a polygon's area and perimeter without changing
                    // its bounds size, so these two notifications are raised every time; the size
                    // check then refreshes the cache.
                    this.TriggerPropertyChanged(TextResolver.DecodeString(305715197));
                    this.TriggerPropertyChanged(TextResolver.DecodeString(305715199));
                    this.CheckIfMarkHasChangedDimensions();
                    break;
                }
                case ImGearARTMarkType.POLYLINE:
                {
                    // A closed polyline's area and perimeter change with any point edit, so its
                    // notifications are raised regardless of the size check. An open one notifies
                    // only on a size change.
                    if (((ImGearARTPolyline)this.Mark).IsClosed)
                    {
                        this.CheckIfMarkHasChangedDimensions();
                        this.TriggerPropertyChanged(TextResolver.DecodeString(305715175));
                        this.TriggerPropertyChanged(TextResolver.DecodeString(305715194));
                    }
                    else
                    {
                        if (this.CheckIfMarkHasChangedDimensions())
                        {
                            this.TriggerPropertyChanged(TextResolver.DecodeString(305715199));
                            this.TriggerPropertyChanged(TextResolver.DecodeString(305715195));
                        }
                    }
                    // Raised after either branch, whether or not the size changed.
                    this.TriggerPropertyChanged(TextResolver.DecodeString(305715174));
                    break;
                }
                case ImGearARTMarkType.FREEHAND_LINE:
                {
                    ImGearARTFreeLine line = (ImGearARTFreeLine)this.Mark;
                    // A closed freehand line notifies whenever a point changes, and an open one
                    // only when its size changes, as with polylines.
                    if (line.IsClosed)
                    {
                        this.CheckIfMarkHasChangedDimensions();
                        this.TriggerPropertyChanged(TextResolver.DecodeString(305715195));
                        this.TriggerPropertyChanged(TextResolver.DecodeString(305715192));
                    }
                    else
                    {
                        if (this.CheckIfMarkHasChangedDimensions())
                        {
                            this.TriggerPropertyChanged(TextResolver.DecodeString(305715194));
                            this.TriggerPropertyChanged(TextResolver.DecodeString(305715196));
                        }
                    }
                    // Raised after either branch, whether or not the size changed.
                    this.TriggerPropertyChanged(TextResolver.DecodeString(305715196));
                    break;
                }
                default:
                {
                    // Curves and polyrulers announce size-related statistics only when the bounds
                    // size changes.
                    if (this.CheckIfMarkHasChangedDimensions())
                    {
                        this.TriggerPropertyChanged(TextResolver.DecodeString(305715195));
                        this.TriggerPropertyChanged(TextResolver.DecodeString(305715198));
                    }
                    // Raised for every point edit on these types, even when the size is unchanged.
                    this.TriggerPropertyChanged(TextResolver.DecodeString(305715194));
                    break;
                }
            }
        }

        /// <summary>
        /// Compares only width and height with the cached bounds, so moving a mark without resizing
        /// returns false. When the size differs, it raises two notifications and stores the new
        /// bounds, so a repeat call for the same event returns false; callers depend on that order.
        /// </summary>
        private bool CheckIfMarkHasChangedDimensions()
        {
            ImageGear.Core.ImGearRectangle bounds = this.Mark.Bounds;
            if (m_curBounds.Width == bounds.Width && m_curBounds.Height == bounds.Height)
            {
                return false;
            }

            this.TriggerPropertyChanged(TextResolver.DecodeString(305715197));
            this.TriggerPropertyChanged(TextResolver.DecodeString(305715193));
            m_curBounds = (IImGearRectangle)bounds;
            return true;
        }

        /// <summary>
        /// Approximates the perimeter from the semi-axes a and b as 4·(a^s + b^s)^(1/s), with s =
        /// ln 2 / ln(π/2), about 1.535. For a circle of radius r this gives 4·2^(1/s)·r = 4·(π/2)·r
        /// = 2πr, and for b = 0 it gives 4a. Each semi-axis is scaled on its own axis before the
        /// powers, so unequal X and Y resolutions are honoured.
        /// </summary>
        private double EllipsePerimeterToUnit(double diameter1, double diameter2)
        {
            double invEccentricity2 = Math.Log(2.0) / Math.Log((double)Math.PI / 2.0);
            double x = this.ToXUnits(diameter1 / 2.0); 
            double y = this.ToYUnits(diameter2 / 2.0); 
            double num = Math.Pow(x, invEccentricity2) + Math.Pow(y, invEccentricity2);
            return 4.0 * Math.Pow(num, 1.0 / invEccentricity2);
        }
        
        /// <summary>
        /// Sums the straight lengths between consecutive points, scaling each difference per axis
        /// before the square root; squaring makes the direction irrelevant. For points (0,0),
        /// (3,4), (6,0) in pixels, an open chain gives 10 and a closed one adds 6 for 16. With
        /// isClosed set, the array needs at least one point, because the closing segment reads its
        /// first and last entries.
        /// </summary>
        private double ToUnit(ImageGear.Core.ImGearPoint[] points, bool isClosed)
        {
            double length = 0.0;
            
            int i;
            for (i = 1; i < points.Length; i++)
            {
                ImageGear.Core.ImGearPoint diff = new ImageGear.Core.ImGearPoint(points[i], points[i - 1]);
                double diffWidthInUnits = this.ToXUnits(diff.X);
                double diffHeightInUnits = this.ToYUnits(diff.Y);
                length += Math.Sqrt(diffWidthInUnits * diffWidthInUnits + diffHeightInUnits * diffHeightInUnits);
            }

            if (isClosed)
            {
                ImageGear.Core.ImGearPoint diff = new ImageGear.Core.ImGearPoint(points[points.Length - 1], points[0]);
                double diffWidthInUnits = this.ToXUnits(diff.X);
                double diffHeightInUnits = this.ToYUnits(diff.Y);
                length += Math.Sqrt(diffWidthInUnits * diffWidthInUnits + diffHeightInUnits * diffHeightInUnits);
            }
            return length;
        }

        /// <summary>
        /// Distance between two points, scaling the absolute X and Y differences separately. With X
        /// at 2 units per pixel and Y at 1, points (0,0) and (3,4) give sqrt(36 + 16) ≈ 7.21.
        /// </summary>
        private double ToUnit(ImageGear.Core.ImGearPoint p1, ImageGear.Core.ImGearPoint p2)
        {
            double diff1 = this.ToXUnits(Math.Abs(p1.X - p2.X));
            double diff2 = this.ToYUnits(Math.Abs(p1.Y - p2.Y));
            return Math.Sqrt(diff1 * diff1 + diff2 * diff2);
        }

        /// <summary>
        /// Unit aspect numerators and denominators are used to convert pixels to desired units
        /// </summary>
        private void UpdateAspects()
        {
            // For Pixel every fraction is 1/1, so the conversions return their input unchanged and
            // no resolution is read.
            if (this.m_unit == ImGearARTMeasurementUnit.Pixel)
            {
                // 1 px == 1 px
                this.m_yNumerator = this.m_aspectNumerator = 1;
                this.m_yDenominator = this.m_xDenominator = 1;
                return;
            }
            else
            {
                // Each factor is (unit AspectNumerator × resolution denominator) / (unit
                // AspectDenominator × resolution numerator), which is the unit aspect divided by
                // pixels per meter. With AspectNumerator 100, AspectDenominator 1 and X resolution
                // 50/1, this gives 100/50, reduced to 2/1, so a 10-pixel width becomes 20 units.
                ulong test1 = (ulong)this.m_unit.AspectNumerator * (ulong) this.m_resolution.XDenominator;
                ulong test2 = (ulong)this.m_unit.AspectNumerator * (ulong) this.m_resolution.YDenominator;
                ulong test3 = (ulong)this.m_unit.AspectDenominator * (ulong) this.m_resolution.XNumerator;
                ulong test4 = (ulong)this.m_unit.AspectDenominator * (ulong) this.m_resolution.YNumerator;

                // Each product is divided back by its first factor, and a mismatch means the ulong
                // multiplication wrapped. The numerators are then rebuilt by dividing in double
                // and truncating toward zero, with the unit's AspectDenominator as both
                // denominators.
                if ((ulong)(test1 / (ulong)this.m_unit.AspectNumerator) != (ulong)this.m_resolution.XDenominator ||
                    (ulong)(test2 / (ulong)this.m_unit.AspectNumerator) != (ulong)this.m_resolution.YDenominator ||
                    (ulong)(test3 / (ulong)this.m_unit.AspectDenominator) != (ulong)this.m_resolution.XNumerator ||
                    (ulong)(test4 / (ulong)this.m_unit.AspectDenominator) != (ulong)this.m_resolution.YNumerator)
                {
                    test1 = (ulong)((double)this.m_unit.AspectNumerator / this.m_resolution.XNumerator * this.m_resolution.XDenominator);
                    test2 = (ulong)((double)this.m_unit.AspectNumerator / this.m_resolution.YNumerator * this.m_resolution.YDenominator);
                    test3 = (ulong)this.m_unit.AspectDenominator;
                    test4 = (ulong)this.m_unit.AspectDenominator;
                }

                // Dividing each pair by its greatest common divisor stores the smallest equivalent
                // fraction; for example, 100/50 becomes 2/1.
                ulong gcd = GCD(test1, test3);
                test1 /= gcd;
                test3 /= gcd;

                gcd = GCD(test2, test4);
                test2 /= gcd;
                test4 /= gcd;

                m_aspectNumerator = test1;
                m_yNumerator = test2;

                m_xDenominator = test3;
                m_yDenominator = test4;
            }
        }

        /// <summary>
        /// Euclid's algorithm replaces (m, n) with (n, m mod n) until n is 0. GCD(100, 50) gives 50
        /// after one step, and GCD(m, 0) returns m.
        /// </summary>
        private static ulong GCD(ulong m, ulong n)
        {
            while (n != 0)
            {
                ulong t = m % n;
                m = n;
                n = t;
            }
            return m;
        }

        /// <summary>
        /// Scales an area by applying the X fraction and then the Y fraction, so one square pixel
        /// becomes X × Y square units. With fractions 2/1 and 3/1, 50 square pixels become 300.
        /// </summary>
        private double ToUnit(double pelWidth)
        {
            pelWidth /= m_xDenominator;
            pelWidth *= m_aspectNumerator;
            pelWidth /= m_yDenominator;
            pelWidth *= m_yNumerator;
            return pelWidth;
        }

        /// <summary>
        /// Converts a horizontal pixel distance with the X fraction. A negative input stays
        /// negative, so callers take absolute values or square the result.
        /// </summary>
        private double ToXUnits(double width)
        {
            double widthInUnits = width;
            widthInUnits /= m_xDenominator;
            widthInUnits *= m_aspectNumerator;
            return widthInUnits;
        }

        /// <summary>
        /// Converts a vertical pixel distance with the Y fraction; with 3/1, a 5-pixel height
        /// becomes 15 units.
        /// </summary>
        private double ToYUnits(double height)
        {
            double heightInUnits = height;
            heightInUnits /= m_yDenominator;
            heightInUnits *= m_yNumerator;
            return heightInUnits;
        }

        /// <summary>
        /// Computes polygon area with the trapezoid form of the shoelace formula, pairing each
        /// point with its predecessor; j starts at the last index, so the closing edge is included.
        /// The signed sum depends on winding order, hence the absolute value after scaling. The
        /// square (0,0), (2,0), (2,2), (0,2) sums to −4 and gives 4 square pixels, and an empty
        /// array gives 0.
        /// </summary>
        private double ToUnit(ImageGear.Core.ImGearPoint[] points)
        {
            int i = 0, j;
            double a = 0;

            int count = points.Length;
            for (j = count - 1, i = 0; i < count; j = i++)
            {
                double sum = points[j].X + points[i].X;
                double heightX = points[j].Y - points[i].Y;
                double temp = heightX * sum / 2.0;
                a += temp;
            }
            return Math.Abs(this.ToUnit(a));
        }

        /// <summary>
        /// Ellipse area is π·d1·d2/4, which equals π times the two semi-axes, scaled by both axis
        /// factors; diameters 4 and 2 give 2π ≈ 6.28 square pixels.
        /// </summary>
        private double EllipseAreaToUnit(double diameter1, double diameter2)
        {
            return this.ToUnit((Math.PI * diameter1 * diameter2) / 4);
        }
    }
}
