/*
 * Reads and writes SGI raster images, treating every sample as 8 bits and storing channel rows
 * either plainly or as per-row RLE. Loading runs CreateReader, then ReadPage, then FillPage.
 * CreateReader parses the 512-byte big-endian header into an SgiHeader and can mirror its fields
 * as metadata leaves. ReadPage picks a color space from the dimension and channel count. FillPage
 * sets any gray palette, loads the RLE offset and length tables and hands off to a planar or
 * interleaved pixel reader. Saving runs WritePage, which gets a PageWriter, writes the header
 * through WriteHeader and then the channel planes through WritePixelData, passing the header
 * between the two through the shared SgiSaveOptions.hdr field, so the two must run in that order.
 */
namespace App.Psd
{
    using ImageGear.Core;
    using ImageGear.Formats;
    using CodecColorSpaces;
    using PageWriting;
    using CodecModel;
    using ToolkitModules;
    using FormatCapabilities;
    using PageLoading;
    using System;
    using System.Collections;
    using ImageDataDescriptors;

    internal sealed class SgiCodec : App.Imaging.Resampling.RasterCodec
    {
        /// <summary>
        /// Big-endian 16-bit value at the start of the file; IsSignatureValid and CreateReader
        /// compare the first two bytes with it and WriteHeader writes it.
        /// </summary>
        private const ushort SgiMagic = 474;
        /// <summary>
        /// Byte length of the fixed header: CreateReader requires the stream to sit exactly here
        /// after parsing, and WritePixelData uses it as the base for the first RLE row offset.
        /// </summary>
        private const int HeaderSize = 512;
        /// <summary>
        /// Together with SgiMetadataFormat, this marks the metadata tree CreateReader builds;
        /// ApplyMetadata only reads back a tree carrying both.
        /// </summary>
        private const int SgiMetadataTag = 18;
        private const ImGearFormats SgiFormatId = ImGearFormats.SGI;
        private const ImGearMetadataFormats SgiMetadataFormat = (ImGearMetadataFormats)18;
        private const ImGearCompressions CompressionAuto = ImGearCompressions.AUTO;
        private const ImGearCompressions CompressionNone = ImGearCompressions.NONE;
        private const ImGearCompressions CompressionRle = ImGearCompressions.RLE;
        private const ImGearColorSpaceIDs ColorSpaceRgb = ImGearColorSpaceIDs.RGB;
        private const ImGearColorSpaceIDs ColorSpaceGray = ImGearColorSpaceIDs.Gy;
        private const ImGearColorSpaceIDs ColorSpaceRgbAlpha = ImGearColorSpaceIDs.RGBA;
        private const ImGearColorSpaceIDs ColorSpaceGrayAlpha = ImGearColorSpaceIDs.GyA;
        private const ImGearNativeDataTypes NativeByte = ImGearNativeDataTypes.BYTE;
        private const ImGearNativeDataTypes NativeUShort = ImGearNativeDataTypes.WORD;
        private const ImGearNativeDataTypes NativeUInt = ImGearNativeDataTypes.ImGearNTULong;
        private const ImGearNativeDataTypes NativeByteArray = ImGearNativeDataTypes.BYTE_ARRAY_INDIRECT;

        /// <summary>
        /// Holds the header fields in file order plus the two RLE tables FillPage reads after the
        /// header; the same object is the CodecPage passed from CreateReader to ReadPage and
        /// FillPage.
        /// </summary>
        private class SgiHeader : CodecPage
        {
            public ushort magic;
            public byte storage;
            public byte bpc;
            public ushort dimension;
            public ushort x_size;
            public ushort y_size;
            public ushort z_size;
            public uint pix_min;
            public uint pix_max;
            public byte[] dummy1;
            public byte[] image_name;
            public uint color_map;
            public byte[] dummy2;
            public ushort alpha_number;
            /// <summary>
            /// Per-row start offsets and byte lengths of RLE data, indexed channel * y_size + row;
            /// they stay null unless FillPage finds storage set to 1.
            /// </summary>
            public uint[] entry_table;
            public uint[] length_table;
            
            public SgiHeader()
            {
                return;
            }
            
            /// <summary>
            /// Only a storage byte of 1 means RLE; every other value, including ones the format
            /// does not define, reports no compression.
            /// </summary>
            public override ImGearCompressions GetCompression()
            {
                if (this.storage == 1)
                {
                    return CompressionRle;
                }
                return CompressionNone;
            }
        }

        /// <summary>
        /// Per-save state: bSaveCompressed comes from the requested compression, and hdr carries
        /// the header WriteHeader built so WritePixelData can read its storage flag and sizes.
        /// </summary>
        private class SgiSaveOptions : LoadOptions
        {
            public SgiCodec.SgiHeader hdr;
            public bool bSaveCompressed;
            
            public SgiSaveOptions()
            {
                return;
            }
        }
        public SgiCodec()
        {
            this.InitializeFormatInfo();
            return;
        }
        
        /// <summary>
        /// AUTO falls back to uncompressed, and any compression other than none or RLE yields a
        /// null writer. The candidate list offers only 8-bit gray, gray+alpha, RGB and RGBA, the
        /// same four color spaces GetChannelLayout maps to a channel count.
        /// </summary>
        public override PageWriter CreateWriter(ImGearRasterPage page, LoadOptions options, ImGearCompressions compression, ImGearSaveOptions saveOptions, bool flag)
        {
            SgiCodec.SgiSaveOptions sgiOptions;
            PageWriter writer;
            writer = null;
            if (compression == CompressionAuto)
            {
                compression = CompressionNone;
            }
            if (compression == CompressionNone || compression == CompressionRle)
            {
                // The cast throws unless options is an SgiSaveOptions, as returned by
                // CreateDefaultOptions.
                sgiOptions = (SgiCodec.SgiSaveOptions)options;
                sgiOptions.bSaveCompressed = compression != CompressionNone;
                ArrayList colorSpaces = new ArrayList();
                colorSpaces.Add(new ColorSpaceEntry(ColorSpaceGray, 8, 0, null));
                colorSpaces.Add(new ColorSpaceEntry(ColorSpaceGrayAlpha, 8, 0, null));
                colorSpaces.Add(new ColorSpaceEntry(ColorSpaceRgb, 8, 0, null));
                colorSpaces.Add(new ColorSpaceEntry(ColorSpaceRgbAlpha, 8, 0, null));
                writer = ColorSpaceBuilder.Build(page, colorSpaces, saveOptions, flag);
            }
            return writer;
        }
        
        private void InitializeFormatInfo()
        {
            this.m_ID = SgiFormatId;
            // Identity comes from the SGI format id plus name, full name and default extension
            // taken from the shared string table.
            this.m_Name = EncodedStrings.StringTableFirst.GetString(1263514846);
            this.m_FullName = EncodedStrings.StringTableFirst.GetString(1263514819);
            this.m_DefaultExtension = EncodedStrings.StringTableFirst.GetString(1263514823);
            return;
        }
        
        /// <summary>
        /// Fewer than two bytes counts as a mismatch. The stream is rewound to the start in every
        /// case, so whichever codec checks next sees the whole file.
        /// </summary>
        public override bool IsSignatureValid(FileHandle stream)
        {
            bool result;
            result = false;
            stream.Order = ByteOrder.BIG_ENDIAN;
            if (stream.CanReachPosition(2L))
            {
                if (stream.ReadInt16() == SgiMagic)
                {
                    result = true;
                }
                else
                {
                    result = false;
                }
            }
            else
            {
                result = false;
            }
            stream.Seek(0L, StreamPosition.BEGIN);
            return result;
        }
        
        /// <summary>
        /// Records how many trailing channels are alpha in alpha_number. Example: dimension 3 with
        /// z_size 4 gives RGBA and alpha_number 1; dimension 2 with z_size 2 gives gray+alpha with
        /// alpha_number 1. The bpc field is not consulted; every channel gets depth 8.
        /// </summary>
        public override ImGearRasterPage ReadPage(CodecPage codecPage)
        {
            int i;
            ImGearRasterPage page;
            ImGearColorSpace colorSpace;
            SgiCodec.SgiHeader header;
            int[] channelDepths;
            
            header = (SgiCodec.SgiHeader)codecPage;
            header.alpha_number = 0;
            switch (header.dimension)
            {
                case 1:
                    {
                        colorSpace = new ImGearColorSpace(ColorSpaceGray);
                        // A one-dimensional image is a single row of one channel, so the sizes
                        // read from the header are overridden before the page is allocated.
                        header.y_size = 1;
                        header.z_size = 1;
                        break;
                    }
                case 2:
                    {
                        if (header.z_size <= 1)
                        {
                            colorSpace = new ImGearColorSpace(ColorSpaceGray);
                        }
                        else
                        {
                            header.alpha_number = (ushort)(header.z_size - 1);
                            colorSpace = new ImGearColorSpace(ColorSpaceGrayAlpha);
                        }
                        break;
                    }
                // Any dimension other than 1 or 2 is treated as three-dimensional, and z_size
                // alone decides between gray+alpha, RGB and RGBA.
                default:
                    {
                        switch (header.z_size)
                        {
                            case 2:
                                {
                                    header.alpha_number = (ushort)(header.z_size - 1);
                                    colorSpace = new ImGearColorSpace(ColorSpaceGrayAlpha);
                                    break;
                                }
                            case 3:
                                {
                                    colorSpace = new ImGearColorSpace(ColorSpaceRgb);
                                    break;
                                }
                            default:
                                {
                                    // Reached for z_size 0, 1 or above 3: up to 3 becomes plain
                                    // RGB, and every channel past the third is counted as alpha,
                                    // so z_size 5 gives alpha_number 2.
                                    if (header.z_size <= 3)
                                    {
                                        header.alpha_number = 0;
                                        colorSpace = new ImGearColorSpace(ColorSpaceRgb);
                                    }
                                    else
                                    {
                                        header.alpha_number = (ushort)(header.z_size - 3);
                                        colorSpace = new ImGearColorSpace(ColorSpaceRgbAlpha);
                                    }
                                    break;
                                }
                        }
                        break;
                    }
            }
            // One depth entry per stored channel, so the page's channel count follows z_size as
            // adjusted above.
            channelDepths = new int[header.z_size];
            for (i = 0; i < header.z_size; i++)
            {
                channelDepths[i] = 8;
            }
            page = new ImGearRasterPage(header.x_size, header.y_size, colorSpace, channelDepths, false);
            // The tree CreateReader set on the header becomes the page's metadata, which is what
            // ApplyMetadata looks for if this page is later saved as SGI.
            page.Metadata.Child = (ImGearMetadataNode)header.GetMetadata();
            return page;
        }
        
        /// <summary>
        /// The page count is fixed at 1 without reading the stream.
        /// </summary>
        public override int GetPageCount(FileHandle stream, LoadOptions options)
        {
            return 1;
        }
        
        /// <summary>
        /// Derives the channel count and gray/alpha flags from the color space the PageWriter
        /// settled on. A color space outside the four cases leaves the count at 0, in which case
        /// WritePixelData writes no channel rows.
        /// </summary>
        private static void GetChannelLayout(ImGearRasterPage page, PageWriter writer, out int channelCount, out bool isGray, out bool hasAlpha)
        {
            isGray = false;
            hasAlpha = false;
            channelCount = 0;
            switch (writer.ColorSpace.Value)
            {
                case ColorSpaceRgb:
                    {
                        isGray = false;
                        hasAlpha = false;
                        channelCount = 3;
                        break;
                    }
                case ColorSpaceGray:
                    {
                        isGray = true;
                        hasAlpha = false;
                        channelCount = 1;
                        break;
                    }
                case ColorSpaceRgbAlpha:
                    {
                        isGray = false;
                        hasAlpha = true;
                        channelCount = 4;
                        break;
                    }
                case ColorSpaceGrayAlpha:
                    {
                        isGray = true;
                        hasAlpha = true;
                        channelCount = 2;
                        break;
                    }
            }
            return;
        }
        
        /// <summary>
        /// Copies values from an SGI metadata tree on the page into the header being written, so
        /// storage type, bpc, pixel range, name and reserved bytes can carry over from a loaded
        /// file. Only a top-level tree with the SGI format and tag is used, non-leaf children are
        /// skipped, and the scan stops at the first leaf of another format. Tags not handled, such
        /// as magic and the sizes, are ignored because those fields are computed from the page.
        /// </summary>
        private void ApplyMetadata(ImGearRasterPage page, SgiCodec.SgiHeader header)
        {
            ImGearMetadataNode child;
            child = page.Metadata != null ? page.Metadata.Child : null;
            if ((child != null) && (child is ImGearMetadataTree))
            {
                ImGearMetadataTree tree;
                tree = (ImGearMetadataTree)child;
                if (tree.Format == SgiMetadataFormat && tree.Tag == SgiMetadataTag)
                {
                    foreach (ImGearMetadataNode node in tree.Children)
                    {
                        ImGearMetadataLeaf leaf;
                        if (node is ImGearMetadataLeaf)
                        {
                            leaf = (ImGearMetadataLeaf)node;
                            if (leaf.Format != SgiMetadataFormat)
                            {
                                break;
                            }
                            switch (leaf.Tag)
                            {
                                case 1401:
                                    {
                                        // Replacing storage here overrides bSaveCompressed,
                                        // because WritePixelData chooses between RLE and plain
                                        // data from header.storage alone.
                                        header.storage = (byte)leaf.Data;
                                        break;
                                    }
                                case 1402:
                                    {
                                        header.bpc = (byte)leaf.Data;
                                        break;
                                    }
                                case 1407:
                                    {
                                        header.pix_min = (uint)leaf.Data;
                                        break;
                                    }
                                case 1408:
                                    {
                                        header.pix_max = (uint)leaf.Data;
                                        break;
                                    }
                                case 1409:
                                    {
                                        header.dummy1 = (byte[])leaf.Data;
                                        break;
                                    }
                                case 1410:
                                    {
                                        header.image_name = (byte[])leaf.Data;
                                        break;
                                    }
                                case 1412:
                                    {
                                        header.dummy2 = (byte[])leaf.Data;
                                        break;
                                    }
                            }
                        }
                    }
                }
            }
            return;
        }
        
        /// <summary>
        /// Builds the header from the page size and writer layout, lets metadata override some
        /// fields, then writes it in big-endian field order and stores it in options.hdr for
        /// WritePixelData.
        /// </summary>
        private void WriteHeader(ImGearRasterPage page, FileHandle stream, int pageIndex, SgiCodec.SgiSaveOptions options, PageWriter writer)
        {
            int channelCount;
            bool isGray;
            bool hasAlpha;
            SgiCodec.SgiHeader header;
            string fileName;
            int separatorIndex;
            stream.Order = ByteOrder.BIG_ENDIAN;
            header = new SgiCodec.SgiHeader();
            header.magic = SgiMagic;
            header.storage = (options.bSaveCompressed ? (byte)1 : (byte)0);
            // bpc 1 means one byte per sample, matching the 8-bit writer layouts, and the pixel
            // range is the full 0 to 255.
            header.bpc = 1;
            header.x_size = (ushort)page.DIB.Width;
            header.y_size = (ushort)page.DIB.Height;
            GetChannelLayout(page, writer, out channelCount, out isGray, out hasAlpha);
            header.z_size = (ushort)channelCount;
            // A single channel is written as dimension 2, one gray plane; two or more channels as
            // dimension 3.
            if (header.z_size == 1)
            {
                header.dimension = 2;
            }
            else
            {
                header.dimension = 3;
            }
            header.pix_min = 0;
            header.pix_max = 255;
            header.color_map = 0;
            this.ApplyMetadata(page, header);
            // For a file stream the name field becomes the file name after the last separator.
            // Because this runs after ApplyMetadata, it replaces a name from metadata; for other
            // streams the metadata name, if any, is kept.
            if (stream.BaseStream is System.IO.FileStream)
            {
                fileName = ((System.IO.FileStream)stream.BaseStream).Name;
                separatorIndex = fileName.LastIndexOf(EncodedStrings.StringDecoderC.DecodeString(1263514828));
                if (separatorIndex >= 0)
                {
                    header.image_name = TextBytes.ByteEncoding.GetBytes(fileName.Remove(0, separatorIndex + 1));
                }
                else
                {
                    header.image_name = TextBytes.ByteEncoding.GetBytes(fileName);
                }
            }
            // Field order matches CreateReader. The 108 bytes of fixed fields plus the padded
            // widths 4, 80 and 404 come to the 512 bytes CreateReader checks for.
            stream.WriteInt16((short)header.magic);
            stream.WriteByte(header.storage);
            stream.WriteByte(header.bpc);
            stream.WriteInt16((short)header.dimension);
            stream.WriteInt16((short)header.x_size);
            stream.WriteInt16((short)header.y_size);
            stream.WriteInt16((short)header.z_size);
            stream.WriteInt32((int)header.pix_min);
            stream.WriteInt32((int)header.pix_max);
            SgiConstants.WriteBytesPadded(stream, header.dummy1, 4);
            SgiConstants.WriteBytesPadded(stream, header.image_name, 80);
            stream.WriteInt32((int)header.color_map);
            SgiConstants.WriteBytesPadded(stream, header.dummy2, 404);
            // WritePixelData reads storage and y_size from this header, so it has to be stored
            // before that call.
            options.hdr = header;
            return;
        }
        
        /// <summary>
        /// Encodes one channel row: a count byte with the high bit set is followed by that many
        /// literal bytes, one without it by a single value repeated that many times. Counts are
        /// capped at 127, so longer stretches are split into several packets. Only runs of 3 or
        /// more equal bytes become repeat packets; shorter ones join the literal stretch. Example:
        /// 5,5,5,5,7 becomes 04 05 81 07.
        /// </summary>
        private static void WriteRleRow(FileHandle stream, byte[] row)
        {
            int literalCount;
            int runEnd;
            int remaining;
            int pending;
            int written;
            int offset;
            byte chunk;
            remaining = row.Length;
            offset = 0;
            literalCount = 0;
            // literalCount is the number of unflushed literal bytes starting at offset, and
            // remaining counts the bytes from offset to the end of the row.
            while (literalCount < remaining)
            {
                runEnd = literalCount;
                // Scans equal neighbours from the current candidate position; the increment after
                // the loop makes runEnd exclusive, so runEnd - literalCount is the run length.
                while ((runEnd < (remaining - 1)) && (row[offset + runEnd] == row[offset + runEnd + 1]))
                {
                    runEnd++;
                }
                runEnd++;
                // A run of at least 3 first flushes the pending literals, then emits the run, and
                // restarts the scan right after it with no literals pending.
                if (runEnd - literalCount > 2)
                {
                    pending = literalCount;
                    while (pending > 0)
                    {
                        if (pending <= 127)
                        {
                            chunk = (byte)pending;
                        }
                        else
                        {
                            chunk = 127;
                        }
                        stream.WriteByte((byte)(chunk | 0x80));
                        for (written = 0; written < chunk; written++)
                        {
                            stream.WriteByte(row[offset++]);
                        }
                        // pending can go negative after the last chunk, which simply ends the
                        // loop.
                        pending = pending - 127;
                    }
                    pending = runEnd - literalCount;
                    while (pending > 0)
                    {
                        if (pending <= 127)
                        {
                            chunk = (byte)pending;
                        }
                        else
                        {
                            chunk = 127;
                        }
                        stream.WriteByte(chunk);
                        stream.WriteByte(row[offset]);
                        // offset skips the whole repeated chunk, since only one copy of the value
                        // is written.
                        offset += chunk;
                        pending = pending - 127;
                    }
                    remaining = remaining - runEnd;
                    literalCount = 0;
                }
                else
                {
                    // No long run here: the current byte joins the literal stretch and the scan
                    // resumes one byte later.
                    literalCount++;
                }
            }
            // Literals still pending at the end of the row are flushed the same way.
            pending = literalCount;
            while (pending > 0)
            {
                if (pending <= 127)
                {
                    chunk = (byte)pending;
                }
                else
                {
                    chunk = 127;
                }
                stream.WriteByte((byte)(chunk | 0x80));
                for (written = 0; written < chunk; written++)
                {
                    stream.WriteByte(row[offset++]);
                }
                pending = pending - 127;
            }
            return;
        }
        
        /// <summary>
        /// Writes the channel planes one after another, each holding height rows taken bottom-up
        /// from the DIB, so file row 0 is the last raster row. Plain storage puts each row at its
        /// fixed spot. RLE storage reserves room for the offset and length tables, writes rows back
        /// to back and then goes back to fill in the tables.
        /// </summary>
        private static void WritePixelData(ImGearRasterPage page, FileHandle stream, SgiCodec.SgiSaveOptions options, PageWriter writer)
        {
            int i;
            int channel;
            int row;
            int tableIndex;
            int width;
            int height;
            int headerEnd;
            int dataStart;
            int rasterIndex;
            int channelCount;
            int[] channelMap;
            byte[] rasterBytes;
            byte[] scanline;
            uint offsetCount;
            uint lengthCount;
            uint[] offsetTable;
            uint[] lengthTable;
            bool isGray;
            bool hasAlpha;
            ImGearArrayRef raster;
            SgiCodec.SgiHeader header;
            header = options.hdr;
            offsetCount = 0;
            lengthCount = 0;
            offsetTable = null;
            lengthTable = null;
            GetChannelLayout(page, writer, out channelCount, out isGray, out hasAlpha);
            width = page.DIB.Width;
            height = page.DIB.Height;
            // Position right after the header, where the RLE tables are written at the end.
            headerEnd = (int)stream.Position;
            scanline = new byte[width];
            if (header.storage == 1)
            {
                // One offset and one length per row per channel. Example: 10 rows and 3 channels
                // reserve 30 + 30 four-byte entries, 240 bytes, skipped over by the seek.
                offsetCount = (uint)(height * channelCount);
                lengthCount = (uint)(height * channelCount);
                offsetTable = new uint[offsetCount];
                lengthTable = new uint[lengthCount];
                stream.Seek((long)(height * channelCount * 4 * 2), StreamPosition.CURRENT);
            }
            tableIndex = 0;
            channelMap = new int[channelCount];
            i = 0;
            // channelMap tells which interleaved sample of a pixel holds each output channel; for
            // gray layouts the first channel is sample 0 and the rest map one to one.
            if (isGray)
            {
                channelMap[i++] = 0;
            }
            for (; i < writer.ChannelDepths.Length; i++)
            {
                channelMap[i] = i;
            }
            dataStart = (int)stream.Position;
            for (channel = 0; channel < channelCount; channel++)
            {
                for (row = 0; row < height; row++)
                {
                    raster = writer.GetRaster(page.DIB, height - row - 1, writer);
                    rasterBytes = (byte[])raster.Content;
                    // Samples are taken as single bytes: the pixel stride is the writer's channel
                    // count, and channelMap picks the sample within the pixel.
                    rasterIndex = raster.Offset + channelMap[channel];
                    for (i = 0; i < width; i++)
                    {
                        scanline[i] = rasterBytes[rasterIndex];
                        rasterIndex += writer.ChannelDepths.Length;
                    }
                    if (header.storage != 1)
                    {
                        // Plane channel starts width * y_size * channel bytes after dataStart, and
                        // row row sits width * row bytes into it. Example: width 4 and 2 rows put
                        // channel 1, row 1 at 8 + 4 = 12 bytes past dataStart.
                        stream.Seek((long)(width * header.y_size * channel + width * row + dataStart), StreamPosition.BEGIN);
                        stream.WriteBytes(scanline);
                    }
                    else
                    {
                        dataStart = (int)stream.Position;
                        WriteRleRow(stream, scanline);
                        // Rows follow each other directly, so each offset is the previous offset
                        // plus its length, and the first starts after the header and both tables.
                        // Example: 30 rows give 512 + 120 + 120 = 752.
                        if (tableIndex != 0)
                        {
                            offsetTable[tableIndex] = offsetTable[tableIndex - 1] + lengthTable[tableIndex - 1];
                        }
                        else
                        {
                            offsetTable[tableIndex] = (uint)HeaderSize + offsetCount * 4u + lengthCount * 4u;
                        }
                        // The stored length is the number of bytes WriteRleRow emitted for this
                        // row.
                        lengthTable[tableIndex] = (uint)(stream.Position - dataStart);
                        dataStart = (int)stream.Position;
                        tableIndex++;
                    }
                }
            }
            if (header.storage == 1)
            {
                // Fills the reserved space with all offsets and then all lengths as 32-bit values
                // in the big-endian order WriteHeader set, listed channel by channel, row by row.
                stream.Seek((long)headerEnd, StreamPosition.BEGIN);
                for (i = 0; i < offsetCount; i++)
                {
                    stream.WriteInt32((int)offsetTable[i]);
                }
                for (i = 0; i < lengthCount; i++)
                {
                    stream.WriteInt32((int)lengthTable[i]);
                }
            }
            return;
        }
        
        /// <summary>
        /// Compression is derived again here: only an explicit RLE request sets bSaveCompressed, so
        /// AUTO saves uncompressed. A null writer is reported through ThrowError, and the writer is
        /// disposed when the save ends.
        /// </summary>
        public override void WritePage(ImGearRasterPage page, FileHandle stream, int pageIndex, ImGearCompressions compression, ImGearSavingModes savingMode, ImGearSaveOptions saveOptions, LoadOptions options)
        {
            SgiCodec.SgiSaveOptions sgiOptions;
            using (PageWriter writer = base.BeginSave(page, options, compression, saveOptions))
            {
                if (writer == null)
                {
                    ImGearException.ThrowError(ImGearErrorCodes.CANT_SAVE_FORMAT, EncodedStrings.StringTableFirst.GetString(1263514818), 18, (int)compression);
                }
                sgiOptions = (SgiCodec.SgiSaveOptions)options;
                sgiOptions.bSaveCompressed = compression == CompressionRle;
                this.WriteHeader(page, stream, pageIndex, sgiOptions, writer);
                WritePixelData(page, stream, sgiOptions, writer);
            }
            return;
        }
        
        /// <summary>
        /// Returns the SgiSaveOptions type that CreateWriter and WritePage cast the options to.
        /// </summary>
        public override LoadOptions CreateDefaultOptions()
        {
            SgiCodec.SgiSaveOptions options;
            options = new SgiCodec.SgiSaveOptions();
            return options;
        }
        
        /// <summary>
        /// After the fixed fields the stream must sit at exactly 512 bytes, or a header error is
        /// raised. A wrong magic or a color_map of 3 is reported as an undetectable format.
        /// </summary>
        public override CodecPage CreateReader(FileHandle stream, int pageIndex, bool loadMetadata, LoadOptions options)
        {
            SgiCodec.SgiHeader header;
            long position;
            header = new SgiCodec.SgiHeader();
            stream.Order = ByteOrder.BIG_ENDIAN;
            header.magic = (ushort)stream.ReadInt16();
            header.storage = stream.ReadByte();
            header.bpc = stream.ReadByte();
            header.dimension = (ushort)stream.ReadInt16();
            header.x_size = (ushort)stream.ReadInt16();
            header.y_size = (ushort)stream.ReadInt16();
            header.z_size = (ushort)stream.ReadInt16();
            header.pix_min = (uint)stream.ReadInt32();
            header.pix_max = (uint)stream.ReadInt32();
            header.dummy1 = stream.ReadBytes(4);
            header.image_name = stream.ReadBytes(80);
            header.color_map = (uint)stream.ReadInt32();
            header.dummy2 = stream.ReadBytes(404);
            position = stream.Position;
            if (position != HeaderSize)
            {
                ImGearException.ThrowError(ImGearErrorCodes.INVALID_HEADER_FOR_FORMAT, EncodedStrings.StringTableFirst.GetString(1263514822), (int)position);
            }
            if (header.magic != SgiMagic)
            {
                ImGearException.ThrowError(ImGearErrorCodes.CANT_DETECT_FORMAT, EncodedStrings.StringDecoderC.DecodeString(1263514819), (int)header.magic);
            }
            if (header.color_map == 3)
            {
                ImGearException.ThrowError(ImGearErrorCodes.CANT_DETECT_FORMAT, EncodedStrings.StringTableFirst.GetString(1263514817), (int)header.color_map);
                return header;
            }
            // Once the checks pass, the tree is attached even with metadata loading off, so
            // ReadPage can hang it on the page. Leaves are added only when loadMetadata is true,
            // tagged 1400 to 1412 in header field order, the same tags ApplyMetadata reads back.
            header.SetMetadata(new ImGearMetadataTree(SgiMetadataFormat, SgiMetadataTag));
            if (loadMetadata)
            {
                header.GetMetadata().Children.Add(new ImGearMetadataLeaf(SgiMetadataFormat, 1400, header.magic, NativeUShort, false));
                header.GetMetadata().Children.Add(new ImGearMetadataLeaf(SgiMetadataFormat, 1401, header.storage, NativeByte, false));
                header.GetMetadata().Children.Add(new ImGearMetadataLeaf(SgiMetadataFormat, 1402, header.bpc, NativeByte, false));
                header.GetMetadata().Children.Add(new ImGearMetadataLeaf(SgiMetadataFormat, 1403, header.dimension, NativeUShort, false));
                header.GetMetadata().Children.Add(new ImGearMetadataLeaf(SgiMetadataFormat, 1404, header.x_size, NativeUShort, false));
                header.GetMetadata().Children.Add(new ImGearMetadataLeaf(SgiMetadataFormat, 1405, header.y_size, NativeUShort, false));
                header.GetMetadata().Children.Add(new ImGearMetadataLeaf(SgiMetadataFormat, 1406, header.z_size, NativeUShort, false));
                header.GetMetadata().Children.Add(new ImGearMetadataLeaf(SgiMetadataFormat, 1407, header.pix_min, NativeUInt, false));
                header.GetMetadata().Children.Add(new ImGearMetadataLeaf(SgiMetadataFormat, 1408, header.pix_max, NativeUInt, false));
                header.GetMetadata().Children.Add(new ImGearMetadataLeaf(SgiMetadataFormat, 1409, header.dummy1, NativeByteArray, false));
                header.GetMetadata().Children.Add(new ImGearMetadataLeaf(SgiMetadataFormat, 1410, header.image_name, NativeByteArray, false));
                header.GetMetadata().Children.Add(new ImGearMetadataLeaf(SgiMetadataFormat, 1411, header.color_map, NativeUInt, false));
                header.GetMetadata().Children.Add(new ImGearMetadataLeaf(SgiMetadataFormat, 1412, header.dummy2, NativeByteArray, false));
            }
            return header;
        }
        
        /// <summary>
        /// Inverse of WriteRleRow. Decoding stops when either length is used up, when fewer than
        /// two source bytes remain, at a literal packet with count 0, or when a packet would
        /// overrun targetLength; the rest of the reused target keeps its earlier contents. Example:
        /// 04 05 81 07 with targetLength 5 gives 5,5,5,5,7.
        /// </summary>
        private static void DecodeRleRow(byte[] source, byte[] target, int sourceLength, int targetLength)
        {
            int i;
            byte count;
            int sourceIndex;
            int targetIndex;
            int sourceEnd;
            sourceIndex = 0;
            targetIndex = 0;
            sourceEnd = source.Length;
            while (sourceLength > 0 && targetLength > 0 && sourceIndex < sourceEnd - 1)
            {
                count = (byte)(source[sourceIndex] & 127);
                if ((source[sourceIndex] & 0x80) != 0)
                {
                    if (count == 0)
                    {
                        return;
                    }
                    if (targetLength < count)
                    {
                        return;
                    }
                    for (i = 0; i < count; i++)
                    {
                        // A literal packet cut short by the end of the source copies only the
                        // bytes present, though the indexes still advance by the full count.
                        if (sourceIndex + i + 1 >= sourceEnd)
                        {
                            break;
                        }
                        target[targetIndex + i] = source[sourceIndex + i + 1];
                    }
                    sourceIndex = sourceIndex + count + 1;
                    targetIndex = targetIndex + count;
                    sourceLength = sourceLength - (count + 1);
                    targetLength = targetLength - count;
                }
                else
                {
                    if (targetLength < count)
                    {
                        return;
                    }
                    for (i = 0; i < count; i++)
                    {
                        target[targetIndex + i] = source[sourceIndex + 1];
                    }
                    sourceIndex = sourceIndex + 2;
                    targetIndex = targetIndex + count;
                    sourceLength = sourceLength - 2;
                    targetLength = targetLength - count;
                }
            }
            return;
        }
        
        /// <summary>
        /// Caps the bytes read for one RLE row at width * 2 + 1, whatever the length table says.
        /// Example: width 100 with a stored length of 500 reads 201 bytes, while a stored length of
        /// 40 reads 40.
        /// </summary>
        private static int GetPackedRowLength(uint length, int width)
        {
            uint limit;
            limit = (uint)width * 2u + 1u;
            return (int)Math.Min(length, limit);
        }
        
        /// <summary>
        /// Serves the page layout in which each raster row holds one block per channel: the decoded
        /// channel rows are copied into the raster one after another, starting at the row's offset.
        /// </summary>
        private static void ReadPlanarPixels(ImGearRasterPage page, FileHandle stream, CodecPage codecPage)
        {
            int channel;
            int row;
            int width;
            int height;
            int dataStart;
            bool compressed;
            byte[][] planes;
            byte[][] packed;
            ImGearArrayRef raster;
            SgiCodec.SgiHeader header;
            header = (SgiCodec.SgiHeader)codecPage;
            compressed = header.storage == 1;
            width = header.x_size;
            height = header.y_size;
            planes = new byte[header.z_size][];
            packed = new byte[header.z_size][];
            // RLE rows decode into per-channel buffers of width * 2 + 1 bytes, reused for every
            // row.
            if (compressed)
            {
                for (channel = 0; channel < header.z_size; channel++)
                {
                    planes[channel] = new byte[width * 2 + 1];
                }
            }
            for (row = 0; row < height; row++)
            {
                if (compressed)
                {
                    for (channel = 0; channel < header.z_size; channel++)
                    {
                        // Table entries are indexed channel * y_size + row, the order
                        // WritePixelData writes them in.
                        stream.Seek((long)header.entry_table[channel * header.y_size + row], StreamPosition.BEGIN);
                        packed[channel] = stream.ReadBytes(GetPackedRowLength(header.length_table[channel * header.y_size + row], width));
                        DecodeRleRow(packed[channel], planes[channel], packed[channel].Length, width);
                    }
                }
                else
                {
                    dataStart = (int)stream.Position;
                    for (channel = 0; channel < header.z_size; channel++)
                    {
                        planes[channel] = stream.ReadBytes(width);
                        stream.Seek((long)(dataStart + channel * width * header.y_size), StreamPosition.BEGIN);
                    }
                }
                // File row 0 fills the last raster row, matching the bottom-up order of the
                // writer.
                raster = page.DIB.GetRaster(height - row - 1);
                for (channel = 0; channel < header.z_size; channel++)
                {
                    planes[channel].CopyTo((Array)raster.Content, raster.Offset);
                    // Each channel block is width bytes long, so the next channel starts width
                    // bytes further on.
                    raster.Offset = raster.Offset + width;
                }
            }
            return;
        }
        
        /// <summary>
        /// Reads each file row for all channels and interleaves them, so sample c of pixel i lands
        /// at offset + i * z_size + c. Example: with 3 channels the raster row becomes R0 G0 B0 R1
        /// G1 B1.
        /// </summary>
        private static void ReadInterleavedPixels(ImGearRasterPage page, FileHandle stream, CodecPage codecPage)
        {
            int i;
            int channel;
            int row;
            int width;
            int height;
            int rasterIndex;
            int planeIndex;
            bool compressed;
            byte[][] planes;
            byte[][] packed;
            byte[] rasterBytes;
            byte[] plane;
            ScanlineBuffer[] buffers;
            ImGearArrayRef raster;
            SgiCodec.SgiHeader header;
            header = (SgiCodec.SgiHeader)codecPage;
            compressed = header.storage == 1;
            width = header.x_size;
            height = header.y_size;
            planes = new byte[header.z_size][];
            packed = new byte[header.z_size][];
            buffers = null;
            if (compressed)
            {
                for (channel = 0; channel < header.z_size; channel++)
                {
                    planes[channel] = new byte[width * 2 + 1];
                }
            }
            else
            {
                // Plain data: one ScanlineBuffer is created at the start of each channel plane,
                // the stream skipping width * y_size bytes between them, so every channel can be
                // read row by row from its own plane.
                buffers = new ScanlineBuffer[header.z_size];
                for (channel = 0; channel < header.z_size; channel++)
                {
                    buffers[channel] = new ScanlineBuffer(stream);
                    stream.Seek((long)(width * header.y_size), StreamPosition.CURRENT);
                }
            }
            for (row = 0; row < height; row++)
            {
                if (compressed)
                {
                    for (channel = 0; channel < header.z_size; channel++)
                    {
                        stream.Seek((long)header.entry_table[channel * header.y_size + row], StreamPosition.BEGIN);
                        packed[channel] = stream.ReadBytes(GetPackedRowLength(header.length_table[channel * header.y_size + row], width));
                        DecodeRleRow(packed[channel], planes[channel], packed[channel].Length, width);
                    }
                }
                else
                {
                    for (channel = 0; channel < header.z_size; channel++)
                    {
                        // Each read goes through the channel's own buffer, bracketed by
                        // SeekToPosition and KeepPosition, so reads from different planes can
                        // alternate within one row.
                        buffers[channel].SeekToPosition();
                        planes[channel] = buffers[channel].GetStream().ReadBytes(width);
                        buffers[channel].KeepPosition();
                    }
                }
                raster = page.DIB.GetRaster(height - row - 1);
                rasterBytes = (byte[])raster.Content;
                for (channel = 0; channel < header.z_size; channel++)
                {
                    rasterIndex = raster.Offset + channel;
                    planeIndex = 0;
                    plane = planes[channel];
                    for (i = 0; i < header.x_size; i++)
                    {
                        rasterBytes[rasterIndex] = plane[planeIndex];
                        rasterIndex += header.z_size;
                        planeIndex++;
                    }
                }
            }
            return;
        }
        
        /// <summary>
        /// The RLE tables are read from the current position, so the stream must still sit right
        /// after the 512-byte header. color_map 0 gives a 256-entry gray ramp when the low byte of
        /// the page color space value is 3, 1 leaves no palette, and any other value raises a
        /// header error.
        /// </summary>
        public override void FillPage(ImGearRasterPage page, FileHandle stream, CodecPage codecPage)
        {
            int i;
            int row;
            int channel;
            int tableIndex;
            ImGearRGBQuad[] palette;
            SgiCodec.SgiHeader header;
            palette = null;
            header = (SgiCodec.SgiHeader)codecPage;
            switch (header.color_map)
            {
                case 0:
                    {
                        if (((int)page.DIB.ColorSpace.Value & 255) == 3)
                        {
                            palette = new ImGearRGBQuad[256];
                            for (i = 0; i < 256; i++)
                            {
                                palette[i].Blue = (byte)i;
                                palette[i].Green = (byte)i;
                                palette[i].Red = (byte)i;
                            }
                        }
                        break;
                    }
                case 1:
                    {
                        break;
                    }
                default:
                    {
                        ImGearException.ThrowError(ImGearErrorCodes.INVALID_HEADER_FOR_FORMAT, EncodedStrings.StringTableFirst.GetString(1263514817), (int)header.color_map);
                        break;
                    }
            }
            page.DIB.Palette = palette;
            // Each table holds y_size * z_size 32-bit entries, offsets first. The nested loops
            // only count entries, so the tables keep file order, which index channel * y_size +
            // row then addresses.
            if (header.storage == 1)
            {
                header.entry_table = new uint[header.y_size * header.z_size];
                header.length_table = new uint[header.y_size * header.z_size];
                tableIndex = 0;
                for (row = 0; row < header.y_size; row++)
                {
                    for (channel = 0; channel < header.z_size; channel++)
                    {
                        header.entry_table[tableIndex++] = (uint)stream.ReadInt32();
                    }
                }
                tableIndex = 0;
                for (row = 0; row < header.y_size; row++)
                {
                    for (channel = 0; channel < header.z_size; channel++)
                    {
                        header.length_table[tableIndex++] = (uint)stream.ReadInt32();
                    }
                }
            }
            // The same low-byte test that selects the gray palette selects the planar reader;
            // every other color space is read interleaved.
            if (((int)page.DIB.ColorSpace.Value & 255) == 3)
            {
                ReadPlanarPixels(page, stream, codecPage);
            }
            else
            {
                ReadInterleavedPixels(page, stream, codecPage);
            }
            return;
        }
    }

}
