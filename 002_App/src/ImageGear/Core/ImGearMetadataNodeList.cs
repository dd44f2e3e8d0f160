namespace ImageGear.Core
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// The children of an <see cref="ImGearMetadataTree"/>, in the order they were added.
    /// </summary>
    public class ImGearMetadataNodeList : IEnumerable
    {
        private readonly ImGearMetadataTree m_owner;
        private readonly List<ImGearMetadataNode> m_nodes = new List<ImGearMetadataNode>();

        internal ImGearMetadataNodeList(ImGearMetadataTree owner)
        {
            m_owner = owner;
        }

        /// <summary>
        /// Gets the child at <paramref name="index"/>.
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException">The index is outside the list.</exception>
        public ImGearMetadataNode this[int index]
        {
            get { return m_nodes[index]; }
        }

        /// <summary>
        /// Appends a node. A node belongs to one tree at a time, so a node that is already the
        /// child of another tree is first removed from that tree.
        /// </summary>
        public void Add(ImGearMetadataNode node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }
            if (node.m_parent != null)
            {
                node.m_parent.Children.Remove(node);
            }
            m_nodes.Add(node);
            node.m_parent = m_owner;
        }

        /// <summary>
        /// Removes a node from the list. Returns false when the node is not in the list.
        /// </summary>
        public bool Remove(ImGearMetadataNode node)
        {
            if (node == null || !m_nodes.Remove(node))
            {
                return false;
            }
            node.m_parent = null;
            return true;
        }

        /// <summary>
        /// Returns the first child whose tag is <paramref name="tag"/>, or null when there is none.
        /// </summary>
        public ImGearMetadataNode LookUp(int tag)
        {
            for (int i = 0; i < m_nodes.Count; i++)
            {
                if (m_nodes[i].Tag == tag)
                {
                    return m_nodes[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first child whose tag is the value of the tag-ID constant
        /// <paramref name="tag"/>, or null when there is none.
        /// </summary>
        public ImGearMetadataNode LookUp(Enum tag)
        {
            if (tag == null)
            {
                return null;
            }
            return LookUp(Convert.ToInt32(tag));
        }

        public IEnumerator GetEnumerator()
        {
            return m_nodes.GetEnumerator();
        }
    }
}
