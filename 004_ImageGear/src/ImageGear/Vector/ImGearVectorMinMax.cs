namespace ImageGear.Vector
{
    /// <summary>
    /// The minimum/maximum values of three-dimensions point structure.
    /// </summary>
    public struct ImGearVectorMinMax
    {
        public float m_xmin;    //!< Minimum X value.
        public float m_xmax;    //!< Maximum X value.
        public float m_ymin;    //!< Minimum Y value.
        public float m_ymax;    //!< Maximum Y value.
        public float m_zmin;    //!< Minimum Z value.
        public float m_zmax;    //!< Maximum Z value.
    }

}
