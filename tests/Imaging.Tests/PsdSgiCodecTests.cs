using System.IO;
using App.Imaging.Resampling;
using App.Psd;
using ImageGear.Core;
using ImageGear.Formats;
using RasterFormats;
using ToolkitModules;
using Xunit;

using static Imaging.Tests.Files;

namespace Imaging.Tests
{
	// MSP, SGI RGB, the 1-bit SGI-tagged format, GEM IMG and PSD: files built
	// here are found through the registered filters, loaded, and (R/W formats) written from just
	// behind the save licence check and read back.
	[Collection("File formats")]
	public class PsdSgiCodecTests
	{
		static void Register()
		{
			Files.Register(new RasterFormatHandler(), new RasterPageFormat(), new SgiCodec());
		}

		// ---- MSP ----

		// A 32-byte MSP header (little-endian words), the checksum the XOR of the first twelve.
		static byte[] MspHeader(bool version2, int width, int height)
		{
			int[] words = new int[16];
			words[0] = version2 ? 0x694C : 0x6144;
			words[1] = version2 ? 0x536E : 0x4D6E;
			words[2] = width; words[3] = height;
			words[4] = words[5] = words[6] = words[7] = 1;
			words[8] = width; words[9] = height;
			for (int i = 0; i < 12; i++)
				words[12] ^= words[i];
			byte[] b = new byte[32];
			for (int i = 0; i < 16; i++)
			{
				b[i * 2] = (byte)words[i];
				b[i * 2 + 1] = (byte)(words[i] >> 8);
			}
			return b;
		}

		static readonly byte[] MspRow1 = { 0, 0, 0, 0, 1, 1, 1, 1, 0, 0 };

		[Fact]
		public void MspBothVersionsLoad()
		{
			Register();
			// version 1: plain rows of two bytes; a set bit is white
			ImGearPage plain = Load(Join(MspHeader(false, 10, 2), new byte[] { 0xFF, 0xC0, 0x0F, 0x00 }));
			Assert.Equal(ImGearFormats.MSP, ImGearFileFormats.Filters.Detect(FileHandle.Wrap(new MemoryStream(Join(MspHeader(false, 10, 2), new byte[4])))).Format);
			Assert.Equal(1, plain.DIB.BitDepth);
			Assert.Equal(10, plain.DIB.Width);
			Assert.Equal(new byte[] { 1, 1, 1, 1, 1, 1, 1, 1, 1, 1 }, Row(plain, 0));
			Assert.Equal(MspRow1, Row(plain, 1));

			// version 2: a map of row lengths, then rows of runs (0, count, value) and literals
			byte[] packed = Join(MspHeader(true, 10, 2), new byte[] { 3, 0, 3, 0 }, new byte[] { 0, 2, 0xFF }, new byte[] { 2, 0x0F, 0x00 });
			ImGearPage runs = Load(packed);
			Assert.Equal(Row(plain, 0), Row(runs, 0));
			Assert.Equal(MspRow1, Row(runs, 1));
		}

		[Fact]
		public void MspBadKeysAndTruncatedFile()
		{
			Register();
			byte[] file = Join(MspHeader(false, 10, 2), new byte[] { 0xFF, 0xC0, 0x0F, 0x00 });
			file[0] = 0x45;
			Assert.False(new RasterFormatHandler().IsSignatureValid(FileHandle.Wrap(new MemoryStream(file))));
			Assert.False(new RasterFormatHandler().IsSignatureValid(FileHandle.Wrap(new MemoryStream(new byte[] { 0x44, 0x61 }))));

			// a file that ends inside its rows cannot be read
			byte[] cut = Join(MspHeader(false, 10, 2), new byte[] { 0xFF });
			Assert.ThrowsAny<System.Exception>(() => Load(cut));

			// a run longer than the row stops the row there (the rest stays black)
			byte[] longRun = Join(MspHeader(true, 10, 1), new byte[] { 3, 0 }, new byte[] { 0, 9, 0xFF });
			Assert.Equal(new byte[10], Row(Load(longRun), 0));
		}

		// ---- 1-bit SGI-tagged format ----

		[Fact]
		public void SgiTaggedPageDecodesItsRows()
		{
			// Its signature and the compression name are compared with hidden strings, so no file
			// is detected or opened; the page is read from just behind CreateReader.
			SgiFormat format = new SgiFormat();
			byte[] head = new byte[80];
			Assert.False(format.IsSignatureValid(FileHandle.Wrap(new MemoryStream(head))));
			ImGearException e = Assert.Throws<ImGearException>(() => format.CreateReader(FileHandle.Wrap(new MemoryStream(head)), 0, false, null));
			Assert.Equal(ImGearErrorCodes.INVALID_COMPRESSION, e.ErrorCode);

			// 8 x 2 "CCITT RLE" rows, byte aligned: white 8; white 2, black 4, white 2
			SgiFormat.PageInfo info = new SgiFormat.PageInfo();
			info.Header.Width = 8;
			info.Header.Height = 2;
			info.Header.CurrOffset = 4;
			info.Header.ImgOffset = 10;
			FileHandle stream = FileHandle.Wrap(new MemoryStream(Join(new byte[10], new byte[] { 0x98, 0x76, 0xE0 })));
			stream.Seek(4, FormatCapabilities.StreamPosition.BEGIN);
			ImGearRasterPage page = format.ReadPage(info);
			format.FillPage(page, stream, info);
			Assert.Equal(1, page.DIB.BitDepth);
			Assert.Equal(new byte[] { 1, 1, 1, 1, 1, 1, 1, 1 }, Row(page, 0));
			Assert.Equal(new byte[] { 1, 1, 0, 0, 0, 0, 1, 1 }, Row(page, 1));
		}

		// ---- GEM IMG ----

		// GEM header: version 1, 8 words, planes, pattern length, pixel size, line width, lines.
		static byte[] GemHeader(int planes, int patternLength, int width, int height)
		{
			return BigEndian16(1, 8, planes, patternLength, 85, 85, width, height);
		}

		[Fact]
		public void GemOneAndFourPlaneImagesLoad()
		{
			Register();
			// 12 x 3, one plane: row 0 a solid black byte then a literal, repeated twice by a
			// vertical replication; row 2 a pattern run of one byte twice.
			byte[] mono = Join(GemHeader(1, 1, 12, 3),
				new byte[] { 0, 0, 0xFF, 2, 0x81, 0x80, 1, 0xF0 },
				new byte[] { 0, 2, 0xA5 });
			ImGearPage page = Load(mono);
			Assert.Equal(ImGearFormats.PIX, ImGearFileFormats.Filters.Detect(FileHandle.Wrap(new MemoryStream(mono))).Format);
			Assert.Equal(1, page.DIB.BitDepth);
			byte[] top = { 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1 };
			Assert.Equal(top, Row(page, 0));
			Assert.Equal(top, Row(page, 1));
			Assert.Equal(new byte[] { 1, 0, 1, 0, 0, 1, 0, 1, 1, 0, 1, 0 }, Row(page, 2));
			Assert.Equal(0, page.DIB.Palette[1].Red);

			// 4 x 2, four planes of one byte a row: pixel values from the plane bits, plane 0 lowest;
			// the first row stands for both rows.
			byte[] colour = Join(GemHeader(4, 1, 4, 2),
				new byte[] { 0, 0, 0xFF, 2, 0x80, 1, 0xA0, 0x80, 1, 0x60, 0x80, 1, 0x10, 0x01 });
			ImGearPage nibbles = Load(colour);
			Assert.Equal(4, nibbles.DIB.BitDepth);
			Assert.Equal(new byte[] { 1, 2, 3, 4 }, Row(nibbles, 0));
			Assert.Equal(Row(nibbles, 0), Row(nibbles, 1));
		}

		[Fact]
		public void GemBadSignatureAndHeader()
		{
			Register();
			byte[] file = Join(GemHeader(1, 1, 8, 1), new byte[] { 0x81 });
			file[3] = 7;
			Assert.False(new RasterPageFormat().IsSignatureValid(FileHandle.Wrap(new MemoryStream(file))));

			// three planes is no layout the format knows
			ImGearException e = Assert.Throws<ImGearException>(() => Load(Join(GemHeader(3, 1, 8, 1), new byte[] { 0x81 })));
			Assert.Equal(ImGearErrorCodes.INVALID_HEADER_FOR_FORMAT, e.ErrorCode);
			// no lines
			e = Assert.Throws<ImGearException>(() => Load(GemHeader(1, 1, 8, 0)));
			Assert.Equal(ImGearErrorCodes.INVALID_HEADER_FOR_FORMAT, e.ErrorCode);
		}

		// ---- SGI RGB ----

		static byte[] SgiHeader(int storage, int dimension, int width, int height, int channels)
		{
			byte[] h = new byte[512];
			Join(BigEndian16(474), new byte[] { (byte)storage, 1 }, BigEndian16(dimension, width, height, channels), BigEndian32(0, 255)).CopyTo(h, 0);
			return h;
		}

		[Fact]
		public void SgiRgbLoadsSavesAndReadsBack()
		{
			Register();
			// 2 x 2 RGB, uncompressed: planes red, green, blue, the bottom row first
			byte[] file = Join(SgiHeader(0, 3, 2, 2, 3),
				new byte[] { 1, 2, 3, 4 }, new byte[] { 10, 20, 30, 40 }, new byte[] { 100, 110, 120, 130 });
			ImGearPage page = Load(file);
			Assert.Equal(ImGearColorSpaceIDs.RGB, page.DIB.ColorSpace.Value);
			Assert.Equal(new byte[] { 3, 30, 120, 4, 40, 130 }, Row(page, 0));
			Assert.Equal(new byte[] { 1, 10, 100, 2, 20, 110 }, Row(page, 1));

			SgiCodec codec = new SgiCodec();
			byte[] plain = Save(codec, page, ImGearCompressions.NONE);
			Assert.Equal(file, plain);
			// a page made here (no SGI metadata to carry over) saved run-length coded
			ImGearRasterPage made = new ImGearRasterPage(2, 2, new ImGearColorSpace(ImGearColorSpaceIDs.RGB), new[] { 8, 8, 8 }, true);
			made.DIB.UpdateRowFrom(0, 0, new ImGearPixelArray(2, 3, 8, Row(page, 0)));
			made.DIB.UpdateRowFrom(0, 1, new ImGearPixelArray(2, 3, 8, Row(page, 1)));
			byte[] packed = Save(codec, made, ImGearCompressions.RLE);
			Assert.Equal(1, packed[2]);
			ImGearPage back = Load(packed);
			Assert.Equal(Row(page, 0), Row(back, 0));
			Assert.Equal(Row(page, 1), Row(back, 1));
		}

		[Fact]
		public void SgiRunLengthRowsAndGray()
		{
			Register();
			// 5 x 1 gray, run-length: tables (start, length), then a run of 3 and a literal of 2
			byte[] data = { 3, 9, 0x82, 7, 8, 0 };
			byte[] file = Join(SgiHeader(1, 2, 5, 1, 1), BigEndian32(512 + 8, data.Length), data);
			ImGearPage gray = Load(file);
			Assert.Equal(ImGearColorSpaceIDs.Gy, gray.DIB.ColorSpace.Value);
			Assert.Equal(new byte[] { 9, 9, 9, 7, 8 }, Row(gray, 0));
			// a one-dimensional image is one gray row
			Assert.Equal(ImGearColorSpaceIDs.Gy, Load(Join(SgiHeader(0, 1, 3, 1, 1), new byte[] { 4, 5, 6 })).DIB.ColorSpace.Value);

			// a long row: the writer splits runs and literals at 127
			ImGearRasterPage wide = new ImGearRasterPage(300, 1, new ImGearColorSpace(ImGearColorSpaceIDs.Gy), new[] { 8 }, true);
			byte[] pixels = new byte[300];
			for (int x = 0; x < 300; x++)
				pixels[x] = (byte)(x < 200 ? 5 : x);
			wide.DIB.UpdateRowFrom(0, 0, new ImGearPixelArray(300, 1, 8, pixels));
			ImGearPage back = Load(Save(new SgiCodec(), wide, ImGearCompressions.RLE));
			Assert.Equal(pixels, Row(back, 0));
		}

		[Fact]
		public void PgmSavedAsSgiAndCalsIsConvertedAndReadsBack()
		{
			// The example's path: the formats the library registers, the page loaded by detection,
			// saved by the format id of the output's extension (here just behind the save licence check).
			ImGearFileFilters filters = AllFormats();
			FileHandle pgm = FileHandle.Wrap(new MemoryStream(Join(Ascii("P5\n8 2\n255\n"), new byte[] { 0, 255, 255, 0, 0, 0, 255, 255, 255, 255, 0, 0, 0, 0, 255, 255 })));
			FormatPlugins.FormatFilter pnm = filters.Detect(pgm);
			ImGearPage page = pnm.LoadPage(pgm, 0, PageLoading.PageParameters.READ_METADATA, pnm.CreateDefaultOptions());
			Assert.Equal(ImGearColorSpaceIDs.I, page.DIB.ColorSpace.Value);

			RasterCodec sgi = (RasterCodec)filters.Get(ImGearFormats.SGI);
			ImGearPage gray = Read(sgi, Save(sgi, page, ImGearCompressions.AUTO));
			Assert.Equal(ImGearColorSpaceIDs.Gy, gray.DIB.ColorSpace.Value);
			AssertSameRows(page, gray);

			RasterCodec cals = (RasterCodec)filters.Get(ImGearFormats.CAL);
			byte[] file = Save(cals, page, ImGearCompressions.AUTO);
			// The record names are hidden strings: the pixels are read past the 2048-byte records.
			AfpPtoca.CalFormat.ReadContext context = new AfpPtoca.CalFormat.ReadContext();
			context.Header.Width = 8;
			context.Header.Height = 2;
			context.Header.Orient = ImGearOrientationModes.TOP_LEFT;
			ImGearRasterPage bitonal = cals.ReadPage(context);
			FileHandle handle = FileHandle.Wrap(new MemoryStream(file));
			handle.Seek(2048, FormatCapabilities.StreamPosition.BEGIN);
			cals.FillPage(bitonal, handle, context);
			Assert.Equal(new byte[] { 0, 1, 1, 0, 0, 0, 1, 1 }, Row(bitonal, 0));
			Assert.Equal(new byte[] { 1, 1, 0, 0, 0, 0, 1, 1 }, Row(bitonal, 1));
		}

		[Fact]
		public void SgiBadMagicAndColourMap()
		{
			Register();
			byte[] file = Join(SgiHeader(0, 2, 1, 1, 1), new byte[] { 5 });
			file[1] = 0xDB;
			Assert.False(new SgiCodec().IsSignatureValid(FileHandle.Wrap(new MemoryStream(file))));

			// colour map 3 (a map file, no image) is refused
			byte[] map = Join(SgiHeader(0, 2, 1, 1, 1), new byte[] { 5 });
			map[107] = 3;
			Assert.Throws<ImGearException>(() => Load(map));
			// a header cut short is refused
			Assert.Throws<ImGearException>(() => new SgiCodec().CreateReader(FileHandle.Wrap(new MemoryStream(new byte[100])), 0, false, null));
		}
	}
}
