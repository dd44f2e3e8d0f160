using System;

namespace ImageGear.Vector
{
    /// <summary>
    /// A collection of flags primarily used to classify NURBS curves and
    /// surfaces.
    /// </summary>
    /// <remarks>
    /// Most of these flags ultimately describe the methods required to properly
    /// render the object. Only the uniform and rational flags have a descriptive
    /// nature (i.e. the object is uniform or not, or outside the context of
    /// rendering, rational as opposed to polynomial).
    /// <br/>
    /// For interpolation, the USE_WEIGHTS flag is recognized as a substitute for
    /// the rational flag.
    /// </remarks>
    [Flags()]
    public enum ImGearVectNURBSFlags
    {
        /// <summary>
        /// Uniform knots, i.e. the knots are at uniform intervals from each other.
        /// </summary>
        UNIFORM           = 0x01, //!< Uniform or non-uniform knots

        /// <summary>
        /// Rational basis as opposed to polynomial basis.  Rational Bezier
        /// surfaces can be evaluated by treating them as 4D, nonrational surfaces
        /// and then dividing by the fourth coordinate (as long as 0.0f is not
        /// being evaluated....)
        /// </summary>
        RATIONAL          = 0x02, //!< Rational or non-rational basis

        /// <summary>
        /// M-closed control net, i.e. U-direction. Use either B'Spline or Circle
        /// rendering methods depending on whether or not the control points are
        /// colocated.
        /// </summary>
        MCLOSED           = 0x04, //!< M-closed control net

        /// <summary>
        /// N-closed control net, i.e. V-direction.
        /// </summary>
        NCLOSED           = 0x08, //!< N-closed control net

        /// <summary>
        /// M-interpolate (interpolates control points in M direction).
        /// </summary>
        MINTERPOLATE      = 0x10, //!< M-interpolated patch

        /// <summary>
        /// N-interpolate (interpolates control points in N direction).
        /// </summary>
        NINTERPOLATE      = 0x20, //!< N-interpolated patch

        /// <summary>
        /// M-fit (interpolates supplied fit points in M direction).
        /// </summary>
        MFIT              = 0x40, //!< M-fit (interpolates fit points)

        /// <summary>
        /// N-fit (interpolates supplied fit points in M direction).
        /// </summary>
        NFIT              = 0x80, //!< N-fit (interpolates fit points)
    }

}
