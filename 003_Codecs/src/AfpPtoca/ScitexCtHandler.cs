/*
 * Reads and writes single-page CMYK continuous-tone raster files with a fixed layout: a name field
 * at offset 0, a two-byte type code and a block size at 0x50, image parameters at 0x400, and pixel
 * rows from 0x800. IsSignatureValid looks for a marker string in the first 0x50 bytes and for "CT"
 * at 0x50. For loading, CreateReader parses the header into a PageHeader, ReadPage allocates an
 * empty page of that size, and FillPage decodes the rows into it. For saving, WritePage writes the
 * header and then the rows. Each stored row holds one plane per channel, padded to an even width,
 * and every byte is stored as 255 minus its value in both directions.
 */
using ImageGear.Core;
using ImageGear.Formats;
using System;
using System.Collections;
using System.IO;
using FormatCapabilities;
using ImageDataDescriptors;
using ToolkitModules;
using CodecModel;
using PageWriting;
using CodecColorSpaces;

namespace AfpPtoca
{
	internal sealed class ScitexCtHandler : App.Imaging.Resampling.RasterCodec
	{
		public ScitexCtHandler()
		{
			Initialize();
		}

		#region RasterCodec implementation

		/// <summary>
		/// Accepts only AUTO or NONE compression and returns null for any other. Otherwise it hands
		/// ColorSpaceBuilder a single target entry, 8-bit CMYK, so the page is prepared as CMYK for
		/// the encoder.
		/// </summary>
		public override PageWriter CreateWriter(ImGearRasterPage page, LoadOptions options, ImGearCompressions compression, ImGearSaveOptions saveOptions, bool convert)
		{
			switch (compression)
			{
				case ImGearCompressions.AUTO:
				case ImGearCompressions.NONE:
					break;

				default:
					return null;
			}

			ArrayList raf = new ArrayList();
			raf.Add(new ColorSpaceEntry(ImGearColorSpaceIDs.CMYK, 8, 0, null));
			PageWriter decOrEnc = ColorSpaceBuilder.Build(page, raf, saveOptions, convert);

			return decOrEnc;
		}

		private void Initialize()
		{
			m_ID = ImGearFormats.SCI;
			m_Name = EncodedStrings.StringTableFirst.GetString(0x4B4FB4D0);
			m_FullName = EncodedStrings.StringTableFirst.GetString(0x4B4FB4D9);
			m_DefaultExtension = EncodedStrings.StringTableFirst.GetString(0x4B4FB4D8);
		}

		/// <summary>
		/// The header text is lowercased before the marker search, so the search ignores case. The
		/// two bytes at 0x50 must then read exactly 'C','T'.
		/// </summary>
		public override bool IsSignatureValid(FileHandle stream)
		{
			if (!stream.CanReachPosition(80))
				return false;

			stream.Order = ByteOrder.BIG_ENDIAN;

			byte[] hdr = stream.ReadBytes(0x50);
			String s = TextBytes.ByteEncoding.GetString(hdr);
			s = s.ToLower();

			if (s.IndexOf(EncodedStrings.StringTableFirst.GetString(0x4B4FB4AF)) < 0)
				return false;

			stream.Seek(0x50L, StreamPosition.BEGIN);
			hdr = stream.ReadBytes(2);

			if (hdr[0] != 'C' ||	// header.nType == SCITEXTYPE_CT
				hdr[1] != 'T')
				return false;

			return true;
		}

		/// <summary>
		/// Allocates the page only, as 8 bits for each of the four CMYK channels. FillPage supplies
		/// the pixels later. codecPage must be the PageHeader built by CreateReader, or the cast
		/// throws.
		/// </summary>
		public override ImGearRasterPage ReadPage(CodecPage codecPage)
		{
			int[] cbpp = { 8, 8, 8, 8 };
			ImGearColorSpace colSpace = new ImGearColorSpace(ImGearColorSpaceIDs.CMYK);
			PageHeader raf = (PageHeader) codecPage;
			ImGearRasterPage empty = new ImGearRasterPage(raf.ctParam.WidthInPixels, raf.ctParam.HeightInPixels, colSpace, cbpp, false);
			return empty;
		}

		public override int GetPageCount(FileHandle stream, LoadOptions options)
		{
			return 1;
		}

		/// <summary>
		/// Writes the fixed-offset header and leaves the stream at 0x800, where WritePixels and
		/// FillPage expect pixel data. The header is also kept in options.hdr.
		/// </summary>
		private void WriteHeader(ImGearRasterPage page, FileHandle stream, int pageIndex, ScitexSaveOptions options)
		{
			PageHeader hdr = new PageHeader();

			// The name field gets the file name after the last separator only when a
			// CompressedStream wraps a FileStream. If no separator is found, or the stream is of
			// another kind, the default name below is used.
			if (stream is CompressedStream &&
				stream.BaseStream is FileStream)
			{
				string path = ((FileStream)stream.BaseStream).Name;
				int slashpos = path.LastIndexOf(EncodedStrings.StringDecoderB.DecodeString(0x4B4FB4DB));
				if (slashpos >= 0)
					hdr.sFilename = TextBytes.ByteEncoding.GetBytes(path.Remove(0, slashpos + 1));
			}

			if (hdr.sFilename == null)
				hdr.sFilename = TextBytes.ByteEncoding.GetBytes(EncodedStrings.StringTableFirst.GetString(0x4B4FB4DF));

			hdr.nType = FileNameHelper.ScitexType.SCITEXTYPE_CT;
			hdr.nBlockSize = 0;
			// Mask 0x0f sets bits 0 to 3, so FillPage maps the four stored planes to channels 0 to
			// 3 in order. ScanDirection 0 means rows run top-down and are not mirrored, which
			// matches the order WritePixels emits them. The physical size is written as zero.
			hdr.ctParam.UnitsOfMeasurement = 1;
			hdr.ctParam.NumColorSeparations = 4;	// CMYK
			hdr.ctParam.SeparationsBitMask = FileNameHelper.DefinedSeparations(0x0f);
			hdr.ctParam.HeightInUnits = 0.0;
			hdr.ctParam.WidthInUnits = 0.0;
			hdr.ctParam.HeightInPixels = (int)page.DIB.Height;
			hdr.ctParam.WidthInPixels = (int)page.DIB.Width;
			hdr.ctParam.ScanDirection = 0;

			stream.Order = ByteOrder.BIG_ENDIAN;

			stream.WriteBytes(hdr.sFilename);
			stream.Seek(0x50L, StreamPosition.BEGIN);
			stream.WriteInt16((short)hdr.nType);
			FileNameHelper.WriteInteger(stream, hdr.nBlockSize);
			stream.Seek(0x400L, StreamPosition.BEGIN);
			stream.WriteByte(hdr.ctParam.UnitsOfMeasurement);
			stream.WriteByte(hdr.ctParam.NumColorSeparations);
			stream.WriteInt16((short)hdr.ctParam.SeparationsBitMask);
			FileNameHelper.WriteReal(stream, hdr.ctParam.HeightInUnits);
			FileNameHelper.WriteReal(stream, hdr.ctParam.WidthInUnits);
			FileNameHelper.WriteInteger(stream, hdr.ctParam.HeightInPixels);
			FileNameHelper.WriteInteger(stream, hdr.ctParam.WidthInPixels);
			stream.WriteByte(hdr.ctParam.ScanDirection);
			stream.Seek(0x800L, StreamPosition.BEGIN);

			options.hdr = hdr;
		}

		/// <summary>
		/// Converts each interleaved CMYK row to planar form. For example, width 5 gives planeWidth
		/// 6 and a 24-byte row, with pixel i's channels at i, 6+i, 12+i and 18+i. The padding bytes
		/// at 5, 11, 17 and 23 are never written, so they stay zero in the reused buffer.
		/// </summary>
		private void WritePixels(ImGearRasterPage page, FileHandle stream, ScitexSaveOptions options, PageWriter writer)
		{
			int width = ((int)page.DIB.Width);
			int height = ((int)page.DIB.Height);
			int planeWidth;
			if ((planeWidth = width) % 2 != 0)
				planeWidth++;	// rounded to next even number of pixels
			int secondPlane = planeWidth + planeWidth;
			int thirdPlane = secondPlane + planeWidth;

			int rowSize = planeWidth * 4;
			byte[] buffer = new byte[rowSize];

			for (int row = 0; row < height; row++)
			{
				// The loop below assumes GetRaster yields four bytes per pixel, starting at
				// result.Offset.
				ImGearArrayRef result = writer.GetRaster(page.DIB, row, writer);
				byte[] source = (byte[])result.Content;
				int index = result.Offset;

				for (int i = 0; i < width; i++)	// interleaved->planar transform
				{
					buffer[i] = (byte)(255 - source[index++]);
					buffer[i + planeWidth] = (byte)(255 - source[index++]);
					buffer[i + secondPlane] = (byte)(255 - source[index++]);
					buffer[i + thirdPlane] = (byte)(255 - source[index++]);
				}

				stream.WriteBytes(buffer);
			}
		}

		/// <summary>
		/// options is cast to ScitexSaveOptions, so it must come from CreateDefaultOptions. A null
		/// writer raises CANT_SAVE_FORMAT before anything is written. The writer is disposed once
		/// the header and pixels are out.
		/// </summary>
		public override void WritePage(ImGearRasterPage page, FileHandle stream, int pageIndex, ImGearCompressions compression, ImGearSavingModes savingMode, ImGearSaveOptions saveOptions, LoadOptions options)
		{
			ScitexSaveOptions hdr = (ScitexSaveOptions)options;

			if (compression == ImGearCompressions.AUTO)
				compression = ImGearCompressions.NONE;

			using (PageWriter enc = BeginSave(page, options, compression, saveOptions))
			{
				if (enc == null)
					ImGearException.ThrowError(ImGearErrorCodes.CANT_SAVE_FORMAT, EncodedStrings.StringTableFirst.GetString(0x4B4FB4C2), (int)ImGearFormats.SCI, (int)compression);

				WriteHeader(page, stream, pageIndex, hdr);
				WritePixels(page, stream, hdr, enc);
			}
		}

		public override LoadOptions CreateDefaultOptions()
		{
			ScitexSaveOptions hdr = new ScitexSaveOptions();
			return hdr;
		}

		/// <summary>
		/// Reads the header fields at their fixed offsets and rejects a zero or negative width or
		/// height. A metadata tree root is always attached. Leaves tagged 4100 to 4109 are added
		/// only when readMetadata is set, one per field, in header order.
		/// </summary>
		public override CodecPage CreateReader(FileHandle stream, int pageIndex, bool readMetadata, LoadOptions options)
		{
			PageHeader hdr = new PageHeader();

			stream.Seek(0x50L, StreamPosition.BEGIN);

			hdr.nType = (FileNameHelper.ScitexType)stream.ReadInt16();

			hdr.nBlockSize = FileNameHelper.ReadInteger(stream);

			stream.Seek(0x400L, StreamPosition.BEGIN);

			hdr.ctParam.UnitsOfMeasurement = stream.ReadByte();
			hdr.ctParam.NumColorSeparations = stream.ReadByte();
			hdr.ctParam.SeparationsBitMask = (ushort)stream.ReadInt16();
			hdr.ctParam.SeparationsBitMask = FileNameHelper.DefinedSeparations(hdr.ctParam.SeparationsBitMask);
			hdr.ctParam.HeightInUnits = FileNameHelper.ReadReal(stream);
			hdr.ctParam.WidthInUnits = FileNameHelper.ReadReal(stream);
			hdr.ctParam.HeightInPixels = FileNameHelper.ReadInteger(stream);
			hdr.ctParam.WidthInPixels = FileNameHelper.ReadInteger(stream);
			hdr.ctParam.ScanDirection = stream.ReadByte();

			if (hdr.ctParam.HeightInPixels <= 0 || hdr.ctParam.WidthInPixels <= 0)
				ImGearException.ThrowError(ImGearErrorCodes.INVALID_HEADER_FOR_FORMAT);

			hdr.SetMetadata(new ImGearMetadataTree(ImGearMetadataFormats.SCI, 0x0011));	// SCI Tree root

			if (readMetadata)
			{
				hdr.GetMetadata().Children.Add(new ImGearMetadataLeaf(ImGearMetadataFormats.SCI, 4100, hdr.nType, ImGearNativeDataTypes.INT32, false));
				hdr.GetMetadata().Children.Add(new ImGearMetadataLeaf(ImGearMetadataFormats.SCI, 4101, hdr.nBlockSize, ImGearNativeDataTypes.INT32, false));
				hdr.GetMetadata().Children.Add(new ImGearMetadataLeaf(ImGearMetadataFormats.SCI, 4102, hdr.ctParam.UnitsOfMeasurement, ImGearNativeDataTypes.INT8S, false));
				hdr.GetMetadata().Children.Add(new ImGearMetadataLeaf(ImGearMetadataFormats.SCI, 4103, hdr.ctParam.NumColorSeparations, ImGearNativeDataTypes.INT8S, false));
				hdr.GetMetadata().Children.Add(new ImGearMetadataLeaf(ImGearMetadataFormats.SCI, 4104, hdr.ctParam.SeparationsBitMask, ImGearNativeDataTypes.NDT_INT16, false));
				hdr.GetMetadata().Children.Add(new ImGearMetadataLeaf(ImGearMetadataFormats.SCI, 4105, hdr.ctParam.HeightInUnits, ImGearNativeDataTypes.FLOAT64, false));
				hdr.GetMetadata().Children.Add(new ImGearMetadataLeaf(ImGearMetadataFormats.SCI, 4106, hdr.ctParam.WidthInUnits, ImGearNativeDataTypes.FLOAT64, false));
				hdr.GetMetadata().Children.Add(new ImGearMetadataLeaf(ImGearMetadataFormats.SCI, 4107, hdr.ctParam.HeightInPixels, ImGearNativeDataTypes.INT32, false));
				hdr.GetMetadata().Children.Add(new ImGearMetadataLeaf(ImGearMetadataFormats.SCI, 4108, hdr.ctParam.WidthInPixels, ImGearNativeDataTypes.INT32, false));
				hdr.GetMetadata().Children.Add(new ImGearMetadataLeaf(ImGearMetadataFormats.SCI, 4109, hdr.ctParam.ScanDirection, ImGearNativeDataTypes.INT8S, false));
			}

			return hdr;
		}

		/// <summary>
		/// Validates the header against the allocated page, then decodes each stored row straight
		/// into the DIB's own pixel array.
		/// </summary>
		public override void FillPage(ImGearRasterPage page, FileHandle stream, CodecPage codecPage)
		{
			PageHeader hdr = (PageHeader)codecPage;
			int width = hdr.ctParam.WidthInPixels;
			int planeWidth = width;
			short mask = 0x0001;
			int planeCount = 0;
			byte[] planes = new byte[4];
			byte[] row = null;
			byte[] raw_source = null;

			if (hdr.ctParam.NumColorSeparations > 4)
				ImGearException.ThrowError(ImGearErrorCodes.INVALID_HEADER_FOR_FORMAT);

			if (width <= 0 || hdr.ctParam.HeightInPixels <= 0 ||
				width > (int)page.DIB.Width || hdr.ctParam.HeightInPixels > (int)page.DIB.Height)
				ImGearException.ThrowError(ImGearErrorCodes.INVALID_IMAGE_DIMENSIONS);

			if ((int)stream.Seek(0x800L, StreamPosition.BEGIN) != 0x800)
				ImGearException.ThrowError(ImGearErrorCodes.DATA_STREAM_INCOMPLETE);

			if (planeWidth % 2 != 0)
				planeWidth++;	// rounded to next even number of pixels

			// Each set bit among the first NumColorSeparations bits adds one stored plane, and
			// planes[] records its target channel. For example, four separations with mask 0x0b
			// give planes {0,1,3}. The third stored plane then fills channel 3, and channel 2 is
			// left untouched.
			for (int sep = 0; sep < hdr.ctParam.NumColorSeparations; sep++, mask <<= 1)
			{
				if ((mask & hdr.ctParam.SeparationsBitMask) != 0)
					planes[planeCount++] = (byte)sep;
			}

			int rowSize = planeCount * planeWidth;
			// RowWidth is the DIB stride rounded up to 32 bits. For example, width 5 at 32 bits
			// per pixel gives 160+31=191, masked to 160 bits, which is 20 bytes. A width of 3
			// gives 12 bytes.
			int RowWidth = ((int)page.DIB.Width * (int)page.DIB.BitDepth + 31 & ~31) >> 3;
			const int bpp = 4;	// cmyk
			raw_source = (byte[])((FormatCodecs.ColorDib)page.DIB).GetImage().Content;

			int rowOffset = 0;
			// When scan bit 0 is set, rows are stored bottom-up. Filling therefore starts at the
			// last DIB row and steps back one stride per stored row.
			if ((hdr.ctParam.ScanDirection & 1) != 0)
				rowOffset += RowWidth * (hdr.ctParam.HeightInPixels - 1);

			for (int y = 0; y < hdr.ctParam.HeightInPixels; y++)
			{
				row = stream.ReadBytes(rowSize);
				if (row == null || row.Length != rowSize)
					ImGearException.ThrowError(ImGearErrorCodes.CANT_READ_PIXELS);

				int dest = rowOffset;
				for (int x = 0; x < width; x++, dest += bpp)
				{
					int src;
					// When scan bit 1 is set, each row is stored mirrored, so destination pixel x
					// is read from stored column width-1-x.
					if ((hdr.ctParam.ScanDirection & 2) != 0)
						src = width - 1 - x;
					else
						src = x;

					// src moves forward by planeWidth to reach the same column in the next plane.
					// Each byte is inverted into the channel recorded for that plane.
					for (int k = 0; k < planeCount; k++, src += planeWidth)
						raw_source[dest + planes[k]] = (byte)(255 - row[src]);
				}

				if ((hdr.ctParam.ScanDirection & 1) != 0)
					rowOffset -= RowWidth;
				else
					rowOffset += RowWidth;
			}
		}
#endregion

		/// <summary>
		/// Holds the parsed or generated header. It is the CodecPage passed from CreateReader to
		/// ReadPage and FillPage, and its data is always uncompressed.
		/// </summary>
		private class PageHeader : CodecPage
		{
			public int nBlockSize;

			public CtParameters ctParam;

			public FileNameHelper.ScitexType nType;

			public byte[] sFilename;

			public override ImGearCompressions GetCompression()
			{
				return ImGearCompressions.NONE;
			}

			/// <summary>
			/// This is a value type held in a field, so assignments such as
			/// hdr.ctParam.WidthInPixels change the header's own copy in place.
			/// </summary>
			public struct CtParameters
			{
				public byte UnitsOfMeasurement;
				public byte NumColorSeparations;
				public ushort SeparationsBitMask;
				public double HeightInUnits;
				public double WidthInUnits;
				public int HeightInPixels;
				public int WidthInPixels;
				public byte ScanDirection;
			}
		};

		/// <summary>
		/// Options object for the save path, which carries the header that WriteHeader produced.
		/// </summary>
		private class ScitexSaveOptions : LoadOptions
		{
			public PageHeader hdr;
		};
	}
}
