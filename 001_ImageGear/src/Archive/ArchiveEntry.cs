/*
 * Serializes one named archive entry by writing the encoded name bytes, then an Int32 byte count,
 * then the bytes produced by its ArchiveData.
 */
using PageCoordinates;
using ToolkitModules;

namespace Archive
{
    internal class ArchiveEntry
    {
        public string Name;
        public ArchiveData mData;

        public ArchiveEntry(string name, ArchiveData data)
        {
            Name = name;
            mData = data;
        }

        public void WriteEntry(FileHandle writer)
        {
            byte[] nameBytes = TextBytes.ByteEncoding.GetBytes(Name);
            byte[] dataBytes = mData.ToBytes();
            // A null result from ToBytes is written as length 0 with no payload bytes after it, so
            // the entry reads back as empty.
            int length = 0;
            if (dataBytes != null)
            {
                length = dataBytes.Length;
            }

            writer.WriteBytes(nameBytes);
            writer.WriteInt32(length);
            if (dataBytes != null)
            {
                writer.WriteBytes(dataBytes);
            }
        }
    }
}
