namespace ImageGear.Core
{
    /// <summary>
    /// The metadata of a page: the root node that the page's codec builds from the file header.
    /// </summary>
    public class ImGearMetadataHead
    {
        private ImGearMetadataNode m_child;

        /// <summary>
        /// Gets or sets the root node (null when the page has no metadata).
        /// </summary>
        public ImGearMetadataNode Child
        {
            get { return m_child; }
            set { m_child = value; }
        }
    }
}
