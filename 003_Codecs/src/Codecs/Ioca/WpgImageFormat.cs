/*
 * Reads single-page raster images from a little-endian file made of a 16-byte header followed by
 * typed records. CreateReader runs WpgHeader.ReadHeader, which walks the records to find a bitmap
 * record (type 11 or 20) and an optional colour table (type 14), checks the size and depth, and
 * builds the palette. ReadPage and FillPage then cast the CodecPage back to WpgHeader and depend
 * on the width, height, depth, bPtr and bType it filled in. ReadPage creates an empty page of that
 * size and resolution. FillPage seeks back to the bitmap data and decodes run-length rows through
 * WpgRleDecoder for depths 1, 4 and 8. Saving is not provided: CreateWriter returns null.
 */
using System;
using System.Runtime.CompilerServices;
using Codecs.Monochrome;
using EncodedStrings;
using ImageGear.Core;
using ImageGear.Formats;
using FormatCapabilities;
using ImageDataDescriptors;
using ToolkitModules;
using CodecModel;
using PageWriting;

namespace Codecs.Ioca
{
	internal sealed class WpgImageFormat : App.Imaging.Resampling.RasterCodec
	{
		/// <summary>
		/// Holds the parsed header and the geometry of the accepted bitmap record. ReadHeader fills
		/// it, and the outer codec reads it back when it builds and fills the page.
		/// </summary>
		private class WpgHeader : CodecPage
		{
			/// <summary>
			/// Reports RLE, which is the scheme WpgRleDecoder decodes when FillPage runs.
			/// </summary>
			[SpecialName]
			public override ImGearCompressions GetCompression()
			{
				return ImGearCompressions.RLE;
			}

			public WpgHeader.FileHeader Header;

			public WpgHeader.ExtentRecord Extent;

			public WpgHeader.BitmapHeader BitmapInfo;

			public WpgHeader.RotatedBitmapHeader RotatedInfo;

			/// <summary>
			/// Copied from whichever bitmap record was accepted, so later code does not need to
			/// know which record type supplied them.
			/// </summary>
			public ushort width;

			public ushort height;

			public ushort depth;

			public ushort hres;

			public ushort vres;

			/// <summary>
			/// Absolute offset of the accepted bitmap record's data. FillPage seeks here and uses
			/// bType (0 = none, 1 = type 11, 2 = type 20) to choose which header layout to skip.
			/// </summary>
			public uint bPtr;

			public ushort bType;

			public WpgHeader()
			{
				// The length of this array, 4, sets how many identifier bytes ReadHeader reads.
				this.Header.fileid = new byte[4];
			}

			/// <summary>
			/// Reads five 16-bit values (10 bytes). FillPage calls it a second time only to move
			/// the stream past them to the pixel data.
			/// </summary>
			public void ReadBitmapInfo(FileHandle stream)
			{
				this.BitmapInfo.width = (ushort)stream.ReadInt16();
				this.BitmapInfo.height = (ushort)stream.ReadInt16();
				this.BitmapInfo.depth = (ushort)stream.ReadInt16();
				this.BitmapInfo.hres = (ushort)stream.ReadInt16();
				this.BitmapInfo.vres = (ushort)stream.ReadInt16();
			}

			/// <summary>
			/// Reads ten 16-bit values (20 bytes), so the pixel data of a type 20 record starts 20
			/// bytes into its data.
			/// </summary>
			public void ReadRotatedInfo(FileHandle stream)
			{
				this.RotatedInfo.angle = (ushort)stream.ReadInt16();
				this.RotatedInfo.x1 = (ushort)stream.ReadInt16();
				this.RotatedInfo.y2 = (ushort)stream.ReadInt16();
				this.RotatedInfo.x2 = (ushort)stream.ReadInt16();
				this.RotatedInfo.y1 = (ushort)stream.ReadInt16();
				this.RotatedInfo.width = (ushort)stream.ReadInt16();
				this.RotatedInfo.height = (ushort)stream.ReadInt16();
				this.RotatedInfo.depth = (ushort)stream.ReadInt16();
				this.RotatedInfo.hres = (ushort)stream.ReadInt16();
				this.RotatedInfo.vres = (ushort)stream.ReadInt16();
			}

			public void ReadHeader(FileHandle stream)
			{
				// Set before any multi-byte read; every ReadInt16 and ReadInt32 in this class
				// depends on little-endian order.
				stream.Order = ByteOrder.LITTLE_ENDIAN;
				this.Header.fileid = stream.ReadBytes(this.Header.fileid.Length);
				this.Header.start = (uint)stream.ReadInt32();
				this.Header.product = stream.ReadByte();
				this.Header.filetype = stream.ReadByte();
				this.Header.major = stream.ReadByte();
				this.Header.minor = stream.ReadByte();
				this.Header.key = (ushort)stream.ReadInt16();
				this.Header.reserved = (ushort)stream.ReadInt16();
				// Offset just past the 16-byte header. From here num holds the start of the
				// current record, and then the start of that record's data.
				uint num = (uint)stream.Position;
				this.bType = 0;
				uint num2 = 0u;
				byte[] array = new byte[1];
				bool flag = false;
				while (stream.Position != stream.Length - 1L)
				{
					int num3 = 0;
					WpgHeader.RecordInfo bR;
					bR.type = stream.ReadByte();
					// Type 16 ends the scan before any length bytes are read.
					if (bR.type == 16)
					{
						break;
					}
					// Five bytes are read ahead, though only some of them form the length. The
					// Seek after the length is decoded moves the stream back to the real start of
					// the data.
					bR.length = stream.ReadByte();
					bR.length2 = stream.ReadByte();
					bR.length3 = stream.ReadByte();
					bR.length4 = stream.ReadByte();
					bR.length5 = stream.ReadByte();
					// Two bytes for the type and the first length byte. An escaped length adds 2
					// more, and a 32-bit length adds 2 beyond that.
					num += 2u;
					// A length byte of 255 means the length follows as a 16-bit value. If the high
					// bit of length3 is set, the length is 32 bits instead.
					if (bR.length == 255)
					{
						num3 = 1;
						num += 2u;
						if (bR.length3 > 127)
						{
							num3 = 2;
							num += 2u;
						}
					}
					int num4 = num3;
					if (num4 != 0)
					{
						if (num4 != 1)
						{
							if (num4 == 2)
							{
								// Example: length2=0x01, length3=0x80, length4=0x10, length5=0x00
								// gives (0<<24)+(1<<16)+(0<<8)+0x10 = 65552, and the data starts 6
								// bytes into the record.
								num2 = unchecked(((bR.length3 & 127u) << 24) + ((uint)bR.length2 << 16) + ((uint)bR.length5 << 8) + bR.length4);
							}
						}
						else
						{
							// Example: length2=0x10, length3=0x02 gives 0x0210 = 528, and the data
							// starts 4 bytes into the record.
							num2 = unchecked(((uint)bR.length3 << 8) + bR.length2);
						}
					}
					else
					{
						num2 = bR.length;
					}
					stream.Seek((long)num, StreamPosition.BEGIN);
					switch (bR.type)
					{
					case 11:
						this.bPtr = num;
						this.bType = 1;
						this.ReadBitmapInfo(stream);
						this.width = this.BitmapInfo.width;
						this.height = this.BitmapInfo.height;
						this.depth = this.BitmapInfo.depth;
						this.hres = this.BitmapInfo.hres;
						this.vres = this.BitmapInfo.vres;
						break;
					case 14:
						// The colour table is kept only when its length is under 780. Otherwise it
						// is skipped and flag stays false.
						if (num2 < 780u)
						{
							array = stream.ReadBytes((int)num2);
							flag = true;
						}
						break;
					case 15:
						this.Extent.startdata = (ushort)stream.ReadInt16();
						this.Extent.count = (ushort)stream.ReadInt16();
						this.Extent.width = (ushort)stream.ReadInt16();
						this.Extent.height = (ushort)stream.ReadInt16();
						break;
					case 20:
						this.bPtr = num;
						this.bType = 2;
						this.ReadRotatedInfo(stream);
						this.width = this.RotatedInfo.width;
						this.height = this.RotatedInfo.height;
						this.depth = this.RotatedInfo.depth;
						this.hres = this.RotatedInfo.hres;
						this.vres = this.RotatedInfo.vres;
						break;
					}
					// Once a bitmap record is found, the scan stops at depth 24, or below depth 24
					// once a colour table has been kept. Above depth 24 it goes on to later
					// records.
					if (this.bType > 0)
					{
						if (this.depth >= 24)
						{
							if (this.depth == 24)
							{
								break;
							}
						}
						else if (flag)
						{
							break;
						}
					}
					// Moves to the next record. num now holds that record's start, ready for the
					// next pass.
					num += num2;
					stream.Seek((long)num, StreamPosition.BEGIN);
				}
				// A missing bitmap record or any zero dimension is reported as an invalid header.
				if (this.bType == 0 || this.depth == 0 || this.width == 0 || this.height == 0)
				{
					ImGearException.ThrowError(ImGearErrorCodes.INVALID_HEADER_FOR_FORMAT, StringTableFirst.GetString(1263514856));
					return;
				}
				if (this.depth == 1)
				{
					// Depth 1 always gets a fixed two-entry palette, index 0 black and index 1
					// white, and any colour table is ignored.
					this.SetPalette(new ImGearRGBQuad[2]);
					this.GetPalette()[0].Red = 0;
					this.GetPalette()[0].Green = 0;
					this.GetPalette()[0].Blue = 0;
					this.GetPalette()[1].Red = byte.MaxValue;
					this.GetPalette()[1].Green = byte.MaxValue;
					this.GetPalette()[1].Blue = byte.MaxValue;
					return;
				}
				// Depths 4 and 8 get a palette only when a colour table was kept. Otherwise no
				// palette is set here.
				if ((this.depth == 4 || this.depth == 8) && flag)
				{
					this.SetPalette(new ImGearRGBQuad[LineBuffer.GetPaletteSize((int)this.depth)]);
					int i = 0;
					// Triplets start at offset 4 of the record data. The loop stops at the palette
					// size or when fewer than 3 bytes remain, e.g. 52 bytes give 16 entries (4 +
					// 16×3). Entries with no data stay at their defaults.
					int num5 = 4;
					while (i < this.GetPalette().Length && array.Length > num5 + 2)
					{
						this.GetPalette()[i].Red = array[num5++];
						this.GetPalette()[i].Green = array[num5++];
						this.GetPalette()[i].Blue = array[num5++];
						i++;
					}
				}
			}

			public struct ExtentRecord
			{
				public ushort startdata;

				public ushort count;

				public ushort width;

				public ushort height;
			}

			public struct RecordInfo
			{
				public byte type;

				public byte length;

				public byte length2;

				public byte length3;

				public byte length4;

				public byte length5;
			}

			public struct FileHeader
			{
				public byte[] fileid;

				public uint start;

				public byte product;

				public byte filetype;

				public byte major;

				public byte minor;

				public ushort key;

				public ushort reserved;
			}

			public struct BitmapHeader
			{
				public ushort width;

				public ushort height;

				public ushort depth;

				public ushort hres;

				public ushort vres;
			}

			public struct RotatedBitmapHeader
			{
				public ushort angle;

				public ushort x1;

				public ushort y2;

				public ushort x2;

				public ushort y1;

				public ushort width;

				public ushort height;

				public ushort depth;

				public ushort hres;

				public ushort vres;
			}
		}

		public WpgImageFormat()
		{
			this.InitializeFormat();
			this.InitializeOptions();
		}

		public override PageWriter CreateWriter(ImGearRasterPage page, LoadOptions options, ImGearCompressions compression, ImGearSaveOptions saveOptions, bool append)
		{
			return null;
		}

		public override ImGearRasterPage ReadPage(CodecPage codecPage)
		{
			ImGearRasterPage imGearRasterPage = null;
			// Valid only for a CodecPage made by CreateReader, which leaves all the fields this
			// method reads filled in.
			WpgHeader bInfo = (WpgHeader)((object)codecPage);
			int[] array = new int[1];
			array[0] = (int)bInfo.depth;
			// One channel whose bit depth is the header depth, in colour space I.
			imGearRasterPage = new ImGearRasterPage((int)bInfo.width, (int)bInfo.height, new ImGearColorSpace(ImGearColorSpaceIDs.I), array, false);
			ImGearResolution imGearResolution = default(ImGearResolution);
			// hres and vres become X and Y resolutions over a denominator of 1, in centimetres.
			imGearResolution.Units = ImGearResolutionUnits.CENTIMETERS;
			imGearResolution.XNumerator = (int)bInfo.hres;
			imGearResolution.YNumerator = (int)bInfo.vres;
			imGearResolution.XDenominator = (imGearResolution.YDenominator = 1);
			imGearRasterPage.DIB.ImageResolution = imGearResolution;
			imGearRasterPage.Metadata.Child = bInfo.GetMetadata();
			return imGearRasterPage;
		}

		public override bool IsSignatureValid(FileHandle stream)
		{
			byte[] array = new byte[10];
			// Needs 10 bytes. Bytes 8 and 9 are where ReadHeader reads product and filetype.
			if (stream.CanReachPosition(9L))
			{
				array = stream.ReadBytes(array.Length);
				if (array[0] == 255 && array[1] == 87 && array[2] == 80 && array[3] == 67 && array[8] == 1)
				{
					return array[9] == 22;
				}
			}
			return false;
		}

		public override CodecPage CreateReader(FileHandle stream, int pageIndex, bool readMetadata, LoadOptions options)
		{
			WpgHeader header = new WpgHeader();
			header.ReadHeader(stream);
			if (readMetadata)
			{
				// The metadata tree is attached only when asked for. ReadPage later links it in as
				// a child of the page's metadata.
				header.SetMetadata(new ImGearMetadataTree(ImGearMetadataFormats.IG_META_PC_PAINTBRUSH, 39));
			}
			return (CodecPage)((object)header);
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
			// The writer is disposed when the block ends. If BeginSave returns none,
			// CANT_SAVE_FORMAT is reported with format number 39 and the requested compression.
			using (PageWriter writer = base.BeginSave(page, options, compression, saveOptions))
			{
				if (writer == null)
				{
					ImGearException.ThrowError(ImGearErrorCodes.CANT_SAVE_FORMAT, StringTableThird.GetString(1263514858), 39, (int)compression);
				}
			}
		}

		public override void FillPage(ImGearRasterPage page, FileHandle stream, CodecPage codecPage)
		{
			WpgHeader header = (WpgHeader)((object)codecPage);
			// Returns to the bitmap record data and re-reads its header fields so the stream lands
			// on the first encoded row.
			stream.Seek((long)header.bPtr, StreamPosition.BEGIN);
			if (header.bType == 1)
			{
				header.ReadBitmapInfo(stream);
			}
			else
			{
				header.ReadRotatedInfo(stream);
			}
			// Chooses the row reader by channel depth. Any depth other than 1, 4 or 8 leaves the
			// page unfilled.
			int num = (int)((ImGearPage)page).DIB.ChannelDepths[0];
			if (num == 1)
			{
				this.ReadMonochromeRows(stream, (ImageScaling.BinaryDib)((ImGearPage)page).DIB, header);
				return;
			}
			if (num == 4)
			{
				this.ReadNibbleRows(stream, (FormatCodecs.ColorDib)((ImGearPage)page).DIB, header);
				return;
			}
			if (num != 8)
			{
				return;
			}
			this.ReadByteRows(stream, (FormatCodecs.ColorDib)((ImGearPage)page).DIB, header);
		}

		private void InitializeOptions()
		{
		}

		private void InitializeFormat()
		{
			this.m_ID = ImGearFormats.IG_FORMAT_AURORA_PAINT;
			this.m_Name = StringDecoderB.DecodeString(1263514857);
			this.m_FullName = StringDecoderA.DecodeString(1263514860);
			this.m_DefaultExtension = StringTableFirst.GetString(1263514862);
		}

		private int GetBytesPerRow(WpgImageFormat.WpgHeader bInfo)
		{
			// Packed bytes per row, rounded up. Width 10 gives 2 bytes at depth 1 (10/8 = 1,
			// remainder 2), 5 at depth 4 and 10 at depth 8.
			int num = bInfo.width / (8 / (int)bInfo.depth);
			if ((int)(bInfo.width % (8 / (int)bInfo.depth)) > 0)
			{
				num++;
			}
			return num;
		}

		private void ReadMonochromeRows(FileHandle stream, ImageScaling.BinaryDib dib, WpgImageFormat.WpgHeader header)
		{
			// array keeps the last decoded row, so a repeat code can store further copies of it.
			int num = this.GetBytesPerRow(header);
			WpgRleDecoder decoder = new WpgRleDecoder();
			byte[] rowData = new byte[num];
			int repeatCount = 0;
			int[] array = ImageTransforms.RasterHelper.AllocateRaster(((ImGearDIB)dib).Width);
			int row = 0;
			while (row < header.height)
			{
				decoder.Decode(stream, rowData, 0, num, ref repeatCount);
				// repeatCount of 0 means a new row was decoded. A positive count means the
				// previous row is repeated that many times.
				if (repeatCount <= 0)
				{
					ImageTransforms.RasterHelper.EncodeRuns(rowData, 0, array, ((ImGearDIB)dib).Width);
					dib.Rasters[row] = ImageTransforms.RasterHelper.CopyRaster(array);
					row++;
				}
				else
				{
					// Limited by height, so repeats that would run past the last row are dropped.
					while (row < header.height && repeatCount > 0)
					{
						dib.Rasters[row] = ImageTransforms.RasterHelper.CopyRaster(array);
						repeatCount--;
						row++;
					}
				}
			}
		}

		private void ReadNibbleRows(FileHandle stream, FormatCodecs.ColorDib dib, WpgImageFormat.WpgHeader header)
		{
			int num = this.GetBytesPerRow(header);
			WpgRleDecoder decoder = new WpgRleDecoder();
			// Each row is decoded into this scratch buffer and then copied into its raster.
			byte[] array = new byte[num];
			int repeatCount = 0;
			int row = 0;
			while (row < header.height)
			{
				decoder.Decode(stream, array, 0, num, ref repeatCount);
				if (repeatCount <= 0)
				{
					ImGearArrayRef raster = ((ImGearDIB)dib).GetRaster(row);
					Array.Copy(array, 0, (byte[])raster.Content, raster.Offset, num);
					row++;
				}
				else
				{
					while (row < header.height && repeatCount > 0)
					{
						// Copies the previous row into the current row. Both are addressed through
						// raster3's Content array using each row's Offset.
						ImGearArrayRef raster2 = ((ImGearDIB)dib).GetRaster(row - 1);
						ImGearArrayRef raster3 = ((ImGearDIB)dib).GetRaster(row);
						Array.Copy((byte[])raster3.Content, raster2.Offset, (byte[])raster3.Content, raster3.Offset, num);
						repeatCount--;
						row++;
					}
				}
			}
		}

		private void ReadByteRows(FileHandle stream, FormatCodecs.ColorDib dib, WpgImageFormat.WpgHeader header)
		{
			int num = this.GetBytesPerRow(header);
			WpgRleDecoder decoder = new WpgRleDecoder();
			int repeatCount = 0;
			ImGearArrayRef raster = ((ImGearDIB)dib).GetRaster(0);
			// Row 0's Content array is used for every row, with rows addressed by their Offset.
			byte[] buffer = (byte[])raster.Content;
			int row = 0;
			while (row < header.height)
			{
				raster = ((ImGearDIB)dib).GetRaster(row);
				// Decodes straight into the current row's slice of the shared buffer.
				decoder.Decode(stream, buffer, raster.Offset, num, ref repeatCount);
				if (repeatCount <= 0)
				{
					row++;
				}
				else
				{
					while (row < header.height && repeatCount > 0)
					{
						ImGearArrayRef previous = ((ImGearDIB)dib).GetRaster(row - 1);
						raster = ((ImGearDIB)dib).GetRaster(row);
						Array.Copy(buffer, previous.Offset, buffer, raster.Offset, num);
						repeatCount--;
						row++;
					}
				}
			}
		}
	}
}
