namespace ImageGear.Core
{
    using System;
    using ImageGear.Formats;

    /// <summary>
    /// A metadata node that holds one value (a header field, a resource's data, ...).
    /// </summary>
    public class ImGearMetadataLeaf : ImGearMetadataNode
    {
        private object m_data;
        private ImGearNativeDataTypes m_nativeType;
        private bool m_readOnly;
        private string m_name;

        /// <summary>
        /// Creates a leaf.
        /// </summary>
        /// <param name="format">The metadata style.</param>
        /// <param name="tag">The tag ID within the style.</param>
        /// <param name="data">The value.</param>
        /// <param name="nativeType">The type in which the value is stored in the file.</param>
        /// <param name="readOnly">
        /// True for a value that follows from the image itself (its size, depth, ...), false for one
        /// that a writer takes back from the metadata.
        /// </param>
        public ImGearMetadataLeaf(ImGearMetadataFormats format, int tag, object data, ImGearNativeDataTypes nativeType, bool readOnly)
            : this(format, tag, data, nativeType, readOnly, null)
        {
        }

        /// <summary>
        /// Creates a leaf with a name (null leaves it unnamed).
        /// </summary>
        public ImGearMetadataLeaf(ImGearMetadataFormats format, int tag, object data, ImGearNativeDataTypes nativeType, bool readOnly, string name)
            : base(format, tag)
        {
            m_data = data;
            m_nativeType = nativeType;
            m_readOnly = readOnly;
            m_name = name;
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        public object Data
        {
            get { return m_data; }
        }

        /// <summary>
        /// Copies the leaf; an array value is copied too, so the copy shares no buffer with the
        /// original.
        /// </summary>
        public override ImGearMetadataNode Clone()
        {
            object data = m_data;
            Array array = data as Array;
            if (array != null)
            {
                data = array.Clone();
            }
            return new ImGearMetadataLeaf(Format, Tag, data, m_nativeType, m_readOnly, m_name);
        }
    }
}
