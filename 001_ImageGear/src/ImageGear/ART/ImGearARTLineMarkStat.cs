/*
 * Computes the total length of a line-like annotation mark by switching on its mark type. Straight
 * marks measure the distance between their two endpoints, and polyline-style marks use the base
 * class's perimeter helper. A protractor adds up its two arms. Curves are measured by sampling a
 * cubic Hermite spline through the control points and summing the short chords between samples,
 * with the mark's tension scaling the tangents.
 */
using System;
using ImageGear.Core;
namespace ImageGear.ART
{
    /// <summary>
    /// Contains properties or methods for getting line mark's statistics
    /// </summary>
    public class ImGearARTLineMarkStat : ImGearARTMarkStat
    {
        #region Build-in Constructor
        internal ImGearARTLineMarkStat(ImGearARTMark mark) : base(mark) { }
        #endregion
        
        #region Build-in Properties
        /// <summary>
        /// Gets total length of all the segmentations
        /// </summary>
        public double Length
        {
            get
            {
                // Each case casts the held mark to the class matching its type, and any type not
                // listed yields 0.0.
                switch(Mark.Type)
                {
                    case ImGearARTMarkType.LINE :
                        return new ImGearPoint((_mark as ImGearARTLine).StartPoint, (_mark as ImGearARTLine).EndPoint).GetLength();
                    case ImGearARTMarkType.RULER :
                        return new ImGearPoint((_mark as ImGearARTRuler).StartPoint, (_mark as ImGearARTRuler).EndPoint).GetLength();
                    case ImGearARTMarkType.POLYRULER :
                        // A ruler chain is always measured as open, so no closing segment back to
                        // the first point is counted.
                        return ImGearARTMarkStat.PolygonPerimeter((_mark as ImGearARTPolyRuler).Points, false);
                    case ImGearARTMarkType.ARROW :
                        return new ImGearPoint((_mark as ImGearARTArrow).StartPoint, (_mark as ImGearARTArrow).EndPoint).GetLength();
                    case ImGearARTMarkType.CURVE :
                        return CalcCurveLength();
                    case ImGearARTMarkType.PROTRACTOR :
                        // Both arms end at the head point, so the length is the sum of the two
                        // arms, not the distance between the start and end points.
                        ImGearPoint angle1 = new ImGearPoint((_mark as ImGearARTProtractor).StartPoint, (_mark as ImGearARTProtractor).HeadPoint);
                        ImGearPoint angle2 = new ImGearPoint((_mark as ImGearARTProtractor).EndPoint, (_mark as ImGearARTProtractor).HeadPoint);
                        return angle1.GetLength() + angle2.GetLength();
                    case ImGearARTMarkType.POLYLINE :
                        return ImGearARTMarkStat.PolygonPerimeter((_mark as ImGearARTPolyline).Points, (_mark as ImGearARTPolyline).IsClosed);
                    case ImGearARTMarkType.FREEHAND_LINE :
                        return ImGearARTMarkStat.PolygonPerimeter((_mark as ImGearARTFreeLine).Points, (_mark as ImGearARTFreeLine).IsClosed);
                    default :
                        return 0.0;
                }
            }
        }
        #endregion
        
        #region Private Methods
        private double CalcCurveLength()
        {
            double result = 0.0;
            ImGearPoint[] pts = (_mark as ImGearARTCurve).Points;
            double tension = (_mark as ImGearARTCurve).Tension;
            // Fewer than two points give no segment, and exactly two points are measured as a
            // straight line.
            if (pts.Length < 2) return 0.0;
            else if (pts.Length == 2) return new ImGearPoint(pts[0], pts[1]).GetLength();
            
            for (int i = 0; i < pts.Length-1; i++)
            {
                // Neighbor indices are clamped at the ends. For three points, segment 0 uses
                // indices 0,0,1,2 and segment 1 uses 0,1,2,2, so each end tangent is built from
                // the endpoint itself.
                int p0 = i - 1, p1 = i, p2 = i + 1, p3 = i + 2;
                if (p0 < 0)
                    p0 = 0;
                if (p2 > pts.Length-1) 
                    p2 = pts.Length -1;
                if (p3 > pts.Length-1)
                    p3 = pts.Length -1;
                
                ImGearPoint pt0 = pts[p0];
                ImGearPoint pt1 = pts[p1];
                ImGearPoint pt2 = pts[p2];
                ImGearPoint pt3 = pts[p3];
                
                // Sampling starts at pt1 because the spline at u = 0 returns p1, so the first
                // chord adds nothing.
                ImGearDoublePoint prevpoint = new ImGearDoublePoint((double)pt1.X, (double)pt1.Y);
                for (double u = 0.0; u <= 1; u += 0.01)
                {
                    double xx = CalcCurvePoint(u, pt0.X, pt1.X, pt2.X, pt3.X, tension);
                    double yy = CalcCurvePoint(u, pt0.Y, pt1.Y, pt2.Y, pt3.Y, tension);
                    ImGearDoublePoint newPoint = new ImGearDoublePoint(xx, yy);
                    
                    // Summing the chords between samples never exceeds the true arc length.
                    result += new ImGearDoublePoint(prevpoint, newPoint).GetLength();
                    prevpoint = newPoint;
                }
            }
            return result;
        }
        private double CalcCurvePoint(double t, double p0, double p1, double p2, double p3, double alpha)
        {
            // The tangents at p1 and p2 are the differences between neighbors, scaled by the
            // tension. At t = 0 the result is p1 and at t = 1 it is p2, so consecutive segments
            // join.
            double m0 = alpha * (p2 - p0);
            double m1 = alpha * (p3 - p1);
            double t2 = t*t;
            double t3 = t2*t;
            
            return (2*t3-3*t2+1)*p1 + (-2*t3+3*t2)*p2 + (t3-2*t2+t)*m0 + (t3-t2)*m1;
        }
        #endregion
    }
}
