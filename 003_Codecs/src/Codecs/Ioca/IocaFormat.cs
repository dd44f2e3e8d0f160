using System.Collections;
using ImageGear.Core;
using ImageGear.Formats;
namespace Codecs.Ioca
{
	  internal sealed partial class IocaFormat : FormatBase
	  {
	  	  public  IocaFormat()
		  {
		  	  Initialize();
		  }

		  public static ushort GetMaxWidth()
		  {
			  	  return 8153;
		  }

		  private void Initialize()
		  {
		  	  m_ID = ImGearFormats.IOCA;
		  	  m_Name = EncodedStrings.StringTableFirst.GetString(1263514856);
			  m_FullName = EncodedStrings.StringTableFirst.GetString(1263514856);
			  m_DefaultExtension = EncodedStrings.StringTableFirst.GetString(1263514857);
		  }

		  public override int GetPageCount(DataStream stream, LoadOptions options)
		  {
			  	  return 1;
		  }

		  public override void DecodeRaster(ImGearRasterPage page, DataStream stream, CodecPage codecPage)
		  {
			  	  IocaPage iocaPage = ((IocaPage)codecPage);
			byte compressionType = iocaPage.Header.CompressionType;
			BitPackEncoder decoder;
			LiteralStream data;
			switch (compressionType)
			{
			case 0x01:
				decoder = new BitPackEncoder(iocaPage.Header.BitOrder == 1, false);
				stream.SeekTo(-4L, SeekMode.Current);
				data = new LiteralStream(stream.GetSource(), stream.GetOffset(), false, 8188);
				decoder.DecodeMmr(data, 0, ((ImGearPage)page).DIB, (int)iocaPage.Header.Height, 0);
				break;
			case 0x03:
				decoder = new BitPackEncoder(iocaPage.Header.BitOrder == 1, false);
				stream.SeekTo(-4L, SeekMode.Current);
				data = new LiteralStream(stream.GetSource(), stream.GetOffset(), false, iocaPage.Header.FirstIOCASegmentSize);
				decoder.DecodeUncompressed(data, 0, ((ImGearPage)page).DIB, (int)iocaPage.Header.Height, 0);
				break;
			case 0x06:
				ImGearException.ThrowError(ImGearErrorCodes.INVALID_COMPRESSION, EncodedStrings.StringDecoderA.DecodeString(1263514863));
				break;
			case 0x08:
				ImGearException.ThrowError(ImGearErrorCodes.INVALID_COMPRESSION, EncodedStrings.StringTableFirst.GetString(1263514863));
				break;
			case 0x0a:
				ImGearException.ThrowError(ImGearErrorCodes.INVALID_COMPRESSION, EncodedStrings.StringTableFirst.GetString(1263514856));
				break;
			case 0x0b:
				ImGearException.ThrowError(ImGearErrorCodes.INVALID_COMPRESSION, EncodedStrings.StringDecoderC.DecodeString(1263514858));
				break;
			case 0x80:
				decoder = new BitPackEncoder(iocaPage.Header.BitOrder == 1, false);
				stream.SeekTo(-4L, SeekMode.Current);
				data = new LiteralStream(stream.GetSource(), stream.GetOffset(), false, 8153);
				decoder.DecodeG3(data, 0, ((ImGearPage)page).DIB, (int)iocaPage.Header.Height, 0, false, false, false);
				break;
			case 0x81:
				decoder = new BitPackEncoder(iocaPage.Header.BitOrder == 1, false);
				stream.SeekTo(-4L, SeekMode.Current);
				data = new LiteralStream(stream.GetSource(), stream.GetOffset(), false, 8153);
				decoder.DecodeG32D(data, 0, ((ImGearPage)page).DIB, (int)iocaPage.Header.Height, 0);
				break;
			case 0x82:
				decoder = new BitPackEncoder(iocaPage.Header.BitOrder == 1, false);
				stream.SeekTo(-4L, SeekMode.Current);
				data = new LiteralStream(stream.GetSource(), stream.GetOffset(), false, 65535);
				decoder.DecodeG4(data, 0, ((ImGearPage)page).DIB, (int)iocaPage.Header.Height, 0);
				break;
			case 0x83:
				ImGearException.ThrowError(ImGearErrorCodes.INVALID_COMPRESSION, EncodedStrings.StringTableFirst.GetString(1263514856));
				break;
			default:
				ImGearException.ThrowError(ImGearErrorCodes.INVALID_COMPRESSION, EncodedStrings.StringTableFirst.GetString(1263514863));
				break;
			}
			return;
		  }

		  public static IocaPage ReadHeader(DataStream stream)
		  {
			ushort segmentSize = 0;
			stream.SetByteOrder(StreamMode.BigEndian);
			IocaPage page = new IocaPage();
			ICAMarkers marker;
			do
			{
				marker = (ICAMarkers)stream.ReadUInt8();
				byte length = stream.ReadUInt8();
				if (marker == ICAMarkers.EXTENDED_CODE)
				{
					marker = (ICAMarkers)length;
					segmentSize = (ushort)stream.ReadShort();
				}
				switch (marker)
				{
				case ICAMarkers.BEGINSEGMENT:
				case ICAMarkers.ENDSEGMENT:
				case ICAMarkers.ENDCONTENT:
					break;
				case ICAMarkers.BEGINCONTENT:
					stream.SeekTo((long)length, SeekMode.Current);
					break;
				case ICAMarkers.IMAGEDATA:
					page.Header.FirstIOCASegmentSize = segmentSize;
					break;
				case ICAMarkers.IMAGESIZE:
					page.Header.SizeUnits = stream.ReadUInt8();
					page.Header.XRes = stream.ReadShort();
					page.Header.YRes = stream.ReadShort();
					page.Header.Res = new ImGearResolution(page.Header.SizeUnits == 0 ? ImGearResolutionUnits.TEN_INCHES : page.Header.SizeUnits == 1 ? ImGearResolutionUnits.TEN_CENTIMETERS : ImGearResolutionUnits.NO_ABS);
					page.Header.Res.XNumerator = (int)page.Header.XRes;
					page.Header.Res.XDenominator = 1;
					page.Header.Res.YNumerator = (int)page.Header.YRes;
					page.Header.Res.YDenominator = 1;
					page.Header.Width = stream.ReadShort();
					page.Header.Height = stream.ReadShort();
					break;
				case ICAMarkers.IMAGEENCODE:
					page.Header.CompressionType = stream.ReadUInt8();
					page.Header.CompressionRecordId = stream.ReadUInt8();
					switch (length)
					{
					case 0x02:
						page.Header.FillOrder = 1;
						break;
					case 0x03:
						page.Header.BitOrder = stream.ReadUInt8();
						page.Header.FillOrder = (byte)((page.Header.BitOrder == 0) ? 1 : 2);
						break;
					}
					break;
				case ICAMarkers.IDESIZE:
					page.Header.IdeSize = stream.ReadUInt8();
					break;
				case ICAMarkers.LUT:
					stream.SeekTo((long)length, SeekMode.Current);
					break;
				}
			} while (marker != ICAMarkers.IMAGEDATA);
			return page;
		  }

		  public override CodecPage CreatePageInfo(DataStream stream, int pageIndex, bool loadMetadata, LoadOptions options)
		  {
			IocaPage page = ReadHeader(stream);
			page.SetPalette(new ImGearRGBQuad[2]);
			page.GetPalette()[0].Red = page.GetPalette()[0].Green = page.GetPalette()[0].Blue = 0;
			page.GetPalette()[1].Red = page.GetPalette()[1].Green = page.GetPalette()[1].Blue = (byte)255;
			page.GetPalette()[0].Reserved = page.GetPalette()[1].Reserved = 0;
			if (loadMetadata)
			{
				page.SetMetadata(new ImGearMetadataTree(ImGearMetadataFormats.IOCA, 6));
				page.GetMetadata().Children.Add(new ImGearMetadataLeaf(ImGearMetadataFormats.IOCA, 1001, page.Header.Width, ImGearNativeDataTypes.ImGearNTULong, false));
				page.GetMetadata().Children.Add(new ImGearMetadataLeaf(ImGearMetadataFormats.IOCA, 1002, page.Header.Height, ImGearNativeDataTypes.ImGearNTULong, false));
				page.GetMetadata().Children.Add(new ImGearMetadataLeaf(ImGearMetadataFormats.IOCA, 1003, page.Header.IdeSize, ImGearNativeDataTypes.ImGearNTULong, false));
				page.GetMetadata().Children.Add(new ImGearMetadataLeaf(ImGearMetadataFormats.IOCA, 1004, page.Header.XRes, ImGearNativeDataTypes.ImGearNTULong, false));
				page.GetMetadata().Children.Add(new ImGearMetadataLeaf(ImGearMetadataFormats.IOCA, 1005, page.Header.YRes, ImGearNativeDataTypes.ImGearNTULong, false));
				page.GetMetadata().Children.Add(new ImGearMetadataLeaf(ImGearMetadataFormats.IOCA, 1006, page.Header.BitOrder, ImGearNativeDataTypes.ImGearNTULong, false));
				page.GetMetadata().Children.Add(new ImGearMetadataLeaf(ImGearMetadataFormats.IOCA, 1007, page.Header.SizeUnits, ImGearNativeDataTypes.ImGearNTULong, false));
				page.GetMetadata().Children.Add(new ImGearMetadataLeaf(ImGearMetadataFormats.IOCA, 1008, page.Header.CompressionType, ImGearNativeDataTypes.ImGearNTULong, false));
				page.GetMetadata().Children.Add(new ImGearMetadataLeaf(ImGearMetadataFormats.IOCA, 1009, page.Header.FillOrder, ImGearNativeDataTypes.ImGearNTULong, false));
			}
			return page;
		  }

		  public override PageWriter CreateWriter(ImGearRasterPage page, LoadOptions options, ImGearCompressions compression, ImGearSaveOptions saveOptions, bool flag)
		  {
			ArrayList colorSpaces = new ArrayList();
			colorSpaces.Add(new ColorSpaceEntry(ImGearColorSpaceIDs.I, 1, 0, null));
			PageWriter writer = ColorSpaceBuilder.CreatePageWriter(page, colorSpaces, saveOptions, flag);
			return writer;
		  }

		  public override bool IsSignatureValid(DataStream stream)
		  {
			if (!stream.CanRead(2L))
			{
				return false;
			}
			byte[] signature = stream.ReadBytes(2);
			if (signature[0] != 0x70)
			{
				return false;
			}
			if (signature[1] != 0x00)
			{
				return signature[1] == 0x04;
			}
			return true;
		  }

		  public override LoadOptions CreateDefaultOptions()
		  {
			IocaOptions options = new IocaOptions();
			return options;
		  }

		  public override ImGearRasterPage CreateRasterPage(CodecPage codecPage)
		  {
			IocaPage page = (IocaPage)codecPage;
			int[] bitDepths = new int[1]
			{
				1
			};
			ImGearRasterPage rasterPage = new ImGearRasterPage((int)page.Header.Width, (int)page.Header.Height, new ImGearColorSpace(ImGearColorSpaceIDs.I), bitDepths, false);
			((ImGearPage)rasterPage).DIB.ImageResolution = page.Header.Res;
			((ImGearPage)rasterPage).Metadata.Child = codecPage.GetMetadata();
			return rasterPage;
		  }

		  public override void SavePage(ImGearRasterPage page, DataStream stream, int pageNumber, ImGearCompressions compression, ImGearSavingModes savingMode, ImGearSaveOptions saveOptions, LoadOptions options)
		  {
			stream.SetByteOrder(StreamMode.BigEndian);
			IocaOptions iocaOptions = (IocaOptions)options;
			using (PageWriter writer = base.GetPageWriter(page, options, compression, saveOptions))
			{
				if (writer == null)
				{

					ImGearException.ThrowError(ImGearErrorCodes.CANT_SAVE_FORMAT, EncodedStrings.StringDecoderC.DecodeString(1263514857), 6, (int)compression);
				}
				WriteHeader(page, stream, iocaOptions, writer, compression);
				switch (compression)
				{
				case ImGearCompressions.AUTO:
				case ImGearCompressions.CCITT_G3:
				{
					LiteralStream segment = new LiteralStream(stream.GetSource(), stream.GetOffset(), false, 8153);
					ImageEncoder encoder = new RunLengthEncoder(segment, false, false, page.DIB.Width, ScanlineMode.EndOfLine, false, false);
					encoder.StartEncoding();
					for (int row = 0; row < page.DIB.Height; row++)
					{
						ImGearArrayRef raster = writer.GetRaster(page.DIB, row, writer);
						int[] pixels = (int[])raster.Content;
						if (pixels == null)
						{
							pixels = RasterBuffer.CreateZeroedRow(page.DIB.Width);
						}
						encoder.EncodeLine(stream, pixels, page.DIB.Width, row == page.DIB.Height - 1);
					}
					encoder.EndEncoding(true);
					segment.FlushBlock(true);
					break;
				}
				case ImGearCompressions.CCITT_G4:
				{
					LiteralStream segment = new LiteralStream(stream.GetSource(), stream.GetOffset(), false, 8153);
					ImageEncoder encoder = new HuffmanEncoder(segment, false, false, page.DIB.Width);
					encoder.StartEncoding();
					for (int row = 0; row < page.DIB.Height; row++)
					{
						ImGearArrayRef raster = writer.GetRaster(page.DIB, row, writer);
						int[] pixels = (int[])raster.Content;
						if (pixels == null)
						{
							pixels = RasterBuffer.CreateZeroedRow(page.DIB.Width);
						}
						encoder.EncodeLine(stream, pixels, page.DIB.Width, row == page.DIB.Height - 1);
					}
					encoder.Complete();
					segment.FlushBlock(true);
					break;
				}
				case ImGearCompressions.IBM_MMR:
				{
					LiteralStream segment = new LiteralStream(stream.GetSource(), stream.GetOffset(), false, GetMaxWidth());
					ImageEncoder encoder = new PackBitsEncoder(segment, false, false, page.DIB.Width);
					encoder.StartEncoding();
					for (int row = 0; row < page.DIB.Height; row++)
					{
						ImGearArrayRef raster = writer.GetRaster(page.DIB, row, writer);
						int[] pixels = (int[])raster.Content;
						if (pixels == null)
						{
							pixels = RasterBuffer.CreateZeroedRow(page.DIB.Width);
						}
						encoder.EncodeLine(stream, pixels, page.DIB.Width, row == page.DIB.Height - 1);
					}
					encoder.Complete();
					segment.FlushBlock(true);
					break;
				}
				case ImGearCompressions.NONE:
					break;
				case ImGearCompressions.PACKED_BITS:
					break;
				}
			}
		  }

		  internal static void WriteFileHeader(ImGearRasterPage page, DataStream stream, ImGearCompressions compression)
		  {
			stream.WriteUInt8(112);
			stream.WriteUInt8(0);
			stream.WriteUInt8(145);
			stream.WriteUInt8(1);
			stream.WriteUInt8(255);
			stream.WriteUInt8(148);
			stream.WriteUInt8(9);
			ImGearResolution resolution = (ImGearResolution)((ImGearPage)page).DIB.ImageResolution;
			byte unitBase;
			if (resolution.Units == ImGearResolutionUnits.CENTIMETERS || resolution.Units == ImGearResolutionUnits.TEN_CENTIMETERS || resolution.Units == ImGearResolutionUnits.METERS)
			{
				unitBase = 1;
				resolution.ConvertUnits(ImGearResolutionUnits.TEN_CENTIMETERS);
			}
			else if (resolution.Units == ImGearResolutionUnits.INCHES || resolution.Units == ImGearResolutionUnits.TEN_INCHES)
			{
				unitBase = 0;
				resolution.ConvertUnits(ImGearResolutionUnits.TEN_INCHES);
			}
			else
			{
				unitBase = 2;
			}
			stream.WriteUInt8(unitBase);
			stream.WriteUInt16((ushort)(resolution.XNumerator / resolution.XDenominator));
			stream.WriteUInt16((ushort)(resolution.YNumerator / resolution.YDenominator));
			stream.WriteUInt16((ushort)((ImGearPage)page).DIB.Width);
			stream.WriteUInt16((ushort)((ImGearPage)page).DIB.Height);
			byte compressionId;
			switch (compression)
			{
			case ImGearCompressions.AUTO:
			case ImGearCompressions.CCITT_G3:
				compressionId = 128;
				break;
			case ImGearCompressions.CCITT_G4:
				compressionId = 130;
				break;
			case ImGearCompressions.IBM_MMR:
				compressionId = 1;
				break;
			default:
				compressionId = 0;
				break;
			}
			stream.WriteUInt8(149);
			stream.WriteUInt8(2);
			stream.WriteUInt8(compressionId);
			stream.WriteUInt8(1);
			stream.WriteUInt8(150);
			stream.WriteUInt8(1);
			stream.WriteUInt8(1);
		  }

		  private void WriteHeader(ImGearRasterPage page, DataStream stream, IocaOptions options, PageWriter writer, ImGearCompressions compression)
		  {
			WriteFileHeader(page, stream, compression);
		  }

		  public class IocaOptions : LoadOptions
		  {
			public  IocaOptions()
			{
			}
		  }

		  public partial class IocaPage : CodecPage
		  {
			public IocaHeader Header;

			public IocaPage()
			{
			}

			public override ImGearCompressions GetCompressionMethod()
			{
				ImGearCompressions compression;
				byte compressionType = Header.CompressionType;
				switch (compressionType)
				{
				case 0x01:
					compression = ImGearCompressions.IBM_MMR;
					break;
				case 0x0b:
					compression = ImGearCompressions.NONE;
					break;
				case 0x0a:
					compression = ImGearCompressions.ABIC_GRAY;
					break;
				case 0x08:
					compression = ImGearCompressions.ABIC_BW;
					break;
				case 0x02:
				case 0x04:
				case 0x05:
				case 0x07:
				case 0x09:
					compression = ImGearCompressions.AUTO;
					break;
				case 0x06:
					compression = ImGearCompressions.RLE;
					break;
				case 0x03:
					compression = ImGearCompressions.NONE;
					break;
				case 0x80:
					compression = ImGearCompressions.CCITT_G3;
					break;
				case 0x81:
					compression = ImGearCompressions.CCITT_G32D;
					break;
				case 0x82:
					compression = ImGearCompressions.CCITT_G4;
					break;
				case 0x83:
					compression = ImGearCompressions.JPEG;
					break;
				default:
					compression = ImGearCompressions.AUTO;
					break;
				}
				return compression;
			}
		  }
	  }
}
