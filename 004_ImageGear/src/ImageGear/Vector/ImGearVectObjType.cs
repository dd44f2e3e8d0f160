using System;

namespace ImageGear.Vector
{
    /// <summary>
    /// Values indicating the type of an object.
    /// </summary>
    public enum ImGearVectObjType
    {
        UNKNOWN          = 0,   //!< Unknown type.

        ENTITY           = 1,   //!< Entity object.
        DRWNG            = 2,   //!< Drawing object.
        VIEW             = 3,   //!< View object.
        FONT             = 4,   //!< Font object.
        VERTEXCONT       = 5,   //!< Vertex container object.

        /// <summary>
        /// Value/Object collection
        /// </summary>
        DBLCONT          = 6,   //!< Double container object.

        ROTATION         = 7,   //!< Rotation object.

        LINETYPE         = 8,   //!< Line type object.

        FILLTYPE         = 9,   //!< Fill type object.


        LAYER           = 10,   //!< LAYER 10
        LAYERCONT       = 11,   //!< Order/Layer collection

        ENTITYCONT      = 12,   //!< Entity collection.

        TEXTOBJ         = 13,   //!< Text  

        VECTORHATCH     = 14,   //!< Vector hatching definition  

        HATCHLINE       = 15
    }

}
