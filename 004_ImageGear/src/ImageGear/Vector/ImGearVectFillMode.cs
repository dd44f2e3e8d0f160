namespace ImageGear.Vector
{
    /// <summary>
    /// Specifies how to rendering closed regions with many loops (holes and undefined intersections inside)
    /// or regions with non zero cycle winding.
    /// </summary>
    public enum ImGearVectFillMode
    {
        /// <summary>
        /// Even-odd rule, i.e. area enclosed by odd number of loops is filled. See description to understand
        /// why it may not work for closed loops with non-zero cycle winding, but works for complicated loops
        /// without non-zero cycle winding.
        /// </summary>
        ODD,

        /// <summary>
        /// NonZero rule, i.e area enclosed by non-zero number of loops is filled, i.e. all shapes without holes.
        /// </summary>
        NONZERO,

        /// <summary>
        /// Positive rule, just count how many loops are enclosed and filled the ones
        /// with positive winding sign.
        /// </summary>
        POSITIVE,      

        /// <summary>
        /// Negative rule, just count how many loops are enclosed and filled the ones
        /// with negative winding sign.
        /// </summary>
        NEGATIVE,     

        /// <summary>
        /// Series.
        /// </summary>
        ABS_GEQ_TWO
    }

}
