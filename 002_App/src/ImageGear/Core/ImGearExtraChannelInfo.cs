namespace ImageGear.Core
{
    /// <summary>
    /// Describes an extra channel of an image: a channel beyond those of the colour space, such as
    /// a spot colour plate or a mask.
    /// </summary>
    public abstract class ImGearExtraChannelInfo
    {
        /// <summary>
        /// The kind of channel; the derived classes set it in their constructors.
        /// </summary>
        protected ImGearExtraChannelType m_Type = ImGearExtraChannelType.Unknown;

        /// <summary>
        /// Opacity in percent.
        /// </summary>
        private int m_opacity = 100;

        /// <summary>
        /// Gets or sets the opacity of the channel in percent, from 0 (transparent) to 100 (opaque).
        /// </summary>
        public int Opacity
        {
            get
            {
                return m_opacity;
            }
            set
            {
                if (value < 0 || value > 100)
                {
                    ImGearException.ThrowError(ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE, "Opacity");
                }
                m_opacity = value;
            }
        }

        /// <summary>
        /// Creates a blank instance of the same class, for CopyTo to fill.
        /// </summary>
        internal abstract ImGearExtraChannelInfo CreateEmptyChannelInfo();

        /// <summary>
        /// Copies the fields of this class into <paramref name="cInfo"/>; derived classes add theirs.
        /// </summary>
        internal virtual void CopyTo(ImGearExtraChannelInfo cInfo)
        {
            cInfo.m_opacity = m_opacity;
        }
    }
}
