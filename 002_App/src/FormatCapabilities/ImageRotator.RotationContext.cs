using System;
using ImageGear.Core;
using ImageGear.Processing;
using ImageScaling;

namespace FormatCapabilities;

internal sealed partial class ImageRotator
{
    private partial class RotationContext
    {
        /// <summary>
        /// angle is in degrees; a positive angle turns the image clockwise. CLIP keeps the source
        /// size and turns about the source centre. Any other mode grows the result to hold the
        /// whole turned image, with the turn centred in it.
        /// </summary>
        public RotationContext(BinaryDib source, double angle, ImGearRotationModes mode)
        {
            // Degrees to radians; 90 becomes about 1.5708.
            angle *= 0.017453292519943295;
            double cos = Math.Cos(angle);
            double sin = Math.Sin(angle);
            bool rotate = mode != ImGearRotationModes.CLIP;
            if (rotate)
            {
                // The bounds are taken about the centre, so the carriages need no further offset.
                m_CenterX = 0;
                m_CenterY = 0;
            }
            else
            {
                m_CenterX = source.Width / 2;
                m_CenterY = source.Height / 2;
            }
            // ComputeResultBounds names its trigonometric parameters the other way round from
            // InitializeCarriages; both get cos first, which gives a width of Width at angle 0.
            ComputeResultBounds(source, cos, sin, rotate);
            UnpackSource(source);
            InitializeCarriages(source, angle, cos, sin, rotate);
        }
    }
}
