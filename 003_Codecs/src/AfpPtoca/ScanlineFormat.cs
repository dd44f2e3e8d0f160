/*
 * Reads and writes a single-page 8-bit raster format. The file starts with a six-byte
 * little-endian header holding width, height and a reserved word. Each row follows as a record: a
 * 16-bit byte count, the run-length encoded pixels, then an end-of-line byte. IsSignatureValid and
 * CreateReader parse the header into an ImageHeader, ReadPage builds an empty 8-bit gray page from
 * it, and FillPage decodes the row records into that page. WritePage opens a PageWriter with
 * BeginSave, writes the header, then writes one record per row with pixels taken from that writer.
 */
using System;
using System.Collections;
using ImageGear.Core;
using ImageGear.Formats;
using FormatCapabilities;
using ImageDataDescriptors;
using ToolkitModules;
using CodecModel;
using PageWriting;
using CodecColorSpaces;

namespace AfpPtoca
{
	internal sealed class ScanlineFormat : App.Imaging.Resampling.RasterCodec
	{
		/// <summary>
		/// Written after every encoded row. FillPage reads and drops it whenever the decoder has
		/// not consumed it.
		/// </summary>
		public const Byte EndLineMark = 0;

		public ScanlineFormat() : base()
		{
			InitializeFormat();
			InitializeOptions();
		}

		public override PageWriter CreateWriter(ImGearRasterPage page, LoadOptions options, ImGearCompressions compression, ImGearSaveOptions saveOptions, Boolean convert)
		{
			ArrayList colorSpaces;
			PageWriter writer;

			colorSpaces = new ArrayList();
			colorSpaces.Add(new ColorSpaceEntry(ImGearColorSpaceIDs.I, 8, 0, null));
			writer = ColorSpaceBuilder.Build(page, colorSpaces, saveOptions, convert);
			return writer;
		}

		/// <summary>
		/// codecPage must be the ImageHeader returned by CreateReader, since the page size is taken
		/// from its Width and Height.
		/// </summary>
		public override ImGearRasterPage ReadPage(CodecPage codecPage)
		{
			ImageHeader header;
			Int32[] depths;
			ImGearRasterPage page;
			ImGearResolution resolution;

			header = (ImageHeader)codecPage;
			depths = new Int32[] { 8 };
			page = null;
			page = new ImGearRasterPage((Int32)header.Width, (Int32)header.Height, new ImGearColorSpace(ImGearColorSpaceIDs.Gy), depths, false);
			resolution = new ImGearResolution();
			// The format stores no physical resolution, so units are set to none with 0/1 ratios
			// on both axes.
			resolution.Units = ImGearResolutionUnits.NO_ABS;
			resolution.XNumerator = resolution.YNumerator = 0;
			resolution.XDenominator = resolution.YDenominator = 1;
			page.DIB.ImageResolution = resolution;
			// Attaches the tree built in CreateReader when readMetadata was set.
			page.Metadata.Child = header.GetMetadata();
			return page;
		}

		public override Boolean IsSignatureValid(FileHandle stream)
		{
			ImageHeader header = default;
			Boolean result = false;

			// The header is three 16-bit fields, so a stream that cannot reach byte 6 is rejected
			// without reading it.
			if (stream.CanReachPosition(6))
			{
				stream.Order = ByteOrder.LITTLE_ENDIAN;
				header = new ImageHeader();
				header.ReadFrom(stream);

				// Accepts only positive sizes and a zero reserved word. For example, 640 x 480
				// with reserved 0 passes, while a stored width with the top bit set reads back as
				// a negative Int16 and fails.
				if (header.Height > 0 && header.Height <= 32767 &&
					header.Width > 0 && header.Width <= 32767 &&
					header.Reserved == 0)
				{
					result = (Boolean)true;
				}
			}
			return result;
		}

		/// <summary>
		/// The header is read with whatever byte order the stream already has, such as the
		/// little-endian order set by IsSignatureValid. The metadata leaves are tagged 1 for
		/// height, 0 for width and 2 for reserved.
		/// </summary>
		public override CodecPage CreateReader(FileHandle stream, Int32 pageIndex, Boolean readMetadata, LoadOptions options)
		{
			ImageHeader header = default;

			header = new ImageHeader();
			header.ReadFrom(stream);
			if (readMetadata)
			{
				header.SetMetadata(new ImGearMetadataTree(ImGearMetadataFormats.PCX, 35));
				header.GetMetadata().Children.Add(new ImGearMetadataLeaf(ImGearMetadataFormats.PCX, 1, (Object)header.Height, ImGearNativeDataTypes.WORD, true));
				header.GetMetadata().Children.Add(new ImGearMetadataLeaf(ImGearMetadataFormats.PCX, 0, (Object)header.Width, ImGearNativeDataTypes.WORD, true));
				header.GetMetadata().Children.Add(new ImGearMetadataLeaf(ImGearMetadataFormats.PCX, 2, (Object)header.Reserved, ImGearNativeDataTypes.WORD, true));
			}
			return header;
		}

		public override LoadOptions CreateDefaultOptions()
		{
			return null;
		}

		public override Int32 GetPageCount(FileHandle stream, LoadOptions options)
		{
			return 1;
		}

		/// <summary>
		/// Reserved stays at its default zero, which IsSignatureValid requires. Width and height
		/// are cast to Int16, so only sizes up to 32767 read back as valid.
		/// </summary>
		private void WriteHeader(ImGearRasterPage page, FileHandle stream)
		{
			ImageHeader header;

			header = new ImageHeader();
			header.Height = (Int16)page.DIB.Height;
			header.Width = (Int16)page.DIB.Width;
			header.WriteTo(stream);
		}

		private void WriteRasters(ImGearRasterPage page, FileHandle stream, PageWriter writer)
		{
			CompressionEncoder encoder;
			UInt16 lineLength;
			Int64 lengthPosition, endPosition;
			Byte[] data;
			Int32 row;
			ImGearArrayRef raster;

			encoder = new RunLengthEncoder(RunLengthEncoder.EncoderMode.RAW);
			lineLength = 0;
			data = null;
			for (row = 0; row < page.DIB.Height; row++)
			{
				raster = writer.GetRaster(page.DIB, row, writer);
				data = (Byte[])raster.Content;
				// Remembers where the length field sits so it can be filled in once the row's size
				// is known.
				lengthPosition = stream.Position;
				// Writes a placeholder. For the first row it is zero; after that it is the
				// previous row's length.
				stream.WriteUInt16(lineLength);

				encoder.Encode(stream, data, raster.Offset, page.DIB.Width);
				stream.WriteByte(ScanlineFormat.EndLineMark);
				endPosition = stream.Position;

				// The length counts the bytes after the 2-byte field, which are the encoded data
				// plus the end mark, so 10 encoded bytes give 11. It is patched only when it is
				// below UInt16.MaxValue; otherwise the placeholder stays.
				if (endPosition - lengthPosition - 2 < UInt16.MaxValue)
				{
					lineLength = (UInt16)(endPosition - lengthPosition - 2);
					// Seeks back to overwrite the length, then returns to the row's end so the
					// next record is appended after it.
					stream.Seek(lengthPosition, StreamPosition.BEGIN);
					stream.WriteUInt16(lineLength);
					stream.Seek(endPosition, StreamPosition.BEGIN);
				}
			}
		}

		public override void WritePage(ImGearRasterPage page, FileHandle stream, Int32 pageIndex, ImGearCompressions compression, ImGearSavingModes savingMode, ImGearSaveOptions saveOptions, LoadOptions options)
		{
			using (PageWriter writer = base.BeginSave(page, options, compression, saveOptions))
			{
				if (null == writer)
				{
					ImGearException.ThrowError(ImGearErrorCodes.CANT_SAVE_FORMAT, EncodedStrings.StringDecoderB.DecodeString(1263514860), (Int32)ImGearFormats.PCX, (Int32)compression);
				}

				WriteHeader(page, stream);
				this.WriteRasters(page, stream, writer);
			}
		}

		private void InitializeOptions()
		{
		}

		private void InitializeFormat()
		{
			m_ID = ImGearFormats.PCX;
			m_Name = EncodedStrings.StringTableFirst.GetString(1263514835);
			m_FullName = EncodedStrings.StringTableFirst.GetString(1263514835);
			m_DefaultExtension = EncodedStrings.StringTableFirst.GetString(1263514822);
			m_DetectionEnabled = false;
		}

		public override void FillPage(ImGearRasterPage page, FileHandle stream, CodecPage codecPage)
		{
			UInt16 lineLength;
			CompressionDecoder decoder;
			ImGearArrayRef raster;
			Byte[] data;
			Int32 row;

			// For each row, the stored length bounds a new decoder, which fills Width bytes of the
			// page raster in place.
			for (row = 0; row < page.DIB.Height; row++)
			{
				raster = page.DIB.GetRaster(row);
				data = (Byte[])raster.Content;
				lineLength = (UInt16)stream.ReadInt16();
				decoder = new ScanlineDecoder(lineLength);
				decoder.Decode(stream, data, raster.Offset, page.DIB.Width);

				// When the decoder stops before the end-of-line byte, that byte is consumed here
				// so the next row's length field lines up.
				if (!ScanlineDecoder.m_EndLineMarkerFound)
				{
					stream.ReadByte();
				}
			}
		}

		/// <summary>
		/// Header fields are read and written in file order (width, height, reserved), each as a
		/// 16-bit value.
		/// </summary>
		private class ImageHeader : CodecPage
		{
			public Int16 Width;
			public Int16 Height;
			public Int16 Reserved;

			public ImageHeader()
			{
			}

			public void WriteTo(FileHandle stream)
			{
				stream.WriteInt16(Width);
				stream.WriteInt16(Height);
				stream.WriteInt16(Reserved);
			}

			public void ReadFrom(FileHandle stream)
			{
				Width = stream.ReadInt16();
				Height = stream.ReadInt16();
				Reserved = stream.ReadInt16();
			}

			[global::System.Runtime.CompilerServices.SpecialName]
			public override ImGearCompressions GetCompression()
			{
				return ImGearCompressions.RLE;
			}
		}
	}
}
