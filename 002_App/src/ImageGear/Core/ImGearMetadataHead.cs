namespace ImageGear.Core
{
    /// <summary>
    /// The metadata of a page: the root node that the page's codec builds from the file header.
    /// </summary>
    public class ImGearMetadataHead
    {
        private ImGearMetadataNode m_child;
        private ImGearCommonMetadata m_common = new ImGearCommonMetadata();

        /// <summary>
        /// Gets or sets the root node (null when the page has no metadata).
        /// </summary>
        public ImGearMetadataNode Child
        {
            get { return m_child; }
            set { m_child = value; }
        }

        /// <summary>
        /// The properties every format shares, whatever its own metadata tree holds.
        /// </summary>
        public ImGearCommonMetadata Common
        {
            get { return m_common; }
        }
    }
}
