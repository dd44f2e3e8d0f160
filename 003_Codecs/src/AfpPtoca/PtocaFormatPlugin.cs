/*
 * Renders text pages stored as big-endian structured fields into an RGB raster page; each field
 * opens with a 2-byte length, a 4-byte identifier and 2 flag bytes. CreateReader scans fields up
 * to the selected page and fills a PtocaPageState with descriptor extents, the coded font grid and
 * any leading control sequences, then adds a palette and metadata. ReadPage sizes the raster from
 * those extents and the screen DPI. FillPage draws text data onto a bitmap, handing control
 * sequences to ReadTextRun and drawing collected bytes through FlushTextRun, which relies on the
 * Graphics and Font fields FillPage sets.
 */
namespace AfpPtoca {
    using System;
    using System.Collections;
    using System.IO;

    using ImageGear.Core;
    using ImageGear.Formats;

    using EncodedStrings;
    using RasterFormats;
    using ToolkitModules;
    using PageLoading;
    using FormatCapabilities;
    using CodecModel;
    using CodecState;
    using CodecColorSpaces;
    using PageWriting;
    using TextBytes;
    using ChunkType = Codecs.Ioca.IocaCodec.ChunkType;
    using System.Drawing.Imaging;
    using System.Drawing;
    using ImageDataDescriptors;

    /// <summary>
    /// Handles a PSEG raster page format
    /// </summary>
    internal sealed class PtocaFormatPlugin : App.Imaging.Resampling.RasterCodec {
        /// <summary>
        /// EBCDIC to PC code page translation table, followed by the reverse table
        /// </summary>
        private static byte[] EbcdicTable = { 0x00, 0x01, 0x02, 0x03, 0xDC, 0x09, 0xC3, 0x9F, 0xCA, 0xB2,
                                    0xD5, 0x0B, 0x0C, 0x0D, 0x0E, 0x0F, 0x10, 0x11, 0x12, 0x13,
                                    0xDB, 0xDA, 0x08, 0xC1, 0x18, 0x19, 0xC8, 0xF2, 0x1A, 0x1D,
                                    0x1E, 0x1F, 0xC4, 0xB3, 0xC0, 0xD9, 0xBF, 0x0A, 0x17, 0x1B,
                                    0xB4, 0xC2, 0xC5, 0xB0, 0xB1, 0x05, 0x06, 0x07, 0xCD, 0xBA,
                                    0x16, 0xBC, 0xBB, 0xC9, 0xCC, 0x04, 0xB9, 0xCB, 0xCE, 0xDF,
                                    0xF4, 0xF5, 0xFE, 0x1C, 0x20, 0xFF, 0x83, 0x84, 0x85, 0xA0,
                                    0xC6, 0x86, 0x87, 0xA4, 0x24, 0x2E, 0x3C, 0x28, 0x2B, 0x7C,
                                    0x26, 0x82, 0x88, 0x89, 0x8A, 0xA1, 0x8C, 0x8B, 0x8D, 0xE1,
                                    0x21, 0x9C, 0x2A, 0x29, 0x3B, 0xAA, 0x2D, 0x2F, 0xB6, 0x8E,
                                    0xB7, 0xB5, 0xC7, 0x8F, 0x80, 0xA5, 0xDD, 0x2C, 0x25, 0x5F,
                                    0x3E, 0x3F, 0xBD, 0x90, 0xD2, 0xD3, 0xD4, 0xD6, 0xD7, 0xD8,
                                    0xDE, 0x60, 0x3A, 0x23, 0x40, 0x27, 0x3D, 0x22, 0xBE, 0x61,
                                    0x62, 0x63, 0x64, 0x65, 0x66, 0x67, 0x68, 0x69, 0xAE, 0xAF,
                                    0xD0, 0xEC, 0xE7, 0xF1, 0xF8, 0x6A, 0x6B, 0x6C, 0x6D, 0x6E,
                                    0x6F, 0x70, 0x71, 0x72, 0xA6, 0xA7, 0x91, 0xF7, 0x92, 0xCF,
                                    0xE6, 0xEE, 0x73, 0x74, 0x75, 0x76, 0x77, 0x78, 0x79, 0x7A,
                                    0xAD, 0xA8, 0xD1, 0xED, 0xE8, 0xA9, 0x9B, 0x5B, 0x9D, 0xFA,
                                    0xB8, 0x15, 0x14, 0xAC, 0xAB, 0xF3, 0x5E, 0x5D, 0x7E, 0xF9,
                                    0xEF, 0x9E, 0x7B, 0x41, 0x42, 0x43, 0x44, 0x45, 0x46, 0x47,
                                    0x48, 0x49, 0xF0, 0x93, 0x94, 0x95, 0xA2, 0xE4, 0x7D, 0x4A,
                                    0x4B, 0x4C, 0x4D, 0x4E, 0x4F, 0x50, 0x51, 0x52, 0xFB, 0x96,
                                    0x81, 0x97, 0xA3, 0x98, 0x5C, 0xF6, 0x53, 0x54, 0x55, 0x56,
                                    0x57, 0x58, 0x59, 0x5A, 0xFD, 0xE2, 0x99, 0xE3, 0xE0, 0xE5,
                                    0x30, 0x31, 0x32, 0x33, 0x34, 0x35, 0x36, 0x37, 0x38, 0x39,
                                    0xFC, 0xEA, 0x9A, 0xEB, 0xE9, 0x7F,
                                    0x00, 0x01, 0x02, 0x03, 0x37, 0x2D, 0x2E, 0x2F, 0x16, 0x05,
                                    0x25, 0x0B, 0x0C, 0x0D, 0x0E, 0x0F, 0x10, 0x11, 0x12, 0x13,
                                    0xB6, 0xB5, 0x32, 0x26, 0x18, 0x19, 0x1C, 0x27, 0x3F, 0x1D,
                                    0x1E, 0x1F, 0x40, 0x5A, 0x7F, 0x7B, 0x4A, 0x6C, 0x50, 0x7D,
                                    0x4D, 0x5D, 0x5C, 0x4E, 0x6B, 0x60, 0x4B, 0x61, 0xF0, 0xF1,
                                    0xF2, 0xF3, 0xF4, 0xF5, 0xF6, 0xF7, 0xF8, 0xF9, 0x7A, 0x5E,
                                    0x4C, 0x7E, 0x6E, 0x6F, 0x7C, 0xC1, 0xC2, 0xC3, 0xC4, 0xC5,
                                    0xC6, 0xC7, 0xC8, 0xC9, 0xD1, 0xD2, 0xD3, 0xD4, 0xD5, 0xD6,
                                    0xD7, 0xD8, 0xD9, 0xE2, 0xE3, 0xE4, 0xE5, 0xE6, 0xE7, 0xE8,
                                    0xE9, 0xB1, 0xE0, 0xBB, 0xBA, 0x6D, 0x79, 0x81, 0x82, 0x83,
                                    0x84, 0x85, 0x86, 0x87, 0x88, 0x89, 0x91, 0x92, 0x93, 0x94,
                                    0x95, 0x96, 0x97, 0x98, 0x99, 0xA2, 0xA3, 0xA4, 0xA5, 0xA6,
                                    0xA7, 0xA8, 0xA9, 0xC0, 0x4F, 0xD0, 0xBC, 0xFF, 0x68, 0xDC,
                                    0x51, 0x42, 0x43, 0x44, 0x47, 0x48, 0x52, 0x53, 0x54, 0x57,
                                    0x56, 0x58, 0x63, 0x67, 0x71, 0x9C, 0x9E, 0xCB, 0xCC, 0xCD,
                                    0xDB, 0xDD, 0xDF, 0xEC, 0xFC, 0xB0, 0x5B, 0xB2, 0xBF, 0x07,
                                    0x45, 0x55, 0xCE, 0xDE, 0x49, 0x69, 0x9A, 0x9B, 0xAB, 0xAF,
                                    0x5F, 0xB8, 0xB7, 0xAA, 0x8A, 0x8B, 0x2B, 0x2C, 0x09, 0x21,
                                    0x28, 0x65, 0x62, 0x64, 0xB4, 0x38, 0x31, 0x34, 0x33, 0x70,
                                    0x80, 0x24, 0x22, 0x17, 0x29, 0x06, 0x20, 0x2A, 0x46, 0x66,
                                    0x1A, 0x35, 0x08, 0x39, 0x36, 0x30, 0x3A, 0x9F, 0x8C, 0xAC,
                                    0x72, 0x73, 0x74, 0x0A, 0x75, 0x76, 0x77, 0x23, 0x15, 0x14,
                                    0x04, 0x6A, 0x78, 0x3B, 0xEE, 0x59, 0xEB, 0xED, 0xCF, 0xEF,
                                    0xA0, 0x8E, 0xAE, 0xFE, 0xFB, 0xFD, 0x8D, 0xAD, 0xA1, 0xBE,
                                    0xCA, 0x8F, 0x1B, 0xB9, 0x3C, 0x3D, 0xE1, 0x9D, 0x90, 0xBD,
                                    0xB3, 0xDA, 0xFA, 0xEA, 0x3E, 0x41 };

        /// <summary>
        /// Palette of 256 colors stored as RGB triples:
        /// 4 red levels, 8 green levels and 8 blue levels.
        /// </summary>
        private static byte[] ShadePalette = {
               0x00, 0x00, 0x00, 0x55, 0x00, 0x00, 0xAA, 0x00, 0x00, 0xFF, 0x00, 0x00, 0x00, 
               0x24, 0x00, 0x55, 0x24, 0x00, 0xAA, 0x24, 0x00, 0xFF, 0x24, 0x00, 0x00, 0x49,
               0x00, 0x55, 0x49, 0x00, 0xAA, 0x49, 0x00, 0xFF, 0x49, 0x00, 0x00, 0x6D, 0x00,
               0x55, 0x6D, 0x00, 0xAA, 0x6D, 0x00, 0xFF, 0x6D, 0x00, 0x00, 0x92, 0x00, 0x55,
               0x92, 0x00, 0xAA, 0x92, 0x00, 0xFF, 0x92, 0x00, 0x00, 0xB6, 0x00, 0x55, 0xB6,
               0x00, 0xAA, 0xB6, 0x00, 0xFF, 0xB6, 0x00, 0x00, 0xDB, 0x00, 0x55, 0xDB, 0x00,
               0xAA, 0xDB, 0x00, 0xFF, 0xDB, 0x00, 0x00, 0xFF, 0x00, 0x55, 0xFF, 0x00, 0xAA,
               0xFF, 0x00, 0xFF, 0xFF, 0x00, 0x00, 0x00, 0x24, 0x55, 0x00, 0x24, 0xAA, 0x00,
               0x24, 0xFF, 0x00, 0x24, 0x00, 0x24, 0x24, 0x55, 0x24, 0x24, 0xAA, 0x24, 0x24,
               0xFF, 0x24, 0x24, 0x00, 0x49, 0x24, 0x55, 0x49, 0x24, 0xAA, 0x49, 0x24, 0xFF,
               0x49, 0x24, 0x00, 0x6D, 0x24, 0x55, 0x6D, 0x24, 0xAA, 0x6D, 0x24, 0xFF, 0x6D,
               0x24, 0x00, 0x92, 0x24, 0x55, 0x92, 0x24, 0xAA, 0x92, 0x24, 0xFF, 0x92, 0x24,
               0x00, 0xB6, 0x24, 0x55, 0xB6, 0x24, 0xAA, 0xB6, 0x24, 0xFF, 0xB6, 0x24, 0x00,
               0xDB, 0x24, 0x55, 0xDB, 0x24, 0xAA, 0xDB, 0x24, 0xFF, 0xDB, 0x24, 0x00, 0xFF,
               0x24, 0x55, 0xFF, 0x24, 0xAA, 0xFF, 0x24, 0xFF, 0xFF, 0x24, 0x00, 0x00, 0x49,
               0x55, 0x00, 0x49, 0xAA, 0x00, 0x49, 0xFF, 0x00, 0x49, 0x00, 0x24, 0x49, 0x55,
               0x24, 0x49, 0xAA, 0x24, 0x49, 0xFF, 0x24, 0x49, 0x00, 0x49, 0x49, 0x55, 0x49,
               0x49, 0xAA, 0x49, 0x49, 0xFF, 0x49, 0x49, 0x00, 0x6D, 0x49, 0x55, 0x6D, 0x49,
               0xAA, 0x6D, 0x49, 0xFF, 0x6D, 0x49, 0x00, 0x92, 0x49, 0x55, 0x92, 0x49, 0xAA,
               0x92, 0x49, 0xFF, 0x92, 0x49, 0x00, 0xB6, 0x49, 0x55, 0xB6, 0x49, 0xAA, 0xB6,
               0x49, 0xFF, 0xB6, 0x49, 0x00, 0xDB, 0x49, 0x55, 0xDB, 0x49, 0xAA, 0xDB, 0x49,
               0xFF, 0xDB, 0x49, 0x00, 0xFF, 0x49, 0x55, 0xFF, 0x49, 0xAA, 0xFF, 0x49, 0xFF,
               0xFF, 0x49, 0x00, 0x00, 0x6D, 0x55, 0x00, 0x6D, 0xAA, 0x00, 0x6D, 0xFF, 0x00,
               0x6D, 0x00, 0x24, 0x6D, 0x55, 0x24, 0x6D, 0xAA, 0x24, 0x6D, 0xFF, 0x24, 0x6D,
               0x00, 0x49, 0x6D, 0x55, 0x49, 0x6D, 0xAA, 0x49, 0x6D, 0xFF, 0x49, 0x6D, 0x00,
               0x6D, 0x6D, 0x55, 0x6D, 0x6D, 0xAA, 0x6D, 0x6D, 0xFF, 0x6D, 0x6D, 0x00, 0x92,
               0x6D, 0x55, 0x92, 0x6D, 0xAA, 0x92, 0x6D, 0xFF, 0x92, 0x6D, 0x00, 0xB6, 0x6D,
               0x55, 0xB6, 0x6D, 0xAA, 0xB6, 0x6D, 0xFF, 0xB6, 0x6D, 0x00, 0xDB, 0x6D, 0x55,
               0xDB, 0x6D, 0xAA, 0xDB, 0x6D, 0xFF, 0xDB, 0x6D, 0x00, 0xFF, 0x6D, 0x55, 0xFF,
               0x6D, 0xAA, 0xFF, 0x6D, 0xFF, 0xFF, 0x6D, 0x00, 0x00, 0x92, 0x55, 0x00, 0x92,
               0xAA, 0x00, 0x92, 0xFF, 0x00, 0x92, 0x00, 0x24, 0x92, 0x55, 0x24, 0x92, 0xAA,
               0x24, 0x92, 0xFF, 0x24, 0x92, 0x00, 0x49, 0x92, 0x55, 0x49, 0x92, 0xAA, 0x49,
               0x92, 0xFF, 0x49, 0x92, 0x00, 0x6D, 0x92, 0x55, 0x6D, 0x92, 0xAA, 0x6D, 0x92,
               0xFF, 0x6D, 0x92, 0x00, 0x92, 0x92, 0x55, 0x92, 0x92, 0xAA, 0x92, 0x92, 0xFF,
               0x92, 0x92, 0x00, 0xB6, 0x92, 0x55, 0xB6, 0x92, 0xAA, 0xB6, 0x92, 0xFF, 0xB6,
               0x92, 0x00, 0xDB, 0x92, 0x55, 0xDB, 0x92, 0xAA, 0xDB, 0x92, 0xFF, 0xDB, 0x92,
               0x00, 0xFF, 0x92, 0x55, 0xFF, 0x92, 0xAA, 0xFF, 0x92, 0xFF, 0xFF, 0x92, 0x00,
               0x00, 0xB6, 0x55, 0x00, 0xB6, 0xAA, 0x00, 0xB6, 0xFF, 0x00, 0xB6, 0x00, 0x24,
               0xB6, 0x55, 0x24, 0xB6, 0xAA, 0x24, 0xB6, 0xFF, 0x24, 0xB6, 0x00, 0x49, 0xB6,
               0x55, 0x49, 0xB6, 0xAA, 0x49, 0xB6, 0xFF, 0x49, 0xB6, 0x00, 0x6D, 0xB6, 0x55,
               0x6D, 0xB6, 0xAA, 0x6D, 0xB6, 0xFF, 0x6D, 0xB6, 0x00, 0x92, 0xB6, 0x55, 0x92,
               0xB6, 0xAA, 0x92, 0xB6, 0xFF, 0x92, 0xB6, 0x00, 0xB6, 0xB6, 0x55, 0xB6, 0xB6,
               0xAA, 0xB6, 0xB6, 0xFF, 0xB6, 0xB6, 0x00, 0xDB, 0xB6, 0x55, 0xDB, 0xB6, 0xAA,
               0xDB, 0xB6, 0xFF, 0xDB, 0xB6, 0x00, 0xFF, 0xB6, 0x55, 0xFF, 0xB6, 0xAA, 0xFF,
               0xB6, 0xFF, 0xFF, 0xB6, 0x00, 0x00, 0xDB, 0x55, 0x00, 0xDB, 0xAA, 0x00, 0xDB,
               0xFF, 0x00, 0xDB, 0x00, 0x24, 0xDB, 0x55, 0x24, 0xDB, 0xAA, 0x24, 0xDB, 0xFF,
               0x24, 0xDB, 0x00, 0x49, 0xDB, 0x55, 0x49, 0xDB, 0xAA, 0x49, 0xDB, 0xFF, 0x49,
               0xDB, 0x00, 0x6D, 0xDB, 0x55, 0x6D, 0xDB, 0xAA, 0x6D, 0xDB, 0xFF, 0x6D, 0xDB,
               0x00, 0x92, 0xDB, 0x55, 0x92, 0xDB, 0xAA, 0x92, 0xDB, 0xFF, 0x92, 0xDB, 0x00,
               0xB6, 0xDB, 0x55, 0xB6, 0xDB, 0xAA, 0xB6, 0xDB, 0xFF, 0xB6, 0xDB, 0x00, 0xDB,
               0xDB, 0x55, 0xDB, 0xDB, 0xAA, 0xDB, 0xDB, 0xFF, 0xDB, 0xDB, 0x00, 0xFF, 0xDB,
               0x55, 0xFF, 0xDB, 0xAA, 0xFF, 0xDB, 0xFF, 0xFF, 0xDB, 0x00, 0x00, 0xFF, 0x55,
               0x00, 0xFF, 0xAA, 0x00, 0xFF, 0xFF, 0x00, 0xFF, 0x00, 0x24, 0xFF, 0x55, 0x24,
               0xFF, 0xAA, 0x24, 0xFF, 0xFF, 0x24, 0xFF, 0x00, 0x49, 0xFF, 0x55, 0x49, 0xFF,
               0xAA, 0x49, 0xFF, 0xFF, 0x49, 0xFF, 0x00, 0x6D, 0xFF, 0x55, 0x6D, 0xFF, 0xAA,
               0x6D, 0xFF, 0xFF, 0x6D, 0xFF, 0x00, 0x92, 0xFF, 0x55, 0x92, 0xFF, 0xAA, 0x92,
               0xFF, 0xFF, 0x92, 0xFF, 0x00, 0xB6, 0xFF, 0x55, 0xB6, 0xFF, 0xAA, 0xB6, 0xFF,
               0xFF, 0xB6, 0xFF, 0x00, 0xDB, 0xFF, 0x55, 0xDB, 0xFF, 0xAA, 0xDB, 0xFF, 0xFF,
               0xDB, 0xFF, 0x00, 0xFF, 0xFF, 0x55, 0xFF, 0xFF, 0xAA, 0xFF, 0xFF, 0xFF, 0xFF,
               0xFF
        };

        /// <summary>
        /// Drawing surface for the current FillPage call. FlushTextRun reads its DpiX and DpiY to
        /// turn file positions and font widths into pixels and points, so it has to be set before
        /// any text is flushed.
        /// </summary>
        private System.Drawing.Graphics g;
        /// <summary>
        /// Current font. FillPage replaces it with a 24-unit default, and FlushTextRun rebuilds it
        /// whenever the page state marks the font as changed. It persists between flushes, so
        /// unchanged runs reuse it.
        /// </summary>
        private System.Drawing.Font font;

        /// <summary>
        /// Constructs PtocaFormatPlugin object
        /// </summary>
        public PtocaFormatPlugin() {
            InitFormatInfo();

            // Registers the control parameter list that CreateDefaultOptions later reads by name
            // to seed FormatOptions.Factor.
            InitParameters();
        }

        private void InitFormatInfo() {
            // The format identifier is fixed, while the three display strings come from numeric
            // keys looked up in string tables, so the text itself is not visible here.
            m_ID = ImGearFormats.ImGearPSEG;
            m_Name = StringDecoderA.DecodeString(0x4B4FB4C4);
            m_FullName = StringTableFirst.GetString(0x4B4FB4D0);
            m_DefaultExtension = StringTableFirst.GetString(0x4B4FB4D4);
        }

        /// <summary>
        /// Counts pages by walking structured fields from the stream's current position and
        /// counting each BEGIN_PRESENT_TEXT. Every field, counted or not, is skipped by its length
        /// minus the 8 header bytes already read; a field of length 0x0020 moves the stream 24
        /// bytes forward.
        /// </summary>
        public override int GetPageCount(FileHandle stream, LoadOptions options) {
            int count = 0;

            // Field lengths and identifiers are stored most significant byte first, so the order
            // must be set before the first read.
            stream.Order = ByteOrder.BIG_ENDIAN;

            // Reading past the end throws, and the empty catch turns that into the normal end of
            // the walk, so a truncated final field still yields the count gathered before it.
            try {
                while (true) {
                    ushort length = (ushort)stream.ReadInt16();
                    ChunkType id = (ChunkType)stream.ReadInt32();
                    stream.ReadInt16(); // skip bytes

                    // each SF must contain at least 8 bytes in header
                    if (length < 8) {
                        // A length under 8 cannot cover the header just read, and seeking by
                        // length - 8 would move backwards, so the walk stops and returns the pages
                        // counted so far.
                        break;
                    }

                    switch (id) {
                        case ChunkType.BEGIN_PRESENT_TEXT:
                            count++;
                            stream.Seek(length - 8, StreamPosition.CURRENT); // Skip PT parameters
                            break;

                        default:
                            stream.Seek(length - 8, StreamPosition.CURRENT);
                            break;
                    }
                }
            } catch (Exception ) { }

            return count;
        }

        /// <summary>
        /// Peeks the next 16-bit word without consuming it: after the read the stream moves back 2
        /// bytes, so callers can test for a control sequence and then read the same bytes again.
        /// The comparison depends on the caller's byte order; FillPage and CreateReader set
        /// big-endian before calling.
        /// </summary>
        internal bool HasPtocaSignature(FileHandle stream) {
            ushort wSfLength = (ushort)stream.ReadInt16();
            stream.Seek(-2, StreamPosition.CURRENT);

            // Control sequence escape prefix
            return wSfLength == 0x2BD3;
        }

        /// <summary>
        /// Draws the bytes collected in OutputString at the current page position using the font
        /// field, rebuilding that font first when the state says it changed.
        /// </summary>
        internal void FlushTextRun(PtocaPageState page) {
            // fontName starts as a default looked up from a string table, which the FGID cases
            // below may replace; it is only used when the font is rebuilt.
            string fontName = StringTableSecond.GetString(0x4B4FB4CC);
            FontStyle style = FontStyle.Regular;

            // Font is rebuilt only after a font change command
            if (page.State.IsFontChanged) {
                // Without a grid, or when the coded font index is past the entries
                // ReadCodedFontGrid filled, a 12-point regular default is used instead of indexing
                // the grid.
                if (page.State.Grid == null || page.State.CodedFont >= page.State.GridSize) {
                    font = new Font(StringTableSecond.GetString(0x4B4FB4CC), 12f, FontStyle.Regular, GraphicsUnit.Point);
                }
                else {
                    ushort fgid = page.State.Grid[page.State.CodedFont].FGID;
                    // The entry's font global identifier picks the style and, for 2304 to 2311, a
                    // family name. Any other identifier keeps the default name and Regular style.
                    switch (fgid) {
                        // BOLD
                        case 420:
                            style = FontStyle.Bold;
                            break;

                        // ITALIC
                        case 424:
                            style = FontStyle.Italic;
                            break;

                        // BOLD ITALIC
                        case 428:
                            style = FontStyle.Bold | FontStyle.Italic;
                            break;

                        case 2304:
                            fontName = StringTableFirst.GetString(0x4B4FB4D7);
                            break;

                        case 2305:
                            fontName = StringDecoderB.DecodeString(0x4B4FB4D8);
                            style = FontStyle.Bold;
                            break;

                        case 2306:
                            fontName = StringDecoderB.DecodeString(0x4B4FB4D8);
                            style = FontStyle.Italic;
                            break;

                        case 2307:
                            fontName = StringDecoderB.DecodeString(0x4B4FB4D8);
                            style = FontStyle.Bold | FontStyle.Italic;
                            break;

                        case 2308:
                            fontName = StringDecoderB.DecodeString(0x4B4FB4DF);
                            break;

                        case 2309:
                            fontName = StringTableThird.GetString(0x4B4FB4C0);
                            style = FontStyle.Bold;
                            break;

                        case 2310:
                            fontName = StringTableThird.GetString(0x4B4FB4C0);
                            style = FontStyle.Italic;
                            break;

                        case 2311:
                            fontName = StringTableThird.GetString(0x4B4FB4C0);
                            style = FontStyle.Bold | FontStyle.Italic;
                            break;
                    }

                    // wWidth, already multiplied by Factor when the grid was read, is scaled from
                    // 1440 units per inch to the vertical DPI with integer division. For example,
                    // a width of 240 at 96 DPI gives 240 * 96 / 1440 = 16, which is passed as the
                    // size in the Font constructor's default unit, points.
                    int fsize = page.State.Grid[page.State.CodedFont].wWidth * (int)g.DpiY / 1440;
                    font = new Font(fontName, (float)fsize, style);
                }
            }

            // Positions are converted the same way from 1440 units per inch to device pixels,
            // horizontally with DpiX and vertically with DpiY. An XPos of 1440 at 96 DPI lands on
            // pixel 96.
            System.Drawing.Point coord = new System.Drawing.Point((int)page.State.XPos * (int)g.DpiX / 1440, (int)page.State.YPos * (int)g.DpiY / 1440);
            System.Drawing.SolidBrush brush = new System.Drawing.SolidBrush(System.Drawing.Color.Black);

            // Finds the first zero byte so the run is cut there; with no zero byte the index ends
            // at the buffer length.
            uint text_index = 0;
            while (text_index < page.State.OutputString.Length) {
                if (page.State.OutputString[text_index] == 0) {
                    break;
                }
                text_index++;
            }

            // The drawn length is the smaller of the counted size and the text up to the first
            // zero. For example, OutputSize 10 with a zero at index 6 draws 6 bytes; the result is
            // written back into the state.
            page.State.OutputSize = Math.Min(text_index, page.State.OutputSize);
            string message = ByteEncoding.GetString((int)page.State.OutputSize, page.State.OutputString, 0);

            // GenericTypographic drops the default string format's padding, so the text starts on
            // the computed coordinate. The brush is always black whatever color the state holds.
            g.DrawString(message, font, brush, coord.X, coord.Y, StringFormat.GenericTypographic);
        }

        /// <summary>
        /// Renders into a 24-bit bitmap the size of the raster page and then copies it in. The
        /// codec page must be the PtocaPageState from CreateReader, since its fonts, code page and
        /// positions drive the drawing.
        /// </summary>
        public override void FillPage(ImGearRasterPage rasterPage, FileHandle stream, CodecPage codecPage) {
            PtocaPageState page = (PtocaPageState)codecPage;

            Bitmap bitmap = new Bitmap(rasterPage.DIB.Width, rasterPage.DIB.Height, PixelFormat.Format24bppRgb);
            // Kept in the field because FlushTextRun, called from here and from ReadTextRun, draws
            // through it and reads its DPI.
            g = System.Drawing.Graphics.FromImage(bitmap);
            g.Clear(Color.White);
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;

            // Pixel page units match the pixel coordinates FlushTextRun computes from the DPI.
            g.PageUnit = GraphicsUnit.Pixel;

            // Fallback font used until a font change makes FlushTextRun rebuild it;
            // GraphicsUnit.Document measures the 24 in three-hundredths of an inch.
            font = new Font(StringDecoderC.DecodeString(0x4B4FB4D2), 24, FontStyle.Regular, GraphicsUnit.Document);

            // Structured fields are read from the start of the stream
            stream.Seek(0, StreamPosition.BEGIN);
            stream.Order = ByteOrder.BIG_ENDIAN;

            try {
                // Walks every structured field to the end of the stream, so text from all text
                // data fields in the file lands on this one bitmap. Only PRESENT_TEXT_DATA is
                // interpreted; other fields are skipped by their payload length.
                do {
                    ushort wSfLength = (ushort)stream.ReadInt16();
                    ChunkType id = (ChunkType)stream.ReadInt32();
                    stream.ReadInt16(); // skip flags

                    switch (id) {

                        case ChunkType.BEGIN_PRESENT_TEXT:
                            stream.Seek(wSfLength - 8, StreamPosition.CURRENT);
                            break;

                        case ChunkType.PRESENT_TEXT_DATA:
                            // offset counts payload bytes consumed after the 8-byte header. A
                            // plain byte advances it by one, and a control chain advances it by
                            // the count ReadTextRun returns.
                            for (ushort offset = 0; offset < wSfLength - 8; ) {
                                // Check whether a control sequence starts here
                                bool is_control = HasPtocaSignature(stream);

                                // Flush pending text when the buffer is full or a control sequence starts
                                if (page.State.OutputSize >= 0x100 || ((is_control && page.State.OutputSize > 0))) {
                                    // Flushing at 0x100 keeps the write index inside the 256-byte
                                    // buffer CreateReader allocates. Flushing before a control
                                    // sequence draws pending text at the position it was collected
                                    // for, before the sequence can move it.
                                    FlushTextRun(page);

                                    page.State.OutputSize = 0;
                                    // Zeroing the buffer after each flush lets the zero scan in
                                    // FlushTextRun cut the next run at its own end.
                                    App.Imaging.ArrayHelper.Fill(page.State.OutputString, (byte)0);
                                }

                                if (is_control) {
                                    // ReadTextRun consumes the whole chain of sequences starting
                                    // here and may itself draw text for transparent-data and
                                    // repeat-string sequences.
                                    offset += (ushort)ReadTextRun(stream, page, wSfLength - offset);
                                }
                                else {
                                    // The raw byte indexes CodePage directly. With the EbcdicTable
                                    // set by CreateReader, only its first 256 entries can be
                                    // reached this way.
                                    byte uiChar = stream.ReadByte();
                                    // Apply code page
                                    page.State.OutputString[page.State.OutputSize] = page.State.CodePage[uiChar];
                                    page.State.OutputSize++;

                                    offset++;
                                }
                            }
                            // Text left at the end of the field is drawn here so it does not carry
                            // into the next field; resetting the size starts the next field with a
                            // fresh run.
                            if (page.State.OutputSize != 0) {
                                FlushTextRun(page);
                                page.State.OutputSize = 0;
                            }
                            break;

                        default:
                            stream.Seek(wSfLength - 8, StreamPosition.CURRENT);
                            break;
                    }
                }
                while (stream.BaseStream.Position < stream.BaseStream.Length);
            } catch (EndOfStreamException) {
            }

            // The finished bitmap is converted and copied row by row into the destination. The
            // bitmap was created from the destination's own size, so row counts and widths match.
            ImGearRasterPage rendered = CodecColorSpaces.ImageConverter.FromBitmap(bitmap);
            FormatCodecs.ColorDib dst = (FormatCodecs.ColorDib)rasterPage.DIB;

            for (int y = 0; y < rendered.DIB.Height; y++) {
                dst.UpdateRowFrom(0, y, rendered.DIB.GetRowCopy(0, y, rendered.DIB.Width));
            }
        }

        /// <summary>
        /// Reads 14 big-endian bytes: two base bytes, two 16-bit unit values, two 3-byte extents
        /// and 16-bit text flags. The extents are multiplied by Factor and later become the page
        /// width and height.
        /// </summary>
        internal void ReadPtocaDescriptor(FileHandle stream, PtocaPageState page) {
            page.State.PtocaDescr.XPBase = stream.ReadByte();
            page.State.PtocaDescr.YPBase = stream.ReadByte();
            page.State.PtocaDescr.XPUnitVl = (ushort)stream.ReadInt16();
            page.State.PtocaDescr.YPUnitVl = (ushort)stream.ReadInt16();

            byte[] bytes = stream.ReadBytes(3);
            // The 3 bytes form a 24-bit unsigned number. For example, 00 2D 00 gives 0x2D00 =
            // 11520; with Factor 1.0 it stays 11520, and ReadPage turns that into 11520 * 96 /
            // 1440 = 768 pixels at 96 DPI.
            page.State.PtocaDescr.XpExtent = (uint)(bytes[0] << 16 | bytes[1] << 8 | bytes[2]);
            page.State.PtocaDescr.XpExtent = (uint)(page.State.PtocaDescr.XpExtent * page.State.Factor);

            byte[] bytes1 = stream.ReadBytes(3);
            page.State.PtocaDescr.YpExtent = (uint)(bytes1[0] << 16 | bytes1[1] << 8 | bytes1[2]);
            page.State.PtocaDescr.YpExtent = (uint)(page.State.PtocaDescr.YpExtent * page.State.Factor);

            page.State.PtocaDescr.TextFlags = stream.ReadInt16();
        }

        /// <summary>
        /// Returns the number of sequence bytes consumed, counted from each sequence's length byte;
        /// the 2-byte prefix skipped before an unchained sequence is not included. length bounds
        /// this count, not the stream.
        /// </summary>
        internal uint ReadTextRun(FileHandle stream, PtocaPageState page, int length) {
            uint offset = 0;
            bool chained = false;
            byte seqLength = 0;

            /* Processes a chain of PTOCA control sequences.
             * Processing stops when the given length is consumed, when a
             * sequence of zero length is met or when an unchained sequence
             * is not preceded by the escape prefix.
             */
            while (offset < length && (offset == 0 || seqLength != 0)) {
                // After an odd type code, or a code not listed below, chained stays true and the
                // next sequence starts directly with its length byte. After an even code, the next
                // sequence needs the prefix again, or the loop ends.
                if (!chained) {
                    if (!HasPtocaSignature(stream)) {
                        break;
                    }
                    stream.Seek(2, StreamPosition.CURRENT); // skip escape prefix
                }

                // start marks the length byte, so the final seek to start + seqLength lands on the
                // next sequence however many bytes the case read.
                long start = stream.Position;
                seqLength = stream.ReadByte();
                byte type = stream.ReadByte();
                chained = true;

                switch (type) {
                    // These types carry no data used here. Marking them unchained is all that
                    // happens before the trailing seek skips their bytes.
                    case 0x72:
                    case 0x76:
                    case 0x78:
                    case 0x80:
                    case 0xC2:
                    case 0xC4:
                    case 0xE4:
                    case 0xE6:
                    case 0xF2:
                    case 0xF4:
                    case 0xF8:
                        chained = false;
                        break;

                    // Set text color
                    case 0x74:
                    case 0x75:
                        // The color value is read but not stored anywhere.
                        if (type == 0x74) {
                            chained = false;
                        }
                        stream.ReadInt16();
                        break;

                    // Set inline margin
                    case 0xC0:
                    case 0xC1: {
                        if (type == 0xC0) {
                            chained = false;
                        }
                        ushort value = (ushort)stream.ReadInt16();
                        // Only values up to 0x7FFF are applied; larger 16-bit values are read and
                        // ignored. An accepted value is multiplied by Factor, so 720 with Factor
                        // 2.0 sets InlineMargin to 1440.
                        if (value <= 0x7FFF) {
                            page.State.InlineMargin = (uint)(value * page.State.Factor);
                        }
                    }
                    break;

                    // Absolute move inline
                    case 0xC6:
                    case 0xC7: {
                        if (type == 0xC6) {
                            chained = false;
                        }
                        ushort value = (ushort)stream.ReadInt16();
                        // The same range rule applies to the absolute inline position.
                        // FlushTextRun later converts an XPos of 720 at 96 DPI to pixel 48.
                        if (value <= 0x7FFF) {
                            page.State.XPos = (uint)(value * page.State.Factor);
                        }
                    }
                    break;

                    // Relative move inline
                    case 0xC8:
                    case 0xC9: {
                        if (type == 0xC8) {
                            chained = false;
                        }
                        ushort value = (ushort)stream.ReadInt16();
                        if (value <= 0x7FFF) {
                            // Because values above 0x7FFF are dropped, a relative inline move only
                            // ever adds to XPos; the relative baseline move below behaves the same
                            // for YPos.
                            page.State.XPos += (uint)(value * page.State.Factor);
                        }
                    }
                    break;

                    // Set baseline increment
                    case 0xD0:
                    case 0xD1: {
                        if (type == 0xD0) {
                            chained = false;
                        }
                        ushort value = (ushort)stream.ReadInt16();
                        if (value <= 0x7FFF) {
                            // Stored as a signed int, which Begin line adds to YPos.
                            page.State.BaselineInc = (int)(value * page.State.Factor);
                        }
                    }
                    break;

                    // Absolute move baseline
                    case 0xD2:
                    case 0xD3: {
                        if (type == 0xD2) {
                            chained = false;
                        }
                        ushort value = (ushort)stream.ReadInt16();
                        if (value <= 0x7FFF) {
                            page.State.YPos = (uint)(value * page.State.Factor);
                        }
                    }
                    break;

                    // Relative move baseline
                    case 0xD4:
                    case 0xD5: {
                        if (type == 0xD4) {
                            chained = false;
                        }
                        ushort value = (ushort)stream.ReadInt16();
                        if (value <= 0x7FFF) {
                            page.State.YPos += (uint)(value * page.State.Factor);
                        }
                    }
                    break;

                    // Begin line
                    case 0xD8:
                    case 0xD9:
                        if (type == 0xD8) {
                            chained = false;
                        }
                        // Begin line returns XPos to the inline margin and adds BaselineInc to
                        // YPos. The sum is taken in long, so the signed increment applies before
                        // the result is cast back to uint.
                        page.State.XPos = page.State.InlineMargin;
                        page.State.YPos = (uint)((long)page.State.YPos + page.State.BaselineInc);
                        break;

                    // Transparent data
                    case 0xDA:
                    case 0xDB:
                        if (type == 0xDA) {
                            chained = false;
                        }
                        // The data is the seqLength - 4 bytes after the type byte, so seqLength 10
                        // gives 6 bytes. It is read only when that count is positive and the
                        // stream can reach its end, and it replaces the buffer with an array of
                        // exactly that size.
                        if (seqLength - 4 > 0 && stream.CanReachPosition(stream.Position + seqLength - 4L)) {
                            page.State.OutputString = stream.ReadBytes(seqLength - 4);
                            page.State.OutputSize = seqLength - 4u;
                        }
                        else {
                            // Otherwise the current buffer is zeroed and OutputSize keeps its
                            // value, so the zero scan in FlushTextRun cuts the run to nothing.
                            App.Imaging.ArrayHelper.Fill(page.State.OutputString, (byte)0);
                        }

                        // Apply code page
                        if (page.State.CodedFont <= 2) {
                            for (int index = 0; index < page.State.OutputSize; index++) {
                                page.State.OutputString[index] = page.State.CodePage[page.State.OutputString[index]];
                            }
                        }

                        // The run is drawn at once at the current position instead of being left
                        // for the caller.
                        if (page.State.OutputSize != 0) {
                            FlushTextRun(page);
                            page.State.OutputSize = 0;
                        }
                        break;

                    // Repeat string
                    case 0xEE:
                    case 0xEF: {
                        if (type == 0xEE) {
                            chained = false;
                        }
                        // repeatLength is the total number of bytes to produce, and the text to
                        // repeat is the seqLength - 6 bytes that follow it. This text is not
                        // passed through the code page.
                        ushort repeatLength = (ushort)stream.ReadInt16();
                        if (repeatLength <= 0x7FFF) {
                            page.State.OutputString = stream.ReadBytes(seqLength - 6);
                            page.State.OutputSize = seqLength - 6u;
                            // Each flush draws the whole text again at the same position, so the
                            // loop runs ceil(repeatLength / (seqLength - 6)) times. For example,
                            // seqLength 9 gives 3 bytes, and repeatLength 10 flushes at done = 0,
                            // 3, 6 and 9. The size check keeps a zero step from looping forever.
                            if (page.State.OutputSize != 0) {
                                for (int done = 0; done < repeatLength; done += seqLength - 6) {
                                    FlushTextRun(page);
                                }
                            }
                        }
                    }
                    break;

                    // Set coded font local
                    case 0xF0:
                    case 0xF1:
                        if (type == 0xF0) {
                            chained = false;
                        }
                        // An index inside the grid makes the next flush rebuild the font from that
                        // entry. An index past the grid resets the code page to EbcdicTable and
                        // leaves the font as it was.
                        page.State.CodedFont = stream.ReadByte();
                        if (page.State.GridSize > page.State.CodedFont) {
                            page.State.IsFontChanged = true;
                        }
                        else {
                            page.State.CodePage = EbcdicTable;
                        }
                        break;

                    // Set text orientation
                    case 0xF6:
                    case 0xF7: {
                        if (type == 0xF6) {
                            chained = false;
                        }
                        ushort value = (ushort)stream.ReadInt16();
                        if (value <= 0x7FFF) {
                            // Orientation values accumulate rather than replace, and the font is
                            // marked for rebuilding.
                            page.State.Orient += (int)(value * page.State.Factor);
                            page.State.IsFontChanged = true;
                        }
                    }
                    break;
                }

                // The seek is absolute from the sequence start, so a case that read fewer bytes
                // than seqLength, or none, still leaves the stream at the next sequence.
                stream.Seek(start + seqLength, StreamPosition.BEGIN);
                offset += seqLength;
            }

            // Output of remaining data is performed by the caller
            return offset;
        }

        /// <summary>
        /// Reads the coded font entries of a map coded font field
        /// </summary>
        /// <param name="stream">Stream</param>
        /// <param name="page">Page state</param>
        /// <param name="length">Data length to read</param>
        internal void ReadCodedFontGrid(FileHandle stream, PtocaPageState page, int length) {
            // Walks the sub-records within length. Each starts with a 2-byte length and a 4-byte
            // identifier, and nBytes advances by the full record length. Only FQN_TRIPLET records
            // add a grid entry; others are skipped by their length minus the 6 bytes read.
            int nBytes = 0;

            while (nBytes < length) {
                ushort wSfLength = (ushort)stream.ReadInt16();
                nBytes += wSfLength;

                if ((ChunkType)stream.ReadInt32() != ChunkType.FQN_TRIPLET) {
                    stream.Seek(wSfLength - 6, StreamPosition.CURRENT);
                    continue;
                }

                // The grid grows in steps of five: when GridSize is 0, 5, 10 and so on, a new
                // array with five more slots is made and the old entries are copied. For example,
                // the sixth entry finds GridSize 5 and gets an array of 10.
                if (page.State.GridSize % 5 == 0) {
                    if (page.State.Grid == null) {
                        page.State.Grid = new FontEntry[page.State.GridSize + 5];
                    }
                    else {
                        FontEntry[] old_fonts = page.State.Grid;
                        page.State.Grid = new FontEntry[page.State.GridSize + 5];

                        old_fonts.CopyTo(page.State.Grid, 0);
                    }
                }

                // Each entry takes four 16-bit values in order. The width is then multiplied by
                // Factor so FlushTextRun can turn it into a point size.
                page.State.Grid[page.State.GridSize].GCSGID = (ushort)stream.ReadInt16();
                page.State.Grid[page.State.GridSize].CPGID = (ushort)stream.ReadInt16();
                page.State.Grid[page.State.GridSize].FGID = (ushort)stream.ReadInt16();
                page.State.Grid[page.State.GridSize].wWidth = (ushort)stream.ReadInt16();
                page.State.Grid[page.State.GridSize].wWidth = (ushort)(page.State.Grid[page.State.GridSize].wWidth * page.State.Factor);
                page.State.GridSize++;

                // 14 bytes of this record have been read, 6 header and 8 data, so the remainder is
                // skipped.
                stream.Seek(wSfLength - 14, StreamPosition.CURRENT);
            }
        }

        /// <summary>
        /// options must be the FormatOptions made by CreateDefaultOptions; its Factor is copied
        /// into the state and scales every value read afterwards.
        /// </summary>
        public override CodecPage CreateReader(FileHandle stream, int pageIndex, bool readMetadata, LoadOptions options) {
            FormatOptions image_params = (FormatOptions)options;
            PtocaPageState retval = new PtocaPageState();

            retval.State.Factor = image_params.Factor;
            // 256 bytes matches the 0x100 flush limit in FillPage.
            retval.State.OutputString = new byte[256];
            retval.State.CodePage = EbcdicTable;
            retval.State.Color = System.Drawing.Color.FromArgb(0, 0, 0);
            retval.State.IsFontChanged = false;

            // page starts at -1, and the match is tested before each increment. Index 0 stops at
            // the first BEGIN_PRESENT_TEXT, index 1 at the third after page becomes 0 and then 1,
            // and index 2 at the fourth.
            int page = -1;
            stream.Order = ByteOrder.BIG_ENDIAN;

            bool searching = true;
            while (searching) {
                ushort wSfLength = (ushort)stream.ReadInt16();
                ChunkType ID = (ChunkType)stream.ReadInt32();
                stream.ReadInt16(); // 16 bits of flags

                // 8 bytes for first 4 fields in header
                long position = stream.Position;

                // Descriptor, font map and descriptor-with-text fields met before the chosen page
                // all update the state, with later ones overwriting earlier values.
                switch (ID) {

                    case ChunkType.PAGE_DESCRIPTOR_PGD:
                        ReadPtocaDescriptor(stream, retval);
                        break;

                    case ChunkType.BEGIN_PRESENT_TEXT:
                        if (pageIndex == 0 || pageIndex == page) {
                            searching = false;
                        }
                        else {
                            page++;
                        }
                        break;

                    case ChunkType.MAP_CODED_FONT:
                        // wSfLength is the whole field length including its header, used as the
                        // byte budget for the grid records.
                        ReadCodedFontGrid(stream, retval, wSfLength);
                        break;

                    case ChunkType.PRESENTATION_TEXT_DATA_DESCRIPTOR_PTD_F2:
                        ReadPtocaDescriptor(stream, retval);
                        // Control sequences that follow the descriptor set the initial margin,
                        // position and font. Chaining starts off, so the first one must carry the
                        // prefix.
                        ReadTextRun(stream, retval, wSfLength);
                        break;
                }

                // Every field is left by an absolute seek from its payload start, so it does not
                // matter how much a handler read.
                stream.Seek(position + wSfLength - 8, StreamPosition.BEGIN);
            }

            // Extents are cast to short, so only values up to 32767 keep their value; ReadPage
            // turns them into pixel sizes.
            retval.State.Width = (short)retval.State.PtocaDescr.XpExtent;
            retval.State.Height = (short)retval.State.PtocaDescr.YpExtent;

            retval.SetPalette(new ImGearRGBQuad[256]);
            for(int index = 0; index < 256; index++) {
                // Each palette index takes three consecutive ShadePalette bytes as red, green and
                // blue; index 1, for example, reads offsets 3, 4 and 5.
                int offset = index * 3;

                retval.GetPalette()[index].Red = PtocaFormatPlugin.ShadePalette[offset];
                retval.GetPalette()[index].Green = PtocaFormatPlugin.ShadePalette[offset + 1];
                retval.GetPalette()[index].Blue = PtocaFormatPlugin.ShadePalette[offset + 2];
            }
            retval.State.Res = new ImGearResolution(ImGearResolutionUnits.INCHES);

            if (readMetadata) {
                // The metadata holds two integer leaves: key 1001 with the width and key 1002 with
                // the height.
                retval.SetMetadata(new ImGearMetadataTree(ImGearMetadataFormats.ImGearMetadataPSEG, 8));
                retval.GetMetadata().Children.Add((ImGearMetadataNode)new ImGearMetadataLeaf(ImGearMetadataFormats.ImGearMetadataPSEG, 1001, retval.State.Width, ImGearNativeDataTypes.INT32, false));
                retval.GetMetadata().Children.Add((ImGearMetadataNode)new ImGearMetadataLeaf(ImGearMetadataFormats.ImGearMetadataPSEG, 1002, retval.State.Height, ImGearNativeDataTypes.INT32, false));
            }

            return retval;
        }

        /// <summary>
        /// Builds the writer from one CMYK color space entry, passed with the page and save options
        /// to ColorSpaceBuilder.Build.
        /// </summary>
        public override PageWriter CreateWriter(ImGearRasterPage page, LoadOptions options, ImGearCompressions compression, ImGearSaveOptions saveOptions, bool flag) {
            ArrayList sfs = new ArrayList();

            sfs.Add(new ColorSpaceEntry(ImGearColorSpaceIDs.CMYK, 1, 0, null));
            return ColorSpaceBuilder.Build(page, sfs, saveOptions, flag);
        }

        /// <summary>
        /// Checks five bytes read from the current position. Bytes 0 and 1 are a field length and
        /// go unchecked, bytes 2 and 3 must match fixed identifier bytes, and byte 4 must be one of
        /// two values. Streams that cannot supply five bytes are rejected without reading, and the
        /// position is not restored.
        /// </summary>
        public override bool IsSignatureValid(FileHandle stream) {
            if (stream.CanReachPosition(5)) {
                byte[] buf = stream.ReadBytes(5);
                if (buf[2] == 0xD3 && buf[3] == 0xA8) {
                    if (buf[4] == 0x9B || buf[4] == 0xA8)
                        return true;
                }
            }
            return false;
        }

        private void InitParameters() {
            // Registers one control parameter with a default of 1.0; its name comes from a numeric
            // key.
            m_Parameters.Add(new ImGearControlParameter(StringDecoderB.DecodeString(0x4B4FB4DE), 1.0));
        }

        public override LoadOptions CreateDefaultOptions() {
            FormatOptions retval = new FormatOptions();

            // Factor is the value of the parameter found under the looked-up name, cast to double.
            // It multiplies every coordinate, extent and font width read from the file.
            retval.Factor = (double)m_Parameters.GetByName(StringTableThird.GetString(0x4B4FB4C7)).Value;
            return retval;
        }

        public override ImGearRasterPage ReadPage(CodecPage codecPage) {
            /* Dummy image to obtain proportions from system */
            Bitmap b = new Bitmap(10, 10, PixelFormat.Format24bppRgb);

            // This local Graphics on a throwaway 10x10 bitmap only supplies the screen DPI. It
            // hides the field FlushTextRun uses and is disposed here, so drawing is unaffected.
            Graphics g = Graphics.FromImage(b);
            g.Clear(System.Drawing.Color.White);
            float dpiX = g.DpiX;
            float dpiY = g.DpiY;
            b.Dispose();
            g.Dispose();

            PtocaPageState state = (PtocaPageState)codecPage;
            int[] depths = { 8, 8, 8, };

            // Pixel size is extent * DPI / 1440, rounded by adding 0.5 and cast through short; a
            // Width of 11520 at 96 DPI gives 768. The width is computed with dpiY and the height
            // with dpiX.
            ImGearRasterPage page = new ImGearRasterPage((int)(short)(dpiY * state.State.Width / 1440f + 0.5),
                                                       (int)(short)(dpiX * state.State.Height / 1440f + 0.5),
                                                        new ImGearColorSpace(ImGearColorSpaceIDs.RGB), depths, false);

            // Resolution and metadata built by CreateReader are attached to the new page, whose
            // DIB FillPage later draws into.
            page.DIB.ImageResolution = state.State.Res;
            page.Metadata.Child = (ImGearMetadataNode)codecPage.GetMetadata();

            return page;
        }

        public override void WritePage(ImGearRasterPage page, FileHandle stream, int pageIndex, ImGearCompressions compression, ImGearSavingModes mode, ImGearSaveOptions saveOptions, LoadOptions options) {
            /* Empty implementation */
        }

        /// <summary>
        /// Converter settings
        /// </summary>
        internal class FormatOptions : LoadOptions {
            /// <summary>
            /// Multiplier applied to every position, extent and font width read from the file; 1.0
            /// leaves them unchanged.
            /// </summary>
            public double Factor;
        }

        /// <summary>
        /// Page container for analysis
        /// </summary>
        public class PtocaPageState : CodecPage {
            /// <summary>
            /// Reading state shared by CreateReader, ReadTextRun, FlushTextRun and FillPage:
            /// descriptor, font grid, code page, current position and the pending text buffer.
            /// </summary>
            public PtocaState State;

            /// <summary>
            /// Pages are always reported as uncompressed.
            /// </summary>
            public override ImGearCompressions GetCompression() {
                return ImGearCompressions.NONE;
            }
        }
    }
}
