/*
 * Reads a single-page, run-length encoded raster format whose header is a run of big-endian 16-bit
 * fields. CreateReader reads and checks that header and can record its fields as metadata. It also
 * builds a palette and stores a row decoder on the header, chosen by plane count (1, 4 or 8).
 * ReadPage then allocates an empty page sized from the header, and FillPage runs the stored
 * decoder, so CreateReader must run first on the same header object. Saving goes through
 * BeginSave, and when that yields no writer a CANT_SAVE_FORMAT error is reported.
 */
using System;
using ImageGear.Core;
using ImageGear.Formats;
using ImageDataDescriptors;
using ToolkitModules;
using CodecModel;
using PageWriting;

namespace RasterFormats
{
	internal sealed class RasterPageFormat : App.Imaging.Resampling.RasterCodec
	{
		/// <summary>
		/// Shared shape of the three row decoders; CreateReader stores one on the header and
		/// FillPage invokes it.
		/// </summary>
		private delegate void RowDecoder(ImGearRasterPage page, FileHandle stream, FormatHeader header);

		/// <summary>
		/// Holds the header fields in file order and carries the palette, metadata and chosen
		/// decoder from CreateReader to ReadPage and FillPage.
		/// </summary>
		private class FormatHeader : CodecPage
		{
			public short Version;

			public short HeaderLength;

			public short NumberOfPlanes;

			public short PatternLength;

			public short PixelWidth;

			public short PixelHeight;

			public short ScanLineWidth;

			public short NumberOfLines;

			/// <summary>
			/// Present only in 9-field headers, otherwise 0; ReadPage treats the value 1 as a
			/// request for an RGB color space instead of I.
			/// </summary>
			public short BitImageFlag;

			public RowDecoder decoder;

			public FormatHeader()
			{
			}

			/// <summary>
			/// The caller must set big-endian order first, as CreateReader does; a header length of
			/// 8 consumes 16 bytes and a length of 9 consumes 18, so the stream ends up just past
			/// the header in both cases.
			/// </summary>
			public void ReadHeaderFields(FileHandle stream)
			{
				Version = stream.ReadInt16();
				HeaderLength = stream.ReadInt16();
				NumberOfPlanes = stream.ReadInt16();
				PatternLength = stream.ReadInt16();
				PixelWidth = stream.ReadInt16();
				PixelHeight = stream.ReadInt16();
				ScanLineWidth = stream.ReadInt16();
				NumberOfLines = stream.ReadInt16();
				if (HeaderLength == 9)
				{
					BitImageFlag = stream.ReadInt16();
				}
				else
				{
					BitImageFlag = 0;
				}
			}

			/// <summary>
			/// Every page read through this codec reports RLE compression.
			/// </summary>
			[System.Runtime.CompilerServices.SpecialName]
			public override ImGearCompressions GetCompression()
			{
				return ImGearCompressions.RLE;
			}
		}

		public RasterPageFormat()
		{
			InitializeFormatInfo();
			InitializeOptions();
		}

		public override PageWriter CreateWriter(ImGearRasterPage page, LoadOptions options, ImGearCompressions compression, ImGearSaveOptions saveOptions, bool append)
		{
			return null;
		}

		/// <summary>
		/// Page size comes from ScanLineWidth and NumberOfLines, not PixelWidth and PixelHeight,
		/// with a single channel of NumberOfPlanes bits; pixel data is written later by FillPage.
		/// </summary>
		public override ImGearRasterPage ReadPage(CodecPage codecPage)
		{
			FormatHeader header = (FormatHeader)codecPage;
			int[] array = new int[1] { header.NumberOfPlanes };
			ImGearRasterPage imGearRasterPage = null;
			ImGearColorSpace imGearColorSpace = new ImGearColorSpace(ImGearColorSpaceIDs.I);
			if (header.BitImageFlag == 1)
			{
				imGearColorSpace = new ImGearColorSpace(ImGearColorSpaceIDs.RGB);
			}
			imGearRasterPage = new ImGearRasterPage(header.ScanLineWidth, header.NumberOfLines, imGearColorSpace, array, initialize: false);
			// The resolution has no absolute units and a 0/1 ratio on both axes.
			ImGearResolution imGearResolution = default(ImGearResolution);
			imGearResolution.Units = ImGearResolutionUnits.NO_ABS;
			imGearResolution.YNumerator = (imGearResolution.XNumerator = 0);
			imGearResolution.YDenominator = (imGearResolution.XDenominator = 1);
			((ImGearPage)imGearRasterPage).DIB.ImageResolution = imGearResolution;
			((ImGearPage)imGearRasterPage).Metadata.Child = header.GetMetadata();
			return imGearRasterPage;
		}

		/// <summary>
		/// The first two big-endian shorts must be 1 and then 9 or 8, which are the Version and
		/// HeaderLength values that ReadHeaderFields reads next.
		/// </summary>
		public override bool IsSignatureValid(FileHandle stream)
		{
			bool result = false;
			byte[] signature = new byte[4];
			signature = stream.ReadBytes(signature.Length);
			if (signature[0] == 0 && signature[1] == 1 && signature[2] == 0 && (signature[3] == 9 || signature[3] == 8))
			{
				result = true;
			}
			return result;
		}

		public override CodecPage CreateReader(FileHandle stream, int pageIndex, bool readMetadata, LoadOptions options)
		{
			stream.Order = ByteOrder.BIG_ENDIAN;
			FormatHeader header = new FormatHeader();
			header.ReadHeaderFields(stream);
			// Zero or negative dimensions are rejected before any metadata or palette work; a
			// PatternLength of 0 passes.
			if (header.ScanLineWidth <= 0 || header.NumberOfLines <= 0 || header.PatternLength < 0)
			{
				ImGearException.ThrowError(ImGearErrorCodes.INVALID_HEADER_FOR_FORMAT, EncodedStrings.StringTableFirst.GetString(1263514836));
			}
			if (readMetadata)
			{
				// Only the first six header fields become INT32 leaves, at indices 0 to 5; the
				// pixel size and the bit image flag are not recorded.
				header.SetMetadata(new ImGearMetadataTree(ImGearMetadataFormats.PIX, 36));
				header.GetMetadata().Children.Add(new ImGearMetadataLeaf(ImGearMetadataFormats.PIX, 0, header.Version, ImGearNativeDataTypes.INT32, true));
				header.GetMetadata().Children.Add(new ImGearMetadataLeaf(ImGearMetadataFormats.PIX, 1, header.HeaderLength, ImGearNativeDataTypes.INT32, true));
				header.GetMetadata().Children.Add(new ImGearMetadataLeaf(ImGearMetadataFormats.PIX, 2, header.NumberOfPlanes, ImGearNativeDataTypes.INT32, true));
				header.GetMetadata().Children.Add(new ImGearMetadataLeaf(ImGearMetadataFormats.PIX, 3, header.PatternLength, ImGearNativeDataTypes.INT32, true));
				header.GetMetadata().Children.Add(new ImGearMetadataLeaf(ImGearMetadataFormats.PIX, 4, header.ScanLineWidth, ImGearNativeDataTypes.INT32, true));
				header.GetMetadata().Children.Add(new ImGearMetadataLeaf(ImGearMetadataFormats.PIX, 5, header.NumberOfLines, ImGearNativeDataTypes.INT32, true));
			}
			// The loops below write 2, 16 or 256 entries, so they depend on the size returned for
			// 1, 4 or 8 planes.
			header.SetPalette(new ImGearRGBQuad[LineBuffer.GetPaletteSize(header.NumberOfPlanes)]);
			switch (header.NumberOfPlanes)
			{
			// Entry 0 gets 255*(1-0)=255, which is white, and entry 1 gets 255*(1-1)=0, which is
			// black.
			case 1:
				header.decoder = DecodeOneBitRows;
				for (int i = 0; i < 2; i++)
				{
					header.GetPalette()[i].Red = (byte)(255 * (1 - i));
					header.GetPalette()[i].Green = (byte)(255 * (1 - i));
					header.GetPalette()[i].Blue = (byte)(255 * (1 - i));
				}
				break;
			// The 16-entry table is filled one channel at a time across the three arrays.
			case 4:
			{
				header.decoder = DecodeFourBitRows;
				ImGearRGBQuad[] obj = header.GetPalette();
				obj[0].Red = byte.MaxValue;
				obj[1].Red = byte.MaxValue;
				obj[2].Red = 0;
				obj[4].Red = 0;
				obj[5].Red = byte.MaxValue;
				obj[6].Red = 0;
				obj[7].Red = 218;
				obj[8].Red = 109;
				obj[9].Red = 182;
				obj[10].Red = 0;
				obj[11].Red = 182;
				obj[12].Red = 0;
				obj[13].Red = 182;
				obj[14].Red = 0;
				obj[15].Red = 0;
				ImGearRGBQuad[] obj2 = header.GetPalette();
				obj2[0].Green = byte.MaxValue;
				obj2[1].Green = 0;
				obj2[2].Green = byte.MaxValue;
				obj2[4].Green = 0;
				obj2[5].Green = 0;
				obj2[6].Green = byte.MaxValue;
				obj2[7].Green = 218;
				obj2[8].Green = 109;
				obj2[9].Green = 0;
				obj2[10].Green = 182;
				obj2[11].Green = 182;
				obj2[12].Green = 0;
				obj2[13].Green = 0;
				obj2[14].Green = 182;
				obj2[15].Green = 0;
				ImGearRGBQuad[] obj3 = header.GetPalette();
				obj3[0].Blue = byte.MaxValue;
				obj3[1].Blue = 0;
				obj3[2].Blue = 0;
				obj3[3].Blue = 0;
				obj3[4].Blue = byte.MaxValue;
				obj3[5].Blue = byte.MaxValue;
				obj3[6].Blue = byte.MaxValue;
				obj3[7].Blue = 218;
				obj3[8].Blue = 109;
				obj3[9].Blue = 0;
				obj3[10].Blue = 0;
				obj3[11].Blue = 0;
				obj3[12].Blue = 182;
				obj3[13].Blue = 182;
				obj3[14].Blue = 182;
				obj3[15].Blue = 0;
				break;
			}
			case 8:
				header.decoder = DecodeEightBitRows;
				// Builds an inverted gray ramp: index 0 maps to 255 and index 255 maps to 0.
				for (int j = 0; j < 256; j++)
				{
					header.GetPalette()[j].Red = (byte)(255 - j);
					header.GetPalette()[j].Green = (byte)(255 - j);
					header.GetPalette()[j].Blue = (byte)(255 - j);
				}
				break;
			// Any other plane count is reported with the same invalid-header error as bad
			// dimensions.
			default:
				ImGearException.ThrowError(ImGearErrorCodes.INVALID_HEADER_FOR_FORMAT, EncodedStrings.StringTableFirst.GetString(1263514836));
				break;
			}
			return header;
		}

		public override LoadOptions CreateDefaultOptions()
		{
			return null;
		}

		public override int GetPageCount(FileHandle stream, LoadOptions options)
		{
			return 1;
		}

		public override void WritePage(ImGearRasterPage page, FileHandle stream, int pageIndex, ImGearCompressions compression, ImGearSavingModes savingMode, ImGearSaveOptions saveOptions, LoadOptions options)
		{
			// The using block disposes the writer whenever BeginSave returns one.
			using (PageWriter writer = BeginSave(page, options, compression, saveOptions))
			{
				if (writer == null)
				{
					// Reports the requested compression code as part of the error.
					ImGearException.ThrowError(ImGearErrorCodes.CANT_SAVE_FORMAT, EncodedStrings.StringDecoderB.DecodeString(1263514860), 10, (int)compression);
				}
			}
		}

		private void InitializeOptions()
		{
		}

		private void InitializeFormatInfo()
		{
			m_ID = ImGearFormats.PIX;
			m_Name = EncodedStrings.StringTableFirst.GetString(1263514795);
			m_FullName = EncodedStrings.StringTableFirst.GetString(1263514793);
			m_DefaultExtension = EncodedStrings.StringTableFirst.GetString(1263514846);
		}

		/// <summary>
		/// Rounds the row up to a multiple of 32 bits and returns the size in bytes; for a width of
		/// 10 at 4 bits, 40+31=71, masked to 64, gives 8 bytes.
		/// </summary>
		private static int GetAlignedRowSize(int width, int bitsPerPixel)
		{
			return (width * bitsPerPixel + 31 & -32) >> 3;
		}

		private void DecodeOneBitRows(ImGearRasterPage page, FileHandle stream, FormatHeader header)
		{
			ImageScaling.BinaryDib dib = (ImageScaling.BinaryDib)((ImGearPage)page).DIB;
			// One-bit row size rounded up to whole bytes; a width of 10 gives (10+7)>>3 = 2.
			int num12 = header.ScanLineWidth + 7 >> 3;
			ScanLinePacker packer = new ScanLinePacker(((ImGearPage)page).DIB.BitDepth, num12, header.PatternLength);
			byte[] array = new byte[num12];
			int row = 0;
			// Each DecodeRows call yields one line plus m_RepeatCount; that line fills that many
			// consecutive rasters, clipped at the page height, and row advances by the same count.
			while (row < ((ImGearPage)page).DIB.Height)
			{
				packer.DecodeRows(stream, array, 0, ((ImGearPage)page).DIB.Width);
				for (int i = 0; i < packer.m_RepeatCount && row + i < ((ImGearPage)page).DIB.Height; i++)
				{
					int[] raster = ImageTransforms.RasterHelper.AllocateRaster(((ImGearDIB)dib).Width);
					ImageTransforms.RasterHelper.EncodeRuns(array, 0, raster, ((ImGearDIB)dib).Width);
					dib.Rasters[row + i] = ImageTransforms.RasterHelper.CopyRaster(raster);
				}
				row += packer.m_RepeatCount;
			}
		}

		private void DecodeFourBitRows(ImGearRasterPage page, FileHandle stream, FormatHeader header)
		{
			int ScanLineWidth = header.ScanLineWidth;
			// Passes the decoder the packed source row size and the 32-bit-aligned size of a 4-bit
			// row.
			int num = GetAlignedRowSize(((ImGearPage)page).DIB.Width, 4);
			FourPlaneDecoder decoder = new FourPlaneDecoder(((ImGearPage)page).DIB.BitDepth, ScanLineWidth + 7 >> 3, header.PatternLength, num);
			FormatCodecs.ColorDib DIB = (FormatCodecs.ColorDib)((ImGearPage)page).DIB;
			byte[] array = new byte[((ImGearPage)page).DIB.Width];
			// Exactly one raster is written per decode call, and m_RepeatCount is set back to 1
			// after each call.
			for (int i = 0; i < ((ImGearPage)page).DIB.Height; i++)
			{
				decoder.DecodeRows(stream, array, 0, ((ImGearPage)page).DIB.Width);
				decoder.m_RepeatCount = 1;
				ImGearArrayRef rasterRef = ((ImGearDIB)DIB).GetRaster(i);
				byte[] array2 = (byte[])rasterRef.Content;
				// Packs the one-byte-per-pixel buffer into nibbles at the raster's offset inside
				// the shared content array.
				ImageTransforms.RasterHelper.CopyNibbles(array, 0, array2, rasterRef.Offset, ((ImGearDIB)DIB).Width);
			}
		}

		/// <summary>
		/// Same flow as the four-plane path, but each decoded byte is copied straight into the
		/// raster.
		/// </summary>
		private void DecodeEightBitRows(ImGearRasterPage page, FileHandle stream, FormatHeader header)
		{
			int ScanLineWidth = header.ScanLineWidth;
			int num = GetAlignedRowSize(((ImGearPage)page).DIB.Width, 8);
			EightPlaneDecoder decoder = new EightPlaneDecoder(((ImGearPage)page).DIB.BitDepth, ScanLineWidth + 7 >> 3, header.PatternLength, num);
			FormatCodecs.ColorDib DIB = (FormatCodecs.ColorDib)((ImGearPage)page).DIB;
			byte[] array = new byte[((ImGearPage)page).DIB.Width];
			for (int i = 0; i < ((ImGearPage)page).DIB.Height; i++)
			{
				decoder.DecodeRows(stream, array, 0, ((ImGearPage)page).DIB.Width);
				decoder.m_RepeatCount = 1;
				ImGearArrayRef rasterRef = ((ImGearDIB)DIB).GetRaster(i);
				byte[] array2 = (byte[])rasterRef.Content;
				Array.Copy(array, 0, array2, rasterRef.Offset, ((ImGearDIB)DIB).Width);
			}
		}

		/// <summary>
		/// Uses the decoder that CreateReader stored on this same header object.
		/// </summary>
		public override void FillPage(ImGearRasterPage page, FileHandle stream, CodecPage codecPage)
		{
			FormatHeader header = (FormatHeader)codecPage;
			header.decoder(page, stream, header);
		}
	}
}
