using System.IO;
using System.Text;
using App.Imaging.Resampling;
using Codecs.Monochrome;
using ImageGear.Core;
using ImageGear.Formats;
using ToolkitModules;
using Xunit;

using static Imaging.Tests.Files;

namespace Imaging.Tests
{
	// XWD, WBMP, Interpress, XPM, BTR and the DC DC format: files built here
	// are read through the registered filters where detection can find them, written from just
	// behind the save licence check and read back.
	[Collection("File formats")]
	public class MonochromeCodecTests
	{
		static void Register()
		{
			Files.Register(new XwdCodec(), new MonochromeFormat(), new XpmFormat(), new PagedRasterFormat(), new Codecs.Monochrome.RasterFormatHandler());
		}

		// ---- XWD ----

		// The 100-byte XWD header (version 7, no window name): format, depth, size, bits per pixel,
		// bytes per line, visual class, masks and colour map size.
		static byte[] XwdHeader(int format, int depth, int width, int height, int bitsPerPixel, int bytesPerLine,
			int visualClass, int redMask, int greenMask, int blueMask, int colors)
		{
			return BigEndian32(100, 7, format, depth, width, height, 0, 1, 8, 1, 8, bitsPerPixel, bytesPerLine,
				visualClass, redMask, greenMask, blueMask, 8, colors, colors, width, height, 0, 0, 0);
		}

		// Colour map entries of 12 bytes: pixel, red, green, blue (16 bits), flags, pad.
		static byte[] XwdColors(params byte[] rgb)
		{
			MemoryStream ms = new MemoryStream();
			for (int i = 0; i < rgb.Length / 3; i++)
			{
				byte[] e = BigEndian32(i, 0, 0);
				e[4] = rgb[i * 3]; e[5] = rgb[i * 3];
				e[6] = rgb[i * 3 + 1]; e[7] = rgb[i * 3 + 1];
				e[8] = rgb[i * 3 + 2]; e[9] = rgb[i * 3 + 2];
				e[10] = 7;
				ms.Write(e, 0, 12);
			}
			return ms.ToArray();
		}

		[Fact]
		public void XwdLoadsSavesAndReadsBack()
		{
			Register();
			XwdCodec codec = new XwdCodec();

			// 1-bit XY bitmap, 10 x 2, rows of 2 bytes; colour 0 white, 1 black.
			byte[] bitFile = Join(XwdHeader(0, 1, 10, 2, 1, 2, 0, 0, 0, 0, 2), XwdColors(255, 255, 255, 0, 0, 0),
				new byte[] { 0xA0, 0x40, 0x01, 0xC0 });
			ImGearPage bits = Load(bitFile);
			Assert.Equal(1, bits.DIB.BitDepth);
			Assert.Equal(new byte[] { 1, 0, 1, 0, 0, 0, 0, 0, 0, 1 }, Row(bits, 0));
			Assert.Equal(new byte[] { 0, 0, 0, 0, 0, 0, 0, 1, 1, 1 }, Row(bits, 1));
			Assert.Equal(255, bits.DIB.Palette[0].Red);
			Assert.Equal(0, bits.DIB.Palette[1].Red);

			// Saved 1-bit rows are padded to 32 bits.
			byte[] bitSaved = Save(codec, bits, ImGearCompressions.NONE);
			Assert.Equal(100 + 2 * 12 + 2 * 4, bitSaved.Length);
			AssertSameRows(bits, Load(bitSaved));

			// 8-bit Z pixmap, 3 x 2 with rows of 4 bytes and a three-colour map.
			byte[] byteFile = Join(XwdHeader(2, 8, 3, 2, 8, 4, 3, 0, 0, 0, 3), XwdColors(10, 20, 30, 40, 50, 60, 70, 80, 90),
				new byte[] { 0, 1, 2, 9, 2, 2, 0, 9 });
			ImGearPage indexed = Load(byteFile);
			Assert.Equal(8, indexed.DIB.BitDepth);
			Assert.Equal(new byte[] { 0, 1, 2 }, Row(indexed, 0));
			Assert.Equal(new byte[] { 2, 2, 0 }, Row(indexed, 1));
			Assert.Equal(40, indexed.DIB.Palette[1].Red);
			Assert.Equal(90, indexed.DIB.Palette[2].Blue);
			// The writer stores 8-bit pages as eight bit planes with a 256-entry map; the entries
			// the page lacks are written black.
			ImGearPage indexedBack = Load(Save(codec, indexed, ImGearCompressions.NONE));
			AssertSameRows(indexed, indexedBack);
			Assert.Equal(70, indexedBack.DIB.Palette[2].Red);

			// 4-bit pages: four bit planes when saved; a Z pixmap of packed nibbles when read.
			ImGearRasterPage nibbles = Page(5, 2, ImGearColorSpaceIDs.I, new[] { 4 }, new[] { new byte[] { 1, 15, 8, 3, 12 }, new byte[] { 0, 7, 9, 10, 6 } });
			ImGearPage nibblesBack = Load(Save(codec, nibbles, ImGearCompressions.NONE));
			Assert.Equal(4, nibblesBack.DIB.BitDepth);
			AssertSameRows(nibbles, nibblesBack);
			byte[] packedFile = Join(XwdHeader(2, 4, 3, 1, 4, 4, 3, 0, 0, 0, 16), XwdColors(new byte[48]), new byte[] { 0x5A, 0x30, 0, 0 });
			Assert.Equal(new byte[] { 5, 10, 3 }, Row(Load(packedFile), 0));
			// Bit order is for bitmaps and bit planes: 8-bit and 4-bit Z pixmaps with the least
			// significant bit first read the same.
			byteFile[39] = packedFile[39] = 0;
			AssertSameRows(indexed, Load(byteFile));
			Assert.Equal(new byte[] { 5, 10, 3 }, Row(Load(packedFile), 0));

			// True colour: 32-bit pixels 0RGB with masks; saved the same way.
			byte[] rgbFile = Join(XwdHeader(2, 24, 2, 2, 32, 8, 5, 0xFF0000, 0xFF00, 0xFF, 0),
				new byte[] { 0, 1, 2, 3, 0, 4, 5, 6, 0, 7, 8, 9, 0, 255, 128, 0 });
			ImGearPage rgb = Load(rgbFile);
			Assert.Equal(ImGearColorSpaceIDs.RGB, rgb.DIB.ColorSpace.Value);
			Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6 }, Row(rgb, 0));
			Assert.Equal(new byte[] { 7, 8, 9, 255, 128, 0 }, Row(rgb, 1));
			byte[] rgbSaved = Save(codec, rgb, ImGearCompressions.NONE);
			Assert.Equal(rgbFile.Length, rgbSaved.Length);
			Assert.Equal(new byte[] { 0, 1, 2, 3, 0, 4, 5, 6 }, new byte[] { rgbSaved[100], rgbSaved[101], rgbSaved[102], rgbSaved[103], rgbSaved[104], rgbSaved[105], rgbSaved[106], rgbSaved[107] });
			AssertSameRows(rgb, Load(rgbSaved));
			// The same file with the least significant bit first: that order is for bitmaps, not
			// for the bytes of Z pixmap pixels.
			byte[] lsbFile = (byte[])rgbFile.Clone();
			lsbFile[39] = 0;
			AssertSameRows(rgb, Load(lsbFile));

			// 16-bit true colour with 5-6-5 masks: red, green, blue, white.
			byte[] file16 = Join(XwdHeader(2, 16, 4, 1, 16, 8, 4, 0xF800, 0x7E0, 0x1F, 0), BigEndian16(0xF800, 0x07E0, 0x001F, 0xFFFF));
			Assert.Equal(new byte[] { 248, 0, 0, 0, 252, 0, 0, 0, 248, 248, 252, 248 }, Row(Load(file16), 0));

			// Two bit planes, the most significant first, of pixels 1, 2, 3: a 4-bit page.
			byte[] planeFile = Join(XwdHeader(1, 2, 3, 1, 1, 4, 3, 0, 0, 0, 4), XwdColors(new byte[12]), new byte[] { 0x60, 0, 0, 0, 0xA0, 0, 0, 0 });
			Assert.Equal(new byte[] { 1, 2, 3 }, Row(Load(planeFile), 0));
			// Five bit planes of pixel 17: an 8-bit page.
			byte[] fivePlanes = Join(XwdHeader(1, 5, 1, 1, 1, 4, 3, 0, 0, 0, 32), XwdColors(new byte[96]), new byte[] { 0x80, 0, 0, 0 }, new byte[12], new byte[] { 0x80, 0, 0, 0 });
			Assert.Equal(new byte[] { 17 }, Row(Load(fivePlanes), 0));
		}

		[Fact]
		public void XwdBadVersionBadHeaderAndTruncatedRows()
		{
			Register();
			XwdCodec codec = new XwdCodec();
			byte[] file = Join(XwdHeader(0, 1, 10, 2, 1, 2, 0, 0, 0, 0, 2), XwdColors(255, 255, 255, 0, 0, 0),
				new byte[] { 0xA0, 0x40, 0x01, 0xC0 });

			// A bitmap unit of 7 is not an XWD header.
			byte[] unit = (byte[])file.Clone();
			unit[35] = 7;
			Assert.False(codec.IsSignatureValid(FileHandle.Wrap(new MemoryStream(unit))));
			Assert.Equal(ImGearErrorCodes.CANT_DETECT_FORMAT, Assert.Throws<ImGearException>(() => Load(unit)).ErrorCode);

			// Version 6 passes detection but is not read.
			byte[] six = (byte[])file.Clone();
			six[7] = 6;
			Assert.True(codec.IsSignatureValid(FileHandle.Wrap(new MemoryStream(six))));
			Assert.Throws<ImGearException>(() => Load(six));

			// More than 256 colours in the map.
			byte[] colors = (byte[])file.Clone();
			colors[78] = 1; colors[79] = 1; colors[77] = 1;
			Assert.Throws<ImGearException>(() => Load(colors));

			// A cut row ends the read with a warning; the rows read are kept.
			ImGearPage cut = Load(Cut(file, file.Length - 1));
			Assert.Equal(new byte[] { 1, 0, 1, 0, 0, 0, 0, 0, 0, 1 }, Row(cut, 0));

			// Least significant bit first: the bits of each byte are reversed on reading.
			byte[] lsb = (byte[])file.Clone();
			lsb[39] = 0;
			Assert.Equal(new byte[] { 0, 0, 0, 0, 0, 1, 0, 1, 0, 0 }, Row(Load(lsb), 0));
		}

		// ---- WBMP ----

		// Type 0, fixed header 0, width and height as 7-bit groups, rows padded to a byte; 1 is white.
		static readonly byte[] WbmpFile = { 0, 0, 10, 2, 0xA0, 0x40, 0x01, 0xC0 };

		[Fact]
		public void WbmpLoadsSavesAndReadsBack()
		{
			Register();
			MonochromeFormat codec = new MonochromeFormat();
			ImGearPage page = Load(WbmpFile);
			Assert.Equal(10, page.DIB.Width);
			Assert.Equal(1, page.DIB.BitDepth);
			Assert.Equal(new byte[] { 1, 0, 1, 0, 0, 0, 0, 0, 0, 1 }, Row(page, 0));
			Assert.Equal(new byte[] { 0, 0, 0, 0, 0, 0, 0, 1, 1, 1 }, Row(page, 1));
			Assert.Equal(0, page.DIB.Palette[0].Red);
			Assert.Equal(255, page.DIB.Palette[1].Red);

			Assert.Equal(WbmpFile, Save(codec, page, ImGearCompressions.NONE));

			// Widths of 128 and more take two groups: 130 is 0x81 0x02, 128 is 0x81 0x00.
			foreach (int width in new[] { 130, 128 })
			{
				byte[] row = new byte[width];
				for (int x = 0; x < width; x++)
					row[x] = (byte)((x / 3) & 1);
				ImGearRasterPage wide = Page(width, 1, ImGearColorSpaceIDs.I, new[] { 1 }, new[] { row });
				byte[] saved = Save(codec, wide, ImGearCompressions.NONE);
				Assert.Equal(new byte[] { 0, 0, 0x81, (byte)(width - 128), 1 }, Cut(saved, 5));
				Assert.Equal(5 + (width + 7) / 8, saved.Length);
				AssertSameRows(wide, Load(saved));
			}
		}

		[Fact]
		public void WbmpLengthMustMatchAndCutRowsWarn()
		{
			Register();
			MonochromeFormat codec = new MonochromeFormat();
			// Detection rests on the length: one byte short or long is not a WBMP.
			byte[] cut = Cut(WbmpFile, WbmpFile.Length - 1);
			Assert.False(codec.IsSignatureValid(FileHandle.Wrap(new MemoryStream(cut))));
			Assert.False(codec.IsSignatureValid(FileHandle.Wrap(new MemoryStream(Join(WbmpFile, new byte[1])))));
			Assert.Equal(ImGearErrorCodes.CANT_DETECT_FORMAT, Assert.Throws<ImGearException>(() => Load(cut)).ErrorCode);

			// Read past detection, the cut last row gives a warning, not an error.
			ImGearPage page = Read(codec, cut);
			Assert.Equal(new byte[] { 1, 0, 1, 0, 0, 0, 0, 0, 0, 1 }, Row(page, 0));
		}

		// ---- Interpress ----

		// 8 x 3 at 300 dpi. Row 0 raw (0xA5, then next mode 2); row 1 coded: patterns 1000 and 0001,
		// end of row with mode 1; row 2 coded 1000 1000, XORed with row 1, then end of image.
		static byte[] InterpressFile(int firstMode, byte[] data)
		{
			byte[] file = new byte[502];
			Encoding.ASCII.GetBytes(InterpressFormat.MAGIC_STR2_0).CopyTo(file, 0);
			file[475] = 3;
			file[479] = 8;
			file[496] = 1; file[497] = 44;
			file[499] = 1;
			byte[] header = { 0, 0, 0, 0, 0, 1, 0, 6, 0, 8, InterpressFormat.SOI, (byte)firstMode };
			return Join(file, header, data);
		}

		static readonly byte[] InterpressData = { 0xA5, 0x02, 0x8B, 0x01, 0x88, 0x71 };

		[Fact]
		public void InterpressReadsRawAndCodedRows()
		{
			InterpressFormat codec = new InterpressFormat();
			// The signature is compared with decoded text, so detection stays with the string
			// tables; the page is read through the codec.
			ImGearPage page = Read(codec, InterpressFile(InterpressFormat.RAW, InterpressData));
			Assert.Equal(8, page.DIB.Width);
			Assert.Equal(3, page.DIB.Height);
			Assert.Equal(300, page.DIB.ImageResolution.XNumerator);
			Assert.Equal(new byte[] { 1, 0, 1, 0, 0, 1, 0, 1 }, Row(page, 0));
			Assert.Equal(new byte[] { 1, 0, 0, 0, 0, 0, 0, 1 }, Row(page, 1));
			Assert.Equal(new byte[] { 0, 0, 0, 0, 1, 0, 0, 1 }, Row(page, 2));
			Assert.Equal(255, page.DIB.Palette[0].Red);
			Assert.Equal(0, page.DIB.Palette[1].Red);

			// Mode 3 XORs each bit with the decoded bit six to the left; a two-nibble code 0x29 is
			// ten zero nibbles and would overrun the 8-bit row.
			ImGearPage three = Read(codec, InterpressFile(InterpressFormat.MODE3, new byte[] { 0x88, 0x71 }));
			Assert.Equal(new byte[] { 1, 0, 0, 0, 1, 0, 1, 0 }, Row(three, 0));

			// Interpress is read only.
			Assert.False(codec.CanSavePage(page, ImGearCompressions.NONE, null));
		}

		[Fact]
		public void InterpressBadDataHeaderModeAndRun()
		{
			InterpressFormat codec = new InterpressFormat();
			byte[] noStart = InterpressFile(InterpressFormat.RAW, InterpressData);
			noStart[502 + 10] = 0;
			Assert.Equal((ImGearErrorCodes)18, Assert.Throws<ImGearException>(() => Read(codec, noStart)).ErrorCode);
			byte[] distance = InterpressFile(InterpressFormat.RAW, InterpressData);
			distance[502 + 7] = 9;
			Assert.Equal((ImGearErrorCodes)18, Assert.Throws<ImGearException>(() => Read(codec, distance)).ErrorCode);
			Assert.Equal((ImGearErrorCodes)15, Assert.Throws<ImGearException>(() => Read(codec, InterpressFile(4, InterpressData))).ErrorCode);
			Assert.Equal((ImGearErrorCodes)18, Assert.Throws<ImGearException>(() => Read(codec, InterpressFile(InterpressFormat.MODE2, new byte[] { 0x29, 0x71 }))).ErrorCode);
			Assert.Throws<EndOfStreamException>(() => Read(codec, InterpressFile(InterpressFormat.RAW, new byte[] { 0xA5 })));
		}

		// ---- XPM ----
		// The keywords of the format (the header line, the colour keys, the symbolic names) come
		// from the string tables, so reading stays with them; detection, the numbers, the pixel
		// codes and the colours written as hexadecimal are the codec's own.

		static string Latin(byte[] bytes)
		{
			return Encoding.GetEncoding(28591).GetString(bytes);
		}

		[Fact]
		public void XpmDetectsAndWritesCodesAndColours()
		{
			Register();
			XpmFormat codec = new XpmFormat();
			Assert.True(codec.IsSignatureValid(FileHandle.Wrap(new MemoryStream(Encoding.ASCII.GetBytes("/* XPM */\nstatic char *x[] = {\n")))));
			Assert.True(codec.IsSignatureValid(FileHandle.Wrap(new MemoryStream(Encoding.ASCII.GetBytes("! XPM2\n2 1 2 1\n")))));
			Assert.False(codec.IsSignatureValid(FileHandle.Wrap(new MemoryStream(Encoding.ASCII.GetBytes("/* XBM */\nstatic\n")))));
			Assert.False(codec.IsSignatureValid(FileHandle.Wrap(new MemoryStream(Encoding.ASCII.GetBytes("/* XPM")))));

			// 4-bit, 5 x 2, sixteen colours: two characters a pixel, "00" to "15".
			ImGearRasterPage page = Page(5, 2, ImGearColorSpaceIDs.I, new[] { 4 }, new[] { new byte[] { 1, 15, 8, 3, 12 }, new byte[] { 0, 7, 9, 10, 6 } });
			ImGearRGBQuad[] palette = new ImGearRGBQuad[16];
			for (int i = 0; i < 16; i++)
				palette[i] = new ImGearRGBQuad(i * 16 + 1, 2, 3);
			page.DIB.Palette = palette;

			string text = Latin(Save(codec, page, ImGearCompressions.NONE));
			Assert.Contains("5 2 16 2", text);
			Assert.Contains("0115080312", text);
			Assert.Contains("0007091006", text);
			Assert.Contains("110203", text);
			Assert.Contains("F10203", text);

			// The transparent colour is written by its name, not its value.
			page.Transparency = new ImGearTransparency(17, 2, 3);
			text = Latin(Save(codec, page, ImGearCompressions.NONE));
			Assert.DoesNotContain("110203", text);
			Assert.Contains("F10203", text);

			// 1-bit rows are unpacked from their runs; 8-bit pages take three characters a pixel.
			ImGearRasterPage bits = Page(10, 1, ImGearColorSpaceIDs.I, new[] { 1 }, new[] { new byte[] { 1, 0, 1, 0, 0, 0, 0, 0, 0, 1 } });
			Assert.Contains("1010000001", Latin(Save(codec, bits, ImGearCompressions.NONE)));
			ImGearRasterPage bytes = Page(3, 1, ImGearColorSpaceIDs.I, new[] { 8 }, new[] { new byte[] { 7, 200, 31 } });
			Assert.Contains("007200031", Latin(Save(codec, bytes, ImGearCompressions.NONE)));
		}

		[Fact]
		public void XpmRefusesPagesWithoutAPalette()
		{
			XpmFormat codec = new XpmFormat();
			ImGearRasterPage rgb = new ImGearRasterPage(2, 2, new ImGearColorSpace(ImGearColorSpaceIDs.RGB), new[] { 8, 8, 8 }, true);
			Assert.False(codec.CanSavePage(rgb, ImGearCompressions.NONE, null));
			Assert.Equal((ImGearErrorCodes)21, Assert.Throws<ImGearException>(() => Save(codec, rgb, ImGearCompressions.NONE)).ErrorCode);

			ImGearRasterPage noPalette = Page(2, 1, ImGearColorSpaceIDs.I, new[] { 4 }, new[] { new byte[] { 1, 2 } });
			noPalette.DIB.Palette = null;
			Assert.Equal((ImGearErrorCodes)3, Assert.Throws<ImGearException>(() => Save(codec, noPalette, ImGearCompressions.NONE)).ErrorCode);
		}

		// ---- DC DC ----

		// The 512-byte big-endian header: signature 0xDCDC, origin, size, bits per pixel, the
		// compression byte and the format byte (2: Group 3 one-dimensional, filled least
		// significant bit first; otherwise Group 4), then the rest and a 480-byte text block.
		static byte[] DcDcFile(int width, int height, int format, params byte[] data)
		{
			byte[] header = new byte[512];
			header[0] = 0xDC; header[1] = 0xDC;
			header[7] = (byte)height;
			header[9] = (byte)width;
			header[11] = 1;
			header[13] = (byte)format;
			return Join(header, data);
		}

		[Fact]
		public void DcDcReadsGroup3AndGroup4Rows()
		{
			Register();
			Codecs.Monochrome.RasterFormatHandler codec = new Codecs.Monochrome.RasterFormatHandler();
			// Row 0: white 2 (0111), black 3 (10), white 3 (1000); row 1: white 8 (10011). The
			// bytes 0x7A 0x26 bit-reversed.
			byte[] group3 = DcDcFile(8, 2, 2, 0x5E, 0x64);
			Assert.True(codec.IsSignatureValid(FileHandle.Wrap(new MemoryStream(group3))));
			ImGearPage page = Load(group3);
			Assert.Equal(8, page.DIB.Width);
			Assert.Equal(1, page.DIB.BitDepth);
			Assert.Equal(new byte[] { 1, 1, 0, 0, 0, 1, 1, 1 }, Row(page, 0));
			Assert.Equal(new byte[] { 1, 1, 1, 1, 1, 1, 1, 1 }, Row(page, 1));
			Assert.Equal(ImGearCompressions.CCITT_G3, page.Metadata.Common.Compression);

			// The same rows in Group 4: horizontal 001 0111 10, V0 1; pass 0001, V0 1.
			ImGearPage g4 = Load(DcDcFile(8, 2, 1, 0x2F, 0x46));
			Assert.Equal(Row(page, 0), Row(g4, 0));
			Assert.Equal(Row(page, 1), Row(g4, 1));
			Assert.Equal(ImGearCompressions.CCITT_G4, g4.Metadata.Common.Compression);
		}

		[Fact]
		public void DcDcBadSignatureAndBadCode()
		{
			Codecs.Monochrome.RasterFormatHandler codec = new Codecs.Monochrome.RasterFormatHandler();
			byte[] file = DcDcFile(8, 2, 1, 0x2F, 0x46);
			file[1] = 0xDD;
			Assert.False(codec.IsSignatureValid(FileHandle.Wrap(new MemoryStream(file))));
			Assert.False(codec.IsSignatureValid(FileHandle.Wrap(new MemoryStream(new byte[] { 0xDC }))));
			Assert.Equal(ImGearErrorCodes.INVALID_COMPRESSED_DATA,
				Assert.Throws<ImGearException>(() => Read(codec, DcDcFile(8, 2, 1, 0x00, 0x80, 0, 0))).ErrorCode);
		}

		// ---- BTR ----

		static ImGearRasterPage BtrPage(int yResolution)
		{
			ImGearRasterPage page = Page(10, 3, ImGearColorSpaceIDs.I, new[] { 1 }, new[] {
				new byte[] { 1, 0, 1, 0, 0, 0, 0, 0, 0, 1 },
				new byte[] { 1, 1, 1, 1, 1, 1, 1, 1, 1, 1 },
				new byte[] { 0, 0, 0, 1, 1, 0, 0, 0, 0, 0 } });
			page.DIB.ImageResolution = new ImGearResolution(200, 1, yResolution, 1, ImGearResolutionUnits.INCHES);
			return page;
		}

		[Fact]
		public void BtrSavesGroup3OneAndTwoDimensionalAndReadsBack()
		{
			Register();
			PagedRasterFormat codec = new PagedRasterFormat();
			ImGearRasterPage page = BtrPage(100);

			// A 128-byte header (manufacturer 187, version 1), then the coded rows.
			byte[] oneD = Save(codec, page, ImGearCompressions.NONE);
			Assert.Equal(187, oneD[0]);
			Assert.Equal(PagedRasterFormat.BTR_COMP_G3, oneD[11]);
			Assert.True(oneD.Length > 128);
			ImGearPage back = Load(oneD);
			AssertSameRows(page, back);
			Assert.Equal(200, back.DIB.ImageResolution.XNumerator);
			Assert.Equal(100, back.DIB.ImageResolution.YNumerator);
			Assert.Equal(ImGearCompressions.CCITT_G3, back.Metadata.Common.Compression);
			// Any other compression is written as 1D data and stored as G3.
			AssertSameRows(page, Load(Save(codec, page, ImGearCompressions.AUTO)));

			byte[] twoD = Save(codec, BtrPage(200), ImGearCompressions.CCITT_G32D);
			Assert.Equal(PagedRasterFormat.BTR_COMP_G3_2D, twoD[11]);
			ImGearPage back2 = Load(twoD);
			AssertSameRows(page, back2);
			Assert.Equal(ImGearCompressions.CCITT_G32D, back2.Metadata.Common.Compression);
		}

		[Fact]
		public void BtrRefusesOtherResolutionsAndOtherHeaders()
		{
			Register();
			PagedRasterFormat codec = new PagedRasterFormat();
			ImGearRasterPage page = BtrPage(100);
			page.DIB.ImageResolution = new ImGearResolution(300, 1, 100, 1, ImGearResolutionUnits.INCHES);
			Assert.Equal(ImGearErrorCodes.INVALID_RESOLUTION_VALUE_FOR_FORMAT,
				Assert.Throws<ImGearException>(() => Save(codec, page, ImGearCompressions.NONE)).ErrorCode);
			Assert.Equal(ImGearErrorCodes.INVALID_RESOLUTION_VALUE_FOR_FORMAT,
				Assert.Throws<ImGearException>(() => Save(codec, BtrPage(150), ImGearCompressions.NONE)).ErrorCode);

			byte[] file = Save(codec, BtrPage(200), ImGearCompressions.NONE);
			byte[] version = (byte[])file.Clone();
			version[1] = 2;
			Assert.False(codec.IsSignatureValid(FileHandle.Wrap(new MemoryStream(version))));
			Assert.False(codec.IsSignatureValid(FileHandle.Wrap(new MemoryStream(new byte[] { 187 }))));

			// Storage format 0 carries no rows: the page stays white.
			byte[] none = (byte[])file.Clone();
			none[11] = 0;
			ImGearPage blank = Load(none);
			Assert.Equal(new byte[] { 1, 1, 1, 1, 1, 1, 1, 1, 1, 1 }, Row(blank, 0));

			// Cut after the second row (EOL, 25 bits, EOL, 5 bits, part of the next EOL): the
			// third stays white.
			ImGearPage cut = Load(Cut(file, 128 + 9));
			Assert.Equal(new byte[] { 1, 0, 1, 0, 0, 0, 0, 0, 0, 1 }, Row(cut, 0));
			Assert.Equal(new byte[] { 1, 1, 1, 1, 1, 1, 1, 1, 1, 1 }, Row(cut, 2));
		}
	}
}
