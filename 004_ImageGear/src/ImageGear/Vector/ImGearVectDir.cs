namespace ImageGear.Vector
{
    /// <summary>
    /// Values indicating how entity points would be projected on the drawing
    /// space plane.
    /// </summary>
    public enum ImGearVectDir
    {
        XY = 0,    //!< Use entity X and Y points, ignoring Z point
        YZ = 1,    //!< Use entity Y and Z points, ignoring X point
        XZ = 2,    //!< Use entity X and Z points, ignoring Y point
    }

}
