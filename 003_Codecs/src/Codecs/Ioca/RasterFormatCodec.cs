#define _ITMG_RELEASE
#if _ITMG_RELEASE
#pragma warning disable 618
#pragma warning disable 612
#pragma warning disable 1591
#pragma warning disable 1570
#pragma warning disable 1571
#pragma warning disable 1573
#pragma warning disable 1574
#endif
using ImageGear.Formats;
using ImageGear.Core;
using System.Collections;
using System.Text;
using System.Drawing.Imaging;
using System.IO;
using FormatCapabilities;
using ImageDataDescriptors;
using ToolkitModules;
using CodecModel;
using PageWriting;
using CodecColorSpaces;
using ImageEncoders;
using Ccitt;
namespace Codecs.Ioca
{ 
internal sealed class RasterFormatCodec : App.Imaging.Resampling.RasterCodec
{
    public RasterFormatCodec()
    {
        InitInstanceFields();
    }

    void InitInstanceFields()
    {
        m_ID = ImGearFormats.TITAN;
        m_Name = ImGearLocalisableResources.FormatsResources.GetString("Formats_NAME_ITMG");
        m_FullName = ImGearFileFormatNames.Titan;
        m_DefaultExtension = ImGearLocalisableResources.DefaultsResources.GetString("Defaults_EXT_ITMG");
    }

    public override int GetPageCount(FileHandle stream, LoadOptions options)
    {
        return 1;
    }

    void ReadBinary(ImGearRasterPage page, FileHandle stream, FileHeaderContext ri)
    {
        {
          int byteLine = 0;
          int[] destLine = ImageTransforms.RasterHelper.AllocateRaster(page.DIB.Width);
          if ((page.DIB.Width % 8) != 0) byteLine = page.DIB.Width / 8 + 1;
          else byteLine = page.DIB.Width / 8;
          for (int y = 0; y < page.DIB.Height; ++y)
          {
            byte[] srcLine = stream.ReadBytes(byteLine);
            if(ri.Header.PMI == 0)
            {
              for (int k = 0; k < byteLine; ++k) srcLine[k] = (byte)~srcLine[k];
            }
            ImageTransforms.RasterHelper.EncodeRuns(srcLine, 0, destLine, page.DIB.Width);
            ((ImageScaling.BinaryDib)(page.DIB)).Rasters[y] = ImageTransforms.RasterHelper.CopyRaster(destLine);
          }
        }
    }

    void Read16(ImGearRasterPage page, FileHandle stream, FileHeaderContext ri)
    {
        // 16 gray
        {
          byte[] destLine = new byte[((page.DIB.Width + 1) >> 1)];
          int byteLine;
          if ((page.DIB.Width & 1) == 0) byteLine = page.DIB.Width >> 1;
          else byteLine = (page.DIB.Width >> 1) + 1;
          for (int y = 0; y < page.DIB.Height; ++y)
          {
            ImGearArrayRef line = page.DIB.GetRaster(y);
            stream.ReadFully(destLine, 0, byteLine);
            
            if(ri.Header.PMI == 0) 
            {
              for (int k = 0; k < byteLine; ++k) destLine[k] ^= 0xff;
            }
            
            System.Array.Copy(destLine, 0, (byte[])(line.Content), line.Offset, byteLine);
          }
        }
    }

    void Read256(ImGearRasterPage page, FileHandle stream, FileHeaderContext ri)
    {
        // 256 gray
        {
          int byteLine = page.DIB.Width;
          for (int y = 0; y < page.DIB.Height; ++y)
          {
            ImGearArrayRef line = page.DIB.GetRaster(y);
            stream.ReadFully((byte[])(line.Content), line.Offset, byteLine);
            
            if(ri.Header.PMI == 0)
            {
              for (int k = 0; k < page.DIB.Width; ++k) ((byte[])(line.Content))[line.Offset + k] ^= 0xff;
            }
          }
        }
    }

    void Read24(ImGearRasterPage page, FileHandle stream, FileHeaderContext ri)
    {
        // RGB
        {
          int byteLine = page.DIB.Width * 3;
          for (int y = 0; y < page.DIB.Height; ++y)
          {
            ImGearArrayRef line = page.DIB.GetRaster(y);
            stream.ReadFully((byte[])(line.Content), line.Offset, byteLine);
            
            if(ri.Header.PMI == 0)
            {
              for (int k = 0; k < byteLine; ++k) ((byte[])(line.Content))[line.Offset + k] ^= 0xff;
            }
          }
        }
    }

    public override void FillPage(ImGearRasterPage page, FileHandle stream, CodecPage options)
    {
        FileHeaderContext ri = (FileHeaderContext)options;
        switch (ri.Header.DataFormat)
        {
            case 1:
                InvokeRead(page, stream, ri);
                break;
            case 4:
                {
                  bool reverseBits = ri.Header.FillOrder != 1;
                  bool invert = ri.Header.PMI == 0;
                  BitPackEncoder decoder = new BitPackEncoder(reverseBits, invert);
                  decoder.DecodeGroup4(stream, 0, page.DIB, (int)ri.Header.RealHeight, 0);
                }
                break;
            case 2:
            case 3:
            case 5:
            case 32773:
            case 32999:
            case 33000:
                ImGearException.ThrowError(ImGearErrorCodes.INVALID_COMPRESSION,
                    ImGearLocalisableResources.FormatsResources.GetString("Formats_EXCEPTION_INTERNAL"), (int)ImGearFormats.TITAN, ri.Header.DataFormat);
                break;
            default:
                ImGearException.ThrowError(ImGearErrorCodes.INVALID_COMPRESSION,
                  ImGearLocalisableResources.FormatsResources.GetString("Formats_EXCEPTION_GetOptionsID"), (int)ImGearFormats.TITAN, ri.Header.DataFormat);
              break;
        }

        switch (ri.Header.Orient)
        {
            case 2: page.Orientation = new ImGearOrientation(ImGearOrientationModes.TOP_RIGHT); break;
            case 3: page.Orientation = new ImGearOrientation(ImGearOrientationModes.BOTTOM_LEFT); break;
            case 4: page.Orientation = new ImGearOrientation(ImGearOrientationModes.BOTTOM_RIGHT); break;
            case 6: page.Orientation = new ImGearOrientation(ImGearOrientationModes.TOP_RIGHT); break;
            case 7: page.Orientation = new ImGearOrientation(ImGearOrientationModes.BOTTOM_LEFT); break;
            case 8: page.Orientation = new ImGearOrientation(ImGearOrientationModes.BOTTOM_RIGHT); break;
            default: break;
        }
        return;
    }

    public override CodecPage CreateReader(FileHandle stream, int origin, bool mTree, LoadOptions loadOptions)
    {
        {
            stream.Order = ByteOrder.BIG_ENDIAN;

            FileHeaderContext options = new FileHeaderContext();
            // Read
            stream.Seek(76, StreamPosition.CURRENT);

            // DataEndian
            options.Header.DataEndian = stream.ReadInt16();
            stream.Order = options.Header.DataEndian == 0 ? ByteOrder.LITTLE_ENDIAN : ByteOrder.BIG_ENDIAN;
            stream.Seek(-58, StreamPosition.CURRENT);
            // DataFormat
            options.Header.DataFormat = (ushort)stream.ReadInt16();
            // Options
            options.Header.Options = stream.ReadInt16();
            // Encryption
            options.Header.Encryption = stream.ReadInt16();
            // Authentication
            options.Header.Authentication = stream.ReadInt16();
            // AuthMID
            options.Header.AuthMID = stream.ReadBytes(16);
            // AuthDate
            options.Header.AuthDate = stream.ReadBytes(8);
            // AuthMAC
            options.Header.AuthMAC = stream.ReadInt32();
            // DataSize
            options.Header.DataSize = stream.ReadInt32();
            // RealBpp
            options.Header.RealBpp = stream.ReadInt16();
            // StoreBpp
            options.Header.StoreBpp = stream.ReadInt16();
            // RealWidth
            options.Header.RealWidth = (ushort)stream.ReadInt16();
            // StoreWidth
            options.Header.StoreWidth = (ushort)stream.ReadInt16();
            // RealHeight
            options.Header.RealHeight = (ushort)stream.ReadInt16();
            // StoreHeight
            options.Header.StoreHeight = (ushort)stream.ReadInt16();
            // Orientation
            options.Header.Orient = stream.ReadInt16();
            // PMI
            options.Header.PMI = stream.ReadInt16();
            // Padding
            stream.Seek(2, StreamPosition.CURRENT);
            // FillOrder
            options.Header.FillOrder = stream.ReadInt16();
            // Granularity
            options.Header.Granularity = stream.ReadInt16();
            // MinPixValue
            options.Header.MinPixValue = (ushort)stream.ReadInt16();
            // MaxPixValue
            options.Header.MaxPixValue = (ushort)stream.ReadInt16();
            // xRes
            options.Header.xRes = (ushort)stream.ReadInt16();
            // yRes
            options.Header.yRes = (ushort)stream.ReadInt16();
            // resUnit
            options.Header.resUnit = stream.ReadInt16();
            // Error
            options.Header.Error = stream.ReadInt16();

            switch (options.Header.StoreBpp)
            {
                case 1:
                case 4:
                case 8:
                case 24:
                    break;
                default:
                    ImGearException.ThrowError(ImGearErrorCodes.INVALID_BITCOUNT_FOR_FORMAT,
                        ImGearLocalisableResources.FormatsResources.GetString("Formats_EXCEPTION_INTERNAL"), (int)ImGearFormats.TITAN, (int)options.Header.StoreBpp);
                    break;
            }

            if(mTree) 
            {
                options.SetMetadata(new ImGearMetadataTree(ImGearMetadataFormats.TITAN, (int)ImGearFormats.TITAN));

                // Information for the metadata tree
                options.GetMetadata().Children.Add(new ImGearMetadataLeaf(ImGearMetadataFormats.TITAN,
                    2001, options.Header.DataFormat,
                    ImGearNativeDataTypes.NDT_INT16, false));

                options.GetMetadata().Children.Add(new ImGearMetadataLeaf(ImGearMetadataFormats.TITAN,
                    2002, options.Header.Options,
                    ImGearNativeDataTypes.NDT_INT16, false));

                options.GetMetadata().Children.Add(new ImGearMetadataLeaf(ImGearMetadataFormats.TITAN,
                    2003, options.Header.Encryption,
                    ImGearNativeDataTypes.NDT_INT16, false));

                options.GetMetadata().Children.Add(new ImGearMetadataLeaf(ImGearMetadataFormats.TITAN,
                    2004, options.Header.Authentication,
                    ImGearNativeDataTypes.NDT_INT16, false));

                options.GetMetadata().Children.Add(new ImGearMetadataLeaf(ImGearMetadataFormats.TITAN,
                    2005, options.Header.AuthMAC,
                    ImGearNativeDataTypes.NDT_AsciiString, false));

                options.GetMetadata().Children.Add(new ImGearMetadataLeaf(ImGearMetadataFormats.TITAN,
                    2006, options.Header.DataSize,
                    ImGearNativeDataTypes.NDT_AsciiString, false));

                options.GetMetadata().Children.Add(new ImGearMetadataLeaf(ImGearMetadataFormats.TITAN,
                    2007, options.Header.RealBpp,
                    ImGearNativeDataTypes.NDT_INT16, false));

                options.GetMetadata().Children.Add(new ImGearMetadataLeaf(ImGearMetadataFormats.TITAN,
                    2008, options.Header.StoreBpp,
                    ImGearNativeDataTypes.NDT_INT16, false));

                options.GetMetadata().Children.Add(new ImGearMetadataLeaf(ImGearMetadataFormats.TITAN,
                    2009, options.Header.RealWidth,
                    ImGearNativeDataTypes.NDT_INT16, false));

                options.GetMetadata().Children.Add(new ImGearMetadataLeaf(ImGearMetadataFormats.TITAN,
                    2010, options.Header.StoreWidth,
                    ImGearNativeDataTypes.NDT_INT16, false));

                options.GetMetadata().Children.Add(new ImGearMetadataLeaf(ImGearMetadataFormats.TITAN,
                    2011, options.Header.RealHeight,
                    ImGearNativeDataTypes.NDT_INT16, false));

                options.GetMetadata().Children.Add(new ImGearMetadataLeaf(ImGearMetadataFormats.TITAN,
                    2012, options.Header.StoreHeight,
                    ImGearNativeDataTypes.NDT_INT16, false));

                options.GetMetadata().Children.Add(new ImGearMetadataLeaf(ImGearMetadataFormats.TITAN,
                    2013, options.Header.Orient,
                    ImGearNativeDataTypes.NDT_INT16, false));

                options.GetMetadata().Children.Add(new ImGearMetadataLeaf(ImGearMetadataFormats.TITAN,
                    2014, options.Header.PMI,
                    ImGearNativeDataTypes.NDT_INT16, false));

                options.GetMetadata().Children.Add(new ImGearMetadataLeaf(ImGearMetadataFormats.TITAN,
                    2015, options.Header.DataEndian,
                    ImGearNativeDataTypes.NDT_INT16, false));

                options.GetMetadata().Children.Add(new ImGearMetadataLeaf(ImGearMetadataFormats.TITAN,
                    2016, options.Header.FillOrder,
                    ImGearNativeDataTypes.NDT_INT16, false));

                options.GetMetadata().Children.Add(new ImGearMetadataLeaf(ImGearMetadataFormats.TITAN,
                    2017, options.Header.Granularity,
                    ImGearNativeDataTypes.NDT_INT16, false));

                options.GetMetadata().Children.Add(new ImGearMetadataLeaf(ImGearMetadataFormats.TITAN,
                    2018, options.Header.MinPixValue,
                    ImGearNativeDataTypes.NDT_INT16, false));

                options.GetMetadata().Children.Add(new ImGearMetadataLeaf(ImGearMetadataFormats.TITAN,
                    2019, options.Header.MaxPixValue,
                    ImGearNativeDataTypes.NDT_INT16, false));

                options.GetMetadata().Children.Add(new ImGearMetadataLeaf(ImGearMetadataFormats.TITAN,
                    2020, options.Header.xRes,
                    ImGearNativeDataTypes.NDT_INT16, false));

                options.GetMetadata().Children.Add(new ImGearMetadataLeaf(ImGearMetadataFormats.TITAN,
                    2021, options.Header.yRes,
                    ImGearNativeDataTypes.NDT_INT16, false));

                options.GetMetadata().Children.Add(new ImGearMetadataLeaf(ImGearMetadataFormats.TITAN,
                    2022, options.Header.resUnit,
                    ImGearNativeDataTypes.NDT_INT16, false));

                options.GetMetadata().Children.Add(new ImGearMetadataLeaf(ImGearMetadataFormats.TITAN,
                    2023, options.Header.Error,
                    ImGearNativeDataTypes.NDT_INT16, false));
            }
            return options;
        }
    }

    public override PageWriter CreateWriter(ImGearRasterPage page, LoadOptions fo, ImGearCompressions comp, ImGearSaveOptions save, bool forceComp)
    {
        ArrayList colorsCaps = new ArrayList();

        colorsCaps.Add(new ColorSpaceEntry((ImGearColorSpaceIDs.I), 1, 0, null));

        // Get cooperative save caps
        PageWriter saveCaps = ColorSpaceBuilder.Build(page, colorsCaps, save, forceComp);
        if (forceComp && saveCaps != null && saveCaps.ColorSpaceAttribs.Palette == null)
        {
            ImGearException.ThrowError(ImGearErrorCodes.INVALID_COMPRESSION, m_FullName);
        }

        return saveCaps;
    }

    public override bool IsSignatureValid(FileHandle stream)
    {
        if (stream.CanReachPosition(4))
        {
            byte[] number = stream.ReadBytes(4); 
            if ((number[0] != 0x6E || number[1] != 0x6E || number[2] != 0x0a || number[3] != 0x00))
              return false;
            else
              return true;
        }
        return false;
    }

    public override ImGearRasterPage ReadPage(CodecPage fo)
    {
        FileHeaderContext opt = (FileHeaderContext)fo;

        // create a raster page
        int[] imageBps = opt.Header.StoreBpp == 24 ? new int[] { 8, 8, 8 } : new int[] { opt.Header.StoreBpp };

        ImGearRasterPage page = new ImGearRasterPage(opt.Header.RealWidth, opt.Header.RealHeight,
                                                    new ImGearColorSpace(imageBps.Length == 3 ? ImGearColorSpaceIDs.RGB : imageBps[0] == 1 ? ImGearColorSpaceIDs.I : ImGearColorSpaceIDs.Gy),
                                                    imageBps, false);

        // Resolution
        ImGearResolution res = new ImGearResolution(ImGearResolutionUnits.INCHES);
        res.XNumerator = opt.Header.xRes; res.YNumerator = opt.Header.yRes;
        res.XDenominator = res.YDenominator = 1;
        page.DIB.ImageResolution = res;

        // Metadata Options
        page.Metadata.Child = opt.GetMetadata();

        return page;
    }

    private delegate void RowProcessor(ImGearRasterPage Page, FileHandle Stream, FileHeaderContext Options);

    void InvokeRead(ImGearRasterPage page, FileHandle stream, FileHeaderContext options)
    {
        RowProcessor read;
        switch (page.DIB.BitDepth)
        {
            case 1: read = this.ReadBinary; break;
            case 4: read = this.Read16; break;
            case 8: read = this.Read256; break;
            case 24: read = this.Read24; break;
            default:
                ImGearException.ThrowError(ImGearErrorCodes.INTERNAL_FAILURE,
                ImGearLocalisableResources.FormatsResources.GetString("Formats_EXCEPTION_INTERNAL"), (int)ImGearFormats.TITAN, page.DIB.BitDepth);
                read = null;
                break;
        }

        if (read != null) read(page, stream, options);
    }

    public override LoadOptions CreateDefaultOptions()
    {
        EncodeContext options = new EncodeContext();
        return options;
    }

    //Save.. 
    void SaveOptions(ImGearRasterPage page, FileHandle stream, EncodeContext opt, PageWriter colorCaps, ImGearCompressions comp)
    {
        {
            if (comp == ImGearCompressions.AUTO) comp = ImGearCompressions.CCITT_G4;
            
            stream.Order = ByteOrder.LITTLE_ENDIAN;
            uint number = 683630;
            stream.WriteUInt32(number);
            number = 94;
            stream.WriteUInt32(number);
            number = 6702;
            stream.WriteUInt32(number);
            number = 65537;
            stream.WriteUInt32(number);
            number = 74;
            stream.WriteUInt32(number);

            if (comp != ImGearCompressions.CCITT_G4) 
            {
                ImGearException.ThrowError(ImGearErrorCodes.INVALID_COMPRESSION,
                    ImGearLocalisableResources.FormatsResources.GetString("Formats_EXCEPTION_INTERNAL"), (int)ImGearFormats.TITAN, (int)comp);
            }

            // Write
            FileHeader hdr = new FileHeader();
            // DataFormat
            hdr.DataFormat = 4;
            // Options
            hdr.Options = 0;
            // Encryption
            hdr.Encryption = 0;
            // Authentication
            hdr.Authentication = 0;
            // AuthMID
            hdr.AuthMID = new byte[16];
            // AuthDate
            hdr.AuthDate = new byte[8];
            // AuthMAC
            hdr.AuthMAC = 0;
            // RealBpp
            hdr.RealBpp = 1;
            // StoreBpp
            hdr.StoreBpp = 1;
            // RealWidth
            hdr.RealWidth = (ushort)page.DIB.Width;
            // StoreWidth
            hdr.StoreWidth = (ushort)page.DIB.Width;
            // RealHeight
            hdr.RealHeight = (ushort)page.DIB.Height;
            // StoreHeight
            hdr.StoreHeight = (ushort)page.DIB.Height;
            switch (page.Orientation.Value)
            {
                case ImGearOrientationModes.TOP_RIGHT: hdr.Orient = 2; break;
                case ImGearOrientationModes.BOTTOM_LEFT: hdr.Orient = 3; break;
                case ImGearOrientationModes.BOTTOM_RIGHT: hdr.Orient = 4; break;
                default: hdr.Orient = 1; break;
            }
            hdr.PMI = (short)((page.DIB.Palette[0].Red == 0) ? 1 : 0);
            // DataEndian
            hdr.DataEndian = 0;
            // FillOrder
            hdr.FillOrder = 1;
            // Granularity
            hdr.Granularity = 1;
            // MinPixValue
            hdr.MinPixValue = 0;
            // MaxPixValue
            hdr.MaxPixValue = 1;
            ImGearResolution res = (ImGearResolution)page.DIB.ImageResolution;
            res.ConvertUnits(ImGearResolutionUnits.INCHES);
            // xRes
            hdr.xRes = (ushort)(res.XNumerator / res.XDenominator);
            // yRes
            hdr.yRes = (ushort)(res.YNumerator / res.YDenominator);
            // resUnit
            hdr.resUnit = 2;
            // write
            stream.WriteUInt16(hdr.DataFormat);
            stream.WriteInt16(hdr.Options);
            stream.WriteInt16(hdr.Encryption);
            stream.WriteInt16(hdr.Authentication);
            stream.WriteBytes(hdr.AuthMID);
            stream.WriteBytes(hdr.AuthDate);
            stream.WriteInt32(hdr.AuthMAC);
            stream.Seek(sizeof(int), StreamPosition.CURRENT);
            stream.WriteInt16(hdr.RealBpp);
            stream.WriteInt16(hdr.StoreBpp);
            stream.WriteUInt16(hdr.RealWidth);
            stream.WriteUInt16(hdr.StoreWidth);
            stream.WriteUInt16(hdr.RealHeight);
            stream.WriteUInt16(hdr.StoreHeight);
            stream.WriteInt16(hdr.Orient);
            stream.WriteInt16(hdr.PMI);
            stream.WriteInt16(hdr.DataEndian);
            stream.WriteInt16(hdr.FillOrder);
            stream.WriteInt16(hdr.Granularity);
            stream.WriteUInt16(hdr.MinPixValue);
            stream.WriteUInt16(hdr.MaxPixValue);
            stream.WriteUInt16(hdr.xRes);
            stream.WriteUInt16(hdr.yRes);
            stream.WriteInt16(hdr.resUnit);
            stream.WriteInt16(hdr.Error);
        }
    }

    public override void WritePage(ImGearRasterPage page, FileHandle stream, int origin, ImGearCompressions comp,
        ImGearSavingModes SaveMode, ImGearSaveOptions saveOpt, LoadOptions fo)
    {
        EncodeContext opt = (EncodeContext)fo;

        using (PageWriter colorCaps = this.BeginSave(page, fo, comp, saveOpt))
        {
            if (colorCaps == null) ImGearException.ThrowError(ImGearErrorCodes.CANT_SAVE_FORMAT, this.m_FullName, (int)ImGearFormats.TITAN, (int)comp);

            // Header
            SaveOptions(page, stream, opt, colorCaps, comp);

            HuffmanEncoder codec = new HuffmanEncoder(stream, false, false, page.DIB.Width);
            codec.BeginEncoding();
            for (int y = 0; y < page.DIB.Height; ++y)
            {
                ImGearArrayRef line = colorCaps.GetRaster(page.DIB, y, colorCaps);
                int[] srcLine = (int[])(line.Content);
                codec.EncodeLine(stream, srcLine, page.DIB.Width, y == (page.DIB.Height - 1));
            }
            // flush the compression buffer
            codec.FinishEncoding();
        }
    }

    public class FileHeaderContext : CodecPage
    {
        public FileHeader Header;

        public FileHeaderContext()
        {
        }

        public override ImGearCompressions GetCompression()
        {
            ImGearCompressions comp;
            switch (Header.DataFormat)
            {
                case 1: comp = ImGearCompressions.NONE; break;
                case 2: comp = ImGearCompressions.IG_COMP_HUFFMAN; break;
                case 3: comp = ImGearCompressions.CCITT_G3; break;
                case 4: comp = ImGearCompressions.CCITT_G4; break;
                case 5: comp = ImGearCompressions.IG_COMP_LZW; break;
                case 32773: comp = ImGearCompressions.PACKED_BITS; break;
                case 32999: comp = ImGearCompressions.RLE; break;
                case 33000: comp = ImGearCompressions.ABIC_BW; break;
                default: comp = ImGearCompressions.NONE; break;
            }
            return comp;
        }
    }

    public class EncodeContext : LoadOptions
    {
        public EncodeContext()
        {
        }
    }

    public struct FileHeader
    {
        public ushort DataFormat;
        public short Options;
        public short Encryption;
        public short Authentication;
        public byte[] AuthMID;
        public byte[] AuthDate;
        public int AuthMAC;
        public int DataSize;
        public short RealBpp;
        public short StoreBpp;
        public ushort RealWidth;
        public ushort StoreWidth;
        public ushort RealHeight;
        public ushort StoreHeight;
        public short Orient;
        public short PMI;
        public short DataEndian;
        public short FillOrder;
        public short Granularity;
        public ushort MinPixValue;
        public ushort MaxPixValue;
        public ushort xRes;
        public ushort yRes;
        public short resUnit;
        public short Error;
    }
}
}
#if _ITMG_RELEASE
#pragma warning restore 618
#pragma warning restore 612
#pragma warning restore 1591
#pragma warning restore 1570
#pragma warning restore 1571
#pragma warning restore 1573
#pragma warning restore 1574
#endif
