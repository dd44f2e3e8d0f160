/*
 * Reads and writes Sun raster images. These have eight big-endian 32-bit header fields, an
 * optional color map, then rows padded to an even byte count and optionally run-length encoded.
 * Reading goes through CreateReader, which parses the header into a RasterState and can attach
 * metadata. ReadPage then allocates an empty page and stores a depth-specific row decoder in that
 * state, and FillPage runs that decoder. Writing goes through WritePage, where
 * RasterState.WriteHeader derives depth, length, type and color map from the PageWriter and emits
 * them. WriteSaveInfo then dispatches on that depth to the 1-, 8- or 24-bit row writer.
 */
using System;
using System.Collections;

using EncodedStrings;
using ImageGear.Core;
using ImageGear.Formats;
using ImageDataDescriptors;
using ToolkitModules;
using CodecModel;
using PageWriting;
using CodecColorSpaces;

namespace Codecs.Ioca
{
    /// <summary>
    /// class SunRasterFormat -  Sun Raster File Format
    /// </summary>
    internal sealed class SunRasterFormat : App.Imaging.Resampling.RasterCodec
    {
        #region RAS_* constants
        /// <summary>
        /// IsSignatureValid compares this against the first big-endian 32-bit word and WriteHeader
        /// writes it back; ReadHeader stores the word it reads without checking it.
        /// </summary>
        public const int    RAS_MAGIC                   = 0x59a66a95;

        /// <summary>
        /// Old Raster
        /// </summary>
        public const int    RAS_OLD                     = 0;

        /// <summary>
        /// Standard Raster
        /// </summary>
        public const int    RAS_STANDARD                = 1;

        /// <summary>
        /// Byte Encoded
        /// </summary>
        public const int    RAS_BYTE_ENCODED            = 2;

        /// <summary>
        ///  Retired image format
        /// </summary>
        public const int    RAS_FORMAT_RGB              = 3;

        /// <summary>
        /// Retired image format
        /// </summary>
        public const int    RAS_FORMAT_TIFF             = 4;

        /// <summary>
        /// Retired image format
        /// </summary>
        public const int    RAS_FORMAT_IFF              = 5;

        /// <summary>
        /// Any format undefined
        /// </summary>
        public const int    RAS_EXPERIMENTAL            = 0xffff;
        #endregion

        /// <summary>
        /// Color map types
        /// </summary>
        public const int    RAS_CM_RAW                  = 2;
        /// <summary>
        /// ReadHeader and WriteHeader read and write RAS_CM_RGB maps as three planes: all reds,
        /// then all greens, then all blues. ReadHeader reads RAS_CM_RAW maps as interleaved red,
        /// green, blue triples instead.
        /// </summary>
        public const int    RAS_CM_RGB                  = 1;
        /// <summary>
        /// With RAS_CM_NONE, ReadHeader builds a default palette for 1- and 8-bit images, and
        /// WriteHeader picks it for depths of 24 and above.
        /// </summary>
        public const int    RAS_CM_NONE                 = 0;

        /// <summary>
        /// SunRasterFormat constructor
        /// </summary>
        public SunRasterFormat()
        {
            // Sets the format ID, names and default extension; Init_Compressions has an empty
            // body.
            Init_General();
            Init_Compressions();
        }

        /// <summary>
        /// Initialize general format info.
        /// </summary>
        private void Init_General()
        {
            m_ID = ImGearFormats.IMG_FORMAT_RAS;
            m_Name = "RAS";
            m_FullName = "Sun Raster File Format";
            m_DefaultExtension = "ras";
        }

        void Init_Compressions()
        {}

        /// <summary>
        ///  Calculate number of raster bytes per row
        /// </summary>
        private static int Raster_Byte_Size(int width_in_pixels, int pixel_depth)
        {
            // Rounds the bit count up to a multiple of 32 and converts it to bytes. Width 10 at
            // depth 1 gives (10 + 31) & ~31 = 32 bits, so 4 bytes; width 33 gives 64 bits, so 8
            // bytes.
            return ((width_in_pixels * pixel_depth + 31) & ~31) >> 3;
        }

        public override int GetPageCount(FileHandle stream, LoadOptions options)
        {
            // Every stream is reported as one page, and nothing is read from it.
            return 1;
        }

        public override PageWriter CreateWriter(ImGearRasterPage page, LoadOptions options, ImGearCompressions comp, ImGearSaveOptions saveOptions, bool validate)
        {
            // The writer may target 1-bit indexed, 8-bit indexed, or RGB with 8 bits per channel,
            // matching the depths 1, 8 and 24 that WriteSaveInfo can write.
            ArrayList supported = new ArrayList();
            supported.Add(new ColorSpaceEntry(ImGearColorSpaceIDs.I, 1, 0, null));
            supported.Add(new ColorSpaceEntry(ImGearColorSpaceIDs.I, 8, 0, null));
            supported.Add(new ColorSpaceEntry(ImGearColorSpaceIDs.RGB, 8, 0, null));

            // Build chooses the writer from this list, and a null result is passed back to the
            // caller unchanged.
            PageWriter writer = ColorSpaceBuilder.Build(page, supported, saveOptions, validate);

            // WriteHeader emits a color map for every depth below 24 and reads it from
            // ColorSpaceAttribs.Palette, so an indexed writer without a palette is rejected here
            // when validation is requested.
            if (validate && writer != null
                && writer.ColorSpace.Value == ImGearColorSpaceIDs.I
                && writer.ColorSpaceAttribs.Palette == null)
            {
                ImGearException.ThrowError(ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE, StringTableFirst.GetString(1263514858));
            }

            return writer;
        }

        public override ImGearRasterPage ReadPage(CodecPage codecPage)
        {
            ImGearRasterPage page = null;
            // The cast holds because CreateReader returns a RasterState, whose width, height,
            // depth and res ReadHeader has already filled.
            RasterState pRasInfo = (RasterState)codecPage;

            int[] samples = null;
            ImGearColorSpace color_space = new ImGearColorSpace(ImGearColorSpaceIDs.NONE);

            uint depth = pRasInfo.depth;

            // The chosen decoder is stored in the state so FillPage can run it later. Depths 1, 4
            // and 8 give a single indexed channel of that depth; 24 and 32 give three 8-bit RGB
            // channels.
            switch (depth)
            {
                    case 1:
                        pRasInfo.decoder = new RowDecoder(_1bit_decoder);
                        samples = new int[1];
                        samples[0] = (int)depth;
                        color_space = new ImGearColorSpace(ImGearColorSpaceIDs.I);
                        break;
                    case 4:
                        pRasInfo.decoder = new RowDecoder(_4bit_decoder);
                        samples = new int[1];
                        samples[0] = (int)depth;
                        color_space = new ImGearColorSpace(ImGearColorSpaceIDs.I);
                        break;
                    case 8:
                        pRasInfo.decoder = new RowDecoder(_8bit_decoder);
                        samples = new int[1];
                        samples[0] = (int)depth;
                        color_space = new ImGearColorSpace(ImGearColorSpaceIDs.I);
                        break;
                    case 24:
                        pRasInfo.decoder = new RowDecoder(_24bit_decoder);
                        samples = new int[3];
                        App.Imaging.ArrayHelper.Fill(samples, 8);
                        color_space = new ImGearColorSpace(ImGearColorSpaceIDs.RGB);
                        break;
                    case 32:    // Note: never has an alpha channel.
                        // The 32-bit decoder reads four bytes per pixel and drops one, so the page
                        // gets the same three-channel layout as depth 24.
                        pRasInfo.decoder = new RowDecoder(_32bit_decoder);
                        samples = new int[3];
                        App.Imaging.ArrayHelper.Fill(samples, 8);
                        color_space = new ImGearColorSpace(ImGearColorSpaceIDs.RGB);
                        break;
                    default:    
                        // Same check and error as in ReadHeader.
                        ImGearException.ThrowError(ImGearErrorCodes.INVALID_BITCOUNT_FOR_FORMAT, ImGearImagingMessages.ImGear_Decoding_Message_3, (int)ImGearFormats.IMG_FORMAT_RAS, (int)pRasInfo.depth);
                        break;
            }

            // The page is created without pixel data, which FillPage supplies later, and takes the
            // header's resolution and the metadata tree set in CreateReader, if any.
            page = new ImGearRasterPage((int)pRasInfo.width, (int)pRasInfo.height, color_space, samples, false);
            page.DIB.ImageResolution = pRasInfo.res;
            page.Metadata.Child = pRasInfo.GetMetadata();

            return (page);
        }

        public override bool IsSignatureValid(FileHandle stream)
        {
            // Needs four reachable bytes; the magic is read in big-endian order, and Order is left
            // big-endian afterwards.
            if (stream.CanReachPosition(4) == true)
            {
                stream.Order = ByteOrder.BIG_ENDIAN;

                int nMagicNumber = stream.ReadInt32();

                if (nMagicNumber == RAS_MAGIC) 
                    return true;
            }
            return false;
        }

        public override CodecPage CreateReader(FileHandle stream, int page_number, bool get_metadata, LoadOptions options)
        {
            RasterState pRasInfo = new RasterState();

            // ReadHeader parses the header and color map; page_number and options are not
            // consulted.
            pRasInfo.ReadHeader(stream);

            if (get_metadata == true)
            {
                // The leaves mirror the eight header fields in file order, tagged 0 to 7, each
                // typed as a big-endian long.
                pRasInfo.SetMetadata(new ImGearMetadataTree(ImGearMetadataFormats.IMG_META_RAS, (int)ImGearMetadataFormats.IMG_META_RAS));
                pRasInfo.GetMetadata().Children.Add(new ImGearMetadataLeaf(ImGearMetadataFormats.IMG_META_RAS, 0, pRasInfo.magic, ImGearNativeDataTypes.DT_BE_LONG, true));
                pRasInfo.GetMetadata().Children.Add(new ImGearMetadataLeaf(ImGearMetadataFormats.IMG_META_RAS, 1, pRasInfo.width, ImGearNativeDataTypes.DT_BE_LONG, true));
                pRasInfo.GetMetadata().Children.Add(new ImGearMetadataLeaf(ImGearMetadataFormats.IMG_META_RAS, 2, pRasInfo.height, ImGearNativeDataTypes.DT_BE_LONG, true));
                pRasInfo.GetMetadata().Children.Add(new ImGearMetadataLeaf(ImGearMetadataFormats.IMG_META_RAS, 3, pRasInfo.depth, ImGearNativeDataTypes.DT_BE_LONG, true));
                pRasInfo.GetMetadata().Children.Add(new ImGearMetadataLeaf(ImGearMetadataFormats.IMG_META_RAS, 4, pRasInfo.length, ImGearNativeDataTypes.DT_BE_LONG, true));
                pRasInfo.GetMetadata().Children.Add(new ImGearMetadataLeaf(ImGearMetadataFormats.IMG_META_RAS, 5, pRasInfo.type, ImGearNativeDataTypes.DT_BE_LONG, true));
                pRasInfo.GetMetadata().Children.Add(new ImGearMetadataLeaf(ImGearMetadataFormats.IMG_META_RAS, 6, pRasInfo.color_map_type, ImGearNativeDataTypes.DT_BE_LONG, true));
                pRasInfo.GetMetadata().Children.Add(new ImGearMetadataLeaf(ImGearMetadataFormats.IMG_META_RAS, 7, pRasInfo.color_map_length, ImGearNativeDataTypes.DT_BE_LONG, true));
            }

            return(pRasInfo);
        }

        public override LoadOptions CreateDefaultOptions()
        {
            return null; // do nothing returns null.
        }

        #region 1-bit to 8-bit RAS writers

        private void write_1bit_raster(ImGearRasterPage page, FileHandle stream, PageWriter writer, ImGearCompressions comp)
        {
            // Rows are whole bytes padded to an even count: width 10 gives 2 bytes, and width 20
            // gives 3 + 1 = 4.
            int byte_width = ((page.DIB.Width + 7) / 8) + (((page.DIB.Width + 7) / 8) & 1);
            // The scratch buffer is 32-bit aligned (width 20 gives 4 bytes, width 40 gives 8
            // against a byte_width of 6), so it always holds byte_width bytes, and only those are
            // written.
            int buffer_length = Raster_Byte_Size(page.DIB.Width, 1);
            byte[] buffer = new byte[buffer_length];
            RleEncoder encoder = new RleEncoder();

            for (int i = 0; i < page.DIB.Height; i++)
            {
                ImGearArrayRef raster = writer.GetRaster.Invoke(page.DIB, i, writer);
                // GetRaster yields the row as an int[], which UnpackRuns turns into packed bytes
                // in buffer.
                ImageTransforms.RasterHelper.UnpackRuns((int[])raster.Content, buffer, 0, -1);

                byte[] pBuffer = buffer;
                // With RLE every row goes through the same encoder; otherwise the bytes are
                // written as they are.
                if (comp == ImGearCompressions.RLE)
                {
                    encoder.Encode(stream, pBuffer, 0, byte_width);    
                }
                else
                {
                    stream.Write(pBuffer, 0, byte_width);
                }
                
            }
            // A zero-length Encode call on the same encoder follows the last row in both modes.
            encoder.Encode(stream, buffer, 0, 0);
        }

        private void write_8bit_raster(ImGearRasterPage page, FileHandle stream, PageWriter writer, ImGearCompressions comp)
        {
            RleEncoder encoder = new RleEncoder();
            // Rows are padded to an even length: width 5 gives a 6-byte buffer, and only 5 bytes
            // are copied per row, so the pad byte keeps its initial zero.
            byte[] buffer = new byte[page.DIB.Width + (page.DIB.Width & 1)];

            for (int i = 0; i < page.DIB.Height; i++)
            {
                ImGearArrayRef raster = writer.GetRaster.Invoke(page.DIB, i, writer);
                // raster.Offset locates the row inside the Content array that GetRaster returns.
                Array.Copy((byte[])raster.Content, raster.Offset, buffer, 0, page.DIB.Width);

                if (comp == ImGearCompressions.RLE)
                {
                    encoder.Encode(stream, buffer, 0, buffer.Length);
                }
                else
                {
                    stream.Write(buffer, 0, buffer.Length);
                }
            }
            encoder.Encode(stream, buffer, 0, 0);
        }

        #endregion

        #region 24-bit RAS writer

        /// <summary>
        /// A function to write 24bit RGB dibs to file.
        /// </summary>
        private void write_24bit_raster(ImGearRasterPage page, FileHandle stream, PageWriter writer, ImGearCompressions comp)
        {
            // Three bytes per pixel, plus one pad byte when the total is odd: width 5 gives 15 + 1
            // = 16.
            int buffer_size = ((page.DIB.Width * 3) + ((page.DIB.Width * 3) & 1));
            byte[] buffer = new byte[buffer_size];
            RleEncoder encoder = new RleEncoder();

            byte[] raw_piece_buffer = null;
            for (int i = 0; i < page.DIB.Height; i++)
            {
                ImGearArrayRef raster = writer.GetRaster.Invoke(page.DIB, i, writer);

                raw_piece_buffer = (byte[])raster.Content;

                // the file stores the colors in BGR order
                for (int column = 0; column < page.DIB.Width; column++)
                {
                    // Bytes 0 and 2 of each pixel trade places while byte 1 stays, so the file
                    // gets the reverse of the raster's channel order.
                    buffer[(column * 3) + 0] = raw_piece_buffer[raster.Offset + ((column * 3) + 2)];
                    buffer[(column * 3) + 1] = raw_piece_buffer[raster.Offset + ((column * 3) + 1)];
                    buffer[(column * 3) + 2] = raw_piece_buffer[raster.Offset + ((column * 3) + 0)];
                }

                if (comp == ImGearCompressions.RLE)
                {
                   encoder.Encode(stream, buffer, 0, buffer_size);
                }
                else
                {
                   stream.Write(buffer, 0, buffer_size);
                }
            }
            encoder.Encode(stream, buffer, 0, 0);
        }

        #endregion

        public override void WritePage(ImGearRasterPage page, FileHandle stream, int page_number, ImGearCompressions comp, ImGearSavingModes method, ImGearSaveOptions options, LoadOptions opt)
        {
            // BeginSave supplies the writer, and the using block disposes it after the header and
            // all rows are written.
            using (PageWriter writer = base.BeginSave(page, opt, comp, options))
            {
                if (writer == null)
                {
                    ImGearException.ThrowError(ImGearErrorCodes.CANT_SAVE_FORMAT, ImGearImagingMessages.ImGear_Encoding_Message_10, 10, (int)comp);
                }

                // WriteUInt32 emits the header fields in this order, matching the big-endian order
                // ReadHeader expects.
                stream.Order = ByteOrder.BIG_ENDIAN;

                // Create the header information.
                RasterState rasInfo = new RasterState();

                // Setup and write header information.
                rasInfo.WriteHeader(page, stream, writer, comp);

                // Runs after WriteHeader, whose computed depth decides which row writer is used.
                this.WriteSaveInfo(page, stream, rasInfo, writer, comp);
            }
        }

        private void WriteSaveInfo(ImGearRasterPage page, FileHandle stream, RasterState pRasInfo, PageWriter writer, ImGearCompressions comp)
        {
            // Only depths 1, 8 and 24 are written. WriteHeader takes the first channel's depth
            // unless there are three channels, so any other channel depth ends in the error below.
            switch (pRasInfo.depth)
            {
                case 1:
                    write_1bit_raster(page, stream, writer, comp);
                    break;

                case 8:
                    write_8bit_raster(page, stream, writer, comp);
                    break;

                case 24:
                    write_24bit_raster(page, stream, writer, comp);
                    break;

                default:
                    {
                        ImGearException.ThrowError(ImGearErrorCodes.INVALID_BITCOUNT_FOR_FORMAT, ImGearImagingMessages.ImGear_Encoding_Message_9, (int)ImGearFormats.IMG_FORMAT_RAS, (int)pRasInfo.depth);
                        break;
                    }
            }
        }

        public override void FillPage(ImGearRasterPage page, FileHandle stream, CodecPage codecPage)
        {
            RasterState pRasInfo = (RasterState)codecPage;
            // ReadPage must have run first to set decoder; the delegate reads every row of the
            // page and stores it.
            pRasInfo.decoder.Invoke(stream, page, pRasInfo);
        }

        #region delegate and decoding methods

        /// <summary>
        /// Each decoder reads height rows from the stream, decoding RLE when type is
        /// RAS_BYTE_ENCODED, and stores them in page.DIB.
        /// </summary>
        private delegate void RowDecoder(FileHandle stream, ImGearRasterPage page, RasterState pRasInfo);

        private void _1bit_decoder(FileHandle stream, ImGearRasterPage page, RasterState pRasInfo)
        {
            ImageScaling.BinaryDib dib = (ImageScaling.BinaryDib)page.DIB;
            // Packed bits per row, rounded up to whole bytes and then to an even count: width 9
            // gives 2 bytes, and width 17 gives 3 + 1 = 4.
            int read_length = (int)((pRasInfo.width + 7) / 8 + ((pRasInfo.width + 7) / 8 % 2));
            // One int raster serves as scratch for every row, so CopyRaster is applied to it
            // before it is stored in Rasters[c].
            int[] raster_pixel_values = ImageTransforms.RasterHelper.AllocateRaster(dib.Width);
            byte[] raw_stream_buffer = new byte[read_length];
            RleDecoder decoder = new RleDecoder();

            for (int c = 0; c < dib.Height; c++)
            {
                // For RLE data, the same RleDecoder instance decodes all rows of the page.
                if (pRasInfo.type == RAS_BYTE_ENCODED)
                {
                   decoder.Decode(stream, raw_stream_buffer, 0, read_length);
                }
                else
                {
                   // Uncompressed rows come back from ReadBytes as a new array, which replaces the
                   // scratch buffer.
                   raw_stream_buffer = stream.ReadBytes(read_length);
                }

                // EncodeRuns converts the row's packed bytes into the int[] raster stored below.
                ImageTransforms.RasterHelper.EncodeRuns(raw_stream_buffer, 0, raster_pixel_values, dib.Width);
                dib.Rasters[c] = ImageTransforms.RasterHelper.CopyRaster(raster_pixel_values);
            }
        }

        private void _4bit_decoder(FileHandle stream, ImGearRasterPage page, RasterState pRasInfo)
        {
            FormatCodecs.ColorDib dib = (FormatCodecs.ColorDib)page.DIB;
            // Two pixels per byte, rounded up and then padded to even: width 5 gives 3 + 1 = 4
            // bytes read.
            int read_length = (int)((pRasInfo.width + 1) / 2 + ((pRasInfo.width + 1) / 2 % 2));
            byte[] raw_stream_buffer = new byte[read_length];
            RleDecoder decoder = new RleDecoder();

            for (int c = 0; c < dib.Height; c++)
            {
                if (pRasInfo.type == RAS_BYTE_ENCODED)
                {
                    decoder.Decode(stream, raw_stream_buffer, 0, read_length);
                }
                else
                {
                    stream.ReadFully(raw_stream_buffer, 0, read_length);
                }

                ImGearArrayRef raster = dib.GetRaster(c);
                // Only (width + 1) / 2 bytes are copied, so the pad byte is dropped, and the 4-bit
                // samples stay packed as in the file.
                Array.Copy(raw_stream_buffer, 0, (byte[])raster.Content, raster.Offset, (dib.Width + 1) / 2);
            }
        }

        private void _8bit_decoder(FileHandle stream, ImGearRasterPage page, RasterState pRasInfo)
        {
            FormatCodecs.ColorDib dib = (FormatCodecs.ColorDib)page.DIB;
            // One byte per pixel, padded to even: width 5 reads 6 bytes and copies 5.
            int read_length = (int)(pRasInfo.width + pRasInfo.width % 2);
            RleDecoder decoder = new RleDecoder();
            byte[] row = new byte[read_length];

            for (int c = 0; c < dib.Height; c++)
            {
                ImGearArrayRef raster = dib.GetRaster(c);

                if (pRasInfo.type == RAS_BYTE_ENCODED)
                {
                   decoder.Decode(stream, row, 0, read_length);
                }
                else
                {
                   stream.ReadFully(row, 0, read_length);
                }
                Array.Copy(row, 0, (byte[])raster.Content, raster.Offset, dib.Width);
            }
        }

        private void _24bit_decoder(FileHandle stream, ImGearRasterPage page, RasterState pRasInfo)
        {
            FormatCodecs.ColorDib dib = (FormatCodecs.ColorDib)page.DIB;
            // Width 5 gives 15 + 1 = 16 bytes read, of which 15 are copied into the page.
            int read_length = (int)pRasInfo.width * 3 + (int)(pRasInfo.width * 3 % 2);
            RleDecoder decoder = new RleDecoder();
            byte[] raw_stream_buffer = null;
            byte[] row = new byte[read_length];

            // Rasters for RGB images are always stored in BGR order.
            for (int c = 0; c < dib.Height; c++)
            {
                ImGearArrayRef raster = dib.GetRaster(c);

                if (pRasInfo.type == RAS_BYTE_ENCODED)
                {
                   decoder.Decode(stream, row, 0, read_length);
                }
                else
                {
                   stream.ReadFully(row, 0, read_length);
                }
                Array.Copy(row, 0, (byte[])raster.Content, raster.Offset, dib.Width * 3);

                raw_stream_buffer = (byte[])raster.Content;

                byte tmp;
                // The swap works in place on the page's own Content at the same Offset as the copy
                // above, so only bytes 0 and 2 of each pixel trade places.
                for (long nCol = 0; nCol < pRasInfo.width; nCol++)
                {
                    // swap the bytes to get the colors in the right order.
                    tmp = raw_stream_buffer[raster.Offset + (3 * nCol) + 0];
                    raw_stream_buffer[raster.Offset + (3 * nCol) + 0] = raw_stream_buffer[raster.Offset + (3 * nCol) + 2];
                    raw_stream_buffer[raster.Offset + (3 * nCol) + 2] = tmp;    // its a 3-byte pattern.
                }
            }
        }

        private void _32bit_decoder(FileHandle stream, ImGearRasterPage page, RasterState pRasInfo)
        {
            FormatCodecs.ColorDib dib = (FormatCodecs.ColorDib)page.DIB;
            // Four bytes per pixel always make an even count, so no pad byte is read.
            int read_length = (int)pRasInfo.width * 4;
            RleDecoder decoder = new RleDecoder();
            byte[] raw_stream_buffer = new byte[read_length];
            byte[] temp = new byte[read_length];

            for (int c = 0; c < dib.Height; c++)
            {
                ImGearArrayRef raster = dib.GetRaster(c);
                if (pRasInfo.type == RAS_BYTE_ENCODED)
                {
                   decoder.Decode(stream, raw_stream_buffer, 0, read_length);
                }
                else
                {
                    stream.ReadFully(raw_stream_buffer, 0, read_length);
                }

                temp = (byte[])raster.Content;
                for (int nColumn = 0; nColumn < read_length; nColumn += 4)
                {
                    //// the four colors are stored with changing order
                    //// output rasters contain only 3 colors and have a concrete order
                    int target = raster.Offset + nColumn / 4 * 3;
                    // Pixel n reads file bytes 4n to 4n+3 and writes bytes 3n to 3n+2 after
                    // Offset. File bytes 3, 2 and 1 become output bytes 0, 1 and 2, and file byte
                    // 0 is dropped.
                    temp[target + 0] = raw_stream_buffer[nColumn + 3];
                    temp[target + 1] = raw_stream_buffer[nColumn + 2];
                    temp[target + 2] = raw_stream_buffer[nColumn + 1];
                }
            }
        }
        #endregion

        #region class RasterState
        /// <summary>
        /// Holds the eight header fields, the resolution and the chosen row decoder. One instance
        /// carries state from CreateReader through ReadPage to FillPage, and WritePage builds a
        /// fresh one for each save.
        /// </summary>
        private class RasterState : CodecPage
        {
            public uint magic;
            public uint width;
            public uint height;
            public uint depth;
            public uint length;
            public uint type;
            public uint color_map_type;
            public uint color_map_length;

            /// <summary>
            /// Starts as a unitless 0/1 resolution; ReadHeader never changes it, so every loaded
            /// page receives this value.
            /// </summary>
            public ImGearResolution res;
            public RowDecoder decoder;

            public RasterState()
            {
                res = new ImGearResolution();
                // No absolute resolution units
                res.Units = ImGearResolutionUnits.NO_ABS;
                res.XNumerator = res.YNumerator = 0;
                res.XDenominator = res.YDenominator = 1;
            }

            public void WriteHeader(ImGearRasterPage page, FileHandle stream, PageWriter writer, ImGearCompressions comp)
            {
                magic = RAS_MAGIC;
                width = (uint)page.DIB.Width;
                height = (uint)page.DIB.Height;

                // Three channels always mean 24 bits; otherwise the first channel's depth is used,
                // which is 1 or 8 for the indexed entries CreateWriter offers.
                if (writer.ChannelDepths.Length == 3)
                    depth = 24;
                else
                    depth = (uint)writer.ChannelDepths[0];

                // Image byte count with rows rounded to 32 bits, formed in ulong so the product
                // can exceed 32 bits before the shift. Width 10, depth 8, height 4 gives (80 + 31)
                // & ~31 = 96, then 4 × 96 = 384, and 384 >> 3 = 48.
                length = (uint)(((ulong)height * ((width * depth + 31) & ~31u)) >> 3);

                if (comp == ImGearCompressions.RLE)
                    type = RAS_BYTE_ENCODED;
                else
                    type = RAS_STANDARD;

                if (depth < 24)
                {
                    color_map_type = RAS_CM_RGB;
                    // Three bytes per entry for 2^depth entries: depth 1 gives 6, and depth 8
                    // gives 768.
                    color_map_length = 3u * (1u << (int)depth);
                }
                else
                {
                    color_map_type = RAS_CM_NONE;
                    color_map_length = 0;
                }

                // Eight words, written in the order ReadHeader reads them back.
                stream.WriteUInt32(magic);
                stream.WriteUInt32(width);
                stream.WriteUInt32(height);
                stream.WriteUInt32(depth);
                stream.WriteUInt32(length);
                stream.WriteUInt32(type);
                stream.WriteUInt32(color_map_type);
                stream.WriteUInt32(color_map_length);

                if (color_map_type == RAS_CM_RGB)
                {
                    ImGearRGBQuad[] pRGBQuad = writer.ColorSpaceAttribs.Palette;
                    // The palette needs at least 2^depth entries, since each of the three planes
                    // loops over that count.
                    int max = 1 << (int)depth;

                    for (int i = 0; i < max; i++)
                    {
                        stream.WriteByte(pRGBQuad[i].Red);
                    }

                    for (int i = 0; i < max; i++)
                    {
                        stream.WriteByte(pRGBQuad[i].Green);
                    }

                    for (int i = 0; i < max; i++)
                    {
                        stream.WriteByte(pRGBQuad[i].Blue);
                    }
                }
            }

            public void ReadHeader(FileHandle stream)
            {
                int i;

                // Sets big-endian order itself, so the caller's stream setting does not matter.
                stream.Order = ByteOrder.BIG_ENDIAN;

                magic = (uint)stream.ReadInt32();

                width = (uint)stream.ReadInt32();
                height = (uint)stream.ReadInt32();
                depth = (uint)stream.ReadInt32();
                length = (uint)stream.ReadInt32();
                type = (uint)stream.ReadInt32();

                color_map_type = (uint)stream.ReadInt32();
                color_map_length = (uint)stream.ReadInt32();

                // Types 4, 5 and 0xffff are refused, while any other type value, including 3, is
                // accepted; only RAS_BYTE_ENCODED switches the decoders to RLE.
                if (type == RAS_FORMAT_TIFF || type == RAS_FORMAT_IFF || type == RAS_EXPERIMENTAL)
                {
                    ImGearException.ThrowError(ImGearErrorCodes.INVALID_HEADER_FOR_FORMAT, StringTableFirst.GetString(1263514857), (int)ImGearFormats.IMG_FORMAT_RAS, (int)type);
                }

                // Only the depths that the ReadPage switch can decode pass this check.
                if (depth != 1 && depth != 4 && depth != 8 && depth != 24 && depth != 32)
                {
                    ImGearException.ThrowError(ImGearErrorCodes.INVALID_BITCOUNT_FOR_FORMAT, ImGearImagingMessages.ImGear_Decoding_Message_3, (int)ImGearFormats.IMG_FORMAT_RAS, (int)depth);
                    return;
                }

                // An unrecognized color map type returns with no palette set and without reading
                // any map bytes.
                switch (color_map_type)
                {
                    default:
                        return;

                    case RAS_CM_NONE:
                        this.SetPalette(new ImGearRGBQuad[1 << (int)depth]);

                        // With no map, a 1-bit image gets white at index 0 and black at index 1.
                        if (depth == 1)
                        {
                            this.GetPalette()[0].Red = this.GetPalette()[0].Green = this.GetPalette()[0].Blue = 255;
                            this.GetPalette()[1].Red = this.GetPalette()[1].Green = this.GetPalette()[1].Blue = 0;

                            return;
                        }

                        // Depth 8 gets a gray ramp where entry i is (i, i, i); other depths get no
                        // entries filled in.
                        if (depth != 8)
                            return;

                        for (i = 0; i < 256; i++)
                        {
                            this.GetPalette()[i].Red = this.GetPalette()[i].Green = this.GetPalette()[i].Blue = (byte)i;
                        }

                        return; 

                    case RAS_CM_RGB:
                        // The entry count is color_map_length / 3, capped at 2^depth: depth 8 with
                        // length 768 fills 256 reds, then 256 greens, then 256 blues.
                        int colors = (int)color_map_length / 3;
                        this.SetPalette(new ImGearRGBQuad[1 << (int)depth]);

                        for (i = 0; i < this.GetPalette().Length && i < colors; i++)
                        {
                            this.GetPalette()[i].Red = stream.ReadByte();
                        }

                        for (i = 0; i < this.GetPalette().Length && i < colors; i++)
                        {
                            this.GetPalette()[i].Green = stream.ReadByte();
                        }

                        for (i = 0; i < this.GetPalette().Length && i < colors; i++)
                        {
                            this.GetPalette()[i].Blue = stream.ReadByte();
                        }

                        return;

                    case RAS_CM_RAW:

                        // Same count and cap as above, but each entry is read as an interleaved
                        // red, green, blue triple.
                        colors = (int)color_map_length / 3;
                        this.SetPalette(new ImGearRGBQuad[1 << (int)depth]);

                        for (i = 0; i < this.GetPalette().Length && i < colors; i++)
                        {
                            this.GetPalette()[i].Red = stream.ReadByte();
                            this.GetPalette()[i].Green = stream.ReadByte();
                            this.GetPalette()[i].Blue = stream.ReadByte();
                        }

                        return;
                }
            }

            public override ImGearCompressions GetCompression()
            {
                // Reports the header type as a compression: RAS_BYTE_ENCODED maps to RLE, and
                // every other type maps to none.
                if (type == RAS_BYTE_ENCODED)
                    return (ImGearCompressions.RLE);
                else
                    return (ImGearCompressions.NONE);
            }
        }
        #endregion
    }
}
