/*
 * Reads and writes PNM images: bilevel, grayscale and RGB, each stored either as plain text (types
 * '1' to '3') or as binary (types '4' to '6'). Reading goes in stages. IsSignatureValid checks the
 * two-byte magic, CreateReader parses and validates the text header into a PnmImageData, ReadPage
 * builds an empty raster page of the matching color space and depth, and FillPage dispatches on
 * the type character to the bilevel, gray or RGB pixel readers. Writing goes through WritePage,
 * which picks text or binary from the compression and gets a PageWriter; WriteHeader then chooses
 * the type from the writer's channel depths and hands it to WritePixels. Header parsing shares
 * SkipWhitespace, ReadComment and ReadNumber, whose byte-by-byte positioning decides where pixel
 * data starts.
 */
namespace App.Psd
{
    using ImageGear.Core;
    using ImageGear.Formats;
    using EncodedStrings;
    using System;
    using System.Collections;
    using System.IO;
    using FormatCapabilities;
    using ImageDataDescriptors;
    using ToolkitModules;
    using CodecModel;
    using PageWriting;
    using CodecColorSpaces;
    using TextBytes;

    /// <summary>
    /// Reads and writes images in the PBM, PGM and PPM file formats.
    /// </summary>
    internal sealed class PnmFormat : App.Imaging.Resampling.RasterCodec
    {
        /// <summary>
        /// This enumeration contains the supported PBM formats.
        /// </summary>
        public enum PnmEncoding
        {
            /// <summary>
            /// This is the "plain" text PBM file format ("P1").
            /// </summary>
            ASCII = 1,
            /// <summary>
            /// This is the "raw" 8-bit binary PBM file format ("P4").
            /// </summary>
            RAW = 2,
        }

        /// <summary>
        /// Parsed header of one file, filled by CreateReader; WriteHeader also uses it as scratch
        /// for the type it writes. nType holds the digit character after 'P', from '1' to '6'.
        /// </summary>
        private struct PnmHeader
        {
            public char nType;
            public int nWidth;
            public int nHeight;
            /// <summary>
            /// Largest sample value. CreateReader sets it to 1 for bilevel types, whose headers
            /// have none, and reports an invalid header when it is zero or less, so the pixel
            /// readers can divide by it.
            /// </summary>
            public int nMaxColor;
            /// <summary>
            /// 16 when nMaxColor exceeds 255, otherwise 8; bilevel files also get 8, but ReadPage
            /// gives them depth 1.
            /// </summary>
            public uint nBitsPerSample;
            /// <summary>
            /// Text of the first comment of a plain-text header as returned by ReadComment, or a
            /// single space byte when there is none.
            /// </summary>
            public byte[] Comments;
        }

        /// <summary>
        /// Codec state handed from CreateReader to ReadPage and FillPage, which cast the CodecPage
        /// back to this type.
        /// </summary>
        private class PnmImageData : CodecPage
        {
            public PnmHeader Header;
            /// <summary>
            /// File length measured by CreateReader; the header parsing helpers stop at this limit.
            /// </summary>
            public long FileEndPosition;

            /// <summary>
            /// Plain types '1' to '3' report ASCII compression and binary types report none, the
            /// inverse of WritePage, which maps NONE or PACKED_BITS to binary output.
            /// </summary>
            public override ImGearCompressions GetCompression()
            {
                if (Header.nType == '1' || Header.nType == '2' || Header.nType == '3')
                {
                    return ImGearCompressions.IG_COMPRESSION_ASCII;
                }

                return ImGearCompressions.NONE;
            }
        }

        /// <summary>
        /// Adds nothing to LoadOptions; WritePage casts its options to this type, and
        /// CreateDefaultOptions returns null.
        /// </summary>
        private class PnmOptions : LoadOptions
        {
        }

        /// <summary>
        /// Reads decimal values from the plain text pixel data.
        /// </summary>
        internal class PnmAsciiReader
        {
            private FileHandle stream;
            private long endPosition;
            /// <summary>
            /// One byte of lookahead: the first byte not yet consumed as part of a number, which
            /// ReadValue examines first on the next call.
            /// </summary>
            private byte current;

            /// <summary>
            /// Reader without a stream, created for binary types so the pixel loops have one reader
            /// variable; ReadValue is not called on it there.
            /// </summary>
            public PnmAsciiReader()
            {
                endPosition = 0;
            }

            /// <summary>
            /// Measures the stream length by seeking to the end and back to the saved position,
            /// then primes the lookahead with the byte at that position, so parsing starts wherever
            /// the caller left the stream.
            /// </summary>
            public PnmAsciiReader(FileHandle stream)
            {
                long position = stream.Position;
                stream.Seek(0, StreamPosition.END);
                endPosition = stream.Position;
                stream.Seek(position, StreamPosition.BEGIN);
                this.stream = stream;
                current = stream.ReadByte();
            }

            /// <summary>
            /// Skips non-digit bytes, then accumulates decimal digits. For the bytes " 12 7" it
            /// returns 12 with the following space as lookahead, and the next call returns 7.
            /// </summary>
            public int ReadValue()
            {
                int value = 0;

                // skip everything up to the next digit
                while (current < 48 || current > 57)
                {
                    // A non-digit above '9' at the end of data stops the skip; the digit loop then
                    // does not run and 0 is returned.
                    if (current > 57 && stream.Position >= endPosition)
                    {
                        break;
                    }

                    current = stream.ReadByte();
                }

                while (current >= 48 && current <= 57)
                {
                    value = value * 10 + (current - 48);
                    // Once the end is reached a space (32) is used instead of a read, so a number
                    // that ends the file still ends the digit loop.
                    current = stream.Position < endPosition ? stream.ReadByte() : (byte)32;
                }

                return value;
            }
        }

        /// <summary>
        /// Sets the format identity first, then registers the single encoding parameter, whose
        /// default is plain text.
        /// </summary>
        public PnmFormat()
        {
            InitializeFormatInfo();
            InitializeParameters();
        }

        private void InitializeFormatInfo()
        {
            // The short name, full name and default extension are looked up in string tables by
            // numeric ID.
            m_ID = ImGearFormats.IG_FORMAT_PNM;
            m_Name = StringTableThird.GetString(1263514828);
            m_FullName = StringTableFirst.GetString(1263514836);
            m_DefaultExtension = StringDecoderB.DecodeString(1263514819);
        }

        private void InitializeParameters()
        {
            m_Parameters.Add(new ImGearControlParameter(StringTableFirst.GetString(1263514829), PnmEncoding.ASCII));
        }

        /// <summary>
        /// Lists the layouts the format can hold: gray at 1, 8 or 16 bits and RGB at 8 or 16 bits
        /// per channel. ColorSpaceBuilder.Build makes the writer for the page from them. Their
        /// depth sums, 1, 8, 16, 24 and 48, are the cases that WriteHeader's switch maps to a type.
        /// </summary>
        public override PageWriter CreateWriter(ImGearRasterPage page, LoadOptions options, ImGearCompressions compression, ImGearSaveOptions saveOptions, bool flag)
        {
            ArrayList colorSpaces = new ArrayList();
            colorSpaces.Add(new ColorSpaceEntry(ImGearColorSpaceIDs.I, 1, 0, null));
            colorSpaces.Add(new ColorSpaceEntry(ImGearColorSpaceIDs.I, 8, 0, null));
            colorSpaces.Add(new ColorSpaceEntry(ImGearColorSpaceIDs.I, 16, 0, null));
            colorSpaces.Add(new ColorSpaceEntry(ImGearColorSpaceIDs.RGB, 8, 0, null));
            colorSpaces.Add(new ColorSpaceEntry(ImGearColorSpaceIDs.RGB, 16, 0, null));
            PageWriter writer = ColorSpaceBuilder.Build(page, colorSpaces, saveOptions, flag);
            return writer;
        }

        /// <summary>
        /// Creates an empty page sized from the header. Types '1' and '4' get one 1-bit gray
        /// channel, '2' and '5' one gray channel of 8 or 16 bits, and '3' and '6' three RGB
        /// channels of 8 or 16 bits; FillPage supplies the pixels later.
        /// </summary>
        public override ImGearRasterPage ReadPage(CodecPage codecPage)
        {
            PnmImageData data = (PnmImageData)codecPage;
            ImGearRasterPage page = null;
            int[] depths;
            // The header has no physical resolution, so the page gets unitless 0/1 values.
            ImGearResolution resolution = default(ImGearResolution);
            resolution.Units = ImGearResolutionUnits.NO_ABS;
            resolution.XNumerator = resolution.YNumerator = 0;
            resolution.XDenominator = resolution.YDenominator = 1;

            switch (data.Header.nType)
            {
                case '1':
                case '4':
                    depths = new int[1];
                    depths[0] = 1;
                    page = new ImGearRasterPage(data.Header.nWidth, data.Header.nHeight, new ImGearColorSpace(ImGearColorSpaceIDs.I), depths, false);
                    break;

                case '2':
                case '5':
                    depths = new int[1];
                    depths[0] = data.Header.nBitsPerSample == 16 ? 16 : 8;
                    page = new ImGearRasterPage(data.Header.nWidth, data.Header.nHeight, new ImGearColorSpace(ImGearColorSpaceIDs.I), depths, false);
                    break;

                case '3':
                case '6':
                    depths = new int[3];
                    depths[0] = depths[1] = depths[2] = data.Header.nBitsPerSample == 16 ? 16 : 8;
                    page = new ImGearRasterPage(data.Header.nWidth, data.Header.nHeight, new ImGearColorSpace(ImGearColorSpaceIDs.RGB), depths, false);
                    break;
            }

            page.DIB.ImageResolution = resolution;
            // Attaches the metadata tree that CreateReader built when metadata was requested.
            page.Metadata.Child = data.GetMetadata();
            return page;
        }

        /// <summary>
        /// Accepts the stream only when it starts with 'P' (80) followed by a digit from '1' (49)
        /// to '6' (54); a stream without two reachable bytes is rejected at once.
        /// </summary>
        public override bool IsSignatureValid(FileHandle stream)
        {
            if (!stream.CanReachPosition(2))
            {
                return false;
            }

            // Big-endian order matches the most-significant-byte-first layout of 16-bit samples in
            // binary PNM files.
            stream.Order = ByteOrder.BIG_ENDIAN;

            if (stream.ReadByte() != 80)
            {
                return false;
            }

            byte type = stream.ReadByte();
            return type == 49 || type == 50 || type == 51 || type == 52 || type == 53 || type == 54;
        }

        /// <summary>
        /// Skips whitespace and the comments that follow it.
        /// </summary>
        /// <param name="stream">State information.</param>
        /// <param name="endPosition">End file position.</param>
        private void SkipWhitespace(FileHandle stream, long endPosition)
        {
            // The first byte is read before any test, so if it is not whitespace the final seek
            // pushes it back and nothing is skipped. Bytes up to 32, meaning control characters
            // and space, count as whitespace.
            byte b = stream.ReadByte();

            if (b <= 32 && stream.Position < endPosition)
            {
                do
                {
                    b = stream.ReadByte();

                    // A '#' starts a comment that is consumed up to its CR or LF; that line end is
                    // itself whitespace and keeps the outer loop going.
                    if (b == 35)
                    {
                        do
                        {
                            b = stream.ReadByte();
                        }
                        while (b != 10 && b != 13 && stream.Position < endPosition);
                    }
                }
                while (stream.Position < endPosition && b <= 32);
            }

            // Steps back over the last byte read, leaving the first non-whitespace byte unread for
            // the caller.
            stream.Seek(-1, StreamPosition.CURRENT);
        }

        /// <summary>
        /// Reads the text of a comment line found at the current position.
        /// </summary>
        /// <param name="stream">State information.</param>
        /// <param name="endPosition">End file position.</param>
        /// <returns>Read byte array.</returns>
        private byte[] ReadComment(FileHandle stream, long endPosition)
        {
            // Default result, a single space, returned when no comment follows the whitespace or
            // the comment is empty.
            byte[] b = { 32 };

            SkipWhitespace(stream, endPosition);

            byte r = stream.ReadByte();
            if (r != 35)
            {
                // Not a comment: the byte is unread so that the following ReadNumber sees it.
                stream.Seek(-1, StreamPosition.CURRENT);
                return b;
            }

            // Position just after '#', where the comment text begins.
            long start = stream.Position;
            int count = 0;

            // Read char by char, till EOF or a line end encountered
            do
            {
                r = stream.ReadByte();
                // The count includes the line end. For "# hi" followed by LF the loop reads four
                // bytes, so count is 4.
                count++;
            }
            while (r != 10 && r != 13 && stream.Position < endPosition);

            if (count > 1)
            {
                // seek back and read the whole comment
                stream.Seek(start, StreamPosition.BEGIN);
                // Rereads count - 1 bytes, the text without its line end ("hi" with its leading
                // space in the example), leaving the stream on the line end.
                b = stream.ReadBytes(count - 1);
            }

            // Skips the line end and any further whitespace and comments, which are not kept, so
            // only the first comment reaches the header.
            SkipWhitespace(stream, endPosition);

            return b;
        }

        /// <summary>
        /// Returns just read decimal value.
        /// </summary>
        /// <param name="stream">State information.</param>
        /// <param name="endPosition">End file position.</param>
        /// <returns>Read value.</returns>
        private int ReadNumber(FileHandle stream, long endPosition)
        {
            // A long accumulator lets the value pass int.MaxValue while digits keep coming,
            // without overflowing.
            long b = 0;  // return value

            SkipWhitespace(stream, endPosition);

            byte g = stream.ReadByte();

            while (g >= 48 && g <= 57)
            {
                // Value, kept within the range of an int
                if (b <= int.MaxValue)
                {
                    // Growth stops once the value passes int.MaxValue and the result is clamped on
                    // return, so "99999999999" yields 2147483647.
                    b *= 10;
                    b += g - 48;
                }

                // At the end of data the loop stops after the last digit without reading further.
                if (stream.Position >= endPosition)
                {
                    break;
                }

                // The byte after the last digit is consumed and not pushed back. For binary types
                // this uses up the single whitespace after the last header number, leaving the
                // stream on the first pixel byte.
                g = stream.ReadByte();
            }

            return (int)Math.Min(b, int.MaxValue);
        }

        /// <summary>
        /// This function parses the PNM file header and returns DIB information.
        /// </summary>
        /// <param name="stream">State information.</param>
        /// <param name="pageIndex">Page index.</param>
        /// <param name="readMetadata">True if metadata has to be read.</param>
        /// <param name="options">Pointer to the decompressor object.</param>
        /// <returns>DIB information.</returns>
        public override CodecPage CreateReader(FileHandle stream, int pageIndex, bool readMetadata, LoadOptions options)
        {
            PnmImageData b = new PnmImageData();

            // The file length is measured before parsing and bounds all header helpers.
            stream.Seek(0, StreamPosition.END);
            b.FileEndPosition = stream.Position;

            // Offset 1 skips the 'P' already checked by IsSignatureValid; the next byte is the
            // type digit.
            stream.Seek(1, StreamPosition.BEGIN);

            b.Header.nType = (char)stream.ReadByte();

            /*
             * Start reading the header
             */
            if (b.Header.nType == '1' || b.Header.nType == '2' || b.Header.nType == '3')
            {
                // Comment text is captured only for plain types. Binary headers still have their
                // comments skipped, by SkipWhitespace inside ReadNumber.
                b.Header.Comments = ReadComment(stream, b.FileEndPosition);
            }

            // Width, height and (except for bilevel types) the maximum value follow in that order,
            // each after skipping whitespace and comments.
            b.Header.nWidth = ReadNumber(stream, b.FileEndPosition);
            b.Header.nHeight = ReadNumber(stream, b.FileEndPosition);

            if (b.Header.nType == '1' || b.Header.nType == '4')
            {
                // this value is not present in these formats but we need it
                b.Header.nMaxColor = 1;
            }
            else
            {
                b.Header.nMaxColor = ReadNumber(stream, b.FileEndPosition);
            }

            // A maximum value of 255 gives 8 bits per sample; 256 or 1023 give 16.
            if (b.Header.nMaxColor > 255)
            {
                b.Header.nBitsPerSample = 16;
            }
            else
            {
                b.Header.nBitsPerSample = 8;
            }

            // Bits per pixel is 1 for bilevel, three samples for RGB and one sample for gray. It
            // is kept in a long for the row-size test below.
            long bitsPerPixel;
            if (b.Header.nType == '1' || b.Header.nType == '4')
            {
                bitsPerPixel = 1;
            }
            else if (b.Header.nType == '3' || b.Header.nType == '6')
            {
                bitsPerPixel = 3L * b.Header.nBitsPerSample;
            }
            else
            {
                bitsPerPixel = b.Header.nBitsPerSample;
            }

            // Rejects zero or negative dimensions or maximum value, and rows whose padded bit
            // length would overflow int. An RGB row of 50,000,000 pixels at 16 bits needs
            // 2,400,000,007 bits and fails.
            if (b.Header.nWidth <= 0 || b.Header.nHeight <= 0 || b.Header.nMaxColor <= 0 ||
                (long)b.Header.nWidth * bitsPerPixel + 7 > int.MaxValue)
            {
                ImGearException.ThrowError(ImGearErrorCodes.INVALID_HEADER_FOR_FORMAT, "Invalid PNM header.", b.Header.nWidth, b.Header.nHeight);
            }

            if (readMetadata)
            {
                // Metadata tree of the PNM format with tag 10; WriteHeader looks for the same
                // format and tag when it recovers comments.
                b.SetMetadata(new ImGearMetadataTree(ImGearMetadataFormats.IG_FMT_IG_PNM, 10));

                b.GetMetadata().Children.Add(new ImGearMetadataLeaf(ImGearMetadataFormats.IG_FMT_IG_PNM, (int)ImGearPBMTagIDs.IG_TAG_PNM_MAGIC, b.Header.nType, ImGearNativeDataTypes.S, true));
                b.GetMetadata().Children.Add(new ImGearMetadataLeaf(ImGearMetadataFormats.IG_FMT_IG_PNM, (int)ImGearPBMTagIDs.IG_TAG_PNM_IMAGE_WIDTH, b.Header.nWidth, ImGearNativeDataTypes.INT32, true));
                b.GetMetadata().Children.Add(new ImGearMetadataLeaf(ImGearMetadataFormats.IG_FMT_IG_PNM, (int)ImGearPBMTagIDs.IG_TAG_PNM_IMAGE_HEIGHT, b.Header.nHeight, ImGearNativeDataTypes.INT32, true));
                b.GetMetadata().Children.Add(new ImGearMetadataLeaf(ImGearMetadataFormats.IG_FMT_IG_PNM, (int)ImGearPBMTagIDs.IG_TAG_PNM_MAXCOLOR, b.Header.nMaxColor, ImGearNativeDataTypes.INT32, true));
                b.GetMetadata().Children.Add(new ImGearMetadataLeaf(ImGearMetadataFormats.IG_FMT_IG_PNM, (int)ImGearPBMTagIDs.IG_TAG_PNM_BITSPERSAMPLE, b.Header.nBitsPerSample, ImGearNativeDataTypes.INT32, true));

                if (b.Header.nType == '1' || b.Header.nType == '2' || b.Header.nType == '3')
                {
                    // The comment leaf is added only for plain types, since binary headers never
                    // fill Comments.
                    b.GetMetadata().Children.Add(new ImGearMetadataLeaf(ImGearMetadataFormats.IG_FMT_IG_PNM, (int)ImGearPBMTagIDs.IG_TAG_PNM_COMMENTS, b.Header.Comments, ImGearNativeDataTypes.X, false));
                }
            }

            return (b);
        }

        /// <summary>
        /// No loader options are provided for this format.
        /// </summary>
        public override LoadOptions CreateDefaultOptions()
        {
            return null;
        }

        /// <summary>
        /// A file holds a single image.
        /// </summary>
        public override int GetPageCount(FileHandle stream, LoadOptions options)
        {
            return 1;
        }

        /// <summary>
        /// Encodes form, meta-data.
        /// </summary>
        /// <param name="page">Image page.</param>
        /// <param name="stream">State information.</param>
        /// <param name="encoding">PBM format.</param>
        /// <param name="writer">Output format specification.</param>
        /// <param name="type">Type of PBM/PGM/PNM file.</param>
        private void WriteHeader(ImGearRasterPage page, FileHandle stream, PnmEncoding encoding, PageWriter writer, ref char type)
        {
            // The page may have no metadata; the header is then written with an empty comment line
            // (plain types only).
            ImGearMetadataNode node = page.Metadata == null ? null : page.Metadata.Child;
            // A fresh PnmImageData serves only as scratch for the header values being written.
            PnmImageData data = new PnmImageData();   // local fileheader

            if (node != null && node is ImGearMetadataTree)
            {
                ImGearMetadataTree tree = (ImGearMetadataTree)node;
                if (tree.Format == ImGearMetadataFormats.IG_FMT_IG_PNM && tree.Tag == 10)
                {
                    foreach (ImGearMetadataNode child in tree.Children)
                    {
                        if (!(child is ImGearMetadataLeaf))
                        {
                            continue;
                        }

                        ImGearMetadataLeaf leaf = (ImGearMetadataLeaf)child;

                        if (leaf.Format != ImGearMetadataFormats.IG_FMT_IG_PNM)
                        {
                            // The first leaf of another format ends the search, so leaves after it
                            // are not examined.
                            break;
                        }

                        ImGearPBMTagIDs tag = (ImGearPBMTagIDs)leaf.Tag;

                        // Only comment data held as a string is used, converted to bytes by
                        // ByteEncoding.
                        if (tag == ImGearPBMTagIDs.IG_TAG_PNM_COMMENTS && leaf.Data is string)
                        {
                            data.Header.Comments = ByteEncoding.GetBytes((string)leaf.Data);
                        }
                    }
                }
            }

            // Type from the summed channel depths: 1 gives '1' or '4', 8 or 16 give '2' or '5', 24
            // or 48 give '3' or '6'.
            switch (GetBitDepth(writer))
            {
                case 1:
                    data.Header.nType = encoding == PnmEncoding.ASCII ? '1' : '4';
                    break;

                case 8:
                case 16:
                    data.Header.nType = encoding == PnmEncoding.ASCII ? '2' : '5';
                    break;

                case 24:
                case 48:
                    data.Header.nType = encoding == PnmEncoding.ASCII ? '3' : '6';
                    break;
            }

            data.Header.nWidth = page.DIB.Width;
            data.Header.nHeight = page.DIB.Height;

            stream.Order = ByteOrder.BIG_ENDIAN;
            stream.WriteByte(80);
            stream.WriteByte((byte)data.Header.nType);

            if (data.Header.nType == '1' || data.Header.nType == '2' || data.Header.nType == '3')
            {
                // Plain types end header lines with CR LF, binary types with LF only.
                stream.WriteByte(13);
            }

            stream.WriteByte(10);

            if (data.Header.nType == '1' || data.Header.nType == '2' || data.Header.nType == '3')
            {
                // Plain types get a comment line even without comment text, which writes a bare
                // "#".
                stream.WriteByte(35);

                if (data.Header.Comments != null)
                {
                    stream.WriteBytes(data.Header.Comments);
                }

                stream.WriteByte(13);
                stream.WriteByte(10);
            }

            // write header
            byte[] db = ByteEncoding.GetDecimalBytes(data.Header.nWidth);
            stream.WriteBytes(db);
            // Width and height are separated by one space, for example "640 480".
            stream.WriteByte(32);

            db = ByteEncoding.GetDecimalBytes(data.Header.nHeight);
            stream.WriteBytes(db);

            if (data.Header.nType == '1' || data.Header.nType == '2' || data.Header.nType == '3')
            {
                stream.WriteByte(13);
            }

            stream.WriteByte(10);

            // write maxcolor (255 or 65535), not required for "P1", "P4" formats
            if (data.Header.nType != '1' && data.Header.nType != '4')
            {
                // The maximum value follows the first channel's depth: 255 for 8-bit samples,
                // 65535 otherwise.
                if (writer.ChannelDepths[0] == 8)
                {
                    db = ByteEncoding.GetDecimalBytes(255);
                }
                else
                {
                    db = ByteEncoding.GetDecimalBytes(65535);
                }

                stream.WriteBytes(db);

                if (data.Header.nType == '1' || data.Header.nType == '2' || data.Header.nType == '3')
                {
                    stream.WriteByte(13);
                }

                // This LF is the single whitespace after the last header number. ReadNumber
                // consumes exactly that byte on reading, so binary pixel data starts right after
                // it.
                stream.WriteByte(10);
            }

            // Passed back to WritePage so that WritePixels picks the matching pixel writer.
            type = data.Header.nType;
        }

        // writes grayscale and RGB samples, as text for "P2" and "P3",
        // otherwise as binary data
        private void WriteSamples(ImGearRasterPage page, FileHandle stream, char type, PageWriter writer)
        {
            // Samples per row are width times channel count; 100 RGB pixels give 300 samples.
            int count = page.DIB.Width * writer.ChannelDepths.Length;
            byte[] digits;

            for (int y = 0; y < page.DIB.Height; y++)
            {
                // Fetches row y from the writer in its output layout.
                ImGearArrayRef raster = writer.GetRaster(page.DIB, y, writer);

                if (type == '2' || type == '3')
                {
                    for (int index = 0; index < count; index++)
                    {
                        if (writer.ChannelDepths[0] == 16)
                        {
                            // 16-bit rasters are short arrays; the ushort cast prints the unsigned
                            // value, so a stored -1 is written as 65535.
                            int value = (ushort)((short[])raster.Content)[raster.Offset + index];
                            digits = ByteEncoding.GetDecimalBytes(value);
                        }
                        else
                        {
                            digits = ByteEncoding.GetDecimalBytes(((byte[])raster.Content)[raster.Offset + index]);
                        }

                        stream.WriteBytes(digits);
                        // Each sample is followed by a space, and each row ends with CR LF.
                        stream.WriteByte(32);
                    }

                    stream.WriteByte(13);
                    stream.WriteByte(10);
                }
                else if (writer.ChannelDepths[0] == 16)
                {
                    // 16-bit binary samples go out through WriteInt16Array in the stream's byte
                    // order, which WriteHeader set to big-endian.
                    stream.WriteInt16Array((short[])raster.Content, raster.Offset, count);
                }
                else
                {
                    // 8-bit binary rows are copied byte for byte.
                    stream.Write((byte[])raster.Content, raster.Offset, count);
                }
            }
        }

        // count image depth first
        private int GetBitDepth(PageWriter writer)
        {
            // Adds up the channel depths; three 8-bit channels give 24.
            int b = 0;
            for (int v = 0; v < writer.ChannelDepths.Length; v++)
            {
                b += writer.ChannelDepths[v];
            }

            return b;
        }

        // writes a 1 bit image, as text for "P1", otherwise as binary data
        private void WriteBilevel(ImGearRasterPage page, FileHandle stream, char type, PageWriter writer)
        {
            // Bytes per packed row, with bits rounded up to a multiple of 8: 10 pixels give (10 +
            // 7) & -8 = 16 bits, which is 2 bytes.
            int rowLength = (page.DIB.Width * GetBitDepth(writer) + 7 & -8) >> 3;
            byte[] row = new byte[rowLength];

            for (int y = 0; y < page.DIB.Height; y++)
            {
                ImGearArrayRef raster = writer.GetRaster(page.DIB, y, writer);

                // Bilevel rasters hold int run data; UnpackRuns expands row y into packed bits in
                // row.
                ImageTransforms.RasterHelper.UnpackRuns((int[])raster.Content, row, 0, -1);

                if (type == '1') // .PBM produce
                {
                    int pixel = 0;

                    // Bits are taken most significant first and stop at the image width, so
                    // padding bits in the last byte are not written.
                    for (int index = 0; pixel < page.DIB.Width && index < row.Length; index++)
                    {
                        byte bits = row[index];

                        // 1bit, pbm mono
                        for (int bit = 0; bit < 8 && pixel < page.DIB.Width; bit++)
                        {
                            if ((bits & 128) != 0)
                            {
                                // A set bit is written as '0' and a clear bit as '1'; the readers
                                // undo this inversion.
                                stream.WriteByte(48);
                            }
                            else
                            {
                                stream.WriteByte(49);
                            }

                            bits <<= 1;
                            pixel++;
                            stream.WriteByte(32);
                        }
                    }

                    stream.WriteByte(13);
                    stream.WriteByte(10);
                }
                else
                {
                    for (int index = 0; index < row.Length; index++)
                    {
                        // Binary rows are inverted for the same polarity and written whole,
                        // padding bits included.
                        row[index] = (byte)~row[index];
                    }

                    stream.WriteBytes(row);
                }
            }
        }

        /// <summary>
        /// Routes bilevel types to WriteBilevel and gray and RGB types to WriteSamples; any other
        /// type value writes no pixels.
        /// </summary>
        private void WritePixels(ImGearRasterPage page, FileHandle stream, char type, PageWriter writer)
        {
            switch (type)
            {
                case '1':
                    WriteBilevel(page, stream, type, writer);
                    break;

                case '2':
                    WriteSamples(page, stream, type, writer);
                    break;

                case '3':
                    WriteSamples(page, stream, type, writer);
                    break;

                case '4':
                    WriteBilevel(page, stream, type, writer);
                    break;

                case '5':
                    WriteSamples(page, stream, type, writer);
                    break;

                case '6':
                    WriteSamples(page, stream, type, writer);
                    break;
            }
        }

        /// <summary>
        /// This function writes the PNM image.
        /// </summary>
        /// <param name="page">Image page.</param>
        /// <param name="stream">State information.</param>
        /// <param name="pageIndex">Page index.</param>
        /// <param name="compression">Compression type.</param>
        /// <param name="savingMode">Saving mode.</param>
        /// <param name="saveOptions">Save parameters.</param>
        /// <param name="options">Pointer to the compressor object.</param>
        public override void WritePage(ImGearRasterPage page, FileHandle stream, int pageIndex, ImGearCompressions compression, ImGearSavingModes savingMode, ImGearSaveOptions saveOptions, LoadOptions options)
        {
            // Receives the type character chosen by WriteHeader.
            char b = ' ';

            PnmOptions pnmOptions = (PnmOptions)options;

            PnmEncoding encoding;
            // NONE and PACKED_BITS select binary output; any other compression selects plain text.
            switch (compression)
            {
                case ImGearCompressions.NONE:
                case ImGearCompressions.PACKED_BITS:
                    encoding = PnmEncoding.RAW;
                    break;

                default:
                    encoding = PnmEncoding.ASCII;
                    break;
            }

            // BeginSave supplies the PageWriter whose channel depths decide the type; a null
            // writer raises CANT_SAVE_FORMAT.
            PageWriter writer = BeginSave(page, options, compression, saveOptions);

            try
            {
                // write header first
                if (writer == null)
                {
                    ImGearException.ThrowError(ImGearErrorCodes.CANT_SAVE_FORMAT, StringTableFirst.GetString(1263514845), (int)ImGearFormats.IG_FORMAT_PNM, (int)compression);
                }

                // The header has to come before the pixels, and it also yields the type that
                // WritePixels needs.
                WriteHeader(page, stream, encoding, writer, ref b);
                WritePixels(page, stream, b, writer);
            }
            finally
            {
                // The writer is disposed even when writing throws.
                if (writer != null)
                {
                    ((IDisposable)writer).Dispose();
                }
            }
        }

        /// <summary>
        /// This function parses grayscale PNM data and fills an image raster scanline by scanline.
        /// </summary>
        /// <param name="data">Header information.</param>
        /// <param name="dib">Image to fill.</param>
        /// <param name="stream">State information.</param>
        private void ReadGrayPixels(PnmImageData data, FormatCodecs.ColorDib dib, FileHandle stream)
        {
            PnmAsciiReader reader;
            // Only plain type '2' needs a text reader. It starts at the stream's current position,
            // which therefore has to be at the first pixel value.
            if (data.Header.nType == '2') // P2 is the ASCII format.
            {
                reader = new PnmAsciiReader(stream);
            }
            else
            {
                reader = new PnmAsciiReader();
            }

            try
            {
                // then iterate raster and translate it
                for (int y = 0; y < dib.Height; y++)
                {
                    ImGearArrayRef raster = dib.GetRaster(y);

                    for (int x = 0; x < dib.Width; x++)
                    {
                        int value;
                        if (data.Header.nType == '2')
                        {
                            value = reader.ReadValue();
                        }
                        else if (data.Header.nBitsPerSample == 16)
                        {
                            // 16-bit binary samples are read as unsigned through the ushort cast.
                            value = (ushort)stream.ReadInt16();
                        }
                        else
                        {
                            value = stream.ReadByte();
                        }

                        // fix out of range maxcolor
                        if (value > data.Header.nMaxColor)
                        {
                            // Values above the maximum are clamped, so the scaled result stays in
                            // range.
                            value = data.Header.nMaxColor;
                        }

                        // scale the grayscale image to 65535 or 255
                        if (data.Header.nBitsPerSample == 16)
                        {
                            // Scales to the full 16-bit range, in long because value times 65535
                            // can exceed int: with maximum 1023, value 512 gives 33553920 / 1023 =
                            // 32799.
                            value = (int)((long)value * 65535 / data.Header.nMaxColor);
                            ((short[])raster.Content)[raster.Offset + x] = (short)value;
                        }
                        else
                        {
                            // 8-bit scaling: with maximum 15, value 7 gives 7 * 255 / 15 = 119; a
                            // maximum of 255 leaves values unchanged.
                            value = value * 255 / data.Header.nMaxColor;
                            ((byte[])raster.Content)[raster.Offset + x] = (byte)value;
                        }
                    }
                }
            }
            catch (EndOfStreamException)
            {
                // Truncated data ends reading with a warning, keeping the rows already filled.
                ImGearWarning.Report(ImGearErrorCodes.CANT_READ_PIXELS, StringTableFirst.GetString(1263514828));
            }
            finally
            {
                // The stream is rewound whether or not reading finished.
                stream.Seek(0, StreamPosition.BEGIN);
            }
        }

        private void ReadRgbPixels(PnmImageData data, FormatCodecs.ColorDib dib, FileHandle stream)
        {
            int b = 0;
            // Packed row bytes from the DIB depth; 24 bits and 10 pixels give 30 bytes. Used for
            // 8-bit binary rows.
            int rowLength = ((dib.Width * dib.BitDepth) + 7 & ~7) >> 3;
            PnmAsciiReader reader;
            if (data.Header.nType == '3')
            {
                reader = new PnmAsciiReader(stream);
            }
            else
            {
                reader = new PnmAsciiReader();
            }

            try
            {
                // then iterate raster and translate it
                for (int y = 0; y < dib.Height; y++)
                {
                    ImGearArrayRef raster = dib.GetRaster(y);

                    if (data.Header.nType == '3')
                    {
                        for (int x = 0; x < dib.Width; x++)
                        {
                            for (int channel = 0; channel < 3; channel++)
                            {
                                // Text samples come in R, G, B order for each pixel and are stored
                                // interleaved at 3 * x + channel.
                                b = reader.ReadValue();

                                // fix out of range maxcolor
                                if (b > data.Header.nMaxColor)
                                {
                                    b = data.Header.nMaxColor;
                                }

                                // scale the RGB image to 65535 or 255 for given channel
                                if (data.Header.nBitsPerSample == 16)
                                {
                                    // Same clamping and scaling as for gray, done for each
                                    // channel.
                                    b = (int)((long)b * 65535 / data.Header.nMaxColor);
                                    ((short[])raster.Content)[raster.Offset + 3 * x + channel] = (short)b;
                                }
                                else
                                {
                                    b = (b * 255) / data.Header.nMaxColor;
                                    ((byte[])raster.Content)[raster.Offset + 3 * x + channel] = (byte)b;
                                }
                            }
                        }
                    }
                    else // read raw rgb image
                    {
                        // 16-bit binary samples are read and scaled one at a time in long
                        // arithmetic.
                        if (data.Header.nBitsPerSample == 16)
                        {
                            for (int x = 0; x < dib.Width; x++)
                            {
                                for (int channel = 0; channel < 3; channel++)
                                {
                                    ((short[])raster.Content)[raster.Offset + 3 * x + channel] = (short)((ushort)stream.ReadInt16() * 65535L / data.Header.nMaxColor);
                                }
                            }
                        }
                        else
                        {
                            // An 8-bit binary row is read whole into the raster, then each byte is
                            // scaled in place by 255 over the maximum value.
                            stream.ReadFully((byte[])raster.Content, raster.Offset, rowLength);
                            for (int index = 0; index < rowLength; index++)
                            {
                                ((byte[])raster.Content)[raster.Offset + index] = (byte)(((byte[])raster.Content)[raster.Offset + index] * 255 / data.Header.nMaxColor);
                            }
                        }
                    }
                }
            }
            catch (EndOfStreamException)
            {
                // Truncated data ends reading with a warning; the finally block still rewinds the
                // stream.
                ImGearWarning.Report(ImGearErrorCodes.CANT_READ_PIXELS, StringTableFirst.GetString(1263514844));
            }
            finally
            {
                stream.Seek(0, StreamPosition.BEGIN);
            }
        }

        private void ReadAsciiBilevel(PnmImageData data, ImageScaling.BinaryDib dib, FileHandle stream)
        {
            int b;
            // Bytes per packed row; a width of 10 gives 2.
            int rowLength = ((dib.Width * dib.BitDepth) + 7 & ~7) >> 3;
            byte[] row = new byte[rowLength];
            PnmAsciiReader reader = new PnmAsciiReader(stream);
            // One run buffer is reused for every row. Each packed row is encoded into it and then
            // copied into dib.Rasters, so rows do not share storage.
            int[] buffer = ImageTransforms.RasterHelper.AllocateRaster(dib.Width);

            try
            {
                // 1-bit per pixel - plain ASCII format
                for (int y = 0; y < dib.Height; y++)
                {
                    int x = 0;
                    int index = 0;
                    byte bits = 0;

                    for (x = 0; x < dib.Width; x++)
                    {
                        // Each text value is one pixel: 0 becomes a set bit and any other value a
                        // clear bit, the same inverse polarity the writers use.
                        b = reader.ReadValue();

                        bits <<= 1;
                        if (b == 0)
                        {
                            bits++;
                        }

                        // After every eighth pixel (x = 7, 15, ...) the byte is stored, so bits
                        // fill from the most significant end.
                        if (x > 0 && (x + 1) % 8 == 0)
                        {
                            row[index] = bits;
                            index++;
                            bits = 0;
                        }
                    }

                    // A partial last byte is shifted up to its high bits: a width of 10 leaves 2
                    // bits, shifted left by 8 - 10 % 8 = 6.
                    if (index < rowLength)
                    {
                        bits <<= 8 - (x % 8);
                        row[index] = bits;
                    }

                    // align each row to dword boundaries
                    ImageTransforms.RasterHelper.EncodeRuns(row, 0, buffer, dib.Width);

                    // fill dib row-by-row
                    dib.Rasters[y] = ImageTransforms.RasterHelper.CopyRaster(buffer);
                }
            }
            catch (EndOfStreamException)
            {
            }
            finally
            {
                // Rewinds whether or not reading finished; truncated data is caught above without
                // a warning.
                stream.Seek(0, StreamPosition.BEGIN);
            }
        }

        private void ReadRawBilevel(PnmImageData data, ImageScaling.BinaryDib dib, FileHandle stream)
        {
            // Rows in the file are padded to whole bytes, the same layout WriteBilevel produces.
            int rowLength = ((dib.Width * dib.BitDepth) + 7 & ~7) >> 3;
            byte[] row = new byte[rowLength];
            int[] buffer = ImageTransforms.RasterHelper.AllocateRaster(dib.Width);

            try
            {
                // 1-bit per pixel - binary format.
                for (int y = 0; y < dib.Height; y++)
                {
                    // Each file row is read whole, then inverted to the internal polarity before
                    // run encoding.
                    stream.ReadFully(row, 0, rowLength);
                    for (int index = 0; index < rowLength; index++)
                    {
                        row[index] = (byte)~(row[index]);
                    }

                    // align each row to dword boundaries
                    ImageTransforms.RasterHelper.EncodeRuns(row, 0, buffer, dib.Width);

                    // fill dib row-by-row
                    dib.Rasters[y] = ImageTransforms.RasterHelper.CopyRaster(buffer);
                }
            }
            catch (EndOfStreamException)
            {
            }
            finally
            {
                // Rewinds whether or not reading finished; truncated data is caught above without
                // a warning.
                stream.Seek(0, StreamPosition.BEGIN);
            }
        }

        /// <summary>
        /// Picks the text reader for type '1' and the binary reader otherwise.
        /// </summary>
        private void ReadBilevel(PnmImageData data, ImageScaling.BinaryDib dib, FileHandle stream)
        {
            if (data.Header.nType == '1')
            {
                ReadAsciiBilevel(data, dib, stream);
            }
            else
            {
                ReadRawBilevel(data, dib, stream);
            }
        }

        /// <summary>
        /// Casts the page's DIB to a binary DIB for bilevel types and a color DIB for the others,
        /// then dispatches to the reader for the header type.
        /// </summary>
        public override void FillPage(ImGearRasterPage page, FileHandle stream, CodecPage codecPage)
        {
            PnmImageData data = (PnmImageData)codecPage;

            switch (data.Header.nType)
            {
                case '1':
                    ReadBilevel(data, (ImageScaling.BinaryDib)page.DIB, stream);
                    break;

                case '2':
                    ReadGrayPixels(data, (FormatCodecs.ColorDib)page.DIB, stream);
                    break;

                case '3':
                    ReadRgbPixels(data, (FormatCodecs.ColorDib)page.DIB, stream);
                    break;

                case '4':
                    ReadBilevel(data, (ImageScaling.BinaryDib)page.DIB, stream);
                    break;

                case '5':
                    ReadGrayPixels(data, (FormatCodecs.ColorDib)page.DIB, stream);
                    break;

                case '6':
                    ReadRgbPixels(data, (FormatCodecs.ColorDib)page.DIB, stream);
                    break;
            }
        }
    }
}
