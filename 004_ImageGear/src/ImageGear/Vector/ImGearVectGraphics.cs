namespace ImageGear.Vector
{
    /// <summary>
    /// Graphics provider to use with a drawing object.
    /// </summary>
    public enum ImGearVectGraphics
    {
        /// <summary>
        /// The graphics provider to use is selected automatically.
        /// </summary>
        /// <remarks>
        /// Basically, it is selected according to <b>ImGearVectProductsParams</b>
        /// structure. WINAPI will be used unless there is no Windows (i.e.
        /// running on Windows CE), and OPENGL is used in such case.
        /// This may be changed in the future if more providers are available.
        /// </remarks>
        AUTO = 0,
        OPENGL = 1,
        WINAPI = 2,
        DIRECT3D = 3,   
    }

}
