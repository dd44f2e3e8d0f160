namespace ImageGear.Vector
{
    /// <summary>
    /// Values indicating how a closed entity with a fill attribute should be rendered.
    /// </summary>
    public enum ImGearVectFillPattern
    {
        /// <summary>
        /// A solid completely filled graphic is rendered.
        /// </summary>
        SOLID               = 0,

        /// <summary>
        /// A series of lines directed bottom left to top right is rendered.
        /// </summary>
        HATCH_BDIAGONAL     = 1,

        /// <summary>
        /// A series of lines directed cross shape is rendered.
        /// </summary>
        HATCH_CROSS         = 2,

        /// <summary>
        /// A series of lines directed in an X pattern is rendered.
        /// </summary>
        HATCH_DIAGCROSS     = 3,

        /// <summary>
        /// A series of lines directed top left to bottom right is rendered.
        /// </summary>
        HATCH_FDIAGONAL     = 4,

        /// <summary>
        /// A series of lines drawn horizontally is rendered.
        /// </summary>
        HATCH_HORIZONTAL    = 6,

        /// <summary>
        /// A series of lines drawn vertically is rendered.
        /// </summary>
        HATCH_VERTICAL      = 7,

        /// <summary>
        /// Used to mask out the various hatching and solid fill patterns.
        /// </summary>
        HATCH_MASK          = 0xf,

        /// <summary>
        /// A variation in intensity is rendered in more than one direction.
        /// </summary>
        GRADIENT            = 0x10,

        /// <summary>
        /// Used to mask out gradient fill, shadow and hatching patterns.
        /// </summary>
        SHADOW_MASK         = 0x7F0,

        HATCH_VECTOR        = 0x800,
    }
}
