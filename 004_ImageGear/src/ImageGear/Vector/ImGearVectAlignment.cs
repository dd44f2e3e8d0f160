using System;

namespace ImageGear.Vector
{
    /// <summary>
    /// Alignment type for layout management of objects (attributes, entities, constants etc).
    /// </summary>
    /// <remarks>
    /// All alignment specifiers can be combined using the bitwise <em>OR</em> operator.
    /// However, certain combinations are invalid. Refer to the
    /// <b><see cref="ImGearVectorAlignMethod"/> for a discussion of valid combinations.
    /// </remarks>
    [Flags()]
    public enum ImGearVectAlignment
    {
        /// <summary>
        /// No alignment is set. For flags that may not require any further
        /// modification, this represents their default value. Note that not all
        /// flags may have a 'NONE' equivalent value. Refer to the flag specific
        /// documentation for further information.
        /// </summary>
        NONE = 0,
        
        /// <summary>
        /// Object X coordinate sets the location (X) of the left-hand side of
        /// the object.
        /// </summary>
        X_LEFT = 1,
        
        /// <summary>
        /// Object X coordinate sets the location (X) of the horizontal center of
        /// the object.
        /// </summary>
        X_CENTER = 2,
        
        /// <summary>
        /// Object X coordinate sets the location (X) of the right hand side of
        /// the object.
        /// </summary>
        X_RIGHT = 4,
        
        /// <summary>
        /// Object Y coordinate sets the location (Y) of the top side of
        /// the object bounding box.
        /// </summary>
        Y_TOP = 8,
        
        /// <summary>
        /// Object Y coordinate sets the location (Y) of the vertical center of
        /// the object bounding box.
        /// </summary>
        Y_CENTER = 0x10,
        
        /// <summary>
        /// Object Y coordinate sets the location (Y) of the bottom side of the
        /// object bounding box.
        /// </summary>
        Y_BOTTOM = 0x20,
        
        /// <summary>
        /// Object Y coordinate sets the location (Y) in which the text will sit.
        /// </summary>
        Y_BASELINE = 0x40,  //!< Applies to text attributes

        /// <summary>
        /// For vector text, the character spacing is continuous along the text line.
        /// </summary>
        CONTINUOUSX = 0x80, //!< Applies to text entities only.

        /// <summary>
        /// For vector text, the lines are equally spaced to span the height or
        /// bounding box.
        /// </summary>
        CONTINUOUSY = 0x100,//!< Applies to text entities only.

        /// <summary>
        /// Specifies that the height, width and bounding box should be constrained
        /// in some method. See the <b>ImGearVectorAlignMethod</b> constants for valid
        /// restriction combinations.
        /// </summary>
        RESTRICT = 0x200,          //!< Applies to text entities only, with the exception

        /// <summary>
        /// For vector text, the space between the baseline and the X-height is
        /// preserved.
        /// </summary>
        RESTRICT_BASIS = 0x400,    //!< Applies to text entities only.

        /// <summary>
        /// For vector text, the height of a capital letter is preserved.
        /// </summary>
        RESTRICT_BOXED_CAP = 0x800,//!< Applies to text entities only.

        /// <summary>
        /// For vector text, the entire text string is sized to fit the height
        /// and width specified in the bounding box.
        /// This is the default when bounding box has non-zero height and width.
        /// </summary>
        RESTRICT_BOXED_ALL = 0x1000,//!< Applies to text entities only.
                                    //!< This is also 'default' settting for font attribute

        /// <summary>
        /// For vector text, the height of the capital is preserved without
        /// aspect ratio distortion.
        /// </summary>
        RESTRICT_ISOTROPIC_CAP = 0x2000,//!< Applies to text entities only.

        /// <summary>
        /// For vector text, the entire text string is sized to fit the height
        /// specified in the bounding box without aspect ratio distortion.
        /// This is the default when vales of V - RESTRICT_XXX_XXX and H - RESTRICT_XXX_SEMI group are zero and
        /// bounding box has non-zero height (either way), see ImGear Vector documentation.
        /// </summary>
        RESTRICT_ISOTROPIC_ALL = 0x4000,//!< Applies to text entities only

        /// <summary>
        /// For vector text, the spacing is increased to fill from the left
        /// to the right of the bounding box.
        /// </summary>
        RESTRICT_JUSTIFIED = 0x8000,//!< Applies to text entities only.
    }
}
