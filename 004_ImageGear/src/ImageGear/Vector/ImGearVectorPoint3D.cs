namespace ImageGear.Vector
{
    /// <summary>
    /// Representation of a point in three-dimensional space.
    /// </summary>
    public struct ImGearVectorPoint3D
    {
        /// <summary>
        /// X value.
        /// </summary>
        public float m_x;
        
        /// <summary>
        /// Y value.
        /// </summary>
        public float m_y;
        
        /// <summary>
        /// Z value.
        /// </summary>
        public float m_z;
    }

}
