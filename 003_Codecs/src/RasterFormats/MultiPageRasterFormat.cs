/*
 * Reads and writes DCX files: PCX images behind a little-endian header made of a magic value and a
 * table of 1024 32-bit page offsets, where the first zero entry ends the list. Writing rewrites
 * the header through SavePageList, which leaves the stream where the new page belongs, then hands
 * the pixels to PcxFormat.WritePage. Reading parses the table in CreateReader, seeks to the
 * requested page and keeps the PCX reader state in a DcxHeader, which FillPage and ReadPage pass
 * back to PcxFormat. GetPageCount and CreateDecoder each scan the same table on their own.
 */
using System;
using System.IO;
using ImageGear.Formats;
using ImageGear.Core;
using App.Psd;
using FormatCapabilities;
using ImageDataDescriptors;
using ToolkitModules;
using CodecModel;
using PageWriting;

namespace RasterFormats {

    internal sealed class MultiPageRasterFormat : App.Imaging.Resampling.RasterCodec {

        #region Constructor

        public MultiPageRasterFormat() {
            init_DCXFormat_fields();
        }

        #endregion

        #region Format Signatur    e

        /// <summary>
        /// Pages are written as plain PCX, so the writer comes from a fresh PcxFormat; the offset
        /// table is handled by WritePage through SavePageList.
        /// </summary>
        public override PageWriter CreateWriter(ImGearRasterPage page, LoadOptions options,
            ImGearCompressions compression, ImGearSaveOptions saveOptions, bool throwExceptions) {
            PcxFormat PCXForm = new PcxFormat();
            return PCXForm.CreateWriter(page, options, compression, saveOptions, throwExceptions);
        }

        #endregion

        #region Format Variables Initialization

        private void init_DCXFormat_fields() {
            m_ID = ImGearFormats.DCX;
            m_Name = "DCX";                                   //$NON-NLS-1$
            m_FullName = "Multipage PCX";                     //$NON-NLS-1$
            m_DefaultExtension = "DCX";                       //$NON-NLS-1$
        }
        #endregion

        #region Interface Formatter Requests for Subformat Buffer

        public override FormatPlugins.ProgressiveDecoder CreateDecoder(FileHandle streamHandler, bool readBuffer, LoadOptions formatBuffer) {
            // The table and a metadata tree of the raw header are built at once by
            // ReadPageOffsets.
            PageOffsetTable dcxInitBuffer = new PageOffsetTable();
            dcxInitBuffer.ReadPageOffsets(streamHandler);
            return dcxInitBuffer;
        }

        public override LoadOptions CreateDefaultOptions() {
            PcxPageOptions dcxSaveBuffer = new PcxPageOptions();
            return dcxSaveBuffer;
        }
        #endregion Interface Formatter Requests for Subformat Buffer

        #region GetPageCount

        public override int GetPageCount(FileHandle streamHandler, LoadOptions initBuffer) {
            int pageNum = 0;
            // Only a zero slot ends the count, because of the uint cast, and a file whose first
            // slot is zero still reports one page; slots 4100, 9000, 0 give 2.
            streamHandler.Seek(4L, StreamPosition.BEGIN);
            for (int i = 0; i < 1024; i++) {
                if ((uint) streamHandler.ReadInt32() <= 0u) break;
                pageNum++;
            }
            if (pageNum == 0) pageNum = 1;
            return pageNum;
        }

        #endregion GetPageCount

        #region SavePageList

        /// <summary>
        /// Rewrites the whole header at offset 0 and leaves the stream where the next PCX data
        /// goes: just past the table for a fresh header, or at the end when appending.
        /// </summary>
        private void SavePageList(ImGearRasterPage page, FileHandle streamHandler, ImGearSavingModes savingMode) {
            DcxHeader list = new DcxHeader();
            	int i;
	    // Starting from an all-zero table means unused slots are written as zero, which ends the
	    // list for every reader here.
	    for (i = 0; i < 1024; i++)
		list.PageList[i] = 0;
    i = 0;
	// When appending to a file that already has a valid header, the existing offsets are read so
	// they survive the rewrite; IsSignatureValid leaves the stream just after the magic, at the first
	// slot.
	if (savingMode == ImGearSavingModes.APPEND && this.IsSignatureValid(streamHandler)) {
		try {
			for (i = 0; i < 1024; i++) {
				list.PageList[i] = (uint) streamHandler.ReadInt32();
				if (list.PageList[i] == 0)
					break;
			}
			// i contains the current page count
		} catch (EndOfStreamException e) {
			// A truncated table is only a warning; i keeps the number of slots read before the
			// failure and the save goes on.
			ImGearWarning.Report(ImGearErrorCodes.DATA_STREAM_INCOMPLETE, null);
		}
	}

	// Each page's offset is what the matching CreateReader seeks to, so the table always reflects
	// where the PCX data starts.
	list.Magic = 987654321;
	// i is 0 for a non-append save, or an append to an empty or unsigned stream: the first page
	// goes right after the 4-byte magic and the 4096-byte table, at offset 4100.
	if (i == 0) {
		list.Size = 1;
		list.PageList[0] = 1024 * 4 + 4;
	} else if (savingMode == ImGearSavingModes.APPEND) {
		// With two pages in a 9000-byte file, slot 2 becomes 9000 and Size becomes 3.
		list.Size = i + 1;

		streamHandler.Seek(0, StreamPosition.END);
		list.PageList[i] = (uint) streamHandler.Position;
	}

	// The magic and all 1024 slots are always written, so the header keeps its fixed 4100-byte
	// size.
	streamHandler.Seek(0, StreamPosition.BEGIN);
	streamHandler.WriteInt32((int) list.Magic);
	for (i = 0; i < 1024; i++) {
		streamHandler.WriteUInt32(list.PageList[i]);
	}
	// Writing the header moved the stream near the start, so an append returns to the end that the
	// new slot records.
	if (savingMode == ImGearSavingModes.APPEND)
		streamHandler.Seek(0, StreamPosition.END);
}

	#endregion
        #region Save

        	public override void WritePage(ImGearRasterPage page, FileHandle streamHandler, int page_num,
        		ImGearCompressions compression, ImGearSavingModes savingMode, ImGearSaveOptions saveOptions,
        		LoadOptions loaderBuffer) {
        		_ = page.DIB;
        		// The header is little-endian; a non-append save never calls IsSignatureValid,
        		// which also sets this order.
        		streamHandler.Order = ByteOrder.LITTLE_ENDIAN;
        		// SavePageList must run first, since the position it leaves is the offset it just
        		// stored for this page.
        		SavePageList(page, streamHandler, savingMode);
        		PcxFormat pcx = new PcxFormat();
        		pcx.WritePage(page, streamHandler, page_num, compression, savingMode, saveOptions, null);
        	}

        	#endregion Save

        #region Interface Subformat Requests for Metadata Buffer
        /// <summary>
        /// The magic is read but not checked; when active_page is past the counted slots, PCX and
        /// PCXHeader stay null, so FillPage, ReadPage and GetCompression need an in-range page.
        /// </summary>
        public override CodecPage CreateReader(FileHandle streamHandler, int active_page, bool readBuffer, LoadOptions formatBuffer) {
            int i;
            DcxHeader buffer = new DcxHeader();
            streamHandler.Seek(0, StreamPosition.BEGIN);
            buffer.Magic = (uint)streamHandler.ReadInt32();
            buffer.Size = 0;
            for (i = 0; i < 1024; i++)
            {
                buffer.PageList[i] = 0;
            }
            for (i = 0; i < 1024; i++)
            {
                buffer.PageList[i] = (uint)streamHandler.ReadInt32();
                // The value is a uint, so only zero ends the scan; Size is the number of slots
                // before it.
                if (buffer.PageList[i] <= 0)
                    break;
            }
            buffer.Size = i;
            for (; i < 1024; i++)
            {
                buffer.PageList[i] = 0;
            }
            if (active_page < buffer.Size)
            {
                streamHandler.Seek((long)buffer.PageList[active_page], StreamPosition.BEGIN);
                buffer.PCX = new PcxFormat();
                buffer.PCXHeader = buffer.PCX.CreateReader(streamHandler, active_page, readBuffer, formatBuffer);
            }
            return buffer;
        }
	#endregion
	#region Validate
	/// <summary>
	/// On success the stream sits just after the magic, at the first table slot; streams shorter
	/// than 4 bytes are rejected without reading.
	/// </summary>
	public override bool IsSignatureValid(FileHandle streamHandler) {
		streamHandler.Order = ByteOrder.LITTLE_ENDIAN;
		streamHandler.Seek(0, StreamPosition.BEGIN);

		if (streamHandler.CanReachPosition(4L)) {
			uint dcx_magic = (uint) streamHandler.ReadInt32();
			if (dcx_magic == 987654321u)
				return (true);
		}
		return false;
	}
	#endregion



        #region Load
        public override void FillPage(ImGearRasterPage page, FileHandle streamHandler, CodecPage loadBuffer) {
            
            // The cast needs the DcxHeader from CreateReader; PcxFormat does all the filling with
            // the reader state it stored.
            DcxHeader buffer = (DcxHeader)loadBuffer;
            	
            buffer.PCX.FillPage(page, streamHandler, buffer.PCXHeader);
        }
        #endregion Load

        #region LoadImage
        public override ImGearRasterPage ReadPage(CodecPage loadBuffer) {
            DcxHeader buffer = (DcxHeader) loadBuffer;
            ImGearRasterPage page = null;
            page = buffer.PCX.ReadPage(buffer.PCXHeader);
            // Once the PCX page is produced, the inner reader state's metadata is set to null.
            buffer.PCXHeader.SetMetadata(null);
            return (page);
        }
        #endregion LoadImage

        #region Inner Buffer Classes
        private class PageOffsetTable : FormatPlugins.ProgressiveDecoder {
            public uint Magic;
            public uint DCXPageCount;
            public PageOffsetTable() {
            }

            public void ReadPageOffsets(FileHandle streamHandler) {
                streamHandler.Order = ByteOrder.LITTLE_ENDIAN;

                streamHandler.Seek(0, StreamPosition.BEGIN);
                Magic = (uint)streamHandler.ReadInt32();

                int[] temp_buffer = new int[1024];
                DCXPageCount = 0;
                for (int i = 0; i < 1024; i++) {
                    temp_buffer[DCXPageCount] = streamHandler.ReadInt32();
                    // The signed value is tested here, so a negative slot ends the list as well as
                    // zero, unlike GetPageCount and CreateReader.
                    if (temp_buffer[DCXPageCount] <= 0)
                        break;
                    DCXPageCount++;
                }
                // Only counted offsets go into m_PageOffsets; the leaf below gets the whole
                // 1024-entry buffer, including the terminating value and the zeros after it.
                m_PageOffsets = new int[DCXPageCount];
                for (int i = 0; i < PageCount; i++) {
                    m_PageOffsets[i] = temp_buffer[i];
                }

                MetaDataTree = new ImGearMetadataTree(ImGearMetadataFormats.DCX, 4);
                MetaDataTree.Children.Add(new ImGearMetadataLeaf(ImGearMetadataFormats.DCX,
                    500, Magic, ImGearNativeDataTypes.INT32, true));
                MetaDataTree.Children.Add(new ImGearMetadataLeaf(ImGearMetadataFormats.DCX,
                    501, temp_buffer, ImGearNativeDataTypes.INT32, true));
            }
        }

        public class PcxPageOptions : LoadOptions {
            public PcxPageOptions() {
            }
        }

        /// <summary>
        /// Holds the parsed table and, for the chosen page, the PcxFormat and its reader state.
        /// </summary>
        private class DcxHeader : CodecPage {
            public uint Magic;
            public int Size;
            public PcxFormat PCX;
            public CodecPage PCXHeader;
            public uint[] PageList = new uint[1024];
            public DcxHeader() {
            }

            public override ImGearCompressions GetCompression() {
                // Compression is the selected PCX page's own.
                return (PCXHeader.GetCompression());
            }
        }
        #endregion Inner Buffer Classes
    }
}
