using System;

namespace ImageGear.Vector
{
    /// <summary>
    /// Attribute flags indicating special treatment of vector text.
    /// </summary>
    [Flags()]
    public enum ImGearVectTxtFlags
    {
        /// <summary>
        /// Text is underlined.
        /// </summary>
        UNDERLINED  =  1,
        
        /// <summary>
        /// Text is struck through horizontal center.
        /// </summary>
        STRUCK      =  2,
        
        /// <summary>
        /// Text is struck twice.
        /// </summary>
        DBLSTRUCK   =  4, //!< Currently undefined.
        
        /// <summary>
        /// Text is superscripted.
        /// </summary>
        SUPERSCRIPT =  8, //!< Currently undefined.
        
        /// <summary>
        /// Text is subscripted.
        /// </summary>
        SUBSCRIPT   = 16, //!< Currently undefined.
    }

}
