namespace App.Psd
{
    using System.Collections;
    using ImageGear.Core;
    using ImageGear.Formats;
    using FormatCapabilities;
    using ImageDataDescriptors;
    using ToolkitModules;
    using CodecModel;
    using PageWriting;
    using CodecColorSpaces;

    /// <summary>
    /// Reads and writes PCX images: a 128-byte little-endian header, then each scan line run-length
    /// coded plane after plane. Indexed images of 1, 4 (packed or as four 1-bit planes) and 8 bits
    /// per pixel and 24-bit RGB (three 8-bit planes) are read; 1-, 4- and 8-bit indexed and RGB
    /// pages are written. Up to 16 colours stand in the header; 256 colours follow the image data
    /// after a 0x0C byte. The DCX codec hands each of its pages to this one.
    /// </summary>
    internal sealed class PcxFormat : App.Imaging.Resampling.RasterCodec
    {
        private const byte Manufacturer = 0x0A;
        private const byte PaletteMark = 0x0C;
        private const int HeaderSize = 128;

        /// <summary>
        /// The header of one PCX image, read at the stream's position.
        /// </summary>
        private class PcxHeader : CodecPage
        {
            public byte Version;
            public byte Encoding;
            public byte BitsPerPixel;
            public byte Planes;
            public int XMin;
            public int YMin;
            public int XMax;
            public int YMax;
            public int HorizontalDpi;
            public int VerticalDpi;
            public byte[] ColorMap = new byte[48];
            public int BytesPerLine;
            public int PaletteInfo;

            public int Width
            {
                get { return XMax - XMin + 1; }
            }

            public int Height
            {
                get { return YMax - YMin + 1; }
            }

            /// <summary>
            /// The bits of one pixel over all planes.
            /// </summary>
            public int PixelDepth
            {
                get { return BitsPerPixel * Planes; }
            }

            public void ReadFrom(FileHandle stream)
            {
                stream.Order = ByteOrder.LITTLE_ENDIAN;
                stream.ReadByte();
                Version = stream.ReadByte();
                Encoding = stream.ReadByte();
                BitsPerPixel = stream.ReadByte();
                XMin = (ushort)stream.ReadInt16();
                YMin = (ushort)stream.ReadInt16();
                XMax = (ushort)stream.ReadInt16();
                YMax = (ushort)stream.ReadInt16();
                HorizontalDpi = (ushort)stream.ReadInt16();
                VerticalDpi = (ushort)stream.ReadInt16();
                stream.ReadFully(ColorMap, 0, ColorMap.Length);
                stream.ReadByte();
                Planes = stream.ReadByte();
                BytesPerLine = (ushort)stream.ReadInt16();
                PaletteInfo = (ushort)stream.ReadInt16();
                stream.ReadFully(new byte[HeaderSize - 70], 0, HeaderSize - 70);
            }

            public void WriteTo(FileHandle stream)
            {
                stream.Order = ByteOrder.LITTLE_ENDIAN;
                stream.WriteByte(Manufacturer);
                stream.WriteByte(Version);
                stream.WriteByte(Encoding);
                stream.WriteByte(BitsPerPixel);
                stream.WriteUInt16((ushort)XMin);
                stream.WriteUInt16((ushort)YMin);
                stream.WriteUInt16((ushort)XMax);
                stream.WriteUInt16((ushort)YMax);
                stream.WriteUInt16((ushort)HorizontalDpi);
                stream.WriteUInt16((ushort)VerticalDpi);
                stream.Write(ColorMap, 0, ColorMap.Length);
                stream.WriteByte(0);
                stream.WriteByte(Planes);
                stream.WriteUInt16((ushort)BytesPerLine);
                stream.WriteUInt16((ushort)PaletteInfo);
                stream.Write(new byte[HeaderSize - 70], 0, HeaderSize - 70);
            }

            /// <summary>
            /// The colours of the header's colour map, up to count of them.
            /// </summary>
            public ImGearRGBQuad[] GetHeaderPalette(int count)
            {
                ImGearRGBQuad[] palette = new ImGearRGBQuad[count];
                for (int i = 0; i < count; i++)
                {
                    palette[i] = new ImGearRGBQuad(ColorMap[i * 3], ColorMap[i * 3 + 1], ColorMap[i * 3 + 2]);
                }
                return palette;
            }

            public override ImGearCompressions GetCompression()
            {
                return Encoding == 1 ? ImGearCompressions.RLE : ImGearCompressions.NONE;
            }
        }

        public PcxFormat()
        {
            m_ID = ImGearFormats.PC_PAINTBRUSH;
            m_Name = "PCX";
            m_FullName = "PC Paintbrush";
            m_DefaultExtension = "PCX";
        }

        public override bool IsSignatureValid(FileHandle stream)
        {
            if (!stream.CanReachPosition(stream.Position + HeaderSize))
            {
                return false;
            }

            byte manufacturer = stream.ReadByte();
            byte version = stream.ReadByte();
            byte encoding = stream.ReadByte();
            byte bitsPerPixel = stream.ReadByte();
            return manufacturer == Manufacturer && version <= 5 && version != 1 && encoding <= 1
                && (bitsPerPixel == 1 || bitsPerPixel == 2 || bitsPerPixel == 4 || bitsPerPixel == 8);
        }

        public override int GetPageCount(FileHandle stream, LoadOptions options)
        {
            return 1;
        }

        public override LoadOptions CreateDefaultOptions()
        {
            return null;
        }

        /// <summary>
        /// Reads the header at the stream's position (the start of the file, or the page's offset
        /// in a DCX file) and leaves the stream at the image data.
        /// </summary>
        public override CodecPage CreateReader(FileHandle stream, int pageIndex, bool readMetadata, LoadOptions options)
        {
            PcxHeader header = new PcxHeader();
            header.ReadFrom(stream);

            if (header.Width <= 0 || header.Height <= 0 || header.Encoding > 1
                || header.BytesPerLine < (header.Width * header.BitsPerPixel + 7) / 8)
            {
                ImGearException.ThrowError(ImGearErrorCodes.INVALID_HEADER_FOR_FORMAT, null, (int)ImGearFormats.PC_PAINTBRUSH, header.Width);
            }

            switch (header.PixelDepth)
            {
                case 1:
                    // A two-colour image whose header holds no two distinct colours is black on white.
                    ImGearRGBQuad[] palette = header.GetHeaderPalette(2);
                    if (palette[0].Red == palette[1].Red && palette[0].Green == palette[1].Green && palette[0].Blue == palette[1].Blue)
                    {
                        palette[0] = new ImGearRGBQuad(0, 0, 0);
                        palette[1] = new ImGearRGBQuad(255, 255, 255);
                    }
                    header.SetPalette(palette);
                    break;
                case 4:
                    if (header.BitsPerPixel == 2)
                    {
                        ImGearException.ThrowError(ImGearErrorCodes.INVALID_BITCOUNT_FOR_FORMAT, null, (int)ImGearFormats.PC_PAINTBRUSH, header.PixelDepth);
                    }
                    header.SetPalette(header.GetHeaderPalette(16));
                    break;
                case 8:
                case 24:
                    if (header.BitsPerPixel != 8)
                    {
                        ImGearException.ThrowError(ImGearErrorCodes.INVALID_BITCOUNT_FOR_FORMAT, null, (int)ImGearFormats.PC_PAINTBRUSH, header.PixelDepth);
                    }
                    break;
                default:
                    ImGearException.ThrowError(ImGearErrorCodes.INVALID_BITCOUNT_FOR_FORMAT, null, (int)ImGearFormats.PC_PAINTBRUSH, header.PixelDepth);
                    break;
            }

            return header;
        }

        public override ImGearRasterPage ReadPage(CodecPage codecPage)
        {
            PcxHeader header = (PcxHeader)codecPage;
            ImGearRasterPage page;

            if (header.PixelDepth == 24)
            {
                page = new ImGearRasterPage(header.Width, header.Height, new ImGearColorSpace(ImGearColorSpaceIDs.RGB), new int[] { 8, 8, 8 }, false);
            }
            else
            {
                page = new ImGearRasterPage(header.Width, header.Height, new ImGearColorSpace(ImGearColorSpaceIDs.I), new int[] { header.PixelDepth }, false);
                // Set here too, as a DCX page is created from the DCX header, which holds no palette.
                if (header.GetPalette() != null)
                {
                    page.DIB.Palette = header.GetPalette();
                }
            }

            if (header.HorizontalDpi > 0 && header.VerticalDpi > 0)
            {
                page.DIB.ImageResolution = new ImGearResolution(header.HorizontalDpi, 1, header.VerticalDpi, 1, ImGearResolutionUnits.INCHES);
            }

            return page;
        }

        /// <summary>
        /// Decodes the scan lines from the stream's position; an 8-bit image then takes the
        /// 256 colours that follow its data.
        /// </summary>
        public override void FillPage(ImGearRasterPage page, FileHandle stream, CodecPage codecPage)
        {
            PcxHeader header = (PcxHeader)codecPage;
            int width = header.Width;
            int planeLength = header.BytesPerLine;
            byte[] line = new byte[planeLength * header.Planes];
            int channels = header.PixelDepth == 24 ? 3 : 1;
            byte[] samples = new byte[width * channels];

            for (int row = 0; row < header.Height; row++)
            {
                if (header.Encoding == 1)
                {
                    DecodeLine(stream, line);
                }
                else
                {
                    stream.ReadFully(line, 0, line.Length);
                }

                for (int x = 0; x < width; x++)
                {
                    if (header.Planes == 1)
                    {
                        int bit = x * header.BitsPerPixel;
                        samples[x] = (byte)((line[bit >> 3] >> (8 - header.BitsPerPixel - (bit & 7))) & ((1 << header.BitsPerPixel) - 1));
                    }
                    else if (header.BitsPerPixel == 1)
                    {
                        int index = 0;
                        for (int plane = 0; plane < header.Planes; plane++)
                        {
                            index |= ((line[plane * planeLength + (x >> 3)] >> (7 - (x & 7))) & 1) << plane;
                        }
                        samples[x] = (byte)index;
                    }
                    else
                    {
                        for (int plane = 0; plane < 3; plane++)
                        {
                            samples[x * 3 + plane] = line[plane * planeLength + x];
                        }
                    }
                }

                page.DIB.UpdateRowFrom(0, row, new ImGearPixelArray(width, channels, channels == 3 ? 8 : header.PixelDepth, samples));
            }

            if (header.PixelDepth == 8)
            {
                page.DIB.Palette = ReadTrailingPalette(stream);
            }
        }

        /// <summary>
        /// One scan line: a byte with its two high bits set repeats the next byte (its low six
        /// bits) times; any other byte stands for itself. A run may not go past the line's end.
        /// </summary>
        private static void DecodeLine(FileHandle stream, byte[] line)
        {
            int position = 0;
            while (position < line.Length)
            {
                byte value = stream.ReadByte();
                int count = 1;
                if ((value & 0xC0) == 0xC0)
                {
                    count = value & 0x3F;
                    value = stream.ReadByte();
                }

                if (position + count > line.Length)
                {
                    ImGearException.ThrowError(ImGearErrorCodes.INVALID_COMPRESSED_DATA, null, (int)ImGearFormats.PC_PAINTBRUSH, position + count);
                }

                for (int i = 0; i < count; i++)
                {
                    line[position++] = value;
                }
            }
        }

        /// <summary>
        /// The 256 colours after the 0x0C byte that ends the image data, or at the end of the
        /// stream; a grey ramp when neither holds them.
        /// </summary>
        private static ImGearRGBQuad[] ReadTrailingPalette(FileHandle stream)
        {
            long position = stream.Position;
            if (!(stream.CanReachPosition(position + 769) && stream.ReadByte() == PaletteMark))
            {
                position = stream.Length - 769;
                if (position >= 0)
                {
                    stream.Seek(position, StreamPosition.BEGIN);
                }
                if (position < 0 || stream.ReadByte() != PaletteMark)
                {
                    ImGearRGBQuad[] gray = new ImGearRGBQuad[256];
                    for (int i = 0; i < 256; i++)
                    {
                        gray[i] = new ImGearRGBQuad(i);
                    }
                    return gray;
                }
            }

            byte[] colors = new byte[768];
            stream.ReadFully(colors, 0, colors.Length);
            ImGearRGBQuad[] palette = new ImGearRGBQuad[256];
            for (int i = 0; i < 256; i++)
            {
                palette[i] = new ImGearRGBQuad(colors[i * 3], colors[i * 3 + 1], colors[i * 3 + 2]);
            }
            return palette;
        }

        public override PageWriter CreateWriter(ImGearRasterPage page, LoadOptions options, ImGearCompressions compression, ImGearSaveOptions saveOptions, bool validate)
        {
            if (compression != ImGearCompressions.AUTO && compression != ImGearCompressions.RLE)
            {
                return null;
            }

            ArrayList supported = new ArrayList();
            supported.Add(new ColorSpaceEntry(ImGearColorSpaceIDs.I, 1, 0, null));
            supported.Add(new ColorSpaceEntry(ImGearColorSpaceIDs.I, 4, 0, null));
            supported.Add(new ColorSpaceEntry(ImGearColorSpaceIDs.I, 8, 0, null));
            supported.Add(new ColorSpaceEntry(ImGearColorSpaceIDs.RGB, 8, 0, null));
            return ColorSpaceBuilder.Build(page, supported, saveOptions, validate);
        }

        /// <summary>
        /// Writes the page at the stream's position: 1-bit pages as one plane, 4-bit pages as four
        /// 1-bit planes with the colours in the header, 8-bit pages with the 256 colours after
        /// the data, RGB pages as three planes.
        /// </summary>
        public override void WritePage(ImGearRasterPage page, FileHandle stream, int pageIndex, ImGearCompressions compression, ImGearSavingModes savingMode, ImGearSaveOptions options, LoadOptions context)
        {
            using (PageWriter writer = base.BeginSave(page, context, compression, options))
            {
                if (writer == null)
                {
                    ImGearException.ThrowError(ImGearErrorCodes.CANT_SAVE_FORMAT, null, (int)ImGearFormats.PC_PAINTBRUSH, (int)compression);
                }

                ImGearDIB dib = page.DIB;
                int depth = writer.ChannelDepths.Length == 3 ? 24 : writer.ChannelDepths[0];
                ImGearRGBQuad[] palette = writer.ColorSpaceAttribs.Palette;

                PcxHeader header = new PcxHeader();
                header.Version = 5;
                header.Encoding = 1;
                header.BitsPerPixel = (byte)(depth == 1 || depth == 4 ? 1 : 8);
                header.Planes = (byte)(depth == 4 ? 4 : depth == 24 ? 3 : 1);
                header.XMax = dib.Width - 1;
                header.YMax = dib.Height - 1;
                if (dib.ImageResolution.Units == ImGearResolutionUnits.INCHES && dib.ImageResolution.XDenominator > 0 && dib.ImageResolution.YDenominator > 0)
                {
                    header.HorizontalDpi = dib.ImageResolution.XNumerator / dib.ImageResolution.XDenominator;
                    header.VerticalDpi = dib.ImageResolution.YNumerator / dib.ImageResolution.YDenominator;
                }
                int planeLength = (dib.Width * header.BitsPerPixel + 7) / 8;
                header.BytesPerLine = planeLength + (planeLength & 1);
                header.PaletteInfo = 1;
                if (depth <= 4 && palette != null)
                {
                    for (int i = 0; i < palette.Length && i < (1 << depth); i++)
                    {
                        header.ColorMap[i * 3] = palette[i].Red;
                        header.ColorMap[i * 3 + 1] = palette[i].Green;
                        header.ColorMap[i * 3 + 2] = palette[i].Blue;
                    }
                }
                header.WriteTo(stream);

                byte[] plane = new byte[header.BytesPerLine];
                for (int row = 0; row < dib.Height; row++)
                {
                    byte[] samples = (byte[])dib.GetRowCopy(0, row, dib.Width).Data;
                    for (int p = 0; p < header.Planes; p++)
                    {
                        System.Array.Clear(plane, 0, plane.Length);
                        for (int x = 0; x < dib.Width; x++)
                        {
                            if (depth == 24)
                            {
                                plane[x] = samples[x * 3 + p];
                            }
                            else if (depth == 8)
                            {
                                plane[x] = samples[x];
                            }
                            else if (((samples[x] >> p) & 1) != 0)
                            {
                                plane[x >> 3] |= (byte)(0x80 >> (x & 7));
                            }
                        }
                        EncodePlane(stream, plane);
                    }
                }

                if (depth == 8)
                {
                    byte[] colors = new byte[769];
                    colors[0] = PaletteMark;
                    for (int i = 0; palette != null && i < palette.Length && i < 256; i++)
                    {
                        colors[1 + i * 3] = palette[i].Red;
                        colors[2 + i * 3] = palette[i].Green;
                        colors[3 + i * 3] = palette[i].Blue;
                    }
                    stream.Write(colors, 0, colors.Length);
                }
            }
        }

        /// <summary>
        /// Codes one plane of a scan line in runs of at most 63 bytes; a single byte is written
        /// as itself unless its two high bits are set.
        /// </summary>
        private static void EncodePlane(FileHandle stream, byte[] plane)
        {
            int position = 0;
            while (position < plane.Length)
            {
                byte value = plane[position];
                int count = 1;
                while (position + count < plane.Length && count < 63 && plane[position + count] == value)
                {
                    count++;
                }

                if (count > 1 || (value & 0xC0) == 0xC0)
                {
                    stream.WriteByte((byte)(0xC0 | count));
                }
                stream.WriteByte(value);
                position += count;
            }
        }
    }
}
