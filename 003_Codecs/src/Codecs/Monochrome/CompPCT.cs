/*
 * Contains a run-length decoder and a codec for an uncompressed one-bit monochrome format. The
 * format has two header bytes, then width and height as variable-length integers carrying 7 bits
 * per byte, high-bit-continued and most significant group first. After that come height rows of
 * ceil(width/8) bytes each, with no padding. On reading, each row's bytes are converted into the
 * library's run-based binary raster. On writing, each run raster is unpacked back to bytes. The
 * palette maps index 0 to black and 1 to white.
 */
using System;
using System.Collections;
using System.IO;
using ImageGear.Core;
using ImageGear.Formats;
using FormatCapabilities;
using ImageDataDescriptors;
using ToolkitModules;
using CodecModel;
using PageWriting;
using CodecColorSpaces;

namespace Codecs.Monochrome
{
	/// <summary>
	/// Each header byte is read as signed. A value n &gt;= 0 copies the next n+1 bytes literally; a
	/// negative n repeats the single next byte -n+1 times, so 0xFE yields three copies. A run that
	/// overshoots the requested length is saved in state and finished on the next Decode call.
	/// </summary>
	internal sealed class RleDecoder : CompressionDecoder
	{
		private struct DecoderState
		{
			public bool rle;
			public Int32 count;
			public Byte val;
			public Byte[] buffer;
			public Int32 buffer_index;
		};

		/// <summary>
		/// Holds the unfinished run between calls: count is what remains, with val for repeats or
		/// buffer and buffer_index for literals.
		/// </summary>
		private DecoderState state;

		public RleDecoder() : base()
		{
			this.state.count = 0;
			this.state.buffer_index = 0;
		}

		public override void Decode(FileHandle stream, Byte[] buffer, Int32 offset, Int32 length)
		{
			Byte[] dest;
			Byte[] literal;
			Int32 produced, destIndex, runLength;
			SByte header;
			Byte value;

			dest = buffer;
			produced = 0;
			destIndex = offset;

			// Drains any leftover run first. If it covers the whole request, only part is written
			// and count is reduced, so later calls continue where this one stopped.
			if (this.state.count > 0)
			{
				if (this.state.rle)
				{
					if (this.state.count < length)
					{
						App.Imaging.ArrayHelper.Fill(dest, destIndex, this.state.count, this.state.val);
						destIndex += this.state.count;
						produced = this.state.count;
						this.state.count = 0;
					}
					else
					{
						App.Imaging.ArrayHelper.Fill(dest, destIndex, length, this.state.val);
						produced = length;
						this.state.count -= length;
					}
				}
				else
				{
					if (this.state.count < length)
					{
						Array.Copy(this.state.buffer, this.state.buffer_index, dest, destIndex, this.state.count);
						destIndex += this.state.count;
						produced = this.state.count;
						this.state.count = 0;
					}
					else
					{
						Array.Copy(this.state.buffer, this.state.buffer_index, dest, destIndex, length);
						produced = length;
						this.state.count -= length;
						this.state.buffer_index += length;
					}
				}
			}

			while (produced < length)
			{
				header = (SByte)stream.ReadByte();
				if (header >= 0)
				{
					runLength = header + 1;
					literal = stream.ReadBytes(runLength);
					// For example, with 5 bytes still wanted and a 7-byte literal, 5 are copied
					// now and state keeps the other 2, starting at index 5.
					if (produced + runLength > length)
					{
						this.state.rle = false;
						this.state.count = produced + runLength - length;
						runLength = length - produced;
						this.state.buffer = literal;
						this.state.buffer_index = runLength;
					}
					Array.Copy(literal, 0, dest, destIndex, runLength);
					destIndex += runLength;
					produced += runLength;
				}
				else
				{
					runLength = -header + 1;
					value = stream.ReadByte();
					// Same split for repeats: only the byte value and the remaining count need to
					// be kept.
					if (produced + runLength > length)
					{
						this.state.rle = true;
						this.state.val = value;
						this.state.count = produced + runLength - length;
						runLength = length - produced;
					}
					App.Imaging.ArrayHelper.Fill(dest, destIndex, runLength, value);
					destIndex += runLength;
					produced += runLength;
				}
			}
		}
	}

	internal sealed class MonochromeFormat : App.Imaging.Resampling.RasterCodec
	{
		public MonochromeFormat()
		{
			InitializeFormat();
			InitializeOptions();
		}

		public override PageWriter CreateWriter(ImGearRasterPage page, LoadOptions options, ImGearCompressions compression, ImGearSaveOptions saveOptions, Boolean convert)
		{
			ArrayList colorSpaces;
			PageWriter writer;

			colorSpaces = new ArrayList();
			colorSpaces.Add(new ColorSpaceEntry(ImGearColorSpaceIDs.I, 1, 0, null));
			writer = ColorSpaceBuilder.Build(page, colorSpaces, saveOptions, convert);
			return writer;
		}

		/// <summary>
		/// codecPage must be the MonochromeHeader from CreateReader. The page is 1-bit indexed,
		/// with a fixed resolution of 3780 per meter on both axes.
		/// </summary>
		public override ImGearRasterPage ReadPage(CodecPage codecPage)
		{
			MonochromeHeader header;
			Int32[] depths;
			ImGearRasterPage page;
			ImGearResolution resolution;

			header = (MonochromeHeader)codecPage;
			depths = new Int32[] { 1 };
			page = null;
			page = new ImGearRasterPage((Int32)header.Width, (Int32)header.Height, new ImGearColorSpace(ImGearColorSpaceIDs.I), depths, false);
			resolution = new ImGearResolution();
			resolution.Units = ImGearResolutionUnits.METERS;
			resolution.XNumerator = resolution.YNumerator = 3780;
			resolution.XDenominator = resolution.YDenominator = 1;
			page.DIB.ImageResolution = resolution;
			page.Metadata.Child = header.GetMetadata();
			return page;
		}

		/// <summary>
		/// Adds 7 bits per byte and shifts left while the high bit is set. Bytes 0x82 0x2C give 2,
		/// then 256, then 300. The loop also stops at the end of the stream, keeping the last
		/// shifted value.
		/// </summary>
		private static UInt32 ReadVarUInt(FileHandle stream)
		{
			UInt32 value;
			Byte current;

			value = 0;
			do
			{
				current = stream.ReadByte();
				value += (UInt32)(current & 127);
				if ((current & 128) == 0)
				{
					break;
				}
				value <<= 7;
			}
			while (stream.Position < stream.Length);
			return value;
		}

		public override Boolean IsSignatureValid(FileHandle stream)
		{
			Boolean result;
			UInt32 width, height;

			result = false;
			// Skips the two leading header bytes, then reads the sizes. The rest of the stream
			// must exactly equal ceil(width/8) * height bytes; for example, width 10 and height 3
			// need 6 bytes.
			if (stream.Length > 2)
			{
				stream.Order = ByteOrder.BIG_ENDIAN;
				stream.Seek(2, StreamPosition.BEGIN);
				width = ReadVarUInt(stream);
				height = ReadVarUInt(stream);

				if ((stream.Length - stream.Position) == ((Int64)(width / 8) + (width % 8 > 0 ? 1 : 0)) * height)
				{
					result = true;
				}
			}
			return result;
		}

		public override CodecPage CreateReader(FileHandle stream, Int32 pageIndex, Boolean readMetadata, LoadOptions options)
		{
			MonochromeHeader header;

			header = new MonochromeHeader();
			header.ReadFrom(stream);
			if (readMetadata)
			{
				// Only an empty tree is attached; no header fields are added as leaves.
				header.SetMetadata(new ImGearMetadataTree(ImGearMetadataFormats.PCT, 40));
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
		/// Both leading bytes are written as zero. A zero width or height writes no bytes at all,
		/// because WriteVarUInt returns early for zero.
		/// </summary>
		private void WriteHeader(ImGearRasterPage page, FileHandle stream)
		{
			MonochromeHeader header;

			header = new MonochromeHeader();
			header.bTypeField = 0;
			header.bFixHeaderField = 0;
			header.Width = (UInt32)page.DIB.Width;
			header.Height = (UInt32)page.DIB.Height;
			header.WriteTo(stream);
		}

		private void WriteRasters(ImGearRasterPage page, FileHandle stream, PageWriter writer)
		{
			Int32 rowStride, byteCount, row;
			Byte[] rowBytes;
			ImGearArrayRef raster;

			// rowStride is the 32-bit-aligned buffer size, so width 10 gives 4. byteCount is the
			// unpadded size actually written, so width 10 gives 2.
			rowStride = ((page.DIB.Width + 31) & ~31) >> 3;
			byteCount = page.DIB.Width / 8 + (page.DIB.Width % 8 > 0 ? 1 : 0);
			rowBytes = new Byte[rowStride];
			for (row = 0; row < page.DIB.Height; row++)
			{
				raster = writer.GetRaster(page.DIB, row, writer);
				// Turns the run-based raster into packed bytes in rowBytes before the unpadded
				// part is written.
				ImageTransforms.RasterHelper.UnpackRuns((Int32[])raster.Content, rowBytes, 0, -1);
				stream.Write(rowBytes, 0, byteCount);
			}
		}

		public override void WritePage(ImGearRasterPage page, FileHandle stream, Int32 pageIndex, ImGearCompressions compression, ImGearSavingModes savingMode, ImGearSaveOptions saveOptions, LoadOptions options)
		{
			using (PageWriter writer = base.BeginSave(page, options, compression, saveOptions))
			{
				if (null == writer)
				{
					// Raised when BeginSave gives no writer, so nothing is written to the stream.
					ImGearException.ThrowError(ImGearErrorCodes.CANT_SAVE_FORMAT, EncodedStrings.StringDecoderA.DecodeString(1263514830), (Int32)ImGearFormats.PCT, (Int32)compression);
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
			m_ID = ImGearFormats.PCT;
			m_Name = EncodedStrings.StringTableFirst.GetString(1263514819);
			m_FullName = EncodedStrings.StringTableFirst.GetString(1263514866);
			m_DefaultExtension = EncodedStrings.StringTableFirst.GetString(1263514831);
			m_MIMEType = EncodedStrings.StringTableSecond.GetString(1263514866);
		}

		public override void FillPage(ImGearRasterPage page, FileHandle stream, CodecPage codecPage)
		{
			MonochromeHeader header;
			ImageScaling.BinaryDib dib;
			Int32 rowStride, byteCount, row;
			Byte[] rowBytes;
			Int32[] rowBits;

			header = (MonochromeHeader)codecPage;
			dib = (ImageScaling.BinaryDib)page.DIB;
			// Uses the same stride and byte-count formulas as WriteRasters, so rows are read back
			// with the unpadded length they were written with.
			rowStride = (Int32)(((header.Width + 31u) & ~31u) >> 3);
			rowBytes = new Byte[rowStride];
			byteCount = (Int32)(header.Width / 8 + (header.Width % 8 > 0 ? 1u : 0u));
			rowBits = ImageTransforms.RasterHelper.AllocateRaster(dib.Width);
			try
			{
				try
				{
					for (row = 0; row < dib.Height; row++)
					{
						stream.Read(rowBytes, 0, byteCount);
						ImageTransforms.RasterHelper.EncodeRuns(rowBytes, 0, rowBits, dib.Width);
						// rowBits is reused for every row, so a copy is stored in each raster
						// slot.
						dib.Rasters[row] = ImageTransforms.RasterHelper.CopyRaster(rowBits);
					}
				}
				catch (EndOfStreamException)
				{
					ImGearWarning.Report(ImGearErrorCodes.CANT_READ_PIXELS, EncodedStrings.StringTableThird.GetString(1263514826));
				}
			}
			finally
			{
				// The stream is rewound to the start whether decoding finished, stopped early or
				// threw.
				stream.Seek(0, StreamPosition.BEGIN);
			}
		}

		private class MonochromeHeader : CodecPage
		{
			public Byte bTypeField;
			public Byte bFixHeaderField;
			public UInt32 Width;
			public UInt32 Height;

			public MonochromeHeader() : base()
			{
			}

			/// <summary>
			/// Finds the bit count with log2 and emits ceil(bits/7) groups, high group first,
			/// setting bit 7 on all but the last. For 300 that is 9 bits, 2 bytes: 0x82 then 0x2C.
			/// </summary>
			private void WriteVarUInt(FileHandle stream, UInt32 value)
			{
				Double bits;
				Int32 bitCount, byteCount, index, chunk;
				Byte output;

				if (value == 0)
				{
					return;
				}

				bits = Math.Log((Double)value) / Math.Log(2);
				bitCount = (Int32)bits + 1;
				byteCount = (Int32)Math.Ceiling(((Double)bitCount) / 7.0);

				for (index = byteCount - 1; index > -1; index--)
				{
					chunk = (Int32)(value >> (7 * index) & 127);
					if (index != 0)
					{
						chunk |= 128;
					}
					output = (Byte)chunk;
					stream.WriteByte(output);
				}
			}

			public void WriteTo(FileHandle stream)
			{
				stream.WriteByte(this.bTypeField);
				stream.WriteByte(this.bFixHeaderField);
				this.WriteVarUInt(stream, this.Width);
				this.WriteVarUInt(stream, this.Height);
			}

			/// <summary>
			/// After the fields, a two-entry palette is installed with index 0 black and index 1
			/// white.
			/// </summary>
			public void ReadFrom(FileHandle stream)
			{
				stream.Order = ByteOrder.BIG_ENDIAN;
				this.bTypeField = stream.ReadByte();
				this.bFixHeaderField = stream.ReadByte();
				this.Width = MonochromeFormat.ReadVarUInt(stream);
				this.Height = MonochromeFormat.ReadVarUInt(stream);
				this.SetPalette(new ImGearRGBQuad[2]);
				this.GetPalette()[0].Red = this.GetPalette()[0].Green = this.GetPalette()[0].Blue = (Byte)0;
				this.GetPalette()[1].Red = this.GetPalette()[1].Green = this.GetPalette()[1].Blue = (Byte)255;
			}

			[global::System.Runtime.CompilerServices.SpecialName]
			public override ImGearCompressions GetCompression()
			{
				return ImGearCompressions.NONE;
			}
		}
	}
}
