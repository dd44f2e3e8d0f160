using System;

namespace ImageGear.Vector
{
    /// <summary>
    /// Flags that may be used to select certain object attributes.
    /// </summary>
    [Flags()]
    public enum ImGearVectAttrib
    {
        DRAWCOLOR       = 0x01,    //!< Color used for the outline of a closed object or the
                                   //!< stroking of an open object.
        FILLCOLOR       = 0x02,    //!< Color used to fill the interior of a closed object.
        LINETYPEINDEX   = 0x04,    //!< Determines which linetype (outline way) from the linetype
                                   //!< table is used for the object.
        THICKNESS       = 0x08,    //!< Determines the line thickness of the object.
        FILLTYPEINDEX   = 0x10,    //!< Determines which fill pattern from the filltype table is
                                   //!< used for the object.
        OFFSET          = 0x20,    //!< Determines the small displacement from the base location
                                   //!< used to position the object.
        ROTATION        = 0x40,    //!< Determines the angle at which the object is to be drawn.
                                   //!< May be normalized before being returned regardless of
                                   //!< how it is stored.
        SCALE           = 0x80,    //!< Determines the size of the object.
        POSITION        = 0x100,   //!< Determines the position of the object.
    }

}
