namespace ImageGear.Vector
{
    /// <summary>
    /// Description of the color in RGB space.
    /// </summary>
    public struct ImGearVectorColor
    {
        public byte m_r;     //!< Red value
        public byte m_g;     //!< Green value
        public byte m_b;     //!< Blue value
        public byte m_a;     //!< Alpha value
    };

}
