/*
 * Converts coordinates between an ImageGear page's image space and the surface where that page is
 * drawn at a given offset and scale, with the ART page's orientation applied. Toward the display,
 * values are multiplied by scaleFactor, passed through DispatchConversion (the orientation
 * mapping, which here only touches ImGearPoint arrays), then through
 * pageDisplay.ConvertCoordinates. Toward the image, the same steps run in reverse order, with
 * orientation unmapping and division instead. Most single-value and length helpers wrap their
 * input in a one- or two-element array and reuse the array methods, which convert in place. The
 * orientation mapping rereads the ART page's orientation and bounds on every call.
 */
using System;

using ImageGear.Core;
using ImageGear.ART;
using ImageGear.Display;

namespace PageCoordinates
{
    internal class ViewPageTransform : Conversion.CoordinateConverter
    {
        private IImGearScrollableView scrollableView;
        private ImGearPageDisplay pageDisplay;
        private ImGearARTPage artPage;
        /// <summary>
        /// Holds the negated surface offsets, so the display methods that subtract it end up adding
        /// offsetX and offsetY to their results.
        /// </summary>
        private ImGearPoint converterOrigin;
        private int storedX;
        private int storedY;
        /// <summary>
        /// Exactly 1.0 lets ToDisplayPoints and ToImagePoints skip the scaling pass;
        /// ToDisplayRectangle and ToDisplayPoint always multiply.
        /// </summary>
        private double scaleFactor;

        /// <summary>
        /// The offsets are where the page is drawn on the surface; the scale multiplies image
        /// coordinates before the display conversion.
        /// </summary>
        public ViewPageTransform(IImGearScrollableView view, ImGearPageDisplay display, ImGearARTPage page, System.Drawing.Graphics context, int offsetX, int offsetY, double scale)
        {
            scrollableView = view;
            pageDisplay = display;
            artPage = page;
            // The graphics context is passed to every pageDisplay.ConvertCoordinates call in this
            // class.
            _context = context;
            storedX = offsetX;
            storedY = offsetY;
            // With offsetX 15 the origin X is -15, and a later subtraction turns a converted x of
            // 50 into 65.
            converterOrigin = new ImGearPoint(-offsetX, -offsetY);
            scaleFactor = scale;
        }

        /// <summary>
        /// Scales both corners, maps orientation, applies the page display conversion, then
        /// normalizes the corners and adds the surface offset.
        /// </summary>
        public override IImGearRectangle ToDisplayRectangle(IImGearRectangle rectangle)
        {
            // Each corner is multiplied by scaleFactor, clamped to the Int32 range and rounded by
            // Convert.ToInt32, which rounds halves to even, so 2.5 becomes 2 and 3.5 becomes 4.
            ImGearPoint[] ImGearPointArray = new ImGearPoint[2];

            // Converter origin isn't meant to be transformed, so subtract it from the final result
            ImGearPointArray[0].X = Convert.ToInt32(Math.Max(Int32.MinValue, Math.Min(Int32.MaxValue, ((double)rectangle.Left) * scaleFactor)));
            ImGearPointArray[0].Y = Convert.ToInt32(Math.Max(Int32.MinValue, Math.Min(Int32.MaxValue, ((double)rectangle.Top) * scaleFactor)));
            ImGearPointArray[1].X = Convert.ToInt32(Math.Max(Int32.MinValue, Math.Min(Int32.MaxValue, ((double)rectangle.Right) * scaleFactor)));
            ImGearPointArray[1].Y = Convert.ToInt32(Math.Max(Int32.MinValue, Math.Min(Int32.MaxValue, ((double)rectangle.Bottom) * scaleFactor)));

            // First convert from UpLeft view coordinates to Upright view coordinates
            DispatchConversion(pageDisplay.Page, scrollableView, ImGearCoordConvModes.DEVICE_TO_IMAGE, ImGearPointArray);

            // Next convert from Upright "World Coordinates" to (raw) ImGearPage coordinates!
            pageDisplay.ConvertCoordinates(scrollableView, _context, ImGearCoordConvModes.IMAGE_TO_DEVICE, ImGearPointArray);

            // Subtract converter origin from result
            int iLeft = Math.Min(ImGearPointArray[0].X, ImGearPointArray[1].X);
            // Orientation mapping can swap which corner is smaller, so min and max rebuild a
            // normalized rectangle; corners with x 70 and 20 give left 20 and right 70.
            int iTop = Math.Min(ImGearPointArray[0].Y, ImGearPointArray[1].Y);
            int iRight = Math.Max(ImGearPointArray[0].X, ImGearPointArray[1].X);
            int iBottom = Math.Max(ImGearPointArray[0].Y, ImGearPointArray[1].Y);
            // Extents count both edge pixels, so left 20 and right 70 give width 51; subtracting
            // the negated origin adds the offset, so with offsetX 15 the left edge becomes 35.
            ImGearRectangle ImGearRectangleReturn = new ImGearRectangle(iLeft - converterOrigin.X, iTop - converterOrigin.Y, iRight - iLeft + 1, iBottom - iTop + 1);

            return ImGearRectangleReturn;
        }

        /// <summary>
        /// Runs both corners through ToImagePoints and normalizes them, with inclusive extents from
        /// the absolute difference; no surface offset is involved on this path.
        /// </summary>
        public override IImGearRectangle ToImageRectangle(IImGearRectangle rectangle)
        {
            ImGearPoint[] ImGearPointArray = new ImGearPoint[] { new ImGearPoint(), new ImGearPoint() };
            ImGearPointArray[0].X = rectangle.Left;
            ImGearPointArray[0].Y = rectangle.Top;
            ImGearPointArray[1].X = rectangle.Right;
            ImGearPointArray[1].Y = rectangle.Bottom;
            ToImagePoints(ImGearPointArray);
            return new ImGearRectangle(Math.Min(ImGearPointArray[0].X, ImGearPointArray[1].X), Math.Min(ImGearPointArray[0].Y, ImGearPointArray[1].Y),
                                        Math.Abs(ImGearPointArray[0].X - ImGearPointArray[1].X) + 1, Math.Abs(ImGearPointArray[0].Y - ImGearPointArray[1].Y) + 1);
        }

        /// <summary>
        /// Scales in place, then maps orientation and applies the page display conversion. Arrays
        /// of other element types skip scaling, and DispatchConversion leaves ImGearDoublePoint
        /// arrays unmapped, so after scaling only the display conversion changes them. Unlike
        /// ToDisplayPoint and ToDisplayRectangle, no surface offset is added here.
        /// </summary>
        public override void ToDisplayPoints(Array points)
        {
            if (scaleFactor != 1.0) // Is it necessary to transform coordinates?
            {
                if (points is ImGearPoint[]) // Transform to standard DPI if using ImGearPoint
                {
                    ImGearPoint[] ImGearPointArray = points as ImGearPoint[];
                    for (int i = 0; i < ImGearPointArray.Length; i++)
                    {
                        // Clamping before conversion keeps a product such as 2,000,000,000 times 2
                        // from overflowing; it becomes Int32.MaxValue instead.
                        ImGearPointArray[i].X = Convert.ToInt32(Math.Max(Int32.MinValue, Math.Min(Int32.MaxValue, ((double)ImGearPointArray[i].X) * scaleFactor)));
                        ImGearPointArray[i].Y = Convert.ToInt32(Math.Max(Int32.MinValue, Math.Min(Int32.MaxValue, ((double)ImGearPointArray[i].Y) * scaleFactor)));
                    }
                }
                else if (points is ImGearDoublePoint[]) // Transform to standard DPI if using ImGearDoublePoint
                {
                    ImGearDoublePoint[] ImGearDoublePointArray = points as ImGearDoublePoint[];
                    for (int i = 0; i < ImGearDoublePointArray.Length; i++)
                    {
                        ImGearDoublePointArray[i].X *= scaleFactor;
                        ImGearDoublePointArray[i].Y *= scaleFactor;
                    }
                }
            }
            // Orientation mapping runs on the scaled values before the page display conversion,
            // and ToImagePoints undoes the two in the opposite order.
            DispatchConversion(pageDisplay.Page, scrollableView, ImGearCoordConvModes.DEVICE_TO_IMAGE, points);
            pageDisplay.ConvertCoordinates(scrollableView, _context, ImGearCoordConvModes.IMAGE_TO_DEVICE, points);
        }

        /// <summary>
        /// Undoes ToDisplayPoints step by step: page display conversion back, orientation
        /// unmapping, then division by scaleFactor, so with scale 2 a value that reaches the last
        /// step as 40 ends as 20.
        /// </summary>
        public override void ToImagePoints(Array points)
        {
            pageDisplay.ConvertCoordinates(scrollableView, _context, ImGearCoordConvModes.DEVICE_TO_IMAGE, points);
            DispatchConversion(pageDisplay.Page, scrollableView, ImGearCoordConvModes.IMAGE_TO_DEVICE, points);
            if (scaleFactor != 1.0)
            {
                if (points is ImGearPoint[]) // Transform to current display DPI if using ImGearPoint
                {
                    ImGearPoint[] ImGearPointArray = points as ImGearPoint[];
                    int i;
                    for (i = 0; i < ImGearPointArray.Length; i++)
                    {
                        double value;
                        // An int divided by a double yields a double, and the clamp keeps
                        // Convert.ToInt32 in range when scaleFactor is below 1, as with
                        // 2,000,000,000 divided by 0.5.
                        value = ImGearPointArray[i].X / scaleFactor;
                        if (value > System.Int32.MaxValue)
                            value = System.Int32.MaxValue;
                        else if (value < System.Int32.MinValue)
                            value = System.Int32.MinValue;
                        ImGearPointArray[i].X = Convert.ToInt32(value);

                        value = ImGearPointArray[i].Y / scaleFactor;
                        if (value > System.Int32.MaxValue)
                            value = System.Int32.MaxValue;
                        else if (value < System.Int32.MinValue)
                            value = System.Int32.MinValue;
                        ImGearPointArray[i].Y = Convert.ToInt32(value);
                    }
                }
                else if (points is ImGearDoublePoint[]) // Transform to current display DPI if using ImGearDoublePoint
                {
                    ImGearDoublePoint[] ImGearDoublePointArray = points as ImGearDoublePoint[];
                    for (int i = 0; i < ImGearDoublePointArray.Length; i++)
                    {
                        ImGearDoublePointArray[i].X /= scaleFactor;
                        ImGearDoublePointArray[i].Y /= scaleFactor;
                    }
                }
            }
        }

        /// <summary>
        /// Same pipeline as ToDisplayRectangle for one point: scale with clamping and rounding,
        /// orientation mapping, page display conversion, then the surface offset is added through
        /// converterOrigin.
        /// </summary>
        public override IImGearPoint ToDisplayPoint(IImGearPoint point)
        {
            // Converter origin isn't meant to be transformed, so subtract it from the final result
            ImGearPoint[] ImGearPointArray = new ImGearPoint[] { new ImGearPoint(Convert.ToInt32(Math.Max(Int32.MinValue, Math.Min(Int32.MaxValue, ((double)point.X) * scaleFactor))),
                                                                 Convert.ToInt32(Math.Max(Int32.MinValue, Math.Min(Int32.MaxValue, ((double)point.Y) * scaleFactor)))) };

            // First convert from UpLeft view coordinates to Upright view coordinates
            DispatchConversion(pageDisplay.Page, scrollableView, ImGearCoordConvModes.DEVICE_TO_IMAGE, ImGearPointArray);

            // Next convert from Upright "World Coordinates" to (raw) ImGearPage coordinates!
            pageDisplay.ConvertCoordinates(scrollableView, _context, ImGearCoordConvModes.IMAGE_TO_DEVICE, ImGearPointArray);

            // Subtract converter origin from result
            return new ImGearPoint(ImGearPointArray[0].X - converterOrigin.X, ImGearPointArray[0].Y - converterOrigin.Y);
        }

        /// <summary>
        /// Wraps the point in a one-element array for ToImagePoints and returns the converted
        /// element; no surface offset is removed.
        /// </summary>
        public override IImGearPoint ToImagePoint(IImGearPoint point)
        {
            ImGearPoint[] ImGearPointArray = new ImGearPoint[] { new ImGearPoint(point) };
            ToImagePoints(ImGearPointArray);
            return ImGearPointArray[0];
        }

        /// <summary>
        /// Converts the diagonal from (0,0) to (length,length), so any translation in the
        /// conversion cancels in the difference. The larger axis delta is returned, so a conversion
        /// that swaps axes gives the same result, and every length that is not negligible yields at
        /// least 1. For example, 10 with scale 2 and a size-preserving display conversion gives 20,
        /// and 0.3 gives 1.
        /// </summary>
        public override double ToDisplayLength(double length)
        {
            // The sign is dropped, and magnitudes below 0.0001 return exactly 0 instead of the
            // minimum of 1.
            length = Math.Abs(length);
            if (length < 0.0001)
                return 0;
            ImGearDoublePoint[] ImGearDoublePointArray = new ImGearDoublePoint[] { new ImGearDoublePoint(0, 0), new ImGearDoublePoint(length, length) };
            // Double points keep fractional lengths through scaling without rounding.
            ToDisplayPoints(ImGearDoublePointArray);
            double deltaX = Math.Abs(ImGearDoublePointArray[1].X - ImGearDoublePointArray[0].X);
            double deltaY = Math.Abs(ImGearDoublePointArray[1].Y - ImGearDoublePointArray[0].Y);
            return (Math.Max(Math.Max(deltaX, deltaY), 1));
        }

        /// <summary>
        /// Mirror of ToDisplayLength through ToImagePoints: with scale 2 and a size-preserving
        /// display conversion, 20 becomes 10, again floored at 1.
        /// </summary>
        public override double ToImageLength(double length)
        {
            length = Math.Abs(length);
            if (length < 0.0001)
                return 0;
            ImGearDoublePoint[] ImGearDoublePointArray = new ImGearDoublePoint[] { new ImGearDoublePoint(0, 0), new ImGearDoublePoint(length, length) };
            ToImagePoints(ImGearDoublePointArray);
            double deltaX = Math.Abs(ImGearDoublePointArray[1].X - ImGearDoublePointArray[0].X);
            double deltaY = Math.Abs(ImGearDoublePointArray[1].Y - ImGearDoublePointArray[0].Y);
            return (Math.Max(Math.Max(deltaX, deltaY), 1));
        }

        /// <summary>
        /// Because DispatchConversion only maps ImGearPoint arrays, this and ToImageDoublePoint get
        /// scaling and the page display conversion but no orientation mapping.
        /// </summary>
        public override IImGearDoublePoint ToDisplayDoublePoint(IImGearDoublePoint point)
        {
            ImGearDoublePoint[] ImGearDoublePointArray = new ImGearDoublePoint[] { new ImGearDoublePoint(point) };
            ToDisplayPoints(ImGearDoublePointArray);
            return ImGearDoublePointArray[0];
        }

        public override IImGearDoublePoint ToImageDoublePoint(IImGearDoublePoint point)
        {
            ImGearDoublePoint[] ImGearDoublePointArray = new ImGearDoublePoint[] { new ImGearDoublePoint(point) };
            ToImagePoints(ImGearDoublePointArray);
            return ImGearDoublePointArray[0];
        }

        /// <summary>
        /// With DisablePPM set, the length is only multiplied by the ratio of standard display to
        /// standard image DPI and keeps its sign. Otherwise it is rescaled from standard image DPI
        /// to the page's DPI, passed through ToDisplayLength (which drops the sign, zeroes tiny
        /// values and floors the rest at 1), then divided by targetDpi relative to
        /// StandardDisplayDpi. A targetDpi equal to StandardDisplayDpi leaves the result unchanged,
        /// and twice that value halves it.
        /// </summary>
        public override float ConvertLengthForDpi(float length, float targetDpi)
        {
            if (ImGearART.DisablePPM)
            {
                return (float)(length * (StandardDisplayDpi / StandardImageDpi));
            }
            int displayDpi = GetDisplayDpi();
            float result = displayDpi * length / (float)(StandardImageDpi);
            result = (float)ToDisplayLength(result);
            float dpiRatio = (float)targetDpi / (float)(StandardDisplayDpi);
            // A targetDpi of 0 gives a zero ratio, and the division is skipped rather than
            // producing infinity.
            if (0 != dpiRatio)
                result /= dpiRatio;
            return result;
        }

        /// <summary>
        /// Returns the page's horizontal resolution in dots per inch, or StandardDisplayDpi when
        /// there is no display, no page, or the computed value is not positive; the Y resolution is
        /// never read.
        /// </summary>
        internal Int32 GetDisplayDpi()
        {
            if (pageDisplay == null)
                return (Int32)(StandardDisplayDpi);
            else if (pageDisplay.Page == null)
                return (Int32)(StandardDisplayDpi);
            ImGearResolution pageResolution = pageDisplay.Page.DIB.ImageResolution;
            pageResolution.ConvertUnits(ImGearResolutionUnits.INCHES);
            // Integer division truncates, so 301 over 2 gives 150; a denominator of 0 or below
            // counts as 1, so 300 over 0 gives 300.
            Int32 resolution = pageResolution.XNumerator / Math.Max(1, pageResolution.XDenominator);
            if (resolution <= 0)
                return (Int32)(StandardDisplayDpi);
            return resolution;
        }

        /// <summary>
        /// Only ImGearPoint arrays are transformed; other array types and other modes return with
        /// the points untouched. The display methods use the DEVICE_TO_IMAGE branch, which maps
        /// orientation, and ToImagePoints uses the IMAGE_TO_DEVICE branch, which unmaps it.
        /// </summary>
        protected override void DispatchConversion(ImGearPage page, IImGearScrollableView view, ImGearCoordConvModes mode, Array points)
        {
            if (points is ImGearPoint[])
            {
                ImGearPoint[] pointArray = (ImGearPoint[])points;
                switch (mode)
                {
                    case ImGearCoordConvModes.DEVICE_TO_IMAGE:
                        MapPointsByOrientation(page, view, mode, pointArray);
                        break;
                    case ImGearCoordConvModes.IMAGE_TO_DEVICE:
                        UnmapPointsByOrientation(page, view, mode, pointArray);
                        break;
                }
            }
            return;
        }

        /// <summary>
        /// Reorients points in place by ArtOrientation, using the width and height of the ART
        /// page's bounds for this page and view; artPage must be non-null for this call.
        /// Orientation values not listed leave the points unchanged.
        /// </summary>
        internal void MapPointsByOrientation(ImGearPage page, IImGearScrollableView view, ImGearCoordConvModes mode, ImGearPoint[] points)
        {
            ImGearOrientationModes orientation = ArtOrientation;
            ImGearRectangle bounds = artPage.ComputeBoundsRectangle(page, view);
            int width = bounds.Width;
            int height = bounds.Height;
            for (int i = 0; i < points.Length; i++)
            {
                int x = points[i].X;
                int y = points[i].Y;
                int newX, newY;
                switch (orientation)
                {
                    // Returning ends the whole method and leaves every point unchanged, since the
                    // orientation is the same for each iteration.
                    case ImGearOrientationModes.TOP_LEFT:
                        return;
                    // Flips subtract from the full width or height: with width 100, x 30 becomes
                    // 70 and x 0 becomes 100.
                    case ImGearOrientationModes.TOP_RIGHT:
                        x = width - x;
                        break;
                    case ImGearOrientationModes.BOTTOM_RIGHT:
                        x = width - x;
                        y = height - y;
                        break;
                    case ImGearOrientationModes.BOTTOM_LEFT:
                        y = height - y;
                        break;
                    case ImGearOrientationModes.LEFT_TOP:
                        newX = y;
                        newY = x;
                        x = newX;
                        y = newY;
                        break;
                    // Rotations swap axes: with width 100, (30, 10) becomes (90, 30).
                    case ImGearOrientationModes.RIGHT_TOP:
                        newX = width - y;
                        newY = x;
                        x = newX;
                        y = newY;
                        break;
                    // With width 100 and height 200, (30, 10) becomes (90, 170).
                    case ImGearOrientationModes.RIGHT_BOTTOM:
                        newX = width - y;
                        newY = height - x;
                        x = newX;
                        y = newY;
                        break;
                    // With height 200, (30, 10) becomes (10, 170).
                    case ImGearOrientationModes.LEFT_BOTTOM:
                        newX = y;
                        newY = height - x;
                        x = newX;
                        y = newY;
                        break;
                }
                points[i].X = x;
                points[i].Y = y;
            }
        }

        /// <summary>
        /// Inverse of MapPointsByOrientation for the same bounds: the flips and the LEFT_TOP swap
        /// are their own inverses, and the other rotations use the reverse formulas. artPage must
        /// likewise be non-null.
        /// </summary>
        private void UnmapPointsByOrientation(ImGearPage page, IImGearScrollableView view, ImGearCoordConvModes mode, ImGearPoint[] points)
        {
            ImGearOrientationModes orientation = ArtOrientation;
            ImGearRectangle bounds = artPage.ComputeBoundsRectangle(page, view);
            int width = bounds.Width;
            int height = bounds.Height;
            for (int i = 0; i < points.Length; i++)
            {
                int x = points[i].X;
                int y = points[i].Y;
                int newX, newY;
                switch (orientation)
                {
                    case ImGearOrientationModes.TOP_LEFT:
                        return;
                    case ImGearOrientationModes.TOP_RIGHT:
                        x = width - x;
                        break;
                    case ImGearOrientationModes.BOTTOM_RIGHT:
                        x = width - x;
                        y = height - y;
                        break;
                    case ImGearOrientationModes.BOTTOM_LEFT:
                        y = height - y;
                        break;
                    case ImGearOrientationModes.LEFT_TOP:
                        newX = y;
                        newY = x;
                        x = newX;
                        y = newY;
                        break;
                    // Undoes the RIGHT_TOP mapping: with width 100, (90, 30) returns to (30, 10).
                    case ImGearOrientationModes.RIGHT_TOP:
                        newX = y;
                        newY = width - x;
                        x = newX;
                        y = newY;
                        break;
                    // With width 100 and height 200, (90, 170) returns to (30, 10).
                    case ImGearOrientationModes.RIGHT_BOTTOM:
                        newX = height - y;
                        newY = width - x;
                        x = newX;
                        y = newY;
                        break;
                    // With height 200, (10, 170) returns to (30, 10).
                    case ImGearOrientationModes.LEFT_BOTTOM:
                        newX = height - y;
                        newY = x;
                        x = newX;
                        y = newY;
                        break;
                }
                points[i].X = x;
                points[i].Y = y;
            }
        }

        /// <summary>
        /// Starts from TOP_LEFT and combines in the ART page's orientation when artPage is present;
        /// otherwise it reports TOP_LEFT.
        /// </summary>
        public override ImGearOrientationModes ArtOrientation
        {
            get
            {
                ImGearOrientation ImGearOrientationReturn = new ImGearOrientation(ImGearOrientationModes.TOP_LEFT);
                if (artPage != null)
                    ImGearOrientationReturn = ImGearOrientation.Combine(ImGearOrientationReturn, artPage.Orientation);
                return ImGearOrientationReturn.Value;
            }
        }

        /// <summary>
        /// Combines TOP_LEFT with the ART page's orientation and then the page display's, skipping
        /// whichever is null.
        /// </summary>
        public override ImGearOrientationModes DisplayOrientation
        {
            get
            {
                ImGearOrientation ImGearOrientationReturn = new ImGearOrientation(ImGearOrientationModes.TOP_LEFT);
                if (artPage != null)
                    ImGearOrientationReturn = ImGearOrientation.Combine(ImGearOrientationReturn, artPage.Orientation);
                if (pageDisplay != null)
                    ImGearOrientationReturn = ImGearOrientation.Combine(ImGearOrientationReturn, pageDisplay.Orientation);
                return ImGearOrientationReturn.Value;
            }
        }

        /// <summary>
        /// Reports the page's own orientation without combining in the ART or display orientation,
        /// and TOP_LEFT when the display or its page is missing.
        /// </summary>
        public override ImGearOrientationModes PageOrientation
        {
            get
            {
                if (pageDisplay == null)
                    return ImGearOrientationModes.TOP_LEFT;
                if (pageDisplay.Page == null)
                    return ImGearOrientationModes.TOP_LEFT;
                return pageDisplay.Page.Orientation.Value;
            }
        }
    }
}
