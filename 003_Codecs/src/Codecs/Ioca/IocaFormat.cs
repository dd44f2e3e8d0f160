/*
 * Reads and writes single-page bilevel IOCA images. Loading runs in three steps: CreateReader
 * calls ReadHeader, which walks the marker fields up to the image-data field and fills the page
 * header with size, resolution and compression; ReadPage builds an empty 1-bit page from that
 * header; and FillPage decodes the pixels with a decoder chosen by the header's compression byte.
 * Saving goes through WritePage, which writes a fixed header through WriteFileHeader and then
 * encodes every row with the encoder for the requested compression. GetCompression maps the
 * header's compression byte to a library compression value.
 */
using System.Collections;
using ImageGear.Core;
using ImageGear.Formats;
using FormatCapabilities;
using ImageDataDescriptors;
using ToolkitModules;
using CodecModel;
using PageWriting;
using CodecColorSpaces;
using ImageEncoders;
using Ccitt;
using CodecState;
namespace Codecs.Ioca
{
	  internal sealed partial class IocaFormat : App.Imaging.Resampling.RasterCodec
	  {
	  	  /// <summary>
	  	  /// Sets the format identity through Initialize.
	  	  /// </summary>
	  	  public  IocaFormat()
		  {
		  	  Initialize();
		  }

		  /// <summary>
		  /// WritePage uses this as the block length of the MMR output stream.
		  /// </summary>
		  public static ushort GetMaxWidth()
		  {
			  	  return 8153;
		  }

		  /// <summary>
		  /// The name and the full name are read from the same string-table entry.
		  /// </summary>
		  private void Initialize()
		  {
		  	  m_ID = ImGearFormats.IOCA;
		  	  m_Name = EncodedStrings.StringTableFirst.GetString(1263514856);
			  m_FullName = EncodedStrings.StringTableFirst.GetString(1263514856);
			  m_DefaultExtension = EncodedStrings.StringTableFirst.GetString(1263514857);
		  }

		  /// <summary>
		  /// Every stream counts as one page, whatever it holds.
		  /// </summary>
		  public override int GetPageCount(FileHandle stream, LoadOptions options)
		  {
			  	  return 1;
		  }

		  /// <summary>
		  /// Picks a decoder from the header's compression byte and decodes Height rows into the
		  /// page's DIB, passing BitOrder == 1 as the decoder's first flag. Codes 0x06, 0x08, 0x0a,
		  /// 0x0b and 0x83, and any code not listed, raise an invalid-compression error. For
		  /// example, 0x82 decodes as G4 through a stream with a 65535 block length.
		  /// </summary>
		  public override void FillPage(ImGearRasterPage page, FileHandle stream, CodecPage codecPage)
		  {
			  	  IocaPage iocaPage = ((IocaPage)codecPage);
			byte compressionType = iocaPage.Header.CompressionType;
			BitPackEncoder decoder;
			LiteralStream data;
			switch (compressionType)
			{
			case 0x01:
				decoder = new BitPackEncoder(iocaPage.Header.BitOrder == 1, false);
				// Steps back four bytes. After an extended image-data field, ReadHeader has read
				// exactly four bytes (code, marker and 16-bit size), so if the stream is still
				// where ReadHeader left it, the decoder starts at that field.
				stream.Seek(-4L, StreamPosition.CURRENT);
				data = new LiteralStream(stream.BaseStream, stream.Order, false, 8188);
				decoder.DecodeMmr(data, 0, ((ImGearPage)page).DIB, (int)iocaPage.Header.Height, 0);
				break;
			case 0x03:
				decoder = new BitPackEncoder(iocaPage.Header.BitOrder == 1, false);
				stream.Seek(-4L, StreamPosition.CURRENT);
				// Uses the 16-bit size kept by ReadHeader. This is the size from the last extended
				// field read, or 0 if no extended field came before the image-data marker.
				data = new LiteralStream(stream.BaseStream, stream.Order, false, iocaPage.Header.FirstIOCASegmentSize);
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
				stream.Seek(-4L, StreamPosition.CURRENT);
				data = new LiteralStream(stream.BaseStream, stream.Order, false, 8153);
				decoder.DecodeGroup3(data, 0, ((ImGearPage)page).DIB, (int)iocaPage.Header.Height, 0, false, false, false);
				break;
			case 0x81:
				decoder = new BitPackEncoder(iocaPage.Header.BitOrder == 1, false);
				stream.Seek(-4L, StreamPosition.CURRENT);
				data = new LiteralStream(stream.BaseStream, stream.Order, false, 8153);
				decoder.DecodeModifiedRead(data, 0, ((ImGearPage)page).DIB, (int)iocaPage.Header.Height, 0);
				break;
			case 0x82:
				decoder = new BitPackEncoder(iocaPage.Header.BitOrder == 1, false);
				stream.Seek(-4L, StreamPosition.CURRENT);
				data = new LiteralStream(stream.BaseStream, stream.Order, false, 65535);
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

		  /// <summary>
		  /// Sets big-endian order, then reads fields made of a one-byte marker and a one-byte
		  /// length until it reaches the image-data marker. The stream is left just past that
		  /// field's header. Fields that are not used are skipped by their payload, so the reads
		  /// stay in step with the field boundaries.
		  /// </summary>
		  public static IocaPage ReadHeader(FileHandle stream)
		  {
			ushort segmentSize = 0;
			stream.Order = ByteOrder.BIG_ENDIAN;
			IocaPage page = new IocaPage();
			ICAMarkers marker;
			do
			{
				marker = (ICAMarkers)stream.ReadByte();
				byte length = stream.ReadByte();
				int payload = length;
				// With the extended code, the second byte is the real marker and a 16-bit size
				// follows. For example, extended code, marker M, then 00 10 gives M with a 16-byte
				// payload.
				if (marker == ICAMarkers.EXTENDED_CODE)
				{
					marker = (ICAMarkers)length;
					segmentSize = (ushort)stream.ReadInt16();
					payload = segmentSize;
				}
				switch (marker)
				{
				case ICAMarkers.BEGINSEGMENT:
				case ICAMarkers.ENDSEGMENT:
				case ICAMarkers.ENDCONTENT:
					break;
				// Skips by the one-byte length, not by the extended size.
				case ICAMarkers.BEGINCONTENT:
					stream.Seek((long)length, StreamPosition.CURRENT);
					break;
				case ICAMarkers.IMAGEDATA:
					// Does not skip, so the loop ends with the stream positioned at the start of
					// the data.
					page.Header.FirstIOCASegmentSize = segmentSize;
					break;
				case ICAMarkers.IMAGESIZE:
					page.Header.SizeUnits = stream.ReadByte();
					page.Header.XRes = stream.ReadInt16();
					page.Header.YRes = stream.ReadInt16();
					// Units 0 mean per ten inches, 1 per ten centimetres, and any other value has
					// no absolute unit. The raw values become numerators over 1, so units 0 with
					// XRes 2400 means 2400 per ten inches, which is 240 per inch.
					page.Header.Res = new ImGearResolution(page.Header.SizeUnits == 0 ? ImGearResolutionUnits.TEN_INCHES : page.Header.SizeUnits == 1 ? ImGearResolutionUnits.TEN_CENTIMETERS : ImGearResolutionUnits.NO_ABS);
					page.Header.Res.XNumerator = (int)page.Header.XRes;
					page.Header.Res.XDenominator = 1;
					page.Header.Res.YNumerator = (int)page.Header.YRes;
					page.Header.Res.YDenominator = 1;
					// Width and height follow the two resolution values, so this read order must
					// be kept.
					page.Header.Width = stream.ReadInt16();
					page.Header.Height = stream.ReadInt16();
					break;
				case ICAMarkers.IMAGEENCODE:
					page.Header.CompressionType = stream.ReadByte();
					page.Header.CompressionRecordId = stream.ReadByte();
					// A 2-byte field sets FillOrder 1 and leaves BitOrder unchanged. A 3-byte
					// field reads BitOrder as its third byte, and FillOrder becomes 1 when
					// BitOrder is 0 and 2 otherwise. Other lengths set neither field.
					switch (length)
					{
					case 0x02:
						page.Header.FillOrder = 1;
						break;
					case 0x03:
						page.Header.BitOrder = stream.ReadByte();
						page.Header.FillOrder = (byte)((page.Header.BitOrder == 0) ? 1 : 2);
						break;
					}
					break;
				case ICAMarkers.IDESIZE:
					page.Header.IdeSize = stream.ReadByte();
					break;
				// The table's contents are skipped, not loaded.
				case ICAMarkers.LUT:
					stream.Seek((long)length, StreamPosition.CURRENT);
					break;
				default:
					// A field this reader does not use: its payload is stepped over.
					stream.Seek((long)payload, StreamPosition.CURRENT);
					break;
				}
			} while (marker != ICAMarkers.IMAGEDATA);
			return page;
		  }

		  /// <summary>
		  /// Parses the header and gives the page a two-entry palette, black at index 0 and white
		  /// at index 1. Only when loadMetadata is set does it attach a tree of nine leaves with
		  /// ids 1001 to 1009, holding width, height, IdeSize, XRes, YRes, BitOrder, SizeUnits,
		  /// CompressionType and FillOrder in that order.
		  /// </summary>
		  public override CodecPage CreateReader(FileHandle stream, int pageIndex, bool loadMetadata, LoadOptions options)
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

		  /// <summary>
		  /// Offers the builder one color-space entry, for I, so saved pages go through that space.
		  /// </summary>
		  public override PageWriter CreateWriter(ImGearRasterPage page, LoadOptions options, ImGearCompressions compression, ImGearSaveOptions saveOptions, bool flag)
		  {
			ArrayList colorSpaces = new ArrayList();
			colorSpaces.Add(new ColorSpaceEntry(ImGearColorSpaceIDs.I, 1, 0, null));
			PageWriter writer = ColorSpaceBuilder.Build(page, colorSpaces, saveOptions, flag);
			return writer;
		  }

		  /// <summary>
		  /// Accepts a stream only if it has at least two bytes, the first 0x70 and the second 0x00
		  /// or 0x04. WriteFileHeader starts with 112, 0, which is 0x70 0x00 and passes.
		  /// </summary>
		  public override bool IsSignatureValid(FileHandle stream)
		  {
			if (!stream.CanReachPosition(2L))
			{
				return false;
			}
			byte[] signature = stream.ReadBytes(2);
			if (signature[0] != 0x70)
			{
				return false;
			}
			// A nonzero second byte passes only when it is 0x04.
			if (signature[1] != 0x00)
			{
				return signature[1] == 0x04;
			}
			return true;
		  }

		  /// <summary>
		  /// The options type adds nothing to the base options.
		  /// </summary>
		  public override LoadOptions CreateDefaultOptions()
		  {
			IocaOptions options = new IocaOptions();
			return options;
		  }

		  /// <summary>
		  /// Allocates a 1-bit, single-channel page at the header's size, copies the resolution and
		  /// attaches whatever metadata CreateReader set. Pixels are filled later by FillPage.
		  /// </summary>
		  public override ImGearRasterPage ReadPage(CodecPage codecPage)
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

		  /// <summary>
		  /// Writes big-endian data: the header first, then the rows from top to bottom. AUTO is
		  /// encoded as G3. PACKED_BITS, and any compression without a case here, writes the header
		  /// only.
		  /// </summary>
		  public override void WritePage(ImGearRasterPage page, FileHandle stream, int pageNumber, ImGearCompressions compression, ImGearSavingModes savingMode, ImGearSaveOptions saveOptions, LoadOptions options)
		  {
			stream.Order = ByteOrder.BIG_ENDIAN;
			IocaOptions iocaOptions = (IocaOptions)options;
			using (PageWriter writer = base.BeginSave(page, options, compression, saveOptions))
			{
				// When BeginSave gives no writer, the save fails with CANT_SAVE_FORMAT before any
				// bytes are written.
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
					// G3 uses end-of-line scanline mode, and FinishEncoding receives true only on
					// this path.
					LiteralStream segment = new LiteralStream(stream.BaseStream, stream.Order, false, 8153);
					ImageEncoder encoder = new RunLengthEncoder(segment, false, false, page.DIB.Width, ScanlineMode.EndOfLine, false, false);
					encoder.BeginEncoding();
					for (int row = 0; row < page.DIB.Height; row++)
					{
						ImGearArrayRef raster = writer.GetRaster(page.DIB, row, writer);
						int[] pixels = (int[])raster.Content;
						// A row with no content is replaced by a blank raster, so every path still
						// writes Height rows.
						if (pixels == null)
						{
							pixels = ImageTransforms.RasterHelper.CreateBlankRaster(page.DIB.Width);
						}
						// The last argument marks the final row so the encoder can close the data.
						encoder.EncodeLine(stream, pixels, page.DIB.Width, row == page.DIB.Height - 1);
					}
					encoder.FinishEncoding(true);
					// The encoder finishes first and the segment is flushed second, so all
					// buffered bits reach the output.
					segment.FlushBlock(true);
					break;
				}
				case ImGearCompressions.CCITT_G4:
				{
					LiteralStream segment = new LiteralStream(stream.BaseStream, stream.Order, false, 8153);
					ImageEncoder encoder = new HuffmanEncoder(segment, false, false, page.DIB.Width);
					encoder.BeginEncoding();
					for (int row = 0; row < page.DIB.Height; row++)
					{
						ImGearArrayRef raster = writer.GetRaster(page.DIB, row, writer);
						int[] pixels = (int[])raster.Content;
						if (pixels == null)
						{
							pixels = ImageTransforms.RasterHelper.CreateBlankRaster(page.DIB.Width);
						}
						encoder.EncodeLine(stream, pixels, page.DIB.Width, row == page.DIB.Height - 1);
					}
					encoder.FinishEncoding();
					segment.FlushBlock(true);
					break;
				}
				case ImGearCompressions.IBM_MMR:
				{
					// Uses the same encoder as G4, and GetMaxWidth returns 8153, the same block
					// length. The pixel data is therefore written identically, and only the header
					// id differs: 1 here, 130 for G4.
					LiteralStream segment = new LiteralStream(stream.BaseStream, stream.Order, false, GetMaxWidth());
					ImageEncoder encoder = new HuffmanEncoder(segment, false, false, page.DIB.Width);
					encoder.BeginEncoding();
					for (int row = 0; row < page.DIB.Height; row++)
					{
						ImGearArrayRef raster = writer.GetRaster(page.DIB, row, writer);
						int[] pixels = (int[])raster.Content;
						if (pixels == null)
						{
							pixels = ImageTransforms.RasterHelper.CreateBlankRaster(page.DIB.Width);
						}
						encoder.EncodeLine(stream, pixels, page.DIB.Width, row == page.DIB.Height - 1);
					}
					encoder.FinishEncoding();
					segment.FlushBlock(true);
					break;
				}
				case ImGearCompressions.NONE:
				{
					LiteralStream segment = new LiteralStream(stream.BaseStream, stream.Order, false, 8153);
					// One bit per pixel, rounded up to whole bytes, so a width of 10 gives 2
					// bytes.
					byte[] bits = new byte[(page.DIB.Width + 7) / 8];
					for (int row = 0; row < page.DIB.Height; row++)
					{
						ImGearArrayRef raster = writer.GetRaster(page.DIB, row, writer);
						int[] pixels = (int[])raster.Content;
						if (pixels == null)
						{
							pixels = ImageTransforms.RasterHelper.CreateBlankRaster(page.DIB.Width);
						}
						// Packed with white set; the data has black set and the bits past the width clear.
						ImageTransforms.RasterHelper.UnpackRuns(pixels, bits, 0, page.DIB.Width);
						for (int i = 0; i < bits.Length; i++)
						{
							// The mask keeps the top Min(8, remaining) bits. With width 10, byte 0
							// keeps all 8 bits (0xFF00 >> 8 = 0xFF), and byte 1 keeps the top 2
							// bits (0xFF00 >> 2 = 0x3FC0, low byte 0xC0).
							segment.WriteByte((byte)(~bits[i] & (0xFF00 >> System.Math.Min(8, page.DIB.Width - i * 8))));
						}
					}
					segment.FlushBlock(true);
					break;
				}
				case ImGearCompressions.PACKED_BITS:
					break;
				}
			}
		  }

		  /// <summary>
		  /// Writes fixed marker bytes and then a field with length 9, followed by exactly nine
		  /// bytes: unit, X and Y resolution, width and height, with the last four as 16-bit
		  /// values. Next comes a 2-byte encoding field (compression id, then 1) and a final
		  /// three-byte field. ReadHeader treats a 2-byte encoding field as FillOrder 1.
		  /// </summary>
		  internal static void WriteFileHeader(ImGearRasterPage page, FileHandle stream, ImGearCompressions compression)
		  {
			stream.WriteByte(112);
			stream.WriteByte(0);
			stream.WriteByte(145);
			stream.WriteByte(1);
			stream.WriteByte(255);
			stream.WriteByte(148);
			stream.WriteByte(9);
			ImGearResolution resolution = (ImGearResolution)((ImGearPage)page).DIB.ImageResolution;
			byte unitBase;
			// Metric units are converted to per ten centimetres (unit 1), and inch units to per
			// ten inches (unit 0). Any other unit is written as 2 without conversion.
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
			stream.WriteByte(unitBase);
			// Each resolution is written as numerator divided by denominator using integer
			// division, so 3001/2 is written as 1500.
			stream.WriteUInt16((ushort)(resolution.XNumerator / resolution.XDenominator));
			stream.WriteUInt16((ushort)(resolution.YNumerator / resolution.YDenominator));
			stream.WriteUInt16((ushort)((ImGearPage)page).DIB.Width);
			stream.WriteUInt16((ushort)((ImGearPage)page).DIB.Height);
			byte compressionId;
			// These ids match the codes FillPage decodes: 128 (0x80) for G3, 130 (0x82) for G4, 1
			// for MMR and 3 for uncompressed. The default id 0 falls into FillPage's error branch.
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
			case ImGearCompressions.NONE:
				compressionId = 3;
				break;
			default:
				compressionId = 0;
				break;
			}
			stream.WriteByte(149);
			stream.WriteByte(2);
			stream.WriteByte(compressionId);
			stream.WriteByte(1);
			stream.WriteByte(150);
			stream.WriteByte(1);
			stream.WriteByte(1);
		  }

		  private void WriteHeader(ImGearRasterPage page, FileHandle stream, IocaOptions options, PageWriter writer, ImGearCompressions compression)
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
			/// <summary>
			/// Filled by ReadHeader and read by FillPage, ReadPage, CreateReader and
			/// GetCompression.
			/// </summary>
			public IocaHeader Header;

			public IocaPage()
			{
			}

			/// <summary>
			/// Maps the header's compression byte to a library value; unlisted codes give AUTO.
			/// Both 0x03 and 0x0b map to NONE, although FillPage decodes only 0x03.
			/// </summary>
			public override ImGearCompressions GetCompression()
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
