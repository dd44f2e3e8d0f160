namespace ImageGear.Vector
{
    /// <summary>
    /// Value determining if a open arc entity should include special geometry
    /// in its bounding box.
    /// </summary>
    public enum ImGearVectArcCloseType
    {
        NONE    = 0,    //!< No special geometry.
        SECTOR  = 1,    //!< An infinitely skinny 'soft' pie wedge shape.
        SEGMENT = 2,    //!< Two intersecting infinitely skinny lines between the end points of the arc.
    }

}
