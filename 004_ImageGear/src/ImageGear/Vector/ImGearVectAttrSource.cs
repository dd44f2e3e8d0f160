namespace ImageGear.Vector
{
    /// <summary>
    /// Values indicating a resolved attribute source.
    /// </summary>
    public enum ImGearVectAttrSource
    {
        ACTUAL = -1,    //!< The attribute values are found in the object.
        NONE   = -1,    //!< An attribute was not found in the object.
        BLOCK  = -2,    //!< The attribute was found in the enclosing block definition.
        LAYER  = -3,    //!< The attribute was found in the enclosing layer.
    }

}
