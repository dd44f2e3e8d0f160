using ImageGear.Formats;

namespace ImageGear.Core
{
    /// <summary>
    /// The metadata that every format shares: what the codec read it from the file with.
    /// </summary>
    public class ImGearCommonMetadata
    {
        private ImGearCompressions? m_compression;

        /// <summary>
        /// The compression the page was stored with; null when the page was not read from a file.
        /// </summary>
        public ImGearCompressions? Compression
        {
            get { return m_compression; }
            set { m_compression = value; }
        }
    }
}
