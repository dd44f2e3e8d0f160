/*
 * Reads and writes annotation pages stored as a chain of blocks, each opened by an ExportHeader
 * whose dwPageSize counts the whole block, header included, so a reader reaches the next page by
 * skipping dwPageSize minus the 132 bytes the header has just consumed. LoadPagesFrom,
 * BuildPageIndex and SetPageCount walk or patch that chain, while WritePageBlock appends one block
 * by writing a placeholder header and then patching in the real size. Mark records accumulate in
 * the marks list, and CreateMark turns a decoded record into a typed mark on a page. Read failures
 * are swallowed and reported only through a null result or by nothing being loaded.
 */
using System;
using System.Collections;
using System.IO;
using ImageGear.ART;
using ImageGear.Core;
using ImageGear.Formats;
using Archive;
using Conversion;
using Headers;
using PageCoordinates;
using FormatCapabilities;
using ToolkitModules;

namespace Utilities
{
    internal partial class ArtPageWriter
    {
        /// <summary>
        /// Parallel per-page tables: entry i of aOffsets and aLengths gives the stream offset of
        /// page i's header and that page's dwPageSize.
        /// </summary>
        internal class PageIndex
        {
            public int[] aOffsets;

            public int[] aLengths;

            public int nPages;

            private PageIndex()
            {
            }

            /// <summary>
            /// Both arrays are sized to pageCount, so a zero count gives empty arrays and a
            /// negative count throws when they are allocated.
            /// </summary>
            public PageIndex(int pageCount)
            {
                nPages = pageCount;
                aOffsets = new int[nPages];
                aLengths = new int[nPages];
            }
        }

        public const int GXT_ART_REV_MAJOR = 2;

        public const int GXT_ART_REV_MINOR = 2;

        public const int GXT_ART_REV_UPDATE = 186;

        public const int nCnBottomMax = 0;

        public const int nCnRightMax = 0;

        public const int nCnLeftMin = 30000;

        public const int nCnTopMin = 30000;

        /// <summary>
        /// Expected width of a block name; most names below are padded with NUL characters to eight
        /// characters.
        /// </summary>
        public const int ART_BLOCK_NAME_SIZE = 8;

        public const string ART_BLOCK_ANODAT = "OiAnoDat";

        public const string ART_BLOCK_FILNAM = "OiFilNam";

        public const string ART_BLOCK_DIB = "OiDIB\0\0\0";

        public const string ART_BLOCK_DIB_OLD = "OiDib\0\0\0";

        public const string ART_BLOCK_GROUP = "OiGroup\0";

        public const string ART_BLOCK_INDEX = "OiIndex\0";

        public const string ART_BLOCK_ANTEXT = "OiAnText";

        public const string ART_BLOCK_IGORIENT = "IGOrient";

        public const string ART_BLOCK_IGANGLE = "IGAngle";

        public const string ART_BLOCK_IGINDEX = "IGIndex";

        /// <summary>
        /// Untyped list of ArtMarkData records; the index AddMark returns is the key that SetMark
        /// and SetMarkText take later.
        /// </summary>
        private ArrayList marks;

        private AnnotationList annotations;

        public ArtPageWriter()
        {
            marks = new ArrayList();
            annotations = new AnnotationList();
        }

        /// <summary>
        /// Wraps the raw stream and reads marks for the zero-based page, starting from the stream's
        /// current position.
        /// </summary>
        public void LoadPages(ImGearARTPage page, Stream stream, int pageNumber)
        {
            var reader = FileHandle.Wrap(stream);
            this.LoadPagesFrom(page, reader, pageNumber);
        }

        /// <summary>
        /// Skips whole page blocks until it reaches the requested page, then reads that page's
        /// marks. Any read failure, an invalid header along the way, or a page number at or beyond
        /// the first header's dwPageCount leaves the page untouched and raises nothing.
        /// </summary>
        internal void LoadPagesFrom(ImGearARTPage page, FileHandle reader, int pageNumber)
        {
            int i = 0;
            var flag = true;
            ExportHeader header = null;
            try
            {
                header = ExportHeader.Read(reader);
                // Page 0 needs no skipping, so the header just read is used as it stands.
                if (ExportHeader.IsValid(header) && pageNumber > 0)
                {
                    // Out-of-range requests clear the flag before throwing, so the catch block and
                    // the final check agree that nothing is read.
                    if (pageNumber >= header.dwPageCount)
                    {
                        flag = false;
                        throw new Exception();
                    }

                    for (i = 0; i < pageNumber; i++)
                    {
                        // The reader sits just past the header, so moving forward by dwPageSize -
                        // 132 lands on the next header; for example, dwPageSize 600 read at offset
                        // 0 leaves the reader at 132 and moves it to 600.
                        reader.Seek(header.dwPageSize - 132, StreamPosition.CURRENT);
                        header = ExportHeader.Read(reader);
                        if (!ExportHeader.IsValid(header))
                        {
                            throw new Exception();
                        }
                    }
                }
            }
            catch (Exception)
            {
                flag = false;
            }

            if (flag && header != null)
            {
                // The mark payload length is the block size minus the header, measured from the
                // reader's current position.
                var size = header.dwPageSize - 132;
                this.ReadMarks(page, reader, size, header, null);
            }
        }

        /// <summary>
        /// Rewrites dwPageCount in the header at the stream's current position and always puts the
        /// position back, whether or not the header was valid or the write failed.
        /// </summary>
        internal static void SetPageCount(Stream stream, int pageCount)
        {
            var position = stream.Position;
            var writer = FileHandle.Wrap(stream);
            ExportHeader header = null;
            try
            {
                header = ExportHeader.Read(writer);
                if (ExportHeader.IsValid(header))
                {
                    header.dwPageCount = pageCount;
                    // Moves back to where the header began, since reading it advanced the
                    // position.
                    writer.Position = position;
                    ExportHeader.Write(header, writer);
                }
            }
            catch (Exception)
            {
            }

            stream.Position = position;
        }

        /// <summary>
        /// Walks every page header from the current position and records each page's offset and
        /// length. Returns null when the first header is invalid or when any read or check fails.
        /// The stream position is restored in every case.
        /// </summary>
        internal static PageIndex BuildPageIndex(Stream stream)
        {
            PageIndex pageIndex = null;
            var position = stream.Position;
            var reader = FileHandle.Wrap(stream);
            var i = 0;
            ExportHeader header = null;
            try
            {
                header = ExportHeader.Read(reader);
                if (ExportHeader.IsValid(header))
                {
                    var dwPageCount = header.dwPageCount;
                    // The first header's dwPageCount fixes the table size, and every later
                    // header's count is ignored; a count of zero makes the write to index 0 throw,
                    // so the result becomes null.
                    pageIndex = new PageIndex(dwPageCount);
                    // Subtracting the 132 header bytes just read gives the offset where this
                    // page's block starts.
                    pageIndex.aOffsets[0] = (int)(reader.Position - 132);
                    pageIndex.aLengths[0] = header.dwPageSize;
                    i = 1;
                    while (i < dwPageCount)
                    {
                        reader.Seek(header.dwPageSize - 132, StreamPosition.CURRENT);
                        header = ExportHeader.Read(reader);
                        if (!ExportHeader.IsValid(header))
                        {
                            throw new Exception();
                        }

                        pageIndex.aOffsets[i] = (int)(reader.Position - 132);
                        pageIndex.aLengths[i] = header.dwPageSize;
                        i++;
                    }
                }
            }
            catch (Exception)
            {
                // A partly filled table is discarded, so callers get either a complete index or
                // none.
                pageIndex = null;
            }

            stream.Position = position;
            return pageIndex;
        }

        /// <summary>
        /// The FileHandle wrapper is disposed as soon as this single page block has been written.
        /// </summary>
        public void SavePages(ImGearARTPage page, Stream stream, int pageNumber, ImGearSavingModes savingMode, bool flag)
        {
            using (var writer = FileHandle.Wrap(stream))
            {
                this.WritePageBlock(page, writer, pageNumber, savingMode, flag);
            }
        }

        /// <summary>
        /// Writes one page block at the current position and leaves the writer at its end. The
        /// header is written twice: first as a placeholder with size 0 so the marks land after it,
        /// then again over the placeholder once the real size is known.
        /// </summary>
        internal void WritePageBlock(ImGearARTPage page, FileHandle writer, int pageNumber, ImGearSavingModes savingMode, bool flag)
        {
            var num = writer.Position;
            var num2 = num;
            ExportHeader header = new ExportHeader();
            header.dwPageSize = 0;
            ExportHeader.Write(header, writer);
            WriteMarks(page, writer, header, flag);
            num2 = writer.Position;
            // The size includes the header itself; for example, starting at 1000 and ending at
            // 1532 gives dwPageSize 532, which the readers above turn back into a 400-byte skip
            // after the header.
            header.dwPageSize = (int)(num2 - num);
            // Each block records a count of 1; SetPageCount is the method that updates the count
            // in a header afterward.
            header.dwPageCount = 1;
            writer.Seek(num, StreamPosition.BEGIN);
            ExportHeader.Write(header, writer);
            // Returning to the end lets another block be appended directly after this one.
            writer.Seek(num2, StreamPosition.BEGIN);
        }

        public void ResetState()
        {
        }

        public void ReleaseResources()
        {
        }

        private int GetReservedValue()
        {
            return 0;
        }

        private ArtFileHeader CreateFileHeader()
        {
            var fileHeader = new ArtFileHeader();
            // Fixed data format 1 with the reserved field zeroed.
            fileHeader.dwDataFormat = 1;
            fileHeader.dwReserved = 0;
            return fileHeader;
        }

        /// <summary>
        /// Every attribute header gets the same type and a fixed size of 164, whatever index and
        /// record are passed.
        /// </summary>
        private ArtDataHeader CreateDataHeader(int index, ArtMarkData markData)
        {
            var dataHeader = new ArtDataHeader();
            dataHeader.dwDataType = ArtDataType.ART_DT_MARK_ATTRIBUTE;
            dataHeader.dwDataSize = 164;
            return dataHeader;
        }

        /// <summary>
        /// Copies the type and bounding rectangle here and lets the mark write the rest of its
        /// fields through FillMarkData.
        /// </summary>
        private ArtMarkData CreateMarkData(ImGearARTMark mark)
        {
            var markData = new ArtMarkData();
            markData.dwType = (int)mark.Type;
            markData.rcBounds_left = mark.Bounds.Left;
            markData.rcBounds_top = mark.Bounds.Top;
            markData.rcBounds_right = mark.Bounds.Right;
            markData.rcBounds_bottom = mark.Bounds.Bottom;
            mark.FillMarkData(markData);
            return markData;
        }

        public void AddTextEntry(string name, ArchiveData data, uint size)
        {
            var entry = new ArchiveEntry(name, data);
            annotations.AddOrReplace(entry);
        }

        /// <summary>
        /// The stored entry must be an ArtMarkData and the index must already exist in marks;
        /// otherwise the cast or the list indexer throws.
        /// </summary>
        public void SetMarkText(int index, string name, ArchiveData data, uint size)
        {
            var markData = (ArtMarkData)marks[index];
            markData.SetText(name, data);
        }

        public void SetMark(int index, ArtMarkData markData)
        {
            marks[index] = markData;
        }

        /// <summary>
        /// ArrayList.Add returns the zero-based position of the new record, which serves as its
        /// handle.
        /// </summary>
        public int AddMark(ImGearARTPage page, ArtMarkData markData)
        {
            return marks.Add(markData);
        }

        /// <summary>
        /// Builds the mark class that matches the record's dwType and adds it to the page in image
        /// coordinates, under the record's id and group name. Unrecognized types are skipped
        /// without error, and 0 is returned on both paths, so the return value cannot tell a
        /// created mark from a skipped one.
        /// </summary>
        public int CreateMark(ImGearARTPage page, ArtMarkData markData)
        {
            ImGearARTMark ImGearARTMark_ = null;
            switch ((ImGearARTMarkType)markData.dwType)
            {
                case ImGearARTMarkType.IMAGE_EMBEDDED:
                    ImGearARTMark_ = new ImGearARTImageEmb(markData);
                    break;

                case ImGearARTMarkType.TEXT_STAMP:
                    ImGearARTMark_ = new ImGearARTTextStamp(markData);
                    break;

                case ImGearARTMarkType.LINE:
                    ImGearARTMark_ = new ImGearARTLine(markData);
                    break;

                case ImGearARTMarkType.HIGHLIGHTER:
                    ImGearARTMark_ = new ImGearARTHighlighter(markData);
                    break;

                case ImGearARTMarkType.FREEHAND_LINE:
                    ImGearARTMark_ = new ImGearARTFreeLine(markData);
                    break;

                default:
                    break;

                case ImGearARTMarkType.RULER:
                    ImGearARTMark_ = new ImGearARTRuler(markData);
                    break;

                case ImGearARTMarkType.FILLED_ELLIPSE:
                    ImGearARTMark_ = new ImGearARTFilledEllipse(markData);
                    break;

                case ImGearARTMarkType.POINT:
                    ImGearARTMark_ = new ImGearARTPoint(markData);
                    break;

                case ImGearARTMarkType.CURVE:
                    ImGearARTMark_ = new ImGearARTCurve(markData);
                    break;

                case ImGearARTMarkType.ARROW:
                    ImGearARTMark_ = new ImGearARTArrow(markData);
                    break;

                case ImGearARTMarkType.HOLLOW_POLYGON:
                    ImGearARTMark_ = new ImGearARTHollowPolygon(markData);
                    break;

                case ImGearARTMarkType.POLYLINE:
                    ImGearARTMark_ = new ImGearARTPolyline(markData);
                    break;

                case ImGearARTMarkType.CALLOUT:
                    ImGearARTMark_ = new ImGearARTTextCallout(markData);
                    break;

                case ImGearARTMarkType.HOTSPOT:
                    ImGearARTMark_ = new ImGearARTHotSpot(markData);
                    break;

                case ImGearARTMarkType.PIN_UP_TEXT:
                    ImGearARTMark_ = new ImGearARTPinUpText(markData);
                    break;

                case ImGearARTMarkType.AUDIO:
                    ImGearARTMark_ = new ImGearARTAudio(markData);
                    break;

                case ImGearARTMarkType.PROTRACTOR:
                    ImGearARTMark_ = new ImGearARTProtractor(markData);
                    break;

                case ImGearARTMarkType.FILLED_POLYGON:
                    ImGearARTMark_ = new ImGearARTFilledPolygon(markData);
                    break;

                case ImGearARTMarkType.REDACTION:
                    ImGearARTMark_ = new ImGearARTRedaction(markData);
                    break;

                case ImGearARTMarkType.BUTTON:
                    ImGearARTMark_ = new ImGearARTButton(markData);
                    break;

                case ImGearARTMarkType.HOLLOW_ELLIPSE:
                    ImGearARTMark_ = new ImGearARTHollowEllipse(markData);
                    break;

                case ImGearARTMarkType.TYPED_TEXT:
                    ImGearARTMark_ = new ImGearARTTypedText(markData);
                    break;

                case ImGearARTMarkType.HOLLOW_RECTANGLE:
                    ImGearARTMark_ = new ImGearARTHollowRectangle(markData);
                    break;

                case ImGearARTMarkType.IMAGE_REFERENCE:
                    ImGearARTMark_ = new ImGearARTImageRef(markData);
                    break;

                case ImGearARTMarkType.TEXT_FROM_FILE:
                    ImGearARTMark_ = new ImGearARTTextFromFile(markData);
                    break;

                case ImGearARTMarkType.ATTACH_A_NOTE:
                    ImGearARTMark_ = new ImGearARTNote(markData);
                    break;

                case ImGearARTMarkType.RICH_TEXT:
                    ImGearARTMark_ = new ImGearARTRichText(markData);
                    break;

                case ImGearARTMarkType.FILLED_RECTANGLE:
                    ImGearARTMark_ = new ImGearARTFilledRectangle(markData);
                    break;

                case ImGearARTMarkType.ENCRYPTION:
                    ImGearARTMark_ = new ImGearARTEncryption(markData);
                    break;

            }

            if (ImGearARTMark_ != null)
            {
                var entry = new MarkEntry(ImGearARTMark_, ImGearARTCoordinatesType.IMAGE_COORD, markData.GetMarkId());
                page.AddEntryToGroup(entry, markData.GetGroupName());
                return 0;
            }

            return 0;
        }

        /// <summary>
        /// Reports whether a valid ExportHeader starts at the current position; exceptions count as
        /// false, and the position is restored so the caller can read the stream afterward.
        /// </summary>
        public static bool IsArtStream(Stream stream)
        {
            bool result = false;
            long position = stream.Position;
            try
            {
                FileHandle reader = FileHandle.Wrap(stream);
                ExportHeader header = ExportHeader.Read(reader);
                if (ExportHeader.IsValid(header))
                {
                    result = true;
                }
            }
            catch
            {
                result = false;
            }

            stream.Position = position;
            return result;
        }
    }
}
