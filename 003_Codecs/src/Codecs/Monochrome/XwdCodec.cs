/*
 * Reads and writes X11 window dump (XWD) raster images as a single-page codec. Reading goes
 * through CreateReader, then ReadPage, then FillPage, so ReadPage must run before FillPage.
 * CreateReader parses the big-endian header and colour map into an XwdState and can mirror every
 * header word as a metadata leaf. ReadPage picks a row decoder from pixmap format and depth and
 * creates an empty page of matching colour space, and FillPage runs that decoder. Writing goes
 * through CreateWriter, which limits pages to 1-, 4- or 8-bit indexed or 8-bit-per-channel RGB,
 * and WritePage, where SetupHeader derives the header from the summed channel depths, restores
 * window fields from XWD metadata and writes header and colour map before the chosen encoder
 * writes the pixel rows.
 */
namespace Codecs.Monochrome {
    using System;
    using System.Collections;
    using System.IO;
    using ImageGear.Core;
    using ImageGear.Formats;
    using FormatCapabilities;
    using ImageDataDescriptors;
    using ToolkitModules;
    using CodecModel;
    using PageWriting;
    using CodecColorSpaces;


    /// <summary>
    /// Registers the format identity on construction; every read, detection and save builds its own
    /// XwdState, so the codec object itself carries no per-image state between calls.
    /// </summary>
    internal sealed class XwdCodec : App.Imaging.Resampling.RasterCodec {

        #region Constructor

        public XwdCodec() {
            // Create format info.
            SetupFormatInfo();

            // Setup conversion.
            SetupConversion();
        }

        #endregion

        #region Methods

        // X11 pixmap formats.
        const uint XYBitmap             = 0;
        /// <summary>
        /// XYPixmap data is stored plane by plane, each plane a full block of rows with one bit per
        /// pixel, and XYBitmap holds a single such plane. ZPixmap stores whole pixels packed along
        /// each row. The plane decoders and encoders below rely on this layout.
        /// </summary>
        const uint XYPixmap             = 1;
        const uint ZPixmap              = 2;

        // X11 byte and bit order.
        const uint MostSignificantFirst = 1;

        /// <summary>
        /// Short aliases for library enums; each error name maps an XWD-specific failure onto a
        /// generic library code, for example an unsupported header version is reported with
        /// NOT_IMPLEMENTED_YET and a missing palette with PARAMETER_HAS_INVALID_VALUE.
        /// </summary>
        const ImGearColorSpaceIDs   IndexedColorSpace       = ImGearColorSpaceIDs.I;
        const ImGearColorSpaceIDs   RgbColorSpace           = ImGearColorSpaceIDs.RGB;
        const ImGearColorSpaceIDs   DefaultColorSpace       = ImGearColorSpaceIDs.Unknown;
        const ImGearNativeDataTypes UInt32DataType          = ImGearNativeDataTypes.INT32;
        const ImGearCompressions    Uncompressed            = ImGearCompressions.NONE;
        const ImGearErrorCodes      ErrorUnsupportedVersion = ImGearErrorCodes.NOT_IMPLEMENTED_YET;
        const ImGearErrorCodes      ErrorMissingPalette     = ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE;
        const ImGearErrorCodes      ErrorInvalidHeaderValue = ImGearErrorCodes.INVALID_HEADER_FOR_FORMAT;
        /// <summary>
        /// Reported through ImGearWarning rather than thrown, so a file that ends early still
        /// yields a page holding the rows decoded so far.
        /// </summary>
        const ImGearErrorCodes      WarningUnexpectedEnd    = ImGearErrorCodes.CANT_READ_PIXELS;
        const ImGearErrorCodes      ErrorNullWriter         = ImGearErrorCodes.CANT_SAVE_FORMAT;

        /// <summary>
        /// Tags of the metadata leaves CreateReader builds, numbered 1 to 25 in the order the
        /// header words appear in the file. ReadFileAttributes matches the raw numbers 7 and 21 to
        /// 25, which are x_offset and the five window fields here, so renumbering these entries
        /// changes what a later save restores.
        /// </summary>
        private enum MetadataTag {
            header_size         = 1,
            file_version        = 2,
            pixmap_format       = 3,
            pixmap_depth        = 4,
            pixmap_width        = 5,
            pixmap_height       = 6,
            x_offset            = 7,
            byte_order          = 8,
            bitmap_unit         = 9,
            bitmap_bit_order    = 10,
            bitmap_pad          = 11,
            bits_per_pixel      = 12,
            bytes_per_line      = 13,
            visual_class        = 14,
            red_mask            = 15,
            green_mask          = 16,
            blue_mask           = 17,
            bits_per_rgb        = 18,
            number_of_colors    = 19,
            color_map_entries   = 20,
            window_width        = 21,
            window_height       = 22,
            window_x            = 23,
            window_y            = 24,
            window_border_width = 25
        }

        /// <summary>
        /// Per-image state used in both directions: header size and version, the remaining X11
        /// header words, a resolution and the row decoder or encoder picked for this image.
        /// CreateReader returns it as the CodecPage that ReadPage and FillPage cast back, and
        /// WritePage builds a fresh one for each save.
        /// </summary>
        private class XwdState : CodecPage {
            public uint header_size;
            public uint file_version;

            public X11Info x11;
            public ImGearResolution res;

            // Encoding/Decoding delegates.
            public RowDecoder decoder;
            public RowEncoder encoder;

            /// <summary>
            /// The resolution starts as 0/1 on both axes with default units, meaning none is known;
            /// no header word sets it, and ReadPage copies it onto the loaded page unchanged.
            /// </summary>
            public XwdState() {
                res             = new ImGearResolution();
                res.Units          = default(ImGearResolutionUnits);
                res.XNumerator = res.YNumerator = 0;
                res.XDenominator = res.YDenominator = 1;
            }

            /// <summary>
            /// Writes color_map_entries records of 12 bytes each, a 32-bit index, three 16-bit
            /// channels, a flags byte and a padding byte, in the same layout ReadHeaderFields
            /// parses. An empty palette writes no records.
            /// </summary>
            private void WritePalette (FileHandle stream, PageWriter writer, ImGearRasterPage page) {
                ImGearRGBQuad [] palette;
                ColorMapEntry    map;

                palette = writer.ColorSpaceAttribs.Palette;
                if (palette.Length > 0) {
                    map.flags        = 7;
                    map.padding      = 0x00;

                    // The count comes from the header (2, 16 or 256 as set in SetupHeader), not
                    // from the palette, so a 4-bit page whose palette holds 10 colours still
                    // writes 16 entries.
                    for (int i = 0; i < x11.color_map_entries; i++) {
                        map.entry_number = (uint) i;
                        // A page with fewer colours than the map has gets black entries after them.
                        ImGearRGBQuad entry = i < palette.Length ? palette[i] : new ImGearRGBQuad(0);
                        // Widens each 8-bit channel to the 16-bit range by moving it into the high
                        // byte, so 200 becomes 51200; ReadHeaderFields undoes this with a shift
                        // right by 8.
                        map.red          = (ushort)(entry.Red   << 8);
                        map.green        = (ushort)(entry.Green << 8);
                        map.blue         = (ushort)(entry.Blue  << 8);

                        stream.WriteUInt32(map.entry_number);
                        stream.WriteUInt16(map.red         );
                        stream.WriteUInt16(map.green       );
                        stream.WriteUInt16(map.blue        );
                        stream.WriteByte(map.flags       );
                        stream.WriteByte(map.padding     );
                    }
                }
            }

            /// <summary>
            /// Writes the 25 header words as 32-bit values in exactly the order ReadHeaderFields
            /// reads them, 100 bytes in all, using the big-endian order SetupHeader set on the
            /// stream. Padding up to header_size and, for indexed pages, the colour map follow, so
            /// the pixel rows written afterwards start right after the palette as the decoders
            /// expect.
            /// </summary>
            public void WriteHeaderFields (FileHandle stream, PageWriter writer, ImGearRasterPage page) {
                const byte unpadding = 0x00;

                // Header...
                stream.WriteUInt32(header_size               );
                stream.WriteUInt32(file_version              );
                stream.WriteUInt32(x11.pixmap_format         );
                stream.WriteUInt32(x11.pixmap_depth          );
                stream.WriteUInt32(x11.pixmap_width          );
                stream.WriteUInt32(x11.pixmap_height         );
                stream.WriteUInt32(x11.x_offset              );
                stream.WriteUInt32(x11.byte_order            );
                stream.WriteUInt32(x11.bitmap_unit           );
                stream.WriteUInt32(x11.bitmap_bit_order      );
                stream.WriteUInt32(x11.bitmap_pad            );
                stream.WriteUInt32(x11.bits_per_pixel        );
                stream.WriteUInt32(x11.bytes_per_line        );
                stream.WriteUInt32(x11.visual_class          );
                stream.WriteUInt32(x11.red_mask              );
                stream.WriteUInt32(x11.green_mask            );
                stream.WriteUInt32(x11.blue_mask             );
                stream.WriteUInt32(x11.bits_per_rgb          );
                stream.WriteUInt32(x11.number_of_colors      );
                stream.WriteUInt32(x11.color_map_entries     );
                stream.WriteUInt32(x11.window_width          );
                stream.WriteUInt32(x11.window_height         );
                stream.WriteUInt32(x11.window_x              );
                stream.WriteUInt32(x11.window_y              );
                stream.WriteUInt32(x11.window_border_width   );

                // Header paddings...
                while (stream.Position < header_size) {
                    // Compares against the absolute stream position, so it assumes the header
                    // began at offset 0; in that case the 25 words already reach header_size 100
                    // and the loop writes nothing.
                    stream.WriteByte(unpadding);
                }
                // Palette next..
                if (writer.ColorSpace.Value == IndexedColorSpace) {
                    // RGB pages carry no colour map, matching the zero color_map_entries
                    // SetupHeader sets for 24-bit output.
                    WritePalette(stream, writer, page);
                }
            } // WriteHeaderFields ()

            // Read file header and palette.
            public void ReadHeaderFields(FileHandle stream) {
                // Every XWD header word is big-endian; setting the order here makes each ReadInt32
                // and ReadInt16 below take bytes most significant first.
                stream.Order = ByteOrder.BIG_ENDIAN;

                // Read header in accordance to XWD file format specifications.
                header_size                = (UInt32) stream.ReadInt32();
                file_version               = (UInt32) stream.ReadInt32();

                // check header version
                if (file_version != 7) {
                    // Only version 7 headers are parsed. IsSignatureValid also accepts version 6,
                    // so such a file is recognised as XWD but rejected here, with the version
                    // number passed as the error argument.
                    ImGearException.ThrowError(ErrorUnsupportedVersion,
                                               EncodedStrings.StringTableFirst.GetString(1263514828), (int)ImGearFormats.XWD,
                                               (int)file_version);
                    return;
                }

                // The words are read as signed 32-bit values and cast back, which keeps their bit
                // pattern, so a mask such as 0xFF000000 arrives unchanged.
                x11.pixmap_format          = (UInt32) stream.ReadInt32();
                x11.pixmap_depth           = (UInt32) stream.ReadInt32();
                x11.pixmap_width           = (UInt32) stream.ReadInt32();
                x11.pixmap_height          = (UInt32) stream.ReadInt32();
                x11.x_offset               = (UInt32) stream.ReadInt32();
                x11.byte_order             = (UInt32) stream.ReadInt32();
                x11.bitmap_unit            = (UInt32) stream.ReadInt32();
                x11.bitmap_bit_order       = (UInt32) stream.ReadInt32();
                x11.bitmap_pad             = (UInt32) stream.ReadInt32();
                x11.bits_per_pixel         = (UInt32) stream.ReadInt32();
                x11.bytes_per_line         = (UInt32) stream.ReadInt32();
                x11.visual_class           = (UInt32) stream.ReadInt32();
                x11.red_mask               = (UInt32) stream.ReadInt32();
                x11.green_mask             = (UInt32) stream.ReadInt32();
                x11.blue_mask              = (UInt32) stream.ReadInt32();
                x11.bits_per_rgb           = (UInt32) stream.ReadInt32();
                x11.number_of_colors       = (UInt32) stream.ReadInt32();
                x11.color_map_entries      = (UInt32) stream.ReadInt32();
                x11.window_width           = (UInt32) stream.ReadInt32();
                x11.window_height          = (UInt32) stream.ReadInt32();
                x11.window_x               = (UInt32) stream.ReadInt32();
                x11.window_y               = (UInt32) stream.ReadInt32();
                x11.window_border_width    = (UInt32) stream.ReadInt32();

                // Caps the colour map at MaxColors (256) entries before the palette array is
                // allocated from this count; 257 or more raises an invalid-header error.
                if (x11.color_map_entries > MaxColors) {
                    ImGearException.ThrowError(ErrorInvalidHeaderValue,
                                               EncodedStrings.StringTableFirst.GetString(1263514824),
                                               (int)ImGearFormats.XWD,
                                               (int)x11.color_map_entries);
                }

                // Skip the window name.
                stream.Seek((long)(header_size - 100u), StreamPosition.CURRENT);

                // Read palette.
                SetPalette(new ImGearRGBQuad[x11.color_map_entries]);

                // After the 100 bytes of fixed words, the rest of the header (header_size minus
                // 100 bytes) is skipped, and color_map_entries records of 12 bytes follow. Each
                // record fills the palette slot matching its position in the file.
                ColorMapEntry xmap;
                for (int i = 0; i < x11.color_map_entries; i++) {
                    xmap.entry_number = (uint) stream.ReadInt32();
                    xmap.red          = (ushort) stream.ReadInt16();
                    xmap.green        = (ushort) stream.ReadInt16();
                    xmap.blue         = (ushort) stream.ReadInt16();
                    xmap.flags        = stream.ReadByte();
                    xmap.padding      = stream.ReadByte();

                    // Keeps only the high byte of each 16-bit channel, so 0xABCD becomes 0xAB;
                    // this inverts the widening in WritePalette.
                    GetPalette()[i].Red       = (byte) (xmap.red   >> 8);
                    GetPalette()[i].Green     = (byte) (xmap.green >> 8);
                    GetPalette()[i].Blue      = (byte) (xmap.blue  >> 8);
                } // FOR each entry...
            } // ReadHeaderFields()

            /// <summary>
            /// XWD pixel data is stored raw, so the reader always reports no compression.
            /// </summary>
            [System.Runtime.CompilerServices.SpecialName]
            public override ImGearCompressions GetCompression() {
                return Uncompressed;
            }
        }

        /// <summary>
        /// Derives every header field from the page and the writer's target colour space, then
        /// writes header and palette. The order matters: the fixed fields come first, then
        /// ReadFileAttributes so values kept in XWD metadata override the window defaults, then the
        /// encoder choice, which needs the final pixmap format, and only then WriteHeaderFields.
        /// </summary>
        private void SetupHeader(XwdCodec.XwdState state, ImGearRasterPage page,
                                              FileHandle stream, PageWriter writer) {
            // Every header word and colour map value written below goes out big-endian, matching
            // what ReadHeaderFields expects.
            stream.Order = ByteOrder.BIG_ENDIAN;

            // A header size of exactly 100 bytes leaves no room for a window name, so the colour
            // map starts right after the fixed words.
            state.header_size                = 100u;
            state.file_version               = (uint) 7;

            int bits_per_pixel = 0, i;

            // Sums the per-channel depths of the target colour space: indexed 4-bit gives 4, RGB
            // with three 8-bit channels gives 24.
            for (i = 0; i < writer.ChannelDepths.Length; i++) {
                bits_per_pixel += writer.ChannelDepths[i];
            }
            // One bit goes out as XYBitmap, any sum below 24 (4 or 8 with the spaces CreateWriter
            // offers) as XYPixmap bit planes, and 24 or more as packed ZPixmap.
            if (bits_per_pixel == 1) {
                // Monochrome image.
                state.x11.pixmap_format                = XYBitmap;
                // Provisional value of one bit per pixel rounded up to whole bytes; case 1 below
                // replaces it with a 32-bit padded width.
                state.x11.bytes_per_line               = (uint)((((ImGearPage)page).DIB.Width + 7) / 8);
            } else if (bits_per_pixel < 24) {
                // Color map.
                state.x11.pixmap_format                = XYPixmap;
                // Each plane row holds one bit per pixel whatever the depth, so a page 10 pixels
                // wide gets 2 bytes per plane row.
                state.x11.bytes_per_line               = (uint)((((ImGearPage)page).DIB.Width + 7) / 8);
            } else {
                // True color.
                state.x11.pixmap_format                = ZPixmap;
            }

            // Common attributes.
            state.x11.pixmap_depth                 = (uint)bits_per_pixel;
            state.x11.pixmap_width                 = (uint)((ImGearPage)page).DIB.Width;
            state.x11.pixmap_height                = (uint)((ImGearPage)page).DIB.Height;
            state.x11.x_offset                     = 0;
            // Both orders are most significant first, and the encoders write bytes and bits in
            // that natural order.
            state.x11.byte_order                   = MostSignificantFirst;
            state.x11.bitmap_bit_order             = MostSignificantFirst;
            // Equals the depth for 1, 4 and 8 bits; the 24-bit case below raises it to 32 because
            // each pixel is stored in four bytes.
            state.x11.bits_per_pixel               = (uint)bits_per_pixel;
            state.x11.window_width                 = (uint)((ImGearPage)page).DIB.Width;
            state.x11.window_height                = (uint)((ImGearPage)page).DIB.Height;
            state.x11.window_x                     = 0;
            state.x11.window_y                     = 0;
            state.x11.window_border_width          = 0;

            // Sets the remaining fields per depth; with the colour spaces CreateWriter offers, the
            // sum is 1, 4, 8 or 24.
            switch (bits_per_pixel) {
                case 1:
                    state.x11.bitmap_unit          =   8;
                    state.x11.bitmap_pad           =   8;
                    // Pads each row to a multiple of 32 bits: width 10 gives (10 + 31) & ~31 = 32
                    // bits, so 4 bytes; EncodeMonochrome sizes its buffer by the same rule through
                    // GetPaddedLineSize.
                    state.x11.bytes_per_line       = (uint)((long)((state.x11.pixmap_width + 31) & ~31) >> 3);
                    state.x11.visual_class         =   0; //  StaticGray 
                    state.x11.red_mask             =    0; 
                    state.x11.green_mask           =    0; 
                    state.x11.blue_mask            =    0; 
                    state.x11.bits_per_rgb         =    0; 
                    state.x11.number_of_colors     =    2;
                    state.x11.color_map_entries    =    2;
                    break;
        

                // Four-bit indexed pages arrive here as XYPixmap, so bytes_per_line keeps the
                // per-plane value set above and the colour map gets 1 << 4 = 16 entries.
                case 4:
                    state.x11.bitmap_unit          =    8;
                    state.x11.bitmap_pad           =    8;
                    if (state.x11.pixmap_format == ZPixmap) {
                        state.x11.bytes_per_line   =   (state.x11.pixmap_width + 1) / 2;
                    }
                    state.x11.visual_class         =    2; //  StaticColor 
                    state.x11.red_mask             =    0; 
                    state.x11.green_mask           =    0; 
                    state.x11.blue_mask            =    0; 
                    state.x11.bits_per_rgb         =    0; 
                    state.x11.number_of_colors     =    16;
                    state.x11.color_map_entries    =    (uint)(1 << 4);
                    break;

               // The 8-bit case likewise keeps XYPixmap planes of whole bytes per pixel row and a
               // 1 << 8 = 256 entry colour map.
               case 8:
                    state.x11.bitmap_unit          =    8;
                    state.x11.bitmap_pad           =    8;
                    if (state.x11.pixmap_format == ZPixmap) {
                        state.x11.bytes_per_line   =   state.x11.pixmap_width;
                    }
                    state.x11.visual_class         =    2; //  StaticColor 
                    state.x11.red_mask             =    0; 
                    state.x11.green_mask           =    0; 
                    state.x11.blue_mask            =    0; 
                    state.x11.bits_per_rgb         =    0; 
                    state.x11.number_of_colors     =    256;
                    state.x11.color_map_entries    =    (uint)(1 << 8);   
                   break;

               // Each RGB pixel is written as four bytes, a zero byte then the three channel
               // bytes, so bytes_per_line is width × 4 (40 for width 10) and no row padding is
               // needed. The zero byte lands in the top 8 bits of the big-endian word, leaving the
               // three stored bytes under the 0xFF0000, 0xFF00 and 0xFF masks in that order;
               // color_map_entries 0 means no palette follows.
               case 24:
                     state.x11.bits_per_pixel     =   32;
                    state.x11.bitmap_unit          =   32;
                    state.x11.bitmap_pad           =   32;
                     state.x11.bytes_per_line       = state.x11.pixmap_width * 4;
                     state.x11.visual_class         =    5; // Direct color
                     state.x11.red_mask             = 0x00ff0000;
                     state.x11.green_mask           = 0x0000ff00;
                     state.x11.blue_mask            = 0x000000ff;
                     state.x11.bits_per_rgb         =    0x18; //  24
                     state.x11.number_of_colors     =      256;
                     state.x11.color_map_entries    =        0;

                   break;
            }

            // Runs after the common fields so that a page loaded from XWD with metadata keeps its
            // x_offset and window geometry when saved again.
            ReadFileAttributes(state, page);
            // Writing function.
            state.encoder = GetEncoder(bits_per_pixel, state.x11.pixmap_format);
            // Header, padding and colour map go out here; WritePage writes the pixel rows next
            // through Encoder.
            state.WriteHeaderFields(stream, writer, page);
        } // private void SetupHeader()



     
        /// <summary>
        /// Maps depth and pixmap format to a row writer; depths other than 1, 4, 8 and 24 get null.
        /// Pages set up by SetupHeader pair 4 and 8 bits with XYPixmap, which selects EncodePlanes4
        /// and EncodePlanes8.
        /// </summary>
        private XwdCodec.RowEncoder GetEncoder(int bits, uint format) {
            XwdCodec.RowEncoder encoder = null;
            if (bits == 1)            encoder = EncodeMonochrome;
            else            if (bits == 4 && format == ZPixmap)            encoder = EncodePacked4;
            else            if (bits == 4)            encoder = EncodePlanes4;
            else            if (bits == 8 && format == ZPixmap)            encoder = EncodePacked8;
            else            if (bits == 8)            encoder = EncodePlanes8;
            else            if (bits == 24)              encoder = EncodeTrueColor;
            return encoder;
        } // private RowEncoder GetEncoder(int bits, uint format) {}
 
        /// <summary>
        /// Copies selected header values from metadata attached to the page back into the state. It
        /// reads only a tree whose format and tag both equal the XWD id, the shape CreateReader
        /// produces, and returns early for pages without metadata or with another format's tree.
        /// Only x_offset and the window fields are taken; dimensions, depth and masks come from the
        /// page itself.
        /// </summary>
        private void ReadFileAttributes (XwdCodec.XwdState state, ImGearRasterPage page) {
            if (((ImGearPage) page).Metadata == null)
                return;

            ImGearMetadataTree metadata = ((ImGearPage) page).Metadata.Child as ImGearMetadataTree;

            if (metadata == null)
                return;

            if (metadata.Format != (ImGearMetadataFormats) ImGearFormats.XWD || (metadata.Tag != (int) ImGearFormats.XWD))
                return;

            foreach (ImGearMetadataNode node in metadata.Children) {
                if (node is ImGearMetadataLeaf) {
                    ImGearMetadataLeaf leaf = (ImGearMetadataLeaf) node;

                    // The break leaves the whole foreach, so the first leaf that is not
                    // XWD-formatted or does not hold a UInt32 stops copying for every leaf after
                    // it.
                    if (leaf.Format != (ImGearMetadataFormats) ImGearFormats.XWD || !(leaf.Data is UInt32))
                        break;

                    // The numbers are MetadataTag values: 7 is x_offset and 21 to 25 are window
                    // width, height, x, y and border width; any other tag is passed over.
                    switch (leaf.Tag) {
                    case 7:  state.x11.x_offset = (uint)leaf.Data; break;
                    case 21: state.x11.window_width = (uint)leaf.Data; break;
                    case 22: state.x11.window_height = (uint)leaf.Data; break;
                    case 23: state.x11.window_x = (uint)leaf.Data; break;
                    case 24: state.x11.window_y = (uint)leaf.Data; break;
                    case 25: state.x11.window_border_width = (uint)leaf.Data; break;

                    }
                } // IF 
            } // FOR each node from the attributes.
        } // private void ReadFileAttributes()

        /// <summary>
        /// Runs the row writer chosen in SetupHeader, so SetupHeader must have run on the same
        /// state first.
        /// </summary>
        private void Encoder (XwdCodec.XwdState state, ImGearRasterPage page, FileHandle stream, PageWriter writer) {
            state.encoder(state, page, stream, writer);
        } // private void Encoder (XwdCodec.XwdState state, ImGearRasterPage page, FileHandle stream, PageWriter writer) 

        /// <summary>
        /// Saves one page: the writer from BeginSave supplies the page's rows in the target colour
        /// space, SetupHeader writes header and palette, and Encoder writes the pixel rows directly
        /// after them. The using block disposes the writer once all rows are out.
        /// </summary>
        public override void WritePage(
                    ImGearRasterPage page, 
                    FileHandle stream, 
                    int pageNumber, 
                    ImGearCompressions compression, 
                    ImGearSavingModes savingMode, 
                    ImGearSaveOptions saveOptions, 
                    LoadOptions options) {
            using (PageWriter writer = base.BeginSave(page, options, compression, saveOptions)) {
                if (writer == null) {
                    // Saving cannot go on without a writer, so it stops with a cannot-save error
                    // that carries the requested compression as its argument.
                    ImGearException.ThrowError(ErrorNullWriter, EncodedStrings.StringTableSecond.GetString(1263514862), (int)ImGearFormats.XWD, (int)compression);
                }
                XwdCodec.XwdState buffer = new XwdCodec.XwdState();

                // Write header.
                // To XWD header put a information from the image.
                // Write to header a header's size.
                SetupHeader(buffer, page, stream, writer);
                Encoder(buffer, page, stream, writer);
            }
        } // WritePage()

        /// <summary>
        /// Offers four targets: 1-, 4- and 8-bit indexed and RGB with 8 bits per channel, which are
        /// exactly the depth sums 1, 4, 8 and 24 that SetupHeader handles. The list goes to
        /// ColorSpaceBuilder.Build together with the page and save options.
        /// </summary>
        public override PageWriter CreateWriter(ImGearRasterPage page, LoadOptions options, ImGearCompressions compression, ImGearSaveOptions saveOptions, bool validate) {
            ArrayList spaces = new ArrayList();
            spaces.Add(new ColorSpaceEntry(IndexedColorSpace, 1, 0, null));
            spaces.Add(new ColorSpaceEntry(IndexedColorSpace, 4, 0, null));
            spaces.Add(new ColorSpaceEntry(IndexedColorSpace, 8, 0, null));
            spaces.Add(new ColorSpaceEntry(RgbColorSpace, 8, 0, null));

            PageWriter writer = ColorSpaceBuilder.Build(page, spaces, saveOptions, validate);

            // A paletted image must carry its palette.
            if (validate && writer != null
                && writer.ColorSpace.Value == IndexedColorSpace
                && writer.ColorSpaceAttribs.Palette == null) {
                // With validation on, an indexed target lacking a palette is rejected here, since
                // WritePalette reads the palette when the header is written.
                ImGearException.ThrowError(ErrorMissingPalette, EncodedStrings.StringDecoderB.DecodeString(1263514862));
            }
            return writer;
        } // CreateWriter()

        #endregion

        private void SetupConversion() {}

        #region Information

        /// <summary>
        /// Fills the base class's format identity: the XWD format id plus the name, full name,
        /// default extension and MIME type, each taken from the EncodedStrings tables by numeric
        /// key.
        /// </summary>
        private void SetupFormatInfo() {
            // Specific format ID.
            m_ID                               = ImGearFormats.XWD;

            // Specific short name of the format.
            m_Name                             = EncodedStrings.StringTableThird.GetString(1263514869);

            // Specific full name of the format.
            m_FullName                         = EncodedStrings.StringTableFirst.GetString(1263514833);

            // Specific default file extension of the format.
            m_DefaultExtension                 = EncodedStrings.StringDecoderB.DecodeString(1263514827);

            // Specific MIME type of the format.
            m_MIMEType                         = EncodedStrings.StringDecoderA.DecodeString(1263514831);
        } // private void SetupFormatInfo()

        #endregion


        /// <summary>
        /// The codecPage must be the XwdState from CreateReader with its decoder already set by
        /// ReadPage; the decoder reads from the current stream position, which CreateReader leaves
        /// just after the colour map.
        /// </summary>
        public override void FillPage(ImGearRasterPage page, FileHandle stream, CodecPage codecPage) {
            XwdCodec.XwdState state = (XwdCodec.XwdState) codecPage;
            state.decoder(stream, page, state);
        }
        /// <summary>
        /// Reads header and colour map in one step, so the stream ends up at the first pixel byte;
        /// an XWD file holds one page, as GetPageCount reports.
        /// </summary>
        public override CodecPage CreateReader(FileHandle stream, int pageIndex, bool readMetadata, LoadOptions options) {
            // Create XWD's header and initialize palette.
            XwdCodec.XwdState buffer = new XwdCodec.XwdState();

            // Read data into header and palette.
            buffer.ReadHeaderFields(stream);

            if (readMetadata) {
                // Generate metadata.
                buffer.SetMetadata(new ImGearMetadataTree((ImGearMetadataFormats) ImGearFormats.XWD, (int) ImGearFormats.XWD));
                // One leaf per header word, 25 in file order. The final argument is false exactly
                // for x_offset and the five window fields, the same leaves ReadFileAttributes
                // copies back when the page is saved as XWD.
                buffer.GetMetadata().Children.Add(new ImGearMetadataLeaf((ImGearMetadataFormats) ImGearFormats.XWD, (int) MetadataTag.header_size,        buffer.header_size    , UInt32DataType, true));
                buffer.GetMetadata().Children.Add(new ImGearMetadataLeaf((ImGearMetadataFormats) ImGearFormats.XWD, (int) MetadataTag.file_version,       buffer.file_version   , UInt32DataType, true));
                buffer.GetMetadata().Children.Add(new ImGearMetadataLeaf((ImGearMetadataFormats) ImGearFormats.XWD, (int) MetadataTag.pixmap_format,      buffer.x11.pixmap_format , UInt32DataType, true));
                buffer.GetMetadata().Children.Add(new ImGearMetadataLeaf((ImGearMetadataFormats) ImGearFormats.XWD, (int) MetadataTag.pixmap_depth,       buffer.x11.pixmap_depth  , UInt32DataType, true));
                buffer.GetMetadata().Children.Add(new ImGearMetadataLeaf((ImGearMetadataFormats) ImGearFormats.XWD, (int) MetadataTag.pixmap_width,       buffer.x11.pixmap_width  , UInt32DataType, true));
                buffer.GetMetadata().Children.Add(new ImGearMetadataLeaf((ImGearMetadataFormats) ImGearFormats.XWD, (int) MetadataTag.pixmap_height,      buffer.x11.pixmap_height , UInt32DataType, true));
                buffer.GetMetadata().Children.Add(new ImGearMetadataLeaf((ImGearMetadataFormats) ImGearFormats.XWD, (int) MetadataTag.x_offset,           buffer.x11.x_offset      , UInt32DataType, false));
                buffer.GetMetadata().Children.Add(new ImGearMetadataLeaf((ImGearMetadataFormats) ImGearFormats.XWD, (int) MetadataTag.byte_order,         buffer.x11.byte_order    , UInt32DataType, true));
                buffer.GetMetadata().Children.Add(new ImGearMetadataLeaf((ImGearMetadataFormats) ImGearFormats.XWD, (int) MetadataTag.bitmap_unit,        buffer.x11.bitmap_unit   , UInt32DataType, true));
                buffer.GetMetadata().Children.Add(new ImGearMetadataLeaf((ImGearMetadataFormats) ImGearFormats.XWD, (int) MetadataTag.bitmap_bit_order,   buffer.x11.bitmap_bit_order, UInt32DataType, true));
                buffer.GetMetadata().Children.Add(new ImGearMetadataLeaf((ImGearMetadataFormats) ImGearFormats.XWD, (int) MetadataTag.bitmap_pad,         buffer.x11.bitmap_pad    , UInt32DataType, true));
                buffer.GetMetadata().Children.Add(new ImGearMetadataLeaf((ImGearMetadataFormats) ImGearFormats.XWD, (int) MetadataTag.bits_per_pixel,     buffer.x11.bits_per_pixel, UInt32DataType, true));
                buffer.GetMetadata().Children.Add(new ImGearMetadataLeaf((ImGearMetadataFormats) ImGearFormats.XWD, (int) MetadataTag.bytes_per_line,     buffer.x11.bytes_per_line, UInt32DataType, true));
                buffer.GetMetadata().Children.Add(new ImGearMetadataLeaf((ImGearMetadataFormats) ImGearFormats.XWD, (int) MetadataTag.visual_class,       buffer.x11.visual_class  , UInt32DataType, true));
                buffer.GetMetadata().Children.Add(new ImGearMetadataLeaf((ImGearMetadataFormats) ImGearFormats.XWD, (int) MetadataTag.red_mask,           buffer.x11.red_mask      , UInt32DataType, true));
                buffer.GetMetadata().Children.Add(new ImGearMetadataLeaf((ImGearMetadataFormats) ImGearFormats.XWD, (int) MetadataTag.green_mask,         buffer.x11.green_mask    , UInt32DataType, true));
                buffer.GetMetadata().Children.Add(new ImGearMetadataLeaf((ImGearMetadataFormats) ImGearFormats.XWD, (int) MetadataTag.blue_mask,          buffer.x11.blue_mask     , UInt32DataType, true));
                buffer.GetMetadata().Children.Add(new ImGearMetadataLeaf((ImGearMetadataFormats) ImGearFormats.XWD, (int) MetadataTag.bits_per_rgb,       buffer.x11.bits_per_rgb  , UInt32DataType, true));
                buffer.GetMetadata().Children.Add(new ImGearMetadataLeaf((ImGearMetadataFormats) ImGearFormats.XWD, (int) MetadataTag.number_of_colors,   buffer.x11.number_of_colors, UInt32DataType, true));
                buffer.GetMetadata().Children.Add(new ImGearMetadataLeaf((ImGearMetadataFormats) ImGearFormats.XWD, (int) MetadataTag.color_map_entries,  buffer.x11.color_map_entries, UInt32DataType, true));
                buffer.GetMetadata().Children.Add(new ImGearMetadataLeaf((ImGearMetadataFormats) ImGearFormats.XWD, (int) MetadataTag.window_width,       buffer.x11.window_width  , UInt32DataType, false));
                buffer.GetMetadata().Children.Add(new ImGearMetadataLeaf((ImGearMetadataFormats) ImGearFormats.XWD, (int) MetadataTag.window_height,      buffer.x11.window_height , UInt32DataType, false));
                buffer.GetMetadata().Children.Add(new ImGearMetadataLeaf((ImGearMetadataFormats) ImGearFormats.XWD, (int) MetadataTag.window_x,           buffer.x11.window_x      , UInt32DataType, false));
                buffer.GetMetadata().Children.Add(new ImGearMetadataLeaf((ImGearMetadataFormats) ImGearFormats.XWD, (int) MetadataTag.window_y,           buffer.x11.window_y      , UInt32DataType, false));
                buffer.GetMetadata().Children.Add(new ImGearMetadataLeaf((ImGearMetadataFormats) ImGearFormats.XWD, (int) MetadataTag.window_border_width,buffer.x11.window_border_width, UInt32DataType, false));
            }

            return buffer;
        }
        #region Advanced_Methods

        /// <summary>
        /// Upper bound on colour map entries accepted by ReadHeaderFields; it equals the entry
        /// count SetupHeader writes for 8-bit pages.
        /// </summary>
        const int MaxColors   = 256;

        #endregion

        /// <summary>
        /// Returning null means the codec has no format-specific load options.
        /// </summary>
        public override LoadOptions CreateDefaultOptions() { 
            return null;
        }
        public override int GetPageCount(FileHandle stream, LoadOptions options) {
            // Number of pages in the XWD file format is always 1.
            return 1;
        }

        /// <summary>
        /// Detects XWD from the first header words without reading the colour map. At least 8 bytes
        /// must be reachable; version 6 is accepted on header size and version alone, while version
        /// 7 reads the next eight words and checks four of them.
        /// </summary>
        public override bool IsSignatureValid(FileHandle stream) {
            bool valid = false;

            if (stream.CanReachPosition(8L)) {
                XwdCodec.XwdState state = new XwdCodec.XwdState();
                stream.Order = ByteOrder.BIG_ENDIAN;
                state.header_size  = (uint) stream.ReadInt32();
                state.file_version = (uint) stream.ReadInt32();

                if (state.file_version == 6) {
                    valid = true;
                } else if (state.file_version == 7) {
                    state.x11.pixmap_format    = (uint) stream.ReadInt32();
                    state.x11.pixmap_depth     = (uint) stream.ReadInt32();
                    state.x11.pixmap_width     = (uint) stream.ReadInt32();
                    state.x11.pixmap_height    = (uint) stream.ReadInt32();
                    state.x11.x_offset         = (uint) stream.ReadInt32();
                    state.x11.byte_order       = (uint) stream.ReadInt32();
                    state.x11.bitmap_unit      = (uint) stream.ReadInt32();
                    state.x11.bitmap_bit_order = (uint) stream.ReadInt32();

                    // Accepts pixmap formats 0 to 2, byte and bit order 0 or 1, and a bitmap unit
                    // of 8, 16 or 32; format 2, byte order 1, unit 32 and bit order 1 passes,
                    // while unit 24 fails.
                    valid = state.x11.pixmap_format <= ZPixmap
                         && state.x11.byte_order <= 1
                         && (state.x11.bitmap_unit == 8 || state.x11.bitmap_unit == 16 || state.x11.bitmap_unit == 32)
                         && state.x11.bitmap_bit_order <= 1;
                }
            }
            return valid;
        } // IsSignatureValid()

        /// <summary>
        /// Builds the empty page FillPage later fills and installs the matching decoder in the
        /// state. Depth decides the target: 1 bit gives 1-bit indexed, 2 to 4 bits 4-bit indexed, 5
        /// to 8 bits 8-bit indexed and 9 to 32 bits RGB with 8 bits per channel; a 6-bit XYPixmap
        /// file, for example, decodes with DecodePlanes8 into an 8-bit indexed page. Without a
        /// match the page keeps the unknown colour space at depth 1.
        /// </summary>
        public override ImGearRasterPage ReadPage(CodecPage codecPage) {
            XwdCodec.XwdState state = (XwdCodec.XwdState) codecPage;
            int [] depths = new int[1];
            ImGearColorSpace colorSpace = new ImGearColorSpace(DefaultColorSpace);
            depths[0] = 1;

            // ReadHeaderFields rejects every other version, so this branch holds for any state
            // built by CreateReader.
            if (state.file_version == 7) {
                uint format = state.x11.pixmap_format;
                // XYBitmap is treated as 1 bit deep whatever pixmap_depth says.
                if (format == XYBitmap) {
                    state.decoder = GetDecoder(format, 1);
                    colorSpace = new ImGearColorSpace(IndexedColorSpace);
                    depths[0] = 1;
                } else if (format == XYPixmap || format == ZPixmap) {
                    uint depth = state.x11.pixmap_depth;
                    state.decoder = GetDecoder(format, depth);
                    if (depth == 1) {
                        colorSpace = new ImGearColorSpace(IndexedColorSpace);
                        depths[0] = 1;
                    } else if (depth <= 4) {
                        colorSpace = new ImGearColorSpace(IndexedColorSpace);
                        depths[0] = 4;
                    } else if (depth <= 8) {
                        colorSpace = new ImGearColorSpace(IndexedColorSpace);
                        depths[0] = 8;
                    } else if (depth <= 32) {
                        colorSpace = new ImGearColorSpace(RgbColorSpace);
                        depths = new int[] { 8, 8, 8 };
                    }
                }
            }

            // The size comes straight from the header words; the decoder then writes row by row
            // into this page's DIB.
            ImGearRasterPage result = new ImGearRasterPage((int) state.x11.pixmap_width, (int) state.x11.pixmap_height, colorSpace, depths, false);
            ((ImGearPage) result).DIB.ImageResolution = state.res;
            ((ImGearPage) result).Metadata.Child = state.GetMetadata();
            return result;
        } // ReadPage()

        /// <summary>
        /// The order of the tests sets precedence: depth 1 wins over format, XYPixmap depths up to
        /// 4 and up to 8 go to the plane decoders, ZPixmap depths 4 and 8 to the packed ones, and
        /// any depth above 8 to DecodeTrueColor in either format. Other combinations, such as
        /// ZPixmap at depth 6, return null.
        /// </summary>
        private XwdCodec.RowDecoder GetDecoder(uint format, uint depth) {
            XwdCodec.RowDecoder decoder = null;
            if (depth == 1)                              decoder = DecodeMonochrome;
            else if (depth <= 4 && format == XYPixmap)   decoder = DecodePlanes4;
            else if (depth == 4)                         decoder = DecodePacked4;
            else if (depth <= 8 && format == XYPixmap)   decoder = DecodePlanes8;
            else if (depth == 8)                         decoder = DecodePacked8;
            else if (depth > 8)                          decoder = DecodeTrueColor;
            return decoder;
        } // private RowDecoder GetDecoder(uint format, uint depth)

        /// <summary>
        /// Rounds the bit count of a row up to a multiple of 32 and returns bytes: width 10 at 4
        /// bits per pixel is 40 bits, rounded to 64, giving 8 bytes.
        /// </summary>
        private static int GetPaddedLineSize(int width, int bitsPerPixel) {
            return ((width * bitsPerPixel + 31) & ~31) >> 3;
        }

        // Reverse bit order in every byte.
        private void ReverseBits(byte[] buffer, int offset, int count) {
            for (int i = 0; i < count; i++) {
                byte b = buffer[offset + i];
                // Mirrors each byte, swapping bit 7 with 0, 6 with 1, 5 with 2 and 4 with 3: 0x01
                // becomes 0x80 and 0x06 becomes 0x60. The unmasked shifts by 7 produce bits above
                // bit 7 that the byte cast drops.
                buffer[offset + i] = (byte)(b >> 7 | b << 7 | b >> 5 & 2 | b << 5 & 64 | b >> 3 & 4 | b << 3 & 32 | b >> 1 & 8 | b << 1 & 16);
            }
        }

        // Swap byte order of 16- or 32-bit units.
        private void SwapBytes(uint bitsPerPixel, byte[] buffer, int offset, int count) {
            // Acts only for 16 or 32 bits per pixel; any other value leaves the buffer as it is.
            // For 16 it swaps each byte pair within count bytes, and for 32 it reverses each
            // 4-byte group, so 01 02 03 04 becomes 04 03 02 01.
            byte swap;
            if (bitsPerPixel == 16) {
                for (int i = 0; i < count / 2; i++) {
                    swap                        = buffer[offset + i * 2];
                    buffer[offset + i * 2]      = buffer[offset + i * 2 + 1];
                    buffer[offset + i * 2 + 1]  = swap;
                }
            } else if (bitsPerPixel == 32) {
                for (int i = 0; i < count; i += 4) {
                    swap                    = buffer[offset + i];
                    buffer[offset + i]      = buffer[offset + i + 3];
                    buffer[offset + i + 3]  = swap;
                    swap                    = buffer[offset + i + 1];
                    buffer[offset + i + 1]  = buffer[offset + i + 2];
                    buffer[offset + i + 2]  = swap;
                }
            }
        }

        // Shift right for a positive count, left for a negative one.
        private int ShiftBits(int value, int shift) {
            // Lets the plane decoders move a bit either way with one signed amount:
            // ShiftBits(0x80, 3) is 0x10 and ShiftBits(0x01, -2) is 0x04.
            if (shift < 0)
                return value << -shift;
            return value >> shift;
        }

        /// <summary>
        /// Finds where a colour mask sits and how far its value must move to fill 8 bits: shift is
        /// the index of the lowest set bit, and Lenght ends as 8 minus the mask width. For the
        /// 16-bit mask 0xF800, shift is 11, the width 5 and Lenght 3; for 0x00FF0000 shift is 16
        /// and Lenght 0. Callers pass only non-zero masks, since a zero mask would never end the
        /// first loop.
        /// </summary>
        private void ComputeChannelShift(ref XwdCodec.ChannelMask channel, uint mask) {
            channel.shift = 0;
            while (((mask >> channel.shift) & 1u) == 0)
                channel.shift++;

            channel.Lenght = channel.shift;
            // Counts up to one past the highest set bit; the cap at 32 stops a mask with bit 31
            // set, because C# reduces a uint shift count to its low five bits and a shift by 32
            // would return the mask itself.
            while ((mask >> channel.Lenght) != 0 && channel.Lenght < 32)
                channel.Lenght++;

            channel.Lenght = 8 - (channel.Lenght - channel.shift);
        }

        /// <summary>
        /// Starts every channel at zero, so a channel whose header mask is 0 yields 0 in every
        /// decoded pixel.
        /// </summary>
        private XwdCodec.PixelMasks GetPixelMasks(XwdCodec.XwdState state) {
            XwdCodec.PixelMasks masks = new XwdCodec.PixelMasks();
            masks.Red.Lenght = masks.Green.Lenght = masks.Blue.Lenght = 0;
            masks.Red.shift = masks.Green.shift = masks.Blue.shift = 0;
            masks.Red.mask = masks.Green.mask = masks.Blue.mask = 0;

            if (state.x11.red_mask != 0) {
                masks.Red.mask = (int) state.x11.red_mask;
                ComputeChannelShift(ref masks.Red, state.x11.red_mask);
            }
            if (state.x11.green_mask != 0) {
                masks.Green.mask = (int) state.x11.green_mask;
                ComputeChannelShift(ref masks.Green, state.x11.green_mask);
            }
            if (state.x11.blue_mask != 0) {
                masks.Blue.mask = (int) state.x11.blue_mask;
                ComputeChannelShift(ref masks.Blue, state.x11.blue_mask);
            }
            return masks;
        }

        /// <summary>
        /// Converts one row of masked true-colour pixels to three bytes per pixel. 16-bit pixels
        /// are built big-endian from byte pairs, count / 2 of them, and 24- and 32-bit pixels from
        /// four bytes each, count / 4 of them. Each channel is (pixel &amp; mask) &gt;&gt; shift
        /// &lt;&lt; Lenght cast to a byte: bytes 00 12 34 56 with masks 0xFF0000, 0xFF00 and 0xFF
        /// give 0x12, 0x34, 0x56, and the 16-bit pixel 0xF800 with red mask 0xF800 gives red 31
        /// &lt;&lt; 3 = 248.
        /// </summary>
        private void UnpackTrueColor(XwdCodec.PixelMasks masks, uint bitsPerPixel, byte[] source, int sourceOffset, int count, byte[] target, int targetOffset) {
            if (bitsPerPixel == 16) {
                for (int i = 0; i < count / 2; i++) {
                    ushort pixel = (ushort)((source[sourceOffset + 2 * i] << 8) + source[sourceOffset + 2 * i + 1]);
                    target[targetOffset++] = (byte)((pixel & masks.Red.mask)   >> masks.Red.shift   << masks.Red.Lenght);
                    target[targetOffset++] = (byte)((pixel & masks.Green.mask) >> masks.Green.shift << masks.Green.Lenght);
                    target[targetOffset++] = (byte)((pixel & masks.Blue.mask)  >> masks.Blue.shift  << masks.Blue.Lenght);
                }
            } else if (bitsPerPixel == 24 || bitsPerPixel == 32) {
                for (int i = 0; i < count / 4; i++) {
                    uint pixel = ((uint)source[sourceOffset + 4 * i] << 24)
                               + ((uint)source[sourceOffset + 4 * i + 1] << 16)
                               + ((uint)source[sourceOffset + 4 * i + 2] << 8)
                               + source[sourceOffset + 4 * i + 3];
                    target[targetOffset++] = (byte)(((long)pixel & masks.Red.mask)   >> masks.Red.shift   << masks.Red.Lenght);
                    target[targetOffset++] = (byte)(((long)pixel & masks.Green.mask) >> masks.Green.shift << masks.Green.Lenght);
                    target[targetOffset++] = (byte)(((long)pixel & masks.Blue.mask)  >> masks.Blue.shift  << masks.Blue.Lenght);
                }
            }
        }

        /// <summary>
        /// Reads bytes_per_line bytes per row, mirrors the bits when the file is least significant
        /// bit first, and turns the first width bits into the run list the BinaryDib stores per
        /// row. A short file ends with a warning that keeps the rows read so far, and the stream is
        /// rewound to the start either way.
        /// </summary>
        private void DecodeMonochrome(FileHandle stream, ImGearRasterPage page, XwdCodec.XwdState state) {
            ImageScaling.BinaryDib dib      = (ImageScaling.BinaryDib) ((ImGearPage) page).DIB;
            int line_size     = (int) state.x11.bytes_per_line;
            int pad_size      = GetPaddedLineSize(dib.Width, 1);
            // Sized to the larger of a file line and a 32-bit padded line of the page width, so
            // the buffer is never shorter than either.
            byte [] line      = new byte[Math.Max(pad_size, line_size)];
            int [] raster     = ImageTransforms.RasterHelper.AllocateRaster(dib.Width);

            try {
                for (int row = 0; row < dib.Height; row++) {
                    stream.ReadFully(line, 0, line_size);
                    if (state.x11.bitmap_bit_order != MostSignificantFirst) {
                        ReverseBits(line, 0, line_size);
                    }
                    ImageTransforms.RasterHelper.EncodeRuns(line, 0, raster, dib.Width);
                    // The run buffer is reused for every row, so each row stores its own copy.
                    dib.Rasters[row] = ImageTransforms.RasterHelper.CopyRaster(raster);
                } // FOR each row...
            } catch (EndOfStreamException) {
                ImGearWarning.Report(WarningUnexpectedEnd, EncodedStrings.StringTableFirst.GetString(1263514823));
            } finally {
                stream.Seek(0L, StreamPosition.BEGIN);
            }
        } // private void DecodeMonochrome()

        /// <summary>
        /// Decodes XYPixmap data of up to 4 planes into 4-bit pixels, two per output byte. Plane p
        /// of row r sits at start + r × line_size + p × line_size × height, so with line_size 2 and
        /// height 3, plane 1 of row 2 is at start + 10. Each row first gathers one line from every
        /// plane into planes, stride bytes apart, then assembles the pixels.
        /// </summary>
        private void DecodePlanes4(FileHandle stream, ImGearRasterPage page, XwdCodec.XwdState state) {
            FormatCodecs.ColorDib dib   = (FormatCodecs.ColorDib) ((ImGearPage) page).DIB;
            int line_size     = (int) state.x11.bytes_per_line;
            int depth         = (int) state.x11.pixmap_depth;
            // Each plane slot in the buffer is wide enough for a full file line and for one bit
            // per page pixel.
            int stride        = Math.Max(line_size, (dib.Width + 7) / 8);
            byte [] planes    = new byte[stride * depth];

            if (depth > 8) {
                ImGearException.ThrowError(ErrorInvalidHeaderValue, EncodedStrings.StringTableFirst.GetString(1263514834), (int) ImGearFormats.XWD, (int) state.x11.pixmap_depth);
            }

            int plane;
            // The position right after the colour map, as ReadHeaderFields leaves it; every plane
            // line is found by an absolute seek from here.
            long start = stream.Position;
            try {
                for (int row = 0; row < dib.Height; row++) {
                    // Read the row of every bit plane.
                    for (plane = 0; plane < depth; plane++) {
                        // A seek is needed before every plane line because consecutive lines of
                        // one row sit a whole plane apart.
                        stream.Seek(start + row * line_size + plane * line_size * dib.Height, StreamPosition.BEGIN);
                        stream.ReadFully(planes, plane * stride, line_size);
                    }
                    if (state.x11.byte_order != MostSignificantFirst) {
                        for (plane = 0; plane < depth; plane++) {
                            SwapBytes(state.x11.bits_per_pixel, planes, plane * stride, line_size);
                        }
                    }

                    ImGearArrayRef aref = dib.GetRaster(row);
                    byte [] raster      = (byte []) aref.Content;
                    int r               = aref.Offset;
                    int position        = 0;
                    int bit             = 7;
                    for (int j = 0; j < dib.Width; j += 2) {
                        int high = 0, low = 0;
                        for (plane = 0; plane < depth; plane++) {
                            // Plane 0 supplies the most significant bit and the value is
                            // right-aligned in each nibble: with depth 2 and plane bytes 10xxxxxx
                            // and 11xxxxxx, the first two pixels are 3 and 1 and the output byte
                            // is 0x31. The bit index steps 7, 5, 3, 1, taking two pixels from each
                            // plane byte before moving to the next byte.
                            high |= ShiftBits(planes[stride * plane + position] & (1 << bit), bit - 3 - depth + plane);
                            low  |= ShiftBits(planes[stride * plane + position] & (1 << (bit - 1)), bit - depth + plane);
                        }
                        raster[r++] = (byte) (high | low);
                        if (bit > 1) {
                            bit -= 2;
                        } else {
                            bit = 7;
                            position++;
                        }
                    } // FOR each pixel pair...
                } // FOR each row...
            } catch (EndOfStreamException) {
                ImGearWarning.Report(WarningUnexpectedEnd, EncodedStrings.StringTableFirst.GetString(1263514823));
            } finally {
                stream.Seek(0L, StreamPosition.BEGIN);
            }
        } // private void DecodePlanes4()

        /// <summary>
        /// Copies ZPixmap rows of two 4-bit pixels per byte into the page, width pixels per row;
        /// whatever ReadFully throws on a short file is not caught here.
        /// </summary>
        private void DecodePacked4(FileHandle stream, ImGearRasterPage page, XwdCodec.XwdState state) {
            FormatCodecs.ColorDib dib   = (FormatCodecs.ColorDib) ((ImGearPage) page).DIB;
            int line_size     = (int) state.x11.bytes_per_line;
            // Never shorter than the (width + 1) / 2 bytes of nibbles the page needs, e.g. 3 bytes
            // for width 5, even when the file line is shorter.
            byte [] line      = new byte[Math.Max(line_size, (dib.Width + 1) / 2)];

            for (int row = 0; row < dib.Height; row++) {
                stream.ReadFully(line, 0, line_size);
                if (state.x11.pixmap_format != ZPixmap && state.x11.bitmap_bit_order != MostSignificantFirst) {
                    ReverseBits(line, 0, line_size);
                }
                ImGearArrayRef aref = dib.GetRaster(row);
                ImageTransforms.RasterHelper.CopyNibbles(line, 0, (byte []) aref.Content, aref.Offset, dib.Width);
            } // FOR each row...
        } // private void DecodePacked4()

        /// <summary>
        /// Uses the same plane layout and seeking as DecodePlanes4, for up to 8 planes and one
        /// pixel per output byte; each plane line is byte-swapped and bit-mirrored to most
        /// significant first before assembly.
        /// </summary>
        private void DecodePlanes8(FileHandle stream, ImGearRasterPage page, XwdCodec.XwdState state) {
            FormatCodecs.ColorDib dib   = (FormatCodecs.ColorDib) ((ImGearPage) page).DIB;
            int line_size     = (int) state.x11.bytes_per_line;
            int depth         = (int) state.x11.pixmap_depth;
            int stride        = Math.Max(line_size, (dib.Width + 7) / 8);
            byte [] planes    = new byte[stride * depth];

            // More than 8 planes cannot fit a one-byte pixel.
            if (depth > 8) {
                ImGearException.ThrowError(ErrorInvalidHeaderValue, EncodedStrings.StringDecoderA.DecodeString(1263514824), (int) ImGearFormats.XWD, (int) state.x11.pixmap_depth);
            }

            int plane;
            long start = stream.Position;
            try {
                for (int row = 0; row < dib.Height; row++) {
                    // Read the row of every bit plane.
                    for (plane = 0; plane < depth; plane++) {
                        stream.Seek(start + row * line_size + plane * line_size * dib.Height, StreamPosition.BEGIN);
                        stream.ReadFully(planes, plane * stride, line_size);
                    }
                    if (state.x11.byte_order != MostSignificantFirst) {
                        for (plane = 0; plane < depth; plane++) {
                            SwapBytes(state.x11.bits_per_pixel, planes, plane * stride, line_size);
                        }
                    }
                    if (state.x11.bitmap_bit_order != MostSignificantFirst) {
                        for (plane = 0; plane < depth; plane++) {
                            ReverseBits(planes, plane * stride, line_size);
                        }
                    }

                    ImGearArrayRef aref = dib.GetRaster(row);
                    byte [] raster      = (byte []) aref.Content;
                    int r               = aref.Offset;
                    int position        = 0;
                    int bit             = 7;
                    for (int j = 0; j < dib.Width; j++) {
                        int pixel = 0;
                        for (plane = 0; plane < depth; plane++) {
                            // Plane 0 lands at bit depth − 1 and the last plane at bit 0: with
                            // depth 3 and first bits 1, 0, 1 the pixel is 5. Each pixel takes one
                            // bit per plane byte, so the position advances after every 8 pixels.
                            pixel |= ShiftBits(planes[stride * plane + position] & (1 << bit), bit - (depth - 1 - plane));
                        }
                        raster[r++] = (byte) pixel;
                        if (bit > 0) {
                            bit--;
                        } else {
                            bit = 7;
                            position++;
                        }
                    } // FOR each pixel...
                } // FOR each row...
            } catch (EndOfStreamException) {
                ImGearWarning.Report(WarningUnexpectedEnd, EncodedStrings.StringDecoderC.DecodeString(1263514869));
            } finally {
                stream.Seek(0L, StreamPosition.BEGIN);
            }
        } // private void DecodePlanes8()

        /// <summary>
        /// Copies ZPixmap rows of one byte per pixel, at most width bytes, so trailing pad bytes
        /// are dropped: line_size 12 and width 10 copy 10. A short file is not caught here.
        /// </summary>
        private void DecodePacked8(FileHandle stream, ImGearRasterPage page, XwdCodec.XwdState state) {
            FormatCodecs.ColorDib dib   = (FormatCodecs.ColorDib) ((ImGearPage) page).DIB;
            int line_size     = (int) state.x11.bytes_per_line;
            byte [] line      = new byte[line_size];
            int copy_size     = Math.Min(line_size, dib.Width);

            for (int row = 0; row < dib.Height; row++) {
                ImGearArrayRef aref = dib.GetRaster(row);
                stream.ReadFully(line, 0, line_size);
                if (state.x11.pixmap_format != ZPixmap && state.x11.bitmap_bit_order != MostSignificantFirst) {
                    ReverseBits(line, 0, copy_size);
                }
                Array.Copy(line, 0, (byte []) aref.Content, aref.Offset, copy_size);
            } // FOR each row...
        } // private void DecodePacked8()

        /// <summary>
        /// Decodes pixels deeper than 8 bits into three bytes each. Lines stored least significant
        /// byte first are swapped so UnpackTrueColor can assemble pixels big-endian. Visual classes
        /// above 3, which include the 5 SetupHeader writes, go through the masks; lower classes
        /// copy raw bytes, at most width × 3.
        /// </summary>
        private void DecodeTrueColor(FileHandle stream, ImGearRasterPage page, XwdCodec.XwdState state) {
            FormatCodecs.ColorDib dib          = (FormatCodecs.ColorDib) ((ImGearPage) page).DIB;
            XwdCodec.PixelMasks masks = GetPixelMasks(state);
            int line_size            = (int) state.x11.bytes_per_line;
            byte [] line             = new byte[line_size];
            // Any bits_per_pixel other than 16 is read as four bytes per pixel; for width 10 at 32
            // bits and line_size 40, unpack_size is 40, giving 10 pixels and 30 output bytes.
            int pixel_bytes          = state.x11.bits_per_pixel == 16 ? 2 : 4;
            int unpack_size          = Math.Min(line_size, dib.Width * pixel_bytes);
            int copy_size            = Math.Min(line_size, dib.Width * 3);

            try {
                for (int row = 0; row < dib.Height; row++) {
                    ImGearArrayRef aref = dib.GetRaster(row);
                    stream.ReadFully(line, 0, line_size);
                    if (state.x11.byte_order != MostSignificantFirst) {
                        SwapBytes(state.x11.bits_per_pixel, line, 0, line_size);
                    }
                    if (state.x11.pixmap_format != ZPixmap && state.x11.bitmap_bit_order != MostSignificantFirst) {
                        ReverseBits(line, 0, line_size);
                    }
                    if (state.x11.visual_class > 3) {
                        UnpackTrueColor(masks, state.x11.bits_per_pixel, line, 0, unpack_size, (byte []) aref.Content, aref.Offset);
                    } else {
                        Array.Copy(line, 0, (byte []) aref.Content, aref.Offset, copy_size);
                    }
                } // FOR each row...
            } catch (EndOfStreamException) {
                ImGearWarning.Report(WarningUnexpectedEnd, EncodedStrings.StringDecoderB.DecodeString(1263514868));
            } finally {
                stream.Seek(0L, StreamPosition.BEGIN);
            }
        } // private void DecodeTrueColor()


        /// <summary>
        /// Each row comes from the writer as a run list, is expanded into bits and written as
        /// bytes_per_line bytes; with SetupHeader's 32-bit padding both sizes agree, e.g. 4 bytes
        /// for width 10.
        /// </summary>
        private void EncodeMonochrome(XwdCodec.XwdState state, ImGearRasterPage page, FileHandle stream, PageWriter writer) {
            int                   line_size, pad_size;
            byte                [] boutput;
            int                   i;

            // Convert data block by block.
            line_size             = (int)state.x11.bytes_per_line;
            pad_size              = GetPaddedLineSize(((ImGearPage)page).DIB.Width, 1);
            boutput               = new byte [pad_size];

            for (i = 0; i < ((ImGearPage)page).DIB.Height; i++) {
                ImGearArrayRef aref = writer.GetRaster(((ImGearPage) page).DIB, i, writer);
                ImageTransforms.RasterHelper.UnpackRuns((int []) aref.Content, boutput, 0, -1);
                stream.Write(boutput, 0, line_size);
            } // FOR each row...
        } // private void EncodeMonochrome ()
           
        /// <summary>
        /// Copies each 4-bit row into a 32-bit padded buffer and writes bytes_per_line bytes of it.
        /// </summary>
        private void EncodePacked4(XwdCodec.XwdState state, ImGearRasterPage page, FileHandle stream, PageWriter writer) {
            int                   line_size, pad_size;
            byte                [] boutput;
            int                   i;

            // Convert data block by block.
            line_size             = (int)state.x11.bytes_per_line;
            pad_size              = GetPaddedLineSize(((ImGearPage)page).DIB.Width, 4);
            boutput               = new byte [pad_size];

        
            for (i = 0; i < ((ImGearPage)page).DIB.Height; i++) {
                ImGearArrayRef aref = writer.GetRaster(((ImGearPage) page).DIB, i, writer);
                ImageTransforms.RasterHelper.CopyNibbles((byte []) aref.Content, aref.Offset, boutput, 0, ((ImGearPage)page).DIB.Width);
                stream.Write(boutput, 0, line_size);
            } // FOR each row...
        } // private void EncodePacked4 ()

        /// <summary>
        /// Writes bytes_per_line bytes of each 8-bit row as the writer supplies them, with no
        /// repacking.
        /// </summary>
        private void EncodePacked8(XwdCodec.XwdState state, ImGearRasterPage page, FileHandle stream, PageWriter writer) {
            for (int i = 0; i < ((ImGearPage)page).DIB.Height; i++) {
                ImGearArrayRef mr = writer.GetRaster(((ImGearPage) page).DIB, i, writer);
                stream.Write((byte []) mr.Content, mr.Offset, (int)state.x11.bytes_per_line); 
            } // FOR each row on one XWD page...
        } // private void EncodePacked8 ()

        /// <summary>
        /// Writes 4-bit pixels as bit planes in the plane-major layout DecodePlanes4 reads: all
        /// rows of plane 0, then all of plane 1, and so on, fetching each row again for every
        /// plane. Plane k takes bit 7 − k of the high nibble and bit 3 − k of the low nibble, so
        /// plane 0 is the most significant bit; the byte 0xA5 (pixels 10 and 5) gives bits 1 and 0
        /// for plane 0.
        /// </summary>
        private void EncodePlanes4(XwdCodec.XwdState state, ImGearRasterPage page, FileHandle stream, PageWriter writer) {
            int line_size, depth, k, i, j; 
            int pixel;

            // Convert data block by block.
            line_size             = (int)state.x11.bytes_per_line;
            byte [] boutput       = new byte [line_size];
            depth                 = (int)state.x11.pixmap_depth;
            for (k = 0; k < depth; k++) {
                for (i = 0; i < ((ImGearPage)page).DIB.Height; i++) {
                    // Pointer on data buffer.
                    int ioutput       = 0;
                    // Make raster.
                    ImGearArrayRef aref = writer.GetRaster(((ImGearPage) page).DIB, i, writer);
                    byte[] raster           = (byte []) aref.Content;
                    int r = aref.Offset;  
		            pixel             = 0;
		            int pos                = 7;
		            int pbyte;
                    for (j = 0; j < ((ImGearPage)page).DIB.Width; j += 2) {
                        pbyte         = raster[r + j / 2];
                        pixel        |= ((pbyte >> (7 - k)) & 0x01) << pos;
                        pixel        |= ((raster[r + j / 2] >> (3 - k)) & 0x01) << (pos - 1);
			            // Eight pixels fill one output byte, two per raster byte, most significant
			            // bit first.
			            if (pos == 1) {
                           boutput[ioutput ++] = (byte) pixel; pixel = 0; pos  = 7;
			            } else {
                            pos -= 2;            
			            }
                    } // FOR each pixel in a row...

		            // A width that is not a multiple of 8 leaves a partial byte, which is stored
		            // before the row is written.
		            if (pos != 7) {
		                boutput[ioutput] = (byte) pixel;
		            }            
                    stream.Write(boutput, 0, line_size);
                }  // FOR each row...
            }  // FOR each bit plane...
        } // private void EncodePlanes4
        
        /// <summary>
        /// Uses the same plane-major output for 8-bit pixels, one raster byte per pixel. Plane k
        /// takes bit 7 − k, so at depth 8 plane 0 is the top bit, matching DecodePlanes8, which
        /// places plane 0 at bit depth − 1. Pixel 0x81 sets a bit in planes 0 and 7 only.
        /// </summary>
        private void EncodePlanes8(XwdCodec.XwdState state, ImGearRasterPage page, FileHandle stream, PageWriter writer) {
            int                   line_size, depth;
            int                   i, k, j;
            int                   pixel;

            // Convert data block by block.
            line_size             = (int)state.x11.bytes_per_line;
            byte [] boutput       = new byte [line_size];
            depth                 = (int)state.x11.pixmap_depth;
            for (k = 0; k < depth; k++) {
                for (i = 0; i < ((ImGearPage)page).DIB.Height; i++) {
                    int ioutput       = 0;
                    // Make raster.
                    ImGearArrayRef aref = writer.GetRaster(((ImGearPage) page).DIB, i, writer);
                    byte[] raster           = (byte []) aref.Content;
                    int r = aref.Offset;    
			        pixel                 = 0;
			        int pos                = 7;
                    for (j = 0; j < ((ImGearPage)page).DIB.Width; j++) {
                        pixel    |= ((raster[r + j] >> (7 - k)) & 0x01) << pos;
			            if (pos == 0) {
                           boutput[ioutput ++] = (byte) pixel; pixel = 0; pos  = 7;
			            } else {
                            pos --;            
			            }
                    } // FOR each pixel in a row...
		            if (pos != 7) {
		                boutput[ioutput] = (byte) pixel;
		            }            
                    stream.Write(boutput, 0, line_size);

                } // FOR each row...

            } // FOR each bit plane...

        } // private void EncodePlanes8 ()

        /// <summary>
        /// Writes four bytes per pixel, a zero byte then the row's three channel bytes in stored
        /// order, giving the width × 4 bytes per line SetupHeader declares.
        /// </summary>
        private void EncodeTrueColor(XwdCodec.XwdState state, ImGearRasterPage page, FileHandle stream, PageWriter writer) {
            byte[] boutput = new byte [3];
            for (int i = 0; i < ((ImGearPage)page).DIB.Height; i++) {
                ImGearArrayRef aref = writer.GetRaster(((ImGearPage) page).DIB, i, writer);
                byte[] braster = (byte []) aref.Content;
       
                for (int j = 0; j < ((ImGearPage)page).DIB.Width; j++) {
                    boutput[0] = (byte) braster[aref.Offset + 3 *j ];
                    boutput[1] = (byte) braster[aref.Offset + 3 *j + 1];
                    boutput[2] = (byte) braster[aref.Offset + 3 *j + 2];
                    stream.WriteByte((byte)0);
                    stream.WriteByte(boutput[0]);
                    stream.WriteByte(boutput[1]);
                    stream.WriteByte(boutput[2]);
                } // FOR each pixel...
            } // FOR each row...
        } // private void EncodeTrueColor ()

        /// <summary>
        /// Row writer signature shared by the Encode methods; GetEncoder picks one per save.
        /// </summary>
        private delegate void RowEncoder(XwdCodec.XwdState state, ImGearRasterPage page, FileHandle stream, PageWriter writer);

        /// <summary>
        /// Row reader signature shared by the Decode methods; its parameter order differs from
        /// RowEncoder.
        /// </summary>
        private delegate void RowDecoder(FileHandle stream, ImGearRasterPage page, XwdCodec.XwdState state);

        /// <summary>
        /// Per-channel results of GetPixelMasks for one image.
        /// </summary>
        public struct PixelMasks {
            public XwdCodec.ChannelMask Red;
            public XwdCodec.ChannelMask Green;
            public XwdCodec.ChannelMask Blue;
        }

        /// <summary>
        /// mask is the channel's header mask, shift its lowest set bit and Lenght the left shift
        /// that scales the extracted value up to 8 bits, as ComputeChannelShift computes them.
        /// </summary>
        public struct ChannelMask {
            public int mask;
            public int shift;
            public int Lenght;
        }

        /// <summary>
        /// One on-disk colour map record of 12 bytes: index, 16-bit red, green and blue, flags and
        /// padding.
        /// </summary>
        public struct ColorMapEntry {
            public uint entry_number;
            public ushort red;
            public ushort green;
            public ushort blue;
            public byte flags;
            public byte padding;
        }

        /// <summary>
        /// The 23 header words that follow header_size and file_version, in file order; with those
        /// two they make the 100-byte fixed header.
        /// </summary>
        public struct X11Info {
            public uint pixmap_format;
            public uint pixmap_depth;
            public uint pixmap_width;
            public uint pixmap_height;
            public uint x_offset;
            public uint byte_order;
            public uint bitmap_unit;
            public uint bitmap_bit_order;
            public uint bitmap_pad;
            public uint bits_per_pixel;
            public uint bytes_per_line;
            public uint visual_class;
            public uint red_mask;
            public uint green_mask;
            public uint blue_mask;
            public uint bits_per_rgb;
            public uint number_of_colors;
            public uint color_map_entries;
            public uint window_width;
            public uint window_height;
            public uint window_x;
            public uint window_y;
            public uint window_border_width;
        }
    };
}
