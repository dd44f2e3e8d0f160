namespace ImageGear.Vector
{
    /// <summary>
    /// Indicates the type of gradient.
    /// </summary>
    public enum ImGearVectGradientType
    {
        /// <summary>
        /// A linear gradient fade.
        /// </summary>
        Linear,

        /// <summary>
        /// A radial gradient fade.
        /// </summary>
        Radial
    }

}
