namespace ImageGear.Core
{
    using ImageGear.Formats;

    /// <summary>
    /// A metadata node that holds an ordered list of child nodes (the fields of a header, the
    /// resources of a block, ...).
    /// </summary>
    public class ImGearMetadataTree : ImGearMetadataNode
    {
        private ImGearMetadataNodeList m_children;
        private string m_name;

        /// <summary>
        /// Creates an empty tree.
        /// </summary>
        public ImGearMetadataTree(ImGearMetadataFormats format, int tag)
            : this(format, tag, null)
        {
        }

        /// <summary>
        /// Creates an empty tree with a name (null leaves it unnamed).
        /// </summary>
        public ImGearMetadataTree(ImGearMetadataFormats format, int tag, string name)
            : base(format, tag)
        {
            m_name = name;
            m_children = new ImGearMetadataNodeList(this);
        }

        /// <summary>
        /// Gets the list of child nodes.
        /// </summary>
        public ImGearMetadataNodeList Children
        {
            get { return m_children; }
        }

        /// <summary>
        /// Copies the tree and, recursively, every child.
        /// </summary>
        public override ImGearMetadataNode Clone()
        {
            ImGearMetadataTree copy = new ImGearMetadataTree(Format, Tag, m_name);
            foreach (ImGearMetadataNode child in m_children)
            {
                copy.m_children.Add(child.Clone());
            }
            return copy;
        }
    }
}
