namespace ImageGear.Vector
{
    /// <summary>
    /// Values determining how back faces (triangles) of any 3D shell object
    /// are to be culled.
    /// </summary>
    public enum ImGearVectCullFace
    {
        NONE        = 0,    //!< Backfaces are rendered.
        BACK        = 1,    //!< Backfaces are culled.
        FRONT       = 2,    //!< Frontfaces are culled.
    }

}
