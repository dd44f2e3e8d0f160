namespace ImageGear.Core
{
    using ImageGear.Formats;

    /// <summary>
    /// A node of a metadata tree: a tree (<see cref="ImGearMetadataTree"/>) that holds other nodes,
    /// or a leaf (<see cref="ImGearMetadataLeaf"/>) that holds one value.
    /// </summary>
    public abstract class ImGearMetadataNode
    {
        private ImGearMetadataFormats m_format;
        private int m_tag;
        /// <summary>
        /// The tree whose Children list holds this node, or null while the node is in no list.
        /// </summary>
        internal ImGearMetadataTree m_parent;

        protected ImGearMetadataNode(ImGearMetadataFormats format, int tag)
        {
            m_format = format;
            m_tag = tag;
        }

        /// <summary>
        /// Gets the metadata style of the node.
        /// </summary>
        public ImGearMetadataFormats Format
        {
            get { return m_format; }
        }

        /// <summary>
        /// Gets the tag ID of the node within its format.
        /// </summary>
        public int Tag
        {
            get { return m_tag; }
        }

        /// <summary>
        /// Makes a deep copy of the node. The copy belongs to no tree.
        /// </summary>
        public abstract ImGearMetadataNode Clone();

        /// <summary>
        /// Takes the node out of <paramref name="parent"/>: when the node is one of that tree's
        /// children it is removed from the list. A node that is not a child of
        /// <paramref name="parent"/> (or a null parent) is left as it is.
        /// </summary>
        public void DetachFrom(ImGearMetadataNode parent)
        {
            ImGearMetadataTree tree = parent as ImGearMetadataTree;
            if (tree != null)
            {
                tree.Children.Remove(this);
            }
        }
    }
}
