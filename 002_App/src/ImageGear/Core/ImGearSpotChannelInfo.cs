namespace ImageGear.Core
{
    /// <summary>
    /// Represents an extra channel that holds a spot colour chosen from a vendor's colour book.
    /// </summary>
    public class ImGearSpotChannelInfo : ImGearExtraChannelInfo
    {
        private ImGearSpotColorVendorID m_vendorId;
        private long m_colorId;

        /// <summary>
        /// Creates a blank instance for CreateEmptyChannelInfo; CopyTo fills it.
        /// </summary>
        internal ImGearSpotChannelInfo()
        {
            m_Type = ImGearExtraChannelType.Spot;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImGearSpotChannelInfo"/> class.
        /// </summary>
        /// <param name="vendorId">
        /// The <see cref="ImGearSpotColorVendorID"/> constant that specifies the company that defined
        /// the spot colour.
        /// </param>
        /// <param name="colorId">
        /// The ID of the colour in that company's colour book.
        /// </param>
        public ImGearSpotChannelInfo(ImGearSpotColorVendorID vendorId, long colorId)
        {
            m_Type = ImGearExtraChannelType.Spot;
            m_vendorId = vendorId;
            m_colorId = colorId;
        }

        /// <summary>
        /// Gets the company that defined the spot colour.
        /// </summary>
        public ImGearSpotColorVendorID VendorID
        {
            get
            {
                return m_vendorId;
            }
        }

        /// <summary>
        /// Gets the ID of the colour in the vendor's colour book.
        /// </summary>
        public long ColorID
        {
            get
            {
                return m_colorId;
            }
        }

        internal override ImGearExtraChannelInfo CreateEmptyChannelInfo()
        {
            return new ImGearSpotChannelInfo();
        }

        internal override void CopyTo(ImGearExtraChannelInfo cInfo)
        {
            base.CopyTo(cInfo);
            ImGearSpotChannelInfo target = cInfo as ImGearSpotChannelInfo;
            if (target != null)
            {
                target.m_vendorId = m_vendorId;
                target.m_colorId = m_colorId;
            }
        }
    }
}
