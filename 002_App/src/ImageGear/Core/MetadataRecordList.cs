namespace PageLayerInfo
{
    using ImageGear.Core;
    using ImageGear.Formats;

    /// <summary>
    /// A table of tag descriptions added at run time; a record replaces any record of the same tag.
    /// </summary>
    internal class MetadataRecordList : MetadataFormatTable
    {
        public MetadataRecordList(ImGearMetadataFormats format, string formatName)
            : base(format, formatName)
        {
        }

        /// <summary>
        /// Stores the record under its tag, in place of any record held for that tag.
        /// </summary>
        public void ReplaceRecord(IImGearMetadataDictRecord record)
        {
            records[record.Tag] = record;
        }
    }
}
