/*
 * Reads and writes bilevel images stored as a big-endian sequence of structured records, each with
 * a 2-byte length that counts its own 8-byte header, a 4-byte type from ChunkType and a 2-byte
 * value that readers skip. Readers walk these records by length: they count BIM records as pages,
 * and for a chosen page they take sizes and resolution from the IDD record and compressed data
 * from the IPD record. CreateReader leaves a PageState and the stream position after the IOCA
 * header. ReadPage then builds an empty 1-bit page from that state, and FillPage decodes the
 * fax-coded data into it from the current position. WritePage emits a record sequence of header
 * records, CCITT G3, G4 or MMR data and closing records, and can append to an existing document.
 */
using System;
using System.Collections;
using System.IO;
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
	/// <summary>
	/// Codec for the record-based format. Reading always yields a single 1-bit grey page, and
	/// writing accepts only that layout.
	/// </summary>
	internal sealed class IocaCodec : App.Imaging.Resampling.RasterCodec
	{
		public IocaCodec()
		{
			InitializeFormat();
		}

		/// <summary>
		/// Copied verbatim after the document name in the begin-document record. Its 6 bytes, with
		/// InterchangeSetTriplet's 5, the 10-byte name and the 8-byte header, give that record's
		/// length of 29.
		/// </summary>
		private static byte[] CharacterSetTriplet = new byte[6] { 6, 1, 3, 212, 3, 82 };

		private static byte[] InterchangeSetTriplet = new byte[5] { 5, 24, 1, 12, 0 };

		/// <summary>
		/// Written at the start of the object area descriptor body. With the 2-byte value, two unit
		/// bytes, two 2-byte units-per-base values, ObjectAreaSizeTriplet and two 3-byte extents,
		/// it fills the 28-byte record.
		/// </summary>
		private static byte[] DescriptorPositionTriplet = new byte[3] { 3, 67, 1 };

		private static byte[] ObjectAreaSizeTriplet = new byte[3] { 9, 76, 2 };

		/// <summary>
		/// Sets the format ID, short name, full name and default extension, reading the three
		/// strings through the encoded string tables.
		/// </summary>
		private void InitializeFormat()
		{
			m_ID = ImageGear.Formats.ImGearFormats.IOCA;
			m_Name = EncodedStrings.StringDecoderA.DecodeString(1263514862);
			m_FullName = EncodedStrings.StringTableFirst.GetString(1263514863);
			m_DefaultExtension = EncodedStrings.StringTableFirst.GetString(1263514862);
		}

		/// <summary>
		/// Counts BIM records while walking records from the stream's current position. Any read
		/// failure ends the walk, and the count reached so far is returned.
		/// </summary>
		public override int GetPageCount(FileHandle stream, LoadOptions options)
		{
			int count = 0;
			stream.Order = ByteOrder.BIG_ENDIAN;
			PageState state = new PageState();
			try
			{
				while (true)
				{
					// The length is read signed and then cast, so 0x8010 gives 32784, not a
					// negative value.
					ushort length = (ushort)stream.ReadInt16();
					ChunkType chunkType = (ChunkType)stream.ReadInt32();
					stream.ReadInt16();
					// A length below 8 cannot cover the record's own header, and seeking length -
					// 8 would move backwards, so the walk stops here.
					if (length < 8)
					{
						break;
					}
					if (chunkType == ChunkType.BEGIN_IMAGE_BIM)
					{
						count++;
						stream.Seek(length - 8, StreamPosition.CURRENT);
					}
					else
					{
						stream.Seek(length - 8, StreamPosition.CURRENT);
					}
				}
			}
			catch (Exception)
			{
			}
			return count;
		}

		/// <summary>
		/// Picks a fax decoder from the compression byte of the parsed IOCA header and decodes
		/// Header.Height rows into the page's DIB. The stream must sit where CreateReader left it,
		/// just past the IOCA header. Compression bytes without a decoder raise
		/// INVALID_COMPRESSION.
		/// </summary>
		public override void FillPage(ImageGear.Core.ImGearRasterPage page, FileHandle stream, CodecPage codecPage)
		{
			PageState state = (PageState)codecPage;
			_ = page.DIB;
			switch (state.IOCAHeader.Header.CompressionType)
			{
			case 6:
				ImageGear.Core.ImGearException.ThrowError(ImageGear.Core.ImGearErrorCodes.INVALID_COMPRESSION, EncodedStrings.StringDecoderA.DecodeString(1263514861));
				break;
			case 3:
				ImageGear.Core.ImGearException.ThrowError(ImageGear.Core.ImGearErrorCodes.INVALID_COMPRESSION, EncodedStrings.StringTableFirst.GetString(1263514862));
				break;
			case 10:
				ImageGear.Core.ImGearException.ThrowError(ImageGear.Core.ImGearErrorCodes.INVALID_COMPRESSION, EncodedStrings.StringTableFirst.GetString(1263514856));
				break;
			case 8:
				ImageGear.Core.ImGearException.ThrowError(ImageGear.Core.ImGearErrorCodes.INVALID_COMPRESSION, EncodedStrings.StringTableFirst.GetString(1263514863));
				break;
			case 11:
				ImageGear.Core.ImGearException.ThrowError(ImageGear.Core.ImGearErrorCodes.INVALID_COMPRESSION, EncodedStrings.StringDecoderC.DecodeString(1263514858));
				break;
			case 1:
			{
				// Bit reversal is switched on only when the IOCA bit order byte equals 1.
				BitPackEncoder decoder = new BitPackEncoder(state.IOCAHeader.Header.BitOrder == 1, false);
				stream.Seek(-4L, StreamPosition.CURRENT);
				// The first block is limited to FirstMODCASegmentSize. CreateReader computed this
				// as the IPD bytes left after the IOCA header, for example 3980. Later blocks may
				// be up to 65535 bytes.
				BlockStream blockStream = new BlockStream(stream.BaseStream, stream.Order, false, ushort.MaxValue, state.Header.FirstMODCASegmentSize);
				decoder.DecodeIbmMmr(blockStream, 0, page.DIB, state.Header.Height, 0);
				break;
			}
			case 128:
			{
				BitPackEncoder decoder = new BitPackEncoder(state.IOCAHeader.Header.BitOrder == 1, false);
				stream.Seek(-4L, StreamPosition.CURRENT);
				BlockStream blockStream = new BlockStream(stream.BaseStream, stream.Order, false, ushort.MaxValue, state.Header.FirstMODCASegmentSize);
				decoder.DecodeModifiedHuffman(blockStream, 0, page.DIB, state.Header.Height, 0, false, false, false);
				break;
			}
			case 129:
			{
				BitPackEncoder decoder = new BitPackEncoder(state.IOCAHeader.Header.BitOrder == 1, false);
				stream.Seek(-4L, StreamPosition.CURRENT);
				BlockStream blockStream = new BlockStream(stream.BaseStream, stream.Order, false, ushort.MaxValue, state.Header.FirstMODCASegmentSize);
				decoder.DecodeModifiedRead(blockStream, 0, page.DIB, state.Header.Height, 0);
				break;
			}
			case 130:
			{
				// This case takes bit reversal from the IOCA FillOrder, where the other fax cases
				// use the IOCA bit order; both come from the same encoding field.
				bool reverseBits = state.IOCAHeader.Header.FillOrder != 1;
				BitPackEncoder decoder = new BitPackEncoder(reverseBits, false);
				stream.Seek(-4L, StreamPosition.CURRENT);
				BlockStream blockStream = new BlockStream(stream.BaseStream, stream.Order, false, ushort.MaxValue, state.Header.FirstMODCASegmentSize);
				decoder.DecodeGroup4(blockStream, 0, page.DIB, state.Header.Height, 0);
				break;
			}
			case 131:
				ImageGear.Core.ImGearException.ThrowError(ImageGear.Core.ImGearErrorCodes.INVALID_COMPRESSION, EncodedStrings.StringTableFirst.GetString(1263514856));
				break;
			case 2:
			case 4:
			case 5:
			case 7:
			case 9:
			// Codes 2, 4, 5, 7 and 9 and every value not listed above end here with the same
			// error.
			default:
				ImageGear.Core.ImGearException.ThrowError(ImageGear.Core.ImGearErrorCodes.INVALID_COMPRESSION, EncodedStrings.StringTableFirst.GetString(1263514863));
				break;
			}
		}

		/// <summary>
		/// Returns true on the first BIM or IPD record. It returns false when a short length or a
		/// read error ends the walk first.
		/// </summary>
		internal bool HasImageData(FileHandle stream)
		{
			// IsSignatureValid has already consumed 5 bytes, so the stream is rewound before walking the
			// fields.
			stream.Seek(0L, StreamPosition.BEGIN);
			stream.Order = ByteOrder.BIG_ENDIAN;
			PageState state = new PageState();
			try
			{
				while (true)
				{
					ushort length = (ushort)stream.ReadInt16();
					ChunkType chunkType = (ChunkType)stream.ReadInt32();
					stream.ReadInt16();
					if (length < 8)
					{
						break;
					}
					// Records of any other type are stepped over by their length.
					if (chunkType != ChunkType.BEGIN_IMAGE_BIM && chunkType != ChunkType.IMAGE_PICTURE_DATA_IPD)
					{
						stream.Seek(length - 8, StreamPosition.CURRENT);
						continue;
					}
					return true;
				}
			}
			catch (Exception)
			{
			}
			return false;
		}

		/// <summary>
		/// Builds a PageIndex holding the offset of every BIM record and an empty metadata tree.
		/// ReadPageOffsets leaves the stream rewound to its start.
		/// </summary>
		public override FormatPlugins.ProgressiveDecoder CreateDecoder(FileHandle stream, bool readMetadata, LoadOptions options)
		{
			PageIndex pageIndex = new PageIndex();
			pageIndex.ReadPageOffsets(stream);
			pageIndex.InitializeMetadata();
			return pageIndex;
		}

		/// <summary>
		/// Maps the stored unit byte to resolution units, the reverse of the unit byte that
		/// WriteHeader writes. 0 becomes TEN_INCHES, 1 becomes TEN_CENTIMETERS, and any other
		/// value, such as the 2 written for unknown units, becomes NO_ABS.
		/// </summary>
		private ImageGear.Core.ImGearResolutionUnits ToResolutionUnits(byte sizeUnits)
		{
			ImageGear.Core.ImGearResolutionUnits result = ImageGear.Core.ImGearResolutionUnits.NO_ABS;
			switch (sizeUnits)
			{
			case 0:
				result = ImageGear.Core.ImGearResolutionUnits.TEN_INCHES;
				break;
			case 1:
				result = ImageGear.Core.ImGearResolutionUnits.TEN_CENTIMETERS;
				break;
			default:
				result = ImageGear.Core.ImGearResolutionUnits.NO_ABS;
				break;
			}
			return result;
		}

		/// <summary>
		/// Walks records from the start of the stream until it selects an IPD record. On the way it
		/// keeps the latest IDD values. It then parses the IOCA header at the start of the IPD data
		/// and works out how many image bytes follow it in that record. It also fills a fixed black
		/// and white palette and, if asked, a metadata tree. A record shorter than 8 bytes raises
		/// EndOfStreamException instead of ending quietly.
		/// </summary>
		public override CodecPage CreateReader(FileHandle stream, int pageNumber, bool readMetadata, LoadOptions options)
		{
			// Starts at -1 so the first BIM record makes it 0, matching a zero-based pageNumber.
			int pageIndex = -1;
			stream.Order = ByteOrder.BIG_ENDIAN;
			PageState state = new PageState();
			stream.Seek(0L, StreamPosition.BEGIN);
			bool searching = true;
			while (searching)
			{
				ushort length = (ushort)stream.ReadInt16();
				ChunkType chunkType = (ChunkType)stream.ReadInt32();
				stream.ReadInt16();
				if (length < 8)
				{
					throw new EndOfStreamException();
				}
				if (chunkType == ChunkType.IMAGE_DATA_DESCRIPTOR_IDD)
				{
					// An IDD record needs a 9-byte body: one unit byte and four 2-byte values.
					if (length < 17)
					{
						throw new EndOfStreamException();
					}
					state.Header.SizeUnits = stream.ReadByte();
					state.Header.XRes = (short)stream.ReadInt16();
					state.Header.YRes = (short)stream.ReadInt16();
					state.Header.Width = (short)stream.ReadInt16();
					state.Header.Height = (short)stream.ReadInt16();
					// Resolution is kept as a fraction over 1 in the stored units. For example,
					// XRes 3000 with unit byte 0 means 3000 per ten inches.
					state.Header.Res.XNumerator = state.Header.XRes;
					state.Header.Res.XDenominator = 1;
					state.Header.Res.YNumerator = state.Header.YRes;
					state.Header.Res.YDenominator = 1;
					state.Header.Res.Units = ToResolutionUnits(state.Header.SizeUnits);
					// Skips any body bytes beyond the nine just read. For example, a length of 20
					// skips 3 bytes.
					stream.Seek(length - 17, StreamPosition.CURRENT);
					continue;
				}
				if (chunkType == ChunkType.BEGIN_IMAGE_BIM)
				{
					pageIndex++;
					stream.Seek(length - 8, StreamPosition.CURRENT);
					continue;
				}
				if (chunkType != ChunkType.IMAGE_PICTURE_DATA_IPD)
				{
					stream.Seek(length - 8, StreamPosition.CURRENT);
					continue;
				}
				// Page 0 takes the first IPD record in the stream, whichever BIM it follows.
				if (pageNumber == 0)
				{
					state.Header.FirstMODCASegmentSize = (ushort)(length - 8);
				}
				if (pageNumber == 0 || pageNumber == pageIndex)
				{
					searching = false;
					// The IPD body length, for example 4000 for a record length of 4008.
					state.Header.FirstMODCASegmentSize = (ushort)(length - 8);
				}
				else if (pageIndex < pageNumber)
				{
					stream.Seek(length - 8, StreamPosition.CURRENT);
				}
			}
			long headerStart = stream.Position;
			state.IOCAHeader = IocaFormat.ReadHeader(stream);
			// The IOCA header's width and height replace the IDD values, so they set the size of
			// the page that ReadPage builds.
			state.Header.Width = state.IOCAHeader.Header.Width;
			state.Header.Height = state.IOCAHeader.Header.Height;
			long headerEnd = stream.Position;
			// Subtracts the bytes the IOCA header used. For example, 4000 - 20 = 3980 image bytes
			// remain in this record. If the header used the whole body or more, the header's own
			// FirstIOCASegmentSize is used instead.
			if ((long)state.Header.FirstMODCASegmentSize - (headerEnd - headerStart) <= 0)
			{
				state.Header.FirstMODCASegmentSize = state.IOCAHeader.Header.FirstIOCASegmentSize;
			}
			else
			{
				state.Header.FirstMODCASegmentSize = (ushort)((long)state.Header.FirstMODCASegmentSize - (headerEnd - headerStart));
			}
			// Index 0 is black and index 1 is white, matching the 1-bit I page built
			// in ReadPage.
			state.SetPalette(new ImageGear.Core.ImGearRGBQuad[2]);
			ref ImageGear.Core.ImGearRGBQuad black = ref state.GetPalette()[0];
			black.Red = (black.Green = (black.Blue = 0));
			ref ImageGear.Core.ImGearRGBQuad white = ref state.GetPalette()[1];
			white.Red = (white.Green = (white.Blue = byte.MaxValue));
			white.Reserved = (black.Reserved = 0);
			// Adds nine leaves, ids 1001 to 1009, for width, height, IdeSize, XRes, YRes,
			// BitOrder, SizeUnits, CompressionType and FillOrder. ReadPage attaches this tree to
			// the page it builds.
			if (readMetadata)
			{
				state.SetMetadata(new ImageGear.Core.ImGearMetadataTree(ImageGear.Formats.ImGearMetadataFormats.IOCA, 6));
				state.GetMetadata().Children.Add(new ImageGear.Core.ImGearMetadataLeaf(ImageGear.Formats.ImGearMetadataFormats.IOCA, 1001, state.IOCAHeader.Header.Width, ImageGear.Formats.ImGearNativeDataTypes.NDT_INT16, false));
				state.GetMetadata().Children.Add(new ImageGear.Core.ImGearMetadataLeaf(ImageGear.Formats.ImGearMetadataFormats.IOCA, 1002, state.IOCAHeader.Header.Height, ImageGear.Formats.ImGearNativeDataTypes.NDT_INT16, false));
				state.GetMetadata().Children.Add(new ImageGear.Core.ImGearMetadataLeaf(ImageGear.Formats.ImGearMetadataFormats.IOCA, 1003, state.IOCAHeader.Header.IdeSize, ImageGear.Formats.ImGearNativeDataTypes.NDT_INT16, false));
				state.GetMetadata().Children.Add(new ImageGear.Core.ImGearMetadataLeaf(ImageGear.Formats.ImGearMetadataFormats.IOCA, 1004, state.Header.XRes, ImageGear.Formats.ImGearNativeDataTypes.NDT_INT16, false));
				state.GetMetadata().Children.Add(new ImageGear.Core.ImGearMetadataLeaf(ImageGear.Formats.ImGearMetadataFormats.IOCA, 1005, state.Header.YRes, ImageGear.Formats.ImGearNativeDataTypes.NDT_INT16, false));
				state.GetMetadata().Children.Add(new ImageGear.Core.ImGearMetadataLeaf(ImageGear.Formats.ImGearMetadataFormats.IOCA, 1006, state.IOCAHeader.Header.BitOrder, ImageGear.Formats.ImGearNativeDataTypes.BYTE, false));
				state.GetMetadata().Children.Add(new ImageGear.Core.ImGearMetadataLeaf(ImageGear.Formats.ImGearMetadataFormats.IOCA, 1007, state.Header.SizeUnits, ImageGear.Formats.ImGearNativeDataTypes.BYTE, false));
				state.GetMetadata().Children.Add(new ImageGear.Core.ImGearMetadataLeaf(ImageGear.Formats.ImGearMetadataFormats.IOCA, 1008, state.IOCAHeader.Header.CompressionType, ImageGear.Formats.ImGearNativeDataTypes.BYTE, false));
				state.GetMetadata().Children.Add(new ImageGear.Core.ImGearMetadataLeaf(ImageGear.Formats.ImGearMetadataFormats.IOCA, 1009, state.IOCAHeader.Header.FillOrder, ImageGear.Formats.ImGearNativeDataTypes.NDT_INT16, false));
			}
			return state;
		}

		public override PageWriter CreateWriter(ImageGear.Core.ImGearRasterPage page, LoadOptions options, ImageGear.Formats.ImGearCompressions compression, ImageGear.Formats.ImGearSaveOptions saveOptions, bool convert)
		{
			ArrayList colorSpaces = new ArrayList();
			colorSpaces.Add(new ColorSpaceEntry(ImageGear.Core.ImGearColorSpaceIDs.I, 1, 0, null));
			return ColorSpaceBuilder.Build(page, colorSpaces, saveOptions, convert);
		}

		/// <summary>
		/// Needs 5 readable bytes. Bytes 2 to 4 lie in the type field of the first record, just
		/// after its 2-byte length. A match on any of the three accepted patterns still requires
		/// HasImageData to find a BIM or IPD record.
		/// </summary>
		public override bool IsSignatureValid(FileHandle stream)
		{
			if (!stream.CanReachPosition(5L))
			{
				return false;
			}
			byte[] signature = stream.ReadBytes(5);
			if (signature[2] == 211 && signature[3] == 166 && signature[4] == 251)
			{
				return HasImageData(stream);
			}
			if (signature[2] == 211 && signature[3] == 168 && signature[4] == 168)
			{
				return HasImageData(stream);
			}
			if (signature[2] == 211 && signature[3] == 168 && signature[4] == 223)
			{
				return HasImageData(stream);
			}
			return false;
		}

		/// <summary>
		/// WritePage casts its options to this type, so the options it receives must be an
		/// IocaSaveOptions.
		/// </summary>
		public override LoadOptions CreateDefaultOptions()
		{
			return new IocaSaveOptions();
		}

		public override ImageGear.Core.ImGearRasterPage ReadPage(CodecPage codecPage)
		{
			PageState state = (PageState)codecPage;
			int[] sampleBits = new int[1] { 1 };
			ImageGear.Core.ImGearRasterPage rasterPage = new ImageGear.Core.ImGearRasterPage(state.Header.Width, state.Header.Height, new ImageGear.Core.ImGearColorSpace(ImageGear.Core.ImGearColorSpaceIDs.I), sampleBits, false);
			rasterPage.DIB.ImageResolution = state.Header.Res;
			rasterPage.Metadata.Child = codecPage.GetMetadata();
			return rasterPage;
		}

		/// <summary>
		/// Prepares an existing document for appending. It returns false for an empty stream or
		/// when no END_DOCUMENT_EDT record is found. On success, the position is left at the start
		/// of that EDT record, so the next page overwrites it and WriteTrailer writes a new one.
		/// The document name at bytes 8 to 15 is also reset to 0xFF.
		/// </summary>
		private bool SeekToDocumentEnd(FileHandle stream)
		{
			stream.Seek(0L, StreamPosition.END);
			if (stream.Position == 0L)
			{
				return false;
			}
			stream.Seek(0L, StreamPosition.BEGIN);
			uint chunkType = 0u;
			// Stops when fewer than 8 bytes remain, since a record header cannot fit in them.
			while (stream.CanReachPosition(stream.Position + 8) && chunkType != 3551111168u)
			{
				ushort length = (ushort)stream.ReadInt16();
				chunkType = (uint)stream.ReadInt32();
				stream.ReadInt16();
				if (chunkType != 3551111168u)
				{
					if (length < 8)
					{
						break;
					}
					stream.Seek(length - 8, StreamPosition.CURRENT);
				}
				else
				{
					// Steps back over the EDT header just read so that the position marks where
					// the record begins.
					stream.Seek(-8L, StreamPosition.CURRENT);
				}
			}
			if (chunkType == 3551111168u)
			{
				byte[] documentName = new byte[8];
				for (int i = 0; i < 8; i++)
				{
					documentName[i] = byte.MaxValue;
				}
				long position = stream.Position;
				// The name starts at offset 8, right after the 8-byte header of the begin-document
				// record that WriteHeader writes first.
				stream.Seek(8L, StreamPosition.BEGIN);
				stream.WriteBytes(documentName);
				stream.Seek(position, StreamPosition.BEGIN);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Writes one page: the header records, the row-by-row encoded data, then the closing
		/// records. When savingMode is non-zero it tries to append after the last page of an
		/// existing document. Otherwise it writes from the current position.
		/// </summary>
		public override void WritePage(ImageGear.Core.ImGearRasterPage page, FileHandle stream, int pageNumber, ImageGear.Formats.ImGearCompressions compression, ImageGear.Formats.ImGearSavingModes savingMode, ImageGear.Formats.ImGearSaveOptions saveOptions, LoadOptions options)
		{
			stream.Order = ByteOrder.BIG_ENDIAN;
			IocaSaveOptions iocaOptions = (IocaSaveOptions)options;
			using (PageWriter writer = BeginSave(page, options, compression, saveOptions))
			{
				if (writer == null)
				{
					ImageGear.Core.ImGearException.ThrowError(ImageGear.Core.ImGearErrorCodes.CANT_SAVE_FORMAT, EncodedStrings.StringTableFirst.GetString(1263514858), 6, (int)compression);
				}
				// If the stream is not a readable document or has no EDT record, the position
				// returns to 0. WriteHeader then starts a new document with a begin-document
				// record.
				if (savingMode != 0 && (!IsSignatureValid(stream) || !SeekToDocumentEnd(stream)))
				{
					stream.Seek(0L, StreamPosition.BEGIN);
				}
				WriteHeader(page, stream, iocaOptions, writer, compression);
				switch (compression)
				{
				// The default compression value and CCITT_G3 share the same encoder, which writes
				// end-of-line codes.
				case default(ImageGear.Formats.ImGearCompressions):
				case ImageGear.Formats.ImGearCompressions.CCITT_G3:
				{
					BlockStream blockStream = new BlockStream(stream.BaseStream, stream.Order, false, 8153, page, stream, compression);
					RunLengthEncoder encoder = new RunLengthEncoder(blockStream, false, false, page.DIB.Width, ScanlineMode.EndOfLine, false, false);
					encoder.BeginEncoding();
					for (int i = 0; i < page.DIB.Height; i++)
					{
						ImageGear.Core.ImGearArrayRef rasterRef = writer.GetRaster(page.DIB, i, writer);
						int[] row = (int[])rasterRef.Content;
						// A row with no content is replaced by a blank raster of page width, so
						// the encoder is always given Height rows.
						if (row == null)
						{
							row = ImageTransforms.RasterHelper.CreateBlankRaster(page.DIB.Width);
						}
						// The last argument is true only for the final row.
						encoder.EncodeLine(stream, row, page.DIB.Width, i == page.DIB.Height - 1);
					}
					encoder.FinishEncoding(true);
					blockStream.FlushBlock(true);
					break;
				}
				case ImageGear.Formats.ImGearCompressions.CCITT_G4:
				{
					BlockStream blockStream = new BlockStream(stream.BaseStream, stream.Order, false, 8153, page, stream, compression);
					HuffmanEncoder encoder = new HuffmanEncoder(blockStream, false, false, page.DIB.Width);
					encoder.BeginEncoding();
					for (int j = 0; j < page.DIB.Height; j++)
					{
						ImageGear.Core.ImGearArrayRef rasterRef = writer.GetRaster(page.DIB, j, writer);
						int[] row = (int[])rasterRef.Content;
						if (row == null)
						{
							row = ImageTransforms.RasterHelper.CreateBlankRaster(page.DIB.Width);
						}
						encoder.EncodeLine(stream, row, page.DIB.Width, j == page.DIB.Height - 1);
					}
					encoder.FinishEncoding();
					blockStream.FlushBlock(true);
					break;
				}
				case ImageGear.Formats.ImGearCompressions.IBM_MMR:
				{
					// For MMR, the block limit is taken from IocaFormat.GetMaxWidth() rather than
					// 8153.
					BlockStream blockStream = new BlockStream(stream.BaseStream, stream.Order, false, IocaFormat.GetMaxWidth(), page, stream, compression);
					HuffmanEncoder encoder = new HuffmanEncoder(blockStream, false, false, page.DIB.Width);
					encoder.BeginEncoding();
					for (int k = 0; k < page.DIB.Height; k++)
					{
						ImageGear.Core.ImGearArrayRef rasterRef = writer.GetRaster(page.DIB, k, writer);
						int[] row = (int[])rasterRef.Content;
						if (row == null)
						{
							row = ImageTransforms.RasterHelper.CreateBlankRaster(page.DIB.Width);
						}
						encoder.EncodeLine(stream, row, page.DIB.Width, k == page.DIB.Height - 1);
					}
					encoder.FinishEncoding();
					blockStream.FlushBlock(true);
					break;
				}
				}
				WriteTrailer(stream);
			}
		}

		/// <summary>
		/// Closes the image, the page and the document, in the reverse order of the opening
		/// records. The 16-byte EDT record holds its 8-byte header and an 8-byte name filled with
		/// 0xFF.
		/// </summary>
		private void WriteTrailer(FileHandle stream)
		{
			stream.WriteUInt16(8);
			stream.WriteUInt32(3551132416u);
			stream.WriteUInt16(0);
			stream.WriteUInt16(8);
			stream.WriteUInt32(3551112960u);
			stream.WriteUInt16(0);
			ushort length = 16;
			stream.WriteUInt16(length);
			stream.WriteUInt32(3551111168u);
			stream.WriteUInt16(0);
			byte[] documentName = new byte[8];
			App.Imaging.ArrayHelper.Fill(documentName, byte.MaxValue);
			stream.WriteBytes(documentName);
		}

		/// <summary>
		/// Writes the records that come before the image data. A begin-document record is written
		/// only at position 0. After it come BPG, BAG, PGD (23 bytes), EAG, BIM, BOG, OBD (28
		/// bytes), OBP (32 bytes), IDD (17 bytes) and EOG, which ChunkType lists under these names.
		/// </summary>
		private void WriteHeader(ImageGear.Core.ImGearRasterPage page, FileHandle stream, IocaSaveOptions options, PageWriter writer, ImageGear.Formats.ImGearCompressions compression)
		{
			if (stream.Position == 0)
			{
				new PageState();
				ushort length = 29;
				stream.WriteUInt16(length);
				stream.WriteUInt32(3551045632u);
				stream.WriteUInt16(0);
				// The name is 10 bytes: eight 0xFF bytes followed by two zero bytes.
				byte[] documentName = new byte[10];
				for (int i = 0; i < 8; i++)
				{
					documentName[i] = byte.MaxValue;
				}
				stream.WriteBytes(documentName);
				stream.WriteBytes(CharacterSetTriplet);
				stream.WriteBytes(InterchangeSetTriplet);
			}
			stream.WriteUInt16(8);
			stream.WriteUInt32(3551047424u);
			stream.WriteUInt16(0);
			stream.WriteUInt16(8);
			stream.WriteUInt32(3551054080u);
			stream.WriteUInt16(0);
			stream.WriteUInt16(23);
			stream.WriteUInt32(3550916352u);
			stream.WriteUInt16(0);
			// Centimetre and metre resolutions become per ten centimetres, with unit byte 1. Inch
			// resolutions become per ten inches, with unit byte 0. Any other units keep their
			// numerators and get unit byte 2, which ToResolutionUnits reads back as NO_ABS.
			ImageGear.Core.ImGearResolution resolution = (ImageGear.Core.ImGearResolution)page.DIB.ImageResolution;
			byte unitBase;
			if (resolution.Units == ImageGear.Core.ImGearResolutionUnits.CENTIMETERS || resolution.Units == ImageGear.Core.ImGearResolutionUnits.TEN_CENTIMETERS || resolution.Units == ImageGear.Core.ImGearResolutionUnits.METERS)
			{
				unitBase = 1;
				resolution.ConvertUnits(ImageGear.Core.ImGearResolutionUnits.TEN_CENTIMETERS);
			}
			else if (resolution.Units == ImageGear.Core.ImGearResolutionUnits.INCHES || resolution.Units == ImageGear.Core.ImGearResolutionUnits.TEN_INCHES)
			{
				unitBase = 0;
				resolution.ConvertUnits(ImageGear.Core.ImGearResolutionUnits.TEN_INCHES);
			}
			else
			{
				unitBase = 2;
			}
			stream.WriteByte(unitBase);
			stream.WriteByte(unitBase);
			ushort unitsPerBase = 14400;
			stream.WriteUInt16(unitsPerBase);
			stream.WriteUInt16(unitsPerBase);
			// The extent is 14400 times the pixel count divided by the resolution numerator, using
			// integer division. A zero numerator counts as 1. For example, 2550 pixels at 3000 per
			// ten inches gives 14400 * 2550 / 3000 = 12240.
			uint pageWidth = (uint)((int)unitsPerBase * page.DIB.Width / ((resolution.XNumerator == 0) ? 1 : resolution.XNumerator));
			byte[] widthBytes = new byte[4];
			EndianConverter.WriteUInt32(pageWidth, widthBytes, 0, ByteOrder.BIG_ENDIAN);
			// Only bytes 1 to 3 of the big-endian buffer are written, so the 3-byte field holds
			// values from 0 to 16,777,215.
			stream.Write(widthBytes, 1, 3);
			uint pageHeight = (uint)((int)unitsPerBase * page.DIB.Height / ((resolution.YNumerator == 0) ? 1 : resolution.YNumerator));
			byte[] heightBytes = new byte[4];
			EndianConverter.WriteUInt32(pageHeight, heightBytes, 0, ByteOrder.BIG_ENDIAN);
			stream.Write(heightBytes, 1, 3);
			// Three zero bytes, reused for each 3-byte zero field below.
			byte[] buffer = new byte[3];
			stream.WriteBytes(buffer);
			stream.WriteUInt16(8);
			stream.WriteUInt32(3551119616u);
			stream.WriteUInt16(0);
			stream.WriteUInt16(8);
			stream.WriteUInt32(3551066880u);
			stream.WriteUInt16(0);
			stream.WriteUInt16(8);
			stream.WriteUInt32(3551053568u);
			stream.WriteUInt16(0);
			stream.WriteUInt16(28);
			stream.WriteUInt32(3550898944u);
			stream.WriteUInt16(0);
			stream.WriteBytes(DescriptorPositionTriplet);
			stream.WriteUInt16(2123);
			stream.WriteByte(unitBase);
			stream.WriteByte(unitBase);
			stream.WriteUInt16(unitsPerBase);
			stream.WriteUInt16(unitsPerBase);
			stream.WriteBytes(ObjectAreaSizeTriplet);
			stream.Write(widthBytes, 1, 3);
			stream.Write(heightBytes, 1, 3);
			// 32 is the 8-byte header plus a 24-byte body: two single bytes, two 3-byte fields,
			// two 2-byte values, one byte, then the same pattern once more.
			stream.WriteUInt16(32);
			stream.WriteUInt32(3551292160u);
			stream.WriteUInt16(0);
			stream.WriteByte(1);
			stream.WriteByte(23);
			stream.WriteBytes(buffer);
			stream.WriteBytes(buffer);
			stream.WriteUInt16(0);
			stream.WriteUInt16(11520);
			stream.WriteByte(0);
			stream.WriteBytes(buffer);
			stream.WriteBytes(buffer);
			stream.WriteUInt16(0);
			stream.WriteUInt16(11520);
			stream.WriteByte(1);
			// The IDD length of 17 matches the minimum that CreateReader requires: 8 + 1 unit
			// byte + four 2-byte values.
			stream.WriteUInt16(17);
			stream.WriteUInt32(3550935808u);
			stream.WriteUInt16(0);
			stream.WriteByte(unitBase);
			// Written after unit conversion, so for a 300 per inch image this is 3000, per ten
			// inches.
			stream.WriteUInt16((ushort)resolution.XNumerator);
			stream.WriteUInt16((ushort)resolution.YNumerator);
			stream.WriteUInt16((ushort)page.DIB.Width);
			stream.WriteUInt16((ushort)page.DIB.Height);
			stream.WriteUInt16(8);
			stream.WriteUInt32(3551119104u);
			stream.WriteUInt16(0);
		}

		/// <summary>
		/// Per-page state that CreateReader fills and that ReadPage and FillPage read. Header holds
		/// the values from the IDD and IPD record walk, and IOCAHeader holds the parsed IOCA
		/// header, which also decides the reported compression.
		/// </summary>
		public class PageState : CodecPage
		{
			public ImageHeader Header;

			public IocaFormat.IocaPage IOCAHeader;

			public PageState()
			{
				Header.BitOrder = 0;
			}

			public override ImageGear.Formats.ImGearCompressions GetCompression()
			{
				return IOCAHeader.GetCompression();
			}
		}

		public class IocaSaveOptions : LoadOptions
		{
			public IocaSaveOptions()
			{
			}
		}

		/// <summary>
		/// Decoder object that holds the offset of each BIM record and an empty metadata tree for
		/// the format.
		/// </summary>
		public class PageIndex : FormatPlugins.ProgressiveDecoder
		{
			public PageIndex()
			{
			}

			/// <summary>
			/// Walks records from the start of the stream and stops at a short length or at the end
			/// of the stream. Only EndOfStreamException is caught here; any other error propagates.
			/// The stream is rewound afterwards.
			/// </summary>
			public void ReadPageOffsets(FileHandle stream)
			{
				ArrayList offsets = new ArrayList();
				stream.Seek(0L, StreamPosition.BEGIN);
				stream.Order = ByteOrder.BIG_ENDIAN;
				new PageState();
				try
				{
					while (true)
					{
						ushort length = (ushort)stream.ReadInt16();
						ChunkType chunkType = (ChunkType)stream.ReadInt32();
						stream.ReadInt16();
						if (length < 8)
						{
							break;
						}
						if (chunkType == ChunkType.BEGIN_IMAGE_BIM)
						{
							// Records the position just past the 8-byte BIM header, before its
							// body is skipped.
							offsets.Add((int)stream.Position);
							stream.Seek(length - 8, StreamPosition.CURRENT);
						}
						else
						{
							stream.Seek(length - 8, StreamPosition.CURRENT);
						}
					}
				}
				catch (EndOfStreamException)
				{
				}
				m_PageOffsets = new int[offsets.Count];
				for (int i = 0; i < offsets.Count; i++)
				{
					m_PageOffsets[i] = (int)offsets[i];
				}
				stream.Seek(0L, StreamPosition.BEGIN);
			}

			public void InitializeMetadata()
			{
				MetaDataTree = new ImageGear.Core.ImGearMetadataTree(ImageGear.Formats.ImGearMetadataFormats.IOCA, 6);
			}
		}

		/// <summary>
		/// Record type values as read from the big-endian 4-byte type field. Values not listed here
		/// still cast to this type and are skipped by the readers.
		/// </summary>
		internal enum ChunkType : uint
		{
			BEGIN_OVERLAY_BMO = 3551059712u,
			END_OVERLAY_EMO = 3551125248u,
			BEGIN_IMAGE_BIM = 3551066880u,
			END_IMAGE_EIM = 3551132416u,
			IMAGE_DATA_DESCRIPTOR_IDD = 3550935808u,
			BEGIN_DOCUMENT_BDT = 3551045632u,
			END_DOCUMENT_EDT = 3551111168u,
			BEGIN_PAGE_BPG = 3551047424u,
			END_PAGE_EPG = 3551112960u,
			BEGIN_AEG_BAG = 3551054080u,
			END_AEG_EAG = 3551119616u,
			IMAGE_PICTURE_DATA_IPD = 3555654400u,
			PAGE_DESCRIPTOR_PGD = 3550916352u,
			PRESENTATION_TEXT_DATA_DESCRIPTOR_PTD_F2 = 3551632128u,
			BEGIN_OEG_BOG = 3551053568u,
			END_OEG_EOG = 3551119104u,
			OBJECT_AREA_DESCRIPTOR_OBD = 3550898944u,
			OBJECT_AREA_POSITION_OBP = 3551292160u,
			BEGIN_PRESENT_TEXT = 3551042304u,
			PRESENT_TEXT_DATA = 3555629824u,
			MAP_CODED_FONT = 3551234560u,
			FQN_TRIPLET = 201491456u
		}

		/// <summary>
		/// Values collected by CreateReader's record walk. FirstMODCASegmentSize is the number of
		/// image bytes in the selected IPD record after the IOCA header, and it is the first block
		/// size that FillPage uses.
		/// </summary>
		internal struct ImageHeader
		{
			public byte SizeUnits;

			public short XRes;

			public short YRes;

			public short Width;

			public short Height;

			public ushort FirstMODCASegmentSize;

			public byte BitOrder;

			public ImageGear.Core.ImGearResolution Res;
		}
	}
}
