namespace ImageGear.Vector
{
    /// <summary>
    /// Vertex data and characteristics.
    /// </summary>
    public struct ImGearVectorVertex
    {
        public ImGearVectorPoint3D m_point;

        /// <summary>
        /// Value providing the size of the container in memory.
        /// </summary>
        public uint m_flags;

    }

}
