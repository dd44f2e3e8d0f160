namespace ImageGear.Core
{
    using System.Collections;
    using ImageGear.Formats;
    using PageLayerInfo;
    using App.Strings;

    /// <summary>
    /// Contains information about tags of all standard metadata tag styles.
    /// This class can't be inherited.
    /// </summary>
    public class ImGearMetadataDictionary
    {
        /// <summary>
        /// Standard per-format tables are searched after any records added through AddRecord.
        /// </summary>
        internal static MetadataFormatTable[] formatTables;
        internal static MetadataFormatTable fallbackTable;
        /// <summary>
        /// The records added through AddRecord, one bucket per format; Reset empties it.
        /// </summary>
        internal static ArrayList recordBuckets = new ArrayList();

        /// <summary>
        /// Every member is static, so no instance is ever created.
        /// </summary>
        private ImGearMetadataDictionary() { }

        /// <summary>
        /// Looks up the tag ID in the dictionary and returns the tag description or null if not found.
        /// </summary>
        /// <param name="format">
        /// The <see cref="ImGearMetadataFormats"/> constant that specifies one of
        /// the drived classes of <see cref="ImGearMetadata"/>.
        /// </param>
        /// <param name="tag">
        /// The tag ID to look up.
        /// </param>
        /// <returns>
        /// Dictionary record for tag or null if not found.
        /// </returns>
        public static IImGearMetadataDictRecord LookUp(ImGearMetadataFormats format, int tag)
        {
            // Buckets added at run time are searched first, so an added record takes precedence
            // over the standard table for the same format and tag.
            if ((recordBuckets != null) && (recordBuckets.Count > 0))
            {
                for (int i = 0; i < recordBuckets.Count; i++)
                {
                    MetadataRecordList dictRecord = ((MetadataRecordList)recordBuckets[i]);
                    if (dictRecord.Format == format)
                    {
                        IImGearMetadataDictRecord lookUpResult = ((MetadataFormatTable)dictRecord).GetItem(tag);
                        if (lookUpResult != null)
                        {
                            return (lookUpResult);
                        }
                    }
                }
            }

            MetadataFormatTable record = null;
            // DICOM always uses fallbackTable and never searches formatTables.
            if (format == ImGearMetadataFormats.DICOM)
            {
                record = fallbackTable;
            }
            else if (formatTables != null)
            {
                MetadataFormatTable[] localRec = formatTables;
                for (int j = 0; j < localRec.Length; j++)
                {
                    MetadataFormatTable oRec = localRec[j];
                    if (oRec.Format == format)
                    {
                        record = oRec;
                        break;
                    }
                }
            }

            if (record != null)
            {
                IImGearMetadataDictRecord lookUpResult = record.GetItem(tag);

                // A miss never yields null. A missing tag or a missing table both produce a new
                // placeholder record with ID 0, so callers need no null check.
                if (lookUpResult == null)
                {
                    return new ImGearCommonMetadataDictRecord(0, "Tag_Unknown");
                }
                return lookUpResult;
            }
            return new ImGearCommonMetadataDictRecord(0, "Tag_Unknown");
        }


        /// <summary>
        /// Adds a tag description to the list, finds the format structure in the list
        /// and then adds a new record to the record list of the <see cref="ImGearMetadata"/> derived object.
        /// </summary>
        /// <param name="format">
        /// The <see cref="ImGearMetadataFormats"/> constant that specifies one of
        /// the drived classes of <see cref="ImGearMetadata"/>.
        /// </param>
        /// <param name="record">
        /// Tag description to being added.
        /// </param>
        public static void AddRecord(ImGearMetadataFormats format, IImGearMetadataDictRecord record)
        {
            if (recordBuckets != null)
            {
                for (int i = 0; i < recordBuckets.Count; ++i)
                {
                    MetadataRecordList cRecord = ((MetadataRecordList)recordBuckets[i]);
                    // This keeps at most one bucket per format, because an existing bucket takes
                    // the record before a new one is created.
                    if (cRecord.Format == format)
                    {
                        cRecord.ReplaceRecord(record);
                        return;
                    }
                }
                // The bucket is named after the enum constant's text, not the standard format
                // name.
                MetadataRecordList _cRecord = new MetadataRecordList(format, format.ToString());
                _cRecord.ReplaceRecord(record);
                recordBuckets.Add(_cRecord);
                return;
            }
        }

        /// <summary>
        /// Creates a new dictionary list.
        /// </summary>
        public static void Reset()
        {
            // Discards every record added through AddRecord; formatTables and fallbackTable are
            // left as they are.
            recordBuckets = new ArrayList();
        }

        /// <summary>
        /// Returns standard format name.
        /// </summary>
        /// <param name="format">
        /// The <see cref="ImGearMetadataFormats"/> constant that specifies one of
        /// the drived classes of <see cref="ImGearMetadata"/>.
        /// </param>
        /// <returns></returns>
        internal static string GetFormatName(ImGearMetadataFormats format)
        {
            string result;

            // A format with no entry in formatTables gets the name "Unknown" instead of causing an
            // error.
            if (format != ImGearMetadataFormats.DICOM)
            {
                if (formatTables != null)
                {
                    MetadataFormatTable[] localData = formatTables;
                    for (int i = 0; i < localData.Length; i++)
                    {
                        MetadataFormatTable tmpRecord = localData[i];
                        if (tmpRecord.Format == format)
                        {
                            result = tmpRecord.FormatName;
                            return result;
                        }
                    }
                }
                result = "Unknown";
                return result;
            }
            // DICOM takes its name from fallbackTable, the same table LookUp uses for it.
            result = fallbackTable.FormatName;
            return result;
        }
    }
}
