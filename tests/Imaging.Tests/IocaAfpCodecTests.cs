using System.IO;
using System.Linq;
using AfpPtoca;
using App.Imaging.Resampling;
using Codecs.Ioca;
using ImageGear.Core;
using ImageGear.Formats;
using ToolkitModules;
using Xunit;

using static Imaging.Tests.Files;

namespace Imaging.Tests
{
	// WPG, CUT, Scitex CT, CALS, IOCA, IOCA in MO:DCA, ITMG, PTOCA:
	// files built here are read through the registered filters where detection can find them (or
	// through the codec, past detection), written from just behind the save licence check and
	// read back.
	[Collection("File formats")]
	public class IocaAfpCodecTests
	{
		static void Register()
		{
			Files.Register(new IocaFormat(), new RasterFormatCodec(), new WpgImageFormat());
		}

		// 20 x 3, 1-bit: stripes and a solid row (1 is white).
		static ImGearRasterPage Bitonal()
		{
			byte[][] rows = new byte[3][];
			for (int y = 0; y < 3; y++)
			{
				rows[y] = new byte[20];
				for (int x = 0; x < 20; x++)
					rows[y][x] = (byte)(y == 1 ? 0 : ((x / (y + 2)) & 1));
			}
			ImGearRasterPage page = Page(20, 3, ImGearColorSpaceIDs.I, new[] { 1 }, rows);
			page.DIB.Palette[0].Red = page.DIB.Palette[0].Green = page.DIB.Palette[0].Blue = 0;
			page.DIB.Palette[1].Red = page.DIB.Palette[1].Green = page.DIB.Palette[1].Blue = 255;
			return page;
		}

		// ---- IOCA ----

		[Fact]
		public void IocaSavesAndReadsBackEachFaxCoding()
		{
			Register();
			ImGearRasterPage page = Bitonal();
			foreach (ImGearCompressions compression in new[] { ImGearCompressions.CCITT_G3, ImGearCompressions.CCITT_G4, ImGearCompressions.IBM_MMR })
			{
				byte[] file = Save(new IocaFormat(), page, compression);
				Assert.Equal(0x70, file[0]);
				ImGearPage back = Load(file);
				AssertSameRows(page, back);
			}
		}

		[Fact]
		public void IocaSavedUncompressedReadsBack()
		{
			Register();
			ImGearRasterPage page = Bitonal();
			byte[] file = Save(new IocaFormat(), page, ImGearCompressions.NONE);
			// The 23-byte header names coding 3 (none); rows of 3 bytes, black bits set, follow.
			Assert.Equal(3, file[18]);
			Assert.Equal(new byte[] { 0xFE, 0x92, 0, 9, 0xCC, 0xCC, 0xC0 }, file.Skip(23).Take(7).ToArray());
			AssertSameRows(page, Load(file));
			// A field the reader doesn't use (an IDE structure) before the image data is stepped over.
			AssertSameRows(page, Load(Join(file.Take(23).ToArray(), new byte[] { 0x9B, 0x06, 0x95, 0x02, 0x83, 0x01, 0, 0 }, file.Skip(23).ToArray())));

			// 100 rows of 100 bytes: the data runs on past the first 8153-byte segment.
			byte[][] rows = new byte[100][];
			for (int y = 0; y < 100; y++)
			{
				rows[y] = new byte[800];
				for (int x = 0; x < 800; x++)
					rows[y][x] = (byte)((x * 7 + y) % 5 == 0 ? 0 : 1);
			}
			ImGearRasterPage large = Page(800, 100, ImGearColorSpaceIDs.I, new[] { 1 }, rows);
			AssertSameRows(large, Load(Save(new IocaFormat(), large, ImGearCompressions.NONE)));
		}

		[Fact]
		public void IocaRefusesOtherSignaturesAndCodings()
		{
			IocaFormat codec = new IocaFormat();
			Assert.False(codec.IsSignatureValid(FileHandle.Wrap(new MemoryStream(new byte[] { 0x70, 0x01 }))));
			Assert.False(codec.IsSignatureValid(FileHandle.Wrap(new MemoryStream(new byte[] { 0x70 }))));
			// An image data field after an encoding field that names JPEG (0x83).
			byte[] jpeg = { 0x70, 0x00, 0x94, 0x09, 0x00, 0, 100, 0, 100, 0, 8, 0, 1, 0x95, 0x02, 0x83, 0x01, 0xFE, 0x92, 0x00, 0x00 };
			ImGearException e = Assert.Throws<ImGearException>(() => Read(codec, jpeg));
			Assert.Equal(ImGearErrorCodes.INVALID_COMPRESSION, e.ErrorCode);
		}

		// ---- IOCA in MO:DCA ----

		[Fact]
		public void ModcaAppendsPagesAndReadsEach()
		{
			IocaCodec codec = new IocaCodec();
			ImGearRasterPage first = Bitonal();
			ImGearRasterPage second = Page(9, 2, ImGearColorSpaceIDs.I, new[] { 1 }, new[] { new byte[] { 0, 0, 1, 1, 0, 0, 1, 1, 0 }, new byte[] { 1, 1, 1, 1, 0, 1, 1, 1, 1 } });
			MemoryStream saved = new MemoryStream();
			Save(codec, first, ImGearCompressions.CCITT_G4, ImGearSavingModes.OVERWRITE, saved);
			saved.Position = 0;
			byte[] file = Save(codec, second, ImGearCompressions.CCITT_G3, ImGearSavingModes.APPEND, saved);

			Assert.True(codec.IsSignatureValid(FileHandle.Wrap(new MemoryStream(file))));
			Assert.Equal(2, codec.GetPageCount(FileHandle.Wrap(new MemoryStream(file)), null));
			AssertSameRows(first, Read(codec, file, 0));
			AssertSameRows(second, Read(codec, file, 1));

			// Appended to a stream that holds something else, the page starts a new document there.
			MemoryStream other = new MemoryStream();
			other.Write(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 }, 0, 10);
			other.Position = 0;
			byte[] restarted = Save(codec, second, ImGearCompressions.CCITT_G3, ImGearSavingModes.APPEND, other);
			Assert.Equal(1, codec.GetPageCount(FileHandle.Wrap(new MemoryStream(restarted)), null));
			AssertSameRows(second, Read(codec, restarted, 0));
		}

		[Fact]
		public void ModcaFaxDataIsReadInTheBitOrderItsEncodingNames()
		{
			IocaCodec codec = new IocaCodec();
			ImGearRasterPage page = Page(9, 2, ImGearColorSpaceIDs.I, new[] { 1 }, new[] { new byte[] { 0, 0, 1, 1, 0, 0, 1, 1, 0 }, new byte[] { 1, 1, 1, 1, 0, 1, 1, 1, 1 } });
			byte[] file = Save(codec, page, ImGearCompressions.IBM_MMR);
			// The encoding field gains bit order 1 (its image data field grows by that byte), and
			// the coded bytes are stored with their bits reversed.
			int field = Enumerable.Range(0, file.Length).First(i => file[i] == 0xD3 && file[i + 1] == 0xEE && file[i + 2] == 0xFB) - 2;
			int encoding = Enumerable.Range(field, file.Length - field).First(i => file[i] == 0x95);
			int data = Enumerable.Range(encoding, file.Length - encoding).First(i => file[i] == 0xFE && file[i + 1] == 0x92) + 4;
			byte[] reversed = Join(file.Take(encoding).ToArray(), new byte[] { 0x95, 3, file[encoding + 2], file[encoding + 3], 1 }, file.Skip(encoding + 4).ToArray());
			reversed[field + 1]++;
			for (int i = data + 1; i < data + 1 + (file[data - 2] << 8 | file[data - 1]); i++)
			{
				byte b = 0;
				for (int bit = 0; bit < 8; bit++)
					if ((reversed[i] >> bit & 1) != 0)
						b |= (byte)(0x80 >> bit);
				reversed[i] = b;
			}
			AssertSameRows(page, Read(codec, reversed, 0));
		}

		[Fact]
		public void ModcaWithoutImageDataIsNotDetectedAndCutPagesEnd()
		{
			IocaCodec codec = new IocaCodec();
			// A begin document field alone.
			byte[] document = { 0x00, 0x08, 0xD3, 0xA8, 0xA8, 0x00, 0x00, 0x00 };
			Assert.False(codec.IsSignatureValid(FileHandle.Wrap(new MemoryStream(document))));
			byte[] file = Save(codec, Bitonal(), ImGearCompressions.CCITT_G4);
			Assert.Throws<EndOfStreamException>(() => Read(codec, Cut(file, 40)));
		}

		// ---- ITMG ----

		[Fact]
		public void ItmgSavesGroup4AndReadsBack()
		{
			Register();
			ImGearRasterPage page = Bitonal();
			byte[] file = Save(new RasterFormatCodec(), page, ImGearCompressions.AUTO);
			Assert.Equal(new byte[] { 0x6E, 0x6E, 0x0A, 0x00 }, Cut(file, 4));
			ImGearPage back = Load(file);
			AssertSameRows(page, back);
		}

		[Fact]
		public void ItmgReadsUncompressedRowsAndRefusesOtherCodings()
		{
			RasterFormatCodec codec = new RasterFormatCodec();
			byte[] file = Save(codec, Bitonal(), ImGearCompressions.AUTO);
			// Data format 1 (uncompressed), black is zero: one byte a row of 8 pixels.
			byte[] plain = Cut(file, 94);
			plain[20] = 1;
			plain[64] = 8; plain[66] = 8; plain[68] = 2; plain[70] = 2;
			plain = Join(plain, new byte[] { 0xF0, 0x0F });
			ImGearPage page = Read(codec, plain);
			Assert.Equal(new byte[] { 1, 1, 1, 1, 0, 0, 0, 0 }, Row(page, 0));
			Assert.Equal(new byte[] { 0, 0, 0, 0, 1, 1, 1, 1 }, Row(page, 1));
			// 8-bit rows are gray, 24-bit rows RGB.
			byte[] gray = Join(Cut(plain, 94), new byte[] { 0, 10, 20, 30, 40, 50, 60, 70 }, new byte[8]);
			gray[62] = 8;
			page = Read(codec, gray);
			Assert.Equal(ImGearColorSpaceIDs.Gy, page.DIB.ColorSpace.Value);
			Assert.Equal(new byte[] { 0, 10, 20, 30, 40, 50, 60, 70 }, Row(page, 0));
			byte[] rgb = Join(Cut(plain, 94), Enumerable.Range(0, 48).Select(i => (byte)i).ToArray());
			rgb[62] = 24;
			page = Read(codec, rgb);
			Assert.Equal(ImGearColorSpaceIDs.RGB, page.DIB.ColorSpace.Value);
			Assert.Equal(Enumerable.Range(24, 24).Select(i => (byte)i), Row(page, 1));

			byte[] lzw = (byte[])plain.Clone();
			lzw[20] = 5;
			Assert.Equal(ImGearErrorCodes.INVALID_COMPRESSION, Assert.Throws<ImGearException>(() => Read(codec, lzw)).ErrorCode);
			Assert.Equal(ImGearErrorCodes.INVALID_COMPRESSION, Assert.Throws<ImGearException>(() => Save(codec, Bitonal(), ImGearCompressions.CCITT_G3)).ErrorCode);
			Assert.False(codec.IsSignatureValid(FileHandle.Wrap(new MemoryStream(new byte[] { 0x6E, 0x6E, 0x0A, 0x01 }))));
		}

		// ---- CALS ----

		[Fact]
		public void CalsSavesAndReadsBack()
		{
			CalFormat codec = new CalFormat();
			ImGearRasterPage page = Bitonal();
			byte[] file = Save(codec, page, ImGearCompressions.CCITT_G4);
			// Sixteen 128-byte header records, then the Group 4 data.
			Assert.True(file.Length > 2048);
			// The record names are hidden strings, so whether the reader finds the pel count in
			// them stays as the decoded text falls; the pixels are read here past the records.
			CalFormat.ReadContext context = new CalFormat.ReadContext();
			context.Header.Width = 20;
			context.Header.Height = 3;
			context.Header.Orient = ImGearOrientationModes.TOP_LEFT;
			ImGearRasterPage back = codec.ReadPage(context);
			FileHandle handle = FileHandle.Wrap(new MemoryStream(file));
			handle.Seek(2048, FormatCapabilities.StreamPosition.BEGIN);
			codec.FillPage(back, handle, context);
			AssertSameRows(page, back);
			Assert.Equal(ImGearOrientationModes.TOP_LEFT, back.Orientation.Value);
		}

		// ---- CUT ----

		[Fact]
		public void CutSavesRunsAndReadsBack()
		{
			ScanlineFormat codec = new ScanlineFormat();
			ImGearRasterPage page = Page(6, 2, ImGearColorSpaceIDs.I, new[] { 8 }, new[] { new byte[] { 7, 7, 7, 7, 1, 2 }, new byte[] { 0, 9, 9, 0, 5, 5 } });
			byte[] file = Save(codec, page, ImGearCompressions.RLE);
			// Header, then for each row its length, its packets and a zero.
			Assert.Equal(new byte[] { 6, 0, 2, 0, 0, 0, 6, 0, 0x84, 7, 2, 1, 2, 0 }, Cut(file, 14));
			Assert.True(codec.IsSignatureValid(FileHandle.Wrap(new MemoryStream(file))));
			ImGearPage back = Read(codec, file);
			Assert.Equal(new byte[] { 7, 7, 7, 7, 1, 2 }, Row(back, 0));
			Assert.Equal(new byte[] { 0, 9, 9, 0, 5, 5 }, Row(back, 1));
		}

		[Fact]
		public void CutSavedByItsIdReadsBack()
		{
			// The registration the library makes, PCX's codec first: CUT's id still names CUT.
			RasterCodec codec = (RasterCodec)AllFormats().Get(ImGearFormats.PCX);
			Assert.IsType<ScanlineFormat>(codec);
			ImGearRasterPage page = Page(5, 2, ImGearColorSpaceIDs.I, new[] { 8 }, new[] { new byte[] { 3, 3, 3, 0, 9 }, new byte[] { 1, 2, 1, 2, 1 } });
			AssertSameRows(page, Read(new ScanlineFormat(), Save(codec, page, ImGearCompressions.AUTO)));
		}

		[Fact]
		public void CutRowsEndAtTheirMarkOrLength()
		{
			ScanlineFormat codec = new ScanlineFormat();
			// Row 0 ends early at its zero mark; row 1 runs past the width (the rest is dropped).
			byte[] file = { 4, 0, 2, 0, 0, 0, 3, 0, 0x82, 5, 0, 3, 0, 0x86, 8, 0 };
			ImGearPage page = Read(codec, file);
			Assert.Equal(new byte[] { 5, 5, 0, 0 }, Row(page, 0));
			Assert.Equal(new byte[] { 8, 8, 8, 8 }, Row(page, 1));
			Assert.False(codec.IsSignatureValid(FileHandle.Wrap(new MemoryStream(new byte[] { 4, 0, 2, 0, 1, 0 }))));
			Assert.Throws<EndOfStreamException>(() => Read(codec, Cut(file, 10)));
		}

		// ---- Scitex CT ----

		[Fact]
		public void ScitexSavesCmykPlanesAndReadsBack()
		{
			ScitexCtHandler codec = new ScitexCtHandler();
			ImGearRasterPage page = Page(3, 2, ImGearColorSpaceIDs.CMYK, new[] { 8, 8, 8, 8 }, new[]
			{
				new byte[] { 1, 2, 3, 4, 10, 20, 30, 40, 250, 0, 0, 255 },
				new byte[] { 0, 0, 0, 0, 255, 255, 255, 255, 9, 8, 7, 6 }
			});
			byte[] file = Save(codec, page, ImGearCompressions.NONE);
			Assert.Equal((byte)'C', file[0x50]);
			Assert.Equal((byte)'T', file[0x51]);
			// Height and width in pixels as signed 12-digit text; rows of 4 planes of 4 bytes.
			Assert.Equal("+00000000002+00000000003", System.Text.Encoding.ASCII.GetString(file, 0x420, 24));
			Assert.Equal("+.00000000e+00", System.Text.Encoding.ASCII.GetString(file, 0x404, 14));
			Assert.Equal(0x800 + 2 * 16, file.Length);
			Assert.Equal(255 - 1, file[0x800]);
			// The header is big-endian; detection (which compares a hidden string) leaves it so.
			ImGearPage back = Read(codec, file, 0, null, ImageDataDescriptors.ByteOrder.BIG_ENDIAN);
			AssertSameRows(page, back);
		}

		[Fact]
		public void ScitexRefusesEmptyAndShortFiles()
		{
			ScitexCtHandler codec = new ScitexCtHandler();
			byte[] file = new byte[0x800];
			file[0x50] = (byte)'C';
			file[0x51] = (byte)'T';
			System.Text.Encoding.ASCII.GetBytes("+00000000000+00000000004").CopyTo(file, 0x420);
			Assert.Equal(ImGearErrorCodes.INVALID_HEADER_FOR_FORMAT, Assert.Throws<ImGearException>(() => Read(codec, file, 0, null, ImageDataDescriptors.ByteOrder.BIG_ENDIAN)).ErrorCode);
			Assert.False(codec.IsSignatureValid(FileHandle.Wrap(new MemoryStream(new byte[79]))));
		}

		// ---- WPG ----

		// A WPG file: the 16-byte header, a bitmap record (type 11) and the end record (16).
		static byte[] Wpg(ushort width, ushort height, ushort depth, byte[] rle)
		{
			byte[] info = { (byte)width, (byte)(width >> 8), (byte)height, (byte)(height >> 8), (byte)depth, (byte)(depth >> 8), 75, 0, 75, 0 };
			return Join(new byte[] { 0xFF, 0x57, 0x50, 0x43, 16, 0, 0, 0, 1, 22, 1, 0, 0, 0, 0, 0 },
				new byte[] { 11, (byte)(info.Length + rle.Length) }, info, rle, new byte[] { 16, 0, 0, 0 });
		}

		[Fact]
		public void WpgReadsRunLengthBitmaps()
		{
			Register();
			// 16 x 3, 1-bit: a literal row, a run row, then that row repeated once.
			byte[] file = Wpg(16, 3, 1, new byte[] { 0x02, 0xF0, 0x0F, 0x82, 0xAA, 0x00, 0x01 });
			ImGearPage page = Load(file);
			Assert.Equal(16, page.DIB.Width);
			Assert.Equal(new byte[] { 1, 1, 1, 1, 0, 0, 0, 0, 0, 0, 0, 0, 1, 1, 1, 1 }, Row(page, 0));
			Assert.Equal(Row(page, 1), Row(page, 2));
			Assert.Equal(new byte[] { 1, 0, 1, 0, 1, 0, 1, 0, 1, 0, 1, 0, 1, 0, 1, 0 }, Row(page, 1));
		}

		[Fact]
		public void WpgKeepsAShortColourMap()
		{
			Register();
			// An 8-bit bitmap after a colour map record (type 14) of 16 entries: start 0, count 16.
			byte[] map = new byte[4 + 48];
			map[2] = 16;
			for (int i = 0; i < 48; i++)
				map[4 + i] = (byte)(i * 5);
			byte[] bitmap = Wpg(3, 1, 8, new byte[] { 0x03, 15, 0, 4 });
			byte[] file = Join(Cut(bitmap, 16), new byte[] { 14, (byte)map.Length }, map, bitmap.Skip(16).ToArray());
			ImGearPage page = Load(file);
			Assert.Equal(ImGearColorSpaceIDs.I, page.DIB.ColorSpace.Value);
			Assert.Equal(new byte[] { 15, 0, 4 }, Row(page, 0));
			Assert.Equal(256, page.DIB.Palette.Length);
			Assert.Equal(225, page.DIB.Palette[15].Red);
			Assert.Equal(235, page.DIB.Palette[15].Blue);
			Assert.Equal(0, page.DIB.Palette[16].Red);
		}

		[Fact]
		public void WpgWithoutABitmapIsRefused()
		{
			WpgImageFormat codec = new WpgImageFormat();
			byte[] file = Join(new byte[] { 0xFF, 0x57, 0x50, 0x43, 16, 0, 0, 0, 1, 22, 1, 0, 0, 0, 0, 0 }, new byte[] { 16, 0, 0, 0 });
			Assert.True(codec.IsSignatureValid(FileHandle.Wrap(new MemoryStream(file))));
			Assert.Equal(ImGearErrorCodes.INVALID_HEADER_FOR_FORMAT, Assert.Throws<ImGearException>(() => Read(codec, file)).ErrorCode);
			file[9] = 23;
			Assert.False(codec.IsSignatureValid(FileHandle.Wrap(new MemoryStream(file))));
		}

		// ---- PTOCA ----

		static byte[] Field(uint type, params byte[] data)
		{
			return Join(BigEndian16(data.Length + 8), BigEndian32((int)type), new byte[2], data);
		}

		[Fact]
		public void PtocaDrawsTextOnAPage()
		{
			PtocaFormatPlugin codec = new PtocaFormatPlugin();
			// Page descriptor: 1440 units a base, 720 x 360 units (half an inch by a quarter).
			byte[] descriptor = { 0, 0, 0x05, 0xA0, 0x05, 0xA0, 0x00, 0x02, 0xD0, 0x00, 0x01, 0x68, 0, 0 };
			// Text: move to (72, 200), then "HI" in EBCDIC.
			byte[] text = { 0x2B, 0xD3, 0x04, 0xC7, 0x00, 0x48, 0x04, 0xD2, 0x00, 0xC8, 0xC8, 0xC9 };
			byte[] file = Join(Field(0xD3A8A800, new byte[8]), Field(0xD3A6AF00, descriptor), Field(0xD3A89B00, new byte[8]), Field(0xD3EE9B00, text));
			Assert.True(codec.IsSignatureValid(FileHandle.Wrap(new MemoryStream(file))));
			Assert.Equal(1, codec.GetPageCount(FileHandle.Wrap(new MemoryStream(file)), null));
			PtocaFormatPlugin.FormatOptions options = new PtocaFormatPlugin.FormatOptions();
			options.Factor = 1.0;
			ImGearPage page = Read(codec, file, 0, options);
			Assert.True(page.DIB.Width > 0 && page.DIB.Height > 0);
		}
	}
}
