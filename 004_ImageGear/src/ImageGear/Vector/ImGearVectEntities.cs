using System;

namespace ImageGear.Vector
{
    /// <summary>
    /// Values indicating the type of an entity object.
    /// </summary>
    public enum ImGearVectEntities
    {
        UNKNOWN         = 0x00,  //!< Unknown type.

        /// <summary>
        /// Name/Block collection
        /// </summary>
        BLOCK           = 0x01,  //!< Block.

        /// <summary>
        /// Straight line segment containing exactly two vertices.
        /// </summary>
        EASYLINE        = 0x02,  //!< EasyLine

        /// <summary>
        /// Connected edge with optional vertex bulge and width data, also known
        /// as the <b>linestring</b>.
        /// </summary>
        POLYLINE        = 0x03,  //!< PolyLine

        /// <summary>
        /// Connected edge including extended vertex data allowing arcs to be
        /// properly defined without tessellation.
        /// </summary>
        POLYLINEEX      = 0x04,  //!< PolyLineEx

        ELLIPSE         = 0x05,  //!< Ellipse
        ARC             = 0x06,  //!< Arc

        /// <summary>
        /// Unicode text with alignment and non-affine transformations.
        /// </summary>
        TEXT            = 0x07,  //!< Text
        BEZIER_CURVE    = 0x08,  //!< BezierCurve
        NURBS_CURVE     = 0x09,  //!< NURBSCurve

        /// <summary>
        /// Single Bezier patch.
        /// </summary>
        EASY_SURFACE    = 0x0a,  //!< EasySurface
        
        /// <summary>
        /// Mesh of connected NURBS Bezier patch.
        /// A <b>spline surface</b> is often called a <b>tile</b>.
        /// </summary>
        NURBS_SURFACE   = 0x0b,  //!< NURBSSurface

        /// <summary>
        /// Connected polyline structure with lines (light, double, multiple), square,
        /// round and arrow vertices, adaption to resolution, vertex- and line-based
        /// color and line type interpolation.
        /// </summary>
        FIGURE      = 0x0c,  //!< Figure
        CONNECTION  = 0x0d,  //!< Connection

        /// <summary>
        /// Rectangular collection of equal shape and size pixels. This entity
        /// can also be an multilayer (spectral image) entity..
        /// </summary>
        RASTER          = 0x0e,  //!< Raster: A rectangular collection of equal shape and size pixels.

        VIEWPORT        = 0x0f,  //!< Viewport

        BEZIER_SURFACE  = 0x10,  //!< BezierSurface

        SHELL           = 0x11,  //!< Shell - triangulated vertex list
        
        SHELLEX         = 0x12,  //!< ShellEx - index triangulated vertex list

        SOLID           = 0x13,  //!< Solid

        INSERTION       = 0x14,  //!< Block
        GEOMETRY        = 0x15,

    }

}
