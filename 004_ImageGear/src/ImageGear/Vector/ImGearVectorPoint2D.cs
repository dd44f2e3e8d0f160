namespace ImageGear.Vector
{
    /// <summary>
    /// Representation of a point in two-dimensional space.
    /// </summary>
    public struct ImGearVectorPoint2D
    {
        /// <summary>
        /// X value.
        /// </summary>
        public float m_x;
        
        /// <summary>
        /// Y value.
        /// </summary>
        public float m_y;
    }

}
