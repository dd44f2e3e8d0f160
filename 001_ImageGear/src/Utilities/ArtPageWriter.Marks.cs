using System;
using System.Collections;
using ImageGear.ART;
using ImageGear.Core;
using Archive;
using Conversion;
using Headers;
using PageCoordinates;
using ToolkitModules;

namespace Utilities
{
    internal partial class ArtPageWriter
    {
        /// <summary>
        /// Reads the marks of one page (size bytes after its export header) into the page.
        /// Each mark is a mark-attribute record followed by its named blocks; page-level blocks
        /// are default named blocks. Marks of kinds this reader cannot build are added to
        /// dropped when it is given.
        /// </summary>
        internal void ReadMarks(ImGearARTPage page, FileHandle reader, int size, ExportHeader header, ArrayList dropped)
        {
            if (!ExportHeader.IsValid(header) || size < ArtFileHeader.SizeOfStruct)
                return;
            long end = reader.Position + size;
            ArtFileHeader.Read(reader);
            ArtMarkData current = null;
            marks.Clear();
            while (reader.Position + 8 <= end)
            {
                ArtDataType type = (ArtDataType)reader.ReadInt32();
                int dataSize = reader.ReadInt32();
                long next = reader.Position + dataSize;
                if (dataSize < 0 || next > end)
                    break;
                switch (type)
                {
                    case ArtDataType.ART_DT_MARK_ATTRIBUTE:
                        current = ArtMarkData.Read(reader);
                        AddMark(page, current);
                        break;

                    case ArtDataType.ART_DT_NAMED_BLOCK:
                    case ArtDataType.ART_DT_DEFAULT_NAMED_BLOCK:
                        string name = TextBytes.ByteEncoding.GetString(ART_BLOCK_NAME_SIZE, reader.ReadBytes(ART_BLOCK_NAME_SIZE), 0);
                        int length = reader.ReadInt32();
                        if (length < 0 || reader.Position + length > next)
                            break;
                        if (type == ArtDataType.ART_DT_DEFAULT_NAMED_BLOCK || current == null)
                        {
                            ArchiveData pageData = BinaryAnnotation.Read(reader, (uint)length);
                            AddTextEntry(name, pageData, (uint)length);
                            if (name == ART_BLOCK_IGORIENT)
                            {
                                int orientation;
                                if (Int32.TryParse(((BinaryAnnotation)pageData).Text, out orientation))
                                    page.Orientation = new ImGearOrientation((ImGearOrientationModes)orientation);
                            }
                        }
                        else
                            SetMarkText(marks.Count - 1, name, ReadBlock(reader, name, (uint)length, (ImGearARTMarkType)current.dwType), (uint)length);
                        break;
                }
                reader.Position = next;
            }
            foreach (ArtMarkData markData in marks)
            {
                int count = page.MarkCount;
                CreateMark(page, markData);
                if (page.MarkCount == count && dropped != null)
                    dropped.Add(markData);
            }
            marks.Clear();
        }

        /// <summary>
        /// The data of a mark's named block, read as the kind the block name and mark type
        /// call for.
        /// </summary>
        static ArchiveData ReadBlock(FileHandle reader, string name, uint length, ImGearARTMarkType markType)
        {
            if (name == ART_BLOCK_GROUP || name == ART_BLOCK_FILNAM)
                return StringAnnotation.Read(reader, length);
            if (name == ART_BLOCK_INDEX)
                return TextIntegerAnnotation.Read(reader, length);
            if (name == ART_BLOCK_ANODAT)
            {
                switch (markType)
                {
                    case ImGearARTMarkType.LINE:
                    case ImGearARTMarkType.ARROW:
                        return ArrowAnnotation.ReadFrom(reader, length);
                    case ImGearARTMarkType.RULER:
                        return LineAnnotation.Read(reader, length);
                    case ImGearARTMarkType.ENCRYPTION:
                        return EncryptionHeader.Read(reader, length);
                    default:
                        return PointSet.ReadPoints(reader, length);
                }
            }
            return BinaryAnnotation.Read(reader, length);
        }

        /// <summary>
        /// Writes the marks of the page in drawing order. When saveOrientation is set, the page
        /// orientation is written first as a page-level block.
        /// </summary>
        internal void WriteMarks(ImGearARTPage page, FileHandle writer, ExportHeader header, bool saveOrientation)
        {
            CreateFileHeader().Write(writer);
            if (saveOrientation)
            {
                ArchiveEntry orientation = new ArchiveEntry(ART_BLOCK_IGORIENT, new BinaryAnnotation(((int)page.Orientation.Value).ToString()));
                WriteBlock(writer, ArtDataType.ART_DT_DEFAULT_NAMED_BLOCK, orientation);
            }
            int index = 0;
            foreach (MarkEntry entry in page.markEntries)
            {
                string groupName = String.Empty;
                page.FindEntryByIdWithGroup(entry.m_nID, ref groupName);
                ArtMarkData markData = CreateMarkData(entry.m_mark);
                markData.SetText(ART_BLOCK_GROUP, new StringAnnotation(groupName ?? String.Empty));
                markData.SetText(ART_BLOCK_INDEX, new TextIntegerAnnotation(entry.m_nID));
                ArtDataHeader dataHeader = CreateDataHeader(index++, markData);
                writer.WriteInt32((int)dataHeader.dwDataType);
                writer.WriteInt32(dataHeader.dwDataSize);
                markData.Write(writer);
                foreach (ArchiveEntry block in markData.Blocks)
                    WriteBlock(writer, ArtDataType.ART_DT_NAMED_BLOCK, block);
            }
        }

        static void WriteBlock(FileHandle writer, ArtDataType type, ArchiveEntry entry)
        {
            byte[] data = entry.mData.ToBytes();
            writer.WriteInt32((int)type);
            writer.WriteInt32(ART_BLOCK_NAME_SIZE + 4 + (data == null ? 0 : data.Length));
            entry.WriteEntry(writer);
        }
    }
}
