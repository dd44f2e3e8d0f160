using System;

namespace ImageGear.Vector
{
    /// <summary>
    /// Mode/Primitives used to explain how a set of points should be used to
    /// construct an object.
    /// </summary>
    public enum ImGearVectGeometryType
    {
        POINTS         = 0,    //!< Single points (vertices)
        LINES          = 1,    //!< Line segments (vertex pairs)
        LINE_LOOP      = 2,    //!< Closed line segment loop.
        LINE_STRIP     = 3,    //!< Joined line segments.
        TRIANGLES      = 4,    //!< Triangles (vertex triples)
        TRIANGLE_STRIP = 5,    //!< Joined triangles.
        TRIANGLE_FAN   = 6,    //!< Triangles joined at a common vertex.
        QUADS          = 7,    //!< Quadrilaterals (vertex quadruples).
        QUAD_STRIP     = 8,    //!< Joined quadrilaterals.
        POLYGON        = 9,    //!< General polygon shapes.
    }

}
