using System;

namespace ImageGear.Vector
{
    /// <summary>
    /// A collection of flags related to vertex data used in connected entities
    /// or vertex containers.
    /// </summary>
    [Flags()]
    public enum ImGearVectVertexData
    {
        NONE      = 0x00, //!< No extended vertex data.

        BULGE     = 0x02, //!< Vertex bulge, which must be specified in a range
                          //!< from -1.0 to 1.0 and only applies to the twodimensional
                          //!< polyline and polylineex objects.

        THICKNESS = 0x04, //!< Vertex thickness, which can be any non-negative
                          //!< value.

        WEIGHT    = 0x08, //!< Vertex weight, which can be any positive value.
    }

}
