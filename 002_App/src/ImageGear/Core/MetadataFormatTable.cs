namespace PageLayerInfo
{
    using System.Collections;
    using ImageGear.Core;
    using ImageGear.Formats;

    /// <summary>
    /// The tag descriptions of one metadata format, found by tag ID.
    /// </summary>
    internal class MetadataFormatTable
    {
        private ImGearMetadataFormats format;
        private string formatName;
        /// <summary>
        /// Records keyed by tag ID.
        /// </summary>
        protected Hashtable records = new Hashtable();

        public MetadataFormatTable(ImGearMetadataFormats format, string formatName)
        {
            this.format = format;
            this.formatName = formatName;
        }

        /// <summary>
        /// The format whose tags the table describes.
        /// </summary>
        public ImGearMetadataFormats Format
        {
            get { return format; }
        }

        /// <summary>
        /// The standard name of the format.
        /// </summary>
        public string FormatName
        {
            get { return formatName; }
        }

        /// <summary>
        /// The record of a tag, or null when the table has none.
        /// </summary>
        public IImGearMetadataDictRecord GetItem(int tag)
        {
            return (IImGearMetadataDictRecord)records[tag];
        }
    }
}
