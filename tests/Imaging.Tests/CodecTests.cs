using System.IO;
using System.Text;
using App.Imaging.Resampling;
using App.Psd;
using Codecs.Ioca;
using ImageGear.Core;
using ImageGear.Formats;
using ToolkitModules;
using Xunit;

using static Imaging.Tests.Files;

namespace Imaging.Tests
{
	// Sun Raster and PNM: files built here are found through the registered filters,
	// loaded, written from just behind the save licence check and read back.
	[Collection("File formats")]
	public class CodecTests
	{
		static void Register()
		{
			Files.Register(new SunRasterFormat(), new PnmFormat());
		}

		// The 32-byte Sun Raster header: eight big-endian 32-bit words.
		static byte[] SunHeader(int width, int height, int depth, int type, int mapType, int mapLength)
		{
			return BigEndian32(0x59a66a95, width, height, depth, 0, type, mapType, mapLength);
		}

		// 3 x 2, 8-bit with a three-colour map (reds, then greens, then blues); each row is padded
		// to 16 bits with one byte.
		static byte[] SunEightBit()
		{
			return Join(SunHeader(3, 2, 8, SunRasterFormat.RAS_STANDARD, SunRasterFormat.RAS_CM_RGB, 9),
				new byte[] { 10, 20, 30, 40, 50, 60, 70, 80, 90 },
				new byte[] { 0, 1, 2, 0xEE, 2, 1, 0, 0xEE });
		}

		static void AssertSunEightBit(ImGearPage page)
		{
			Assert.Equal(3, page.DIB.Width);
			Assert.Equal(2, page.DIB.Height);
			Assert.Equal(8, page.DIB.BitDepth);
			Assert.Equal(new byte[] { 0, 1, 2 }, Row(page, 0));
			Assert.Equal(new byte[] { 2, 1, 0 }, Row(page, 1));
			Assert.Equal(20, page.DIB.Palette[1].Red);
			Assert.Equal(50, page.DIB.Palette[1].Green);
			Assert.Equal(80, page.DIB.Palette[1].Blue);
		}

		[Fact]
		public void SunRasterLoadsSavesAndReadsBack()
		{
			Register();
			SunRasterFormat codec = new SunRasterFormat();
			ImGearPage page = Load(SunEightBit());
			AssertSunEightBit(page);

			// Through the format list the save meets the licence check, which refuses.
			ImGearException refused = Assert.Throws<ImGearException>(() => ImGearFileFormats.SavePage(page, new MemoryStream(), 0,
				ImGearSavingModes.OVERWRITE, (ImGearSavingFormats)ImGearFormats.IMG_FORMAT_RAS));
			Assert.Equal(ImGearErrorCodes.NOT_LICENSED, refused.ErrorCode);

			byte[] plain = Save(codec, page, ImGearCompressions.NONE);
			// Header, a 256-entry map, two rows of 3 + 1 bytes.
			Assert.Equal(32 + 3 * 256 + 2 * 4, plain.Length);
			Assert.Equal(SunRasterFormat.RAS_STANDARD, plain[23]);
			AssertSunEightBit(Load(plain));

			byte[] coded = Save(codec, page, ImGearCompressions.RLE);
			Assert.Equal(SunRasterFormat.RAS_BYTE_ENCODED, coded[23]);
			AssertSunEightBit(Load(coded));

			// 24-bit rows are stored blue, green, red; 2 x 2 needs no padding.
			byte[] rgbFile = Join(SunHeader(2, 2, 24, SunRasterFormat.RAS_STANDARD, SunRasterFormat.RAS_CM_NONE, 0),
				new byte[] { 3, 2, 1, 6, 5, 4, 9, 8, 7, 255, 128, 0 });
			ImGearPage rgb = Load(rgbFile);
			Assert.Equal(ImGearColorSpaceIDs.RGB, rgb.DIB.ColorSpace.Value);
			Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6 }, Row(rgb, 0));
			Assert.Equal(new byte[] { 7, 8, 9, 0, 128, 255 }, Row(rgb, 1));
			byte[] rgbSaved = Save(codec, rgb, ImGearCompressions.NONE);
			Assert.Equal(rgbFile.Length, rgbSaved.Length);
			Assert.Equal(new byte[] { 3, 2, 1, 6, 5, 4 }, new byte[] { rgbSaved[32], rgbSaved[33], rgbSaved[34], rgbSaved[35], rgbSaved[36], rgbSaved[37] });
			ImGearPage rgbBack = Load(Save(codec, rgb, ImGearCompressions.RLE));
			Assert.Equal(Row(rgb, 0), Row(rgbBack, 0));
			Assert.Equal(Row(rgb, 1), Row(rgbBack, 1));

			// 1-bit, 10 pixels a row in two bytes; with no map, 0 is white and 1 black.
			byte[] bitFile = Join(SunHeader(10, 2, 1, SunRasterFormat.RAS_STANDARD, SunRasterFormat.RAS_CM_NONE, 0),
				new byte[] { 0xA0, 0x40, 0x01, 0xC0 });
			ImGearPage bits = Load(bitFile);
			Assert.Equal(1, bits.DIB.BitDepth);
			Assert.Equal(new byte[] { 1, 0, 1, 0, 0, 0, 0, 0, 0, 1 }, Row(bits, 0));
			Assert.Equal(new byte[] { 0, 0, 0, 0, 0, 0, 0, 1, 1, 1 }, Row(bits, 1));
			Assert.Equal(255, bits.DIB.Palette[0].Red);
			Assert.Equal(0, bits.DIB.Palette[1].Red);
			ImGearPage bitsBack = Load(Save(codec, bits, ImGearCompressions.RLE));
			Assert.Equal(Row(bits, 0), Row(bitsBack, 0));
			Assert.Equal(Row(bits, 1), Row(bitsBack, 1));
		}

		[Fact]
		public void SunRasterRunLengthEscape()
		{
			Register();
			// 0x80 0x00 is one 128; 0x80 n v is n + 1 bytes of v. The last run crosses into the
			// second row; the 9 is the pad byte of the 5-pixel rows.
			byte[] file = Join(SunHeader(5, 2, 8, SunRasterFormat.RAS_BYTE_ENCODED, SunRasterFormat.RAS_CM_NONE, 0),
				new byte[] { 0x80, 0x00, 0x80, 0x03, 7, 9, 0x80, 0x05, 4 });
			ImGearPage page = Load(file);
			Assert.Equal(new byte[] { 128, 7, 7, 7, 7 }, Row(page, 0));
			Assert.Equal(new byte[] { 4, 4, 4, 4, 4 }, Row(page, 1));

			// The writer escapes 128 and writes out the run still open at the end.
			byte[] saved = Save(new SunRasterFormat(), page, ImGearCompressions.RLE);
			byte[] data = new byte[saved.Length - 32 - 3 * 256];
			System.Array.Copy(saved, 32 + 3 * 256, data, 0, data.Length);
			Assert.Equal(new byte[] { 0x80, 0x00, 0x80, 0x03, 7, 0, 0x80, 0x04, 4, 0 }, data);
			ImGearPage back = Load(saved);
			Assert.Equal(Row(page, 0), Row(back, 0));
			Assert.Equal(Row(page, 1), Row(back, 1));
		}

		[Fact]
		public void SunRasterBadMagicAndTruncatedFile()
		{
			Register();
			byte[] file = SunEightBit();
			file[0] = 0x12;
			Assert.False(new SunRasterFormat().IsSignatureValid(FileHandle.Wrap(new MemoryStream(file))));
			ImGearException e = Assert.Throws<ImGearException>(() => Load(file));
			Assert.Equal(ImGearErrorCodes.CANT_DETECT_FORMAT, e.ErrorCode);

			byte[] whole = SunEightBit();
			Assert.Throws<EndOfStreamException>(() => Load(Cut(whole, whole.Length - 3)));

			byte[] depth = SunHeader(3, 2, 7, SunRasterFormat.RAS_STANDARD, SunRasterFormat.RAS_CM_NONE, 0);
			e = Assert.Throws<ImGearException>(() => Load(depth));
			Assert.Equal(ImGearErrorCodes.INVALID_BITCOUNT_FOR_FORMAT, e.ErrorCode);
		}

		[Fact]
		public void PnmLoadsSavesAndReadsBack()
		{
			Register();
			PnmFormat codec = new PnmFormat();

			// P5 with a comment: 8-bit gray.
			ImGearPage gray = Load(Join(Ascii("P5\n# made by a test\n3 2\n255\n"), new byte[] { 0, 128, 255, 10, 20, 30 }));
			Assert.Equal(3, gray.DIB.Width);
			Assert.Equal(2, gray.DIB.Height);
			Assert.Equal(8, gray.DIB.BitDepth);
			Assert.Equal(new byte[] { 0, 128, 255 }, Row(gray, 0));
			Assert.Equal(new byte[] { 10, 20, 30 }, Row(gray, 1));

			byte[] raw = Save(codec, gray, ImGearCompressions.NONE);
			Assert.Equal(Join(Ascii("P5\n3 2\n255\n"), new byte[] { 0, 128, 255, 10, 20, 30 }), raw);
			byte[] text = Save(codec, gray, ImGearCompressions.AUTO);
			Assert.Equal("P2\r\n#\r\n3 2\r\n255\r\n0 128 255 \r\n10 20 30 \r\n", Encoding.ASCII.GetString(text));
			Assert.Equal(Row(gray, 1), Row(Load(text), 1));

			// P2 scales to 255 from its maximum; the last value has no space after it.
			ImGearPage scaled = Load(Ascii("P2\n2 1\n15\n0 15"));
			Assert.Equal(new byte[] { 0, 255 }, Row(scaled, 0));

			// P3 and P6: RGB.
			ImGearPage rgb = Load(Ascii("P3\n# rgb\n2 1\n255\n1 2 3 4 5 6\n"));
			Assert.Equal(ImGearColorSpaceIDs.RGB, rgb.DIB.ColorSpace.Value);
			Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6 }, Row(rgb, 0));
			byte[] p6 = Save(codec, rgb, ImGearCompressions.NONE);
			Assert.Equal(Join(Ascii("P6\n2 1\n255\n"), new byte[] { 1, 2, 3, 4, 5, 6 }), p6);
			Assert.Equal(Row(rgb, 0), Row(Load(p6), 0));
			// RGB of fewer than 8 bits a channel is written with 8-bit samples, so its maximum is 255.
			Assert.Equal(Join(Ascii("P6\n2 1\n255\n"), new byte[6]), Save(codec, new ImGearRasterPage(2, 1, new ImGearColorSpace(ImGearColorSpaceIDs.RGB), new[] { 4, 4, 4 }, true), ImGearCompressions.NONE));

			// P6 with 16-bit samples, big-endian, unsigned.
			ImGearPage deep = Load(Join(Ascii("P6\n1 1\n65535\n"), new byte[] { 0xFF, 0xFF, 0x80, 0x00, 0x00, 0x01 }));
			Assert.Equal(16, deep.DIB.BitsPerChannel);
			short[] samples = (short[])deep.DIB.GetRowCopy(0, 0, 1).Data;
			Assert.Equal(new ushort[] { 0xFFFF, 0x8000, 1 }, new ushort[] { (ushort)samples[0], (ushort)samples[1], (ushort)samples[2] });

			// P1 and P4: 1 is black, which the page keeps as 0; P4 rows are whole bytes.
			ImGearPage plainBits = Load(Ascii("P1\n3 2\n1 0 1\n0 1 0\n"));
			Assert.Equal(1, plainBits.DIB.BitDepth);
			Assert.Equal(new byte[] { 0, 1, 0 }, Row(plainBits, 0));
			Assert.Equal(new byte[] { 1, 0, 1 }, Row(plainBits, 1));
			byte[] p4 = Save(codec, plainBits, ImGearCompressions.NONE);
			Assert.Equal(Join(Ascii("P4\n3 2\n"), new byte[] { 0xBF, 0x5F }), p4);
			ImGearPage rawBits = Load(p4);
			Assert.Equal(Row(plainBits, 0), Row(rawBits, 0));
			Assert.Equal(Row(plainBits, 1), Row(rawBits, 1));
			byte[] p1 = Save(codec, rawBits, ImGearCompressions.AUTO);
			Assert.Equal("P1\r\n#\r\n3 2\r\n1 0 1 \r\n0 1 0 \r\n", Encoding.ASCII.GetString(p1));
		}

		[Fact]
		public void PnmBadMagicBadHeaderAndTruncatedPixels()
		{
			Register();
			Assert.False(new PnmFormat().IsSignatureValid(FileHandle.Wrap(new MemoryStream(Ascii("P7\n1 1\n255\n\0")))));
			ImGearException e = Assert.Throws<ImGearException>(() => Load(Ascii("Q5\n1 1\n255\n\0")));
			Assert.Equal(ImGearErrorCodes.CANT_DETECT_FORMAT, e.ErrorCode);

			e = Assert.Throws<ImGearException>(() => Load(Ascii("P5\n0 2\n255\n")));
			Assert.Equal(ImGearErrorCodes.INVALID_HEADER_FOR_FORMAT, e.ErrorCode);

			// Pixels that end early are a warning: what was read is kept, the rest stays 0.
			ImGearPage cut = Load(Join(Ascii("P5\n3 2\n255\n"), new byte[] { 5, 6, 7, 8 }));
			Assert.Equal(new byte[] { 5, 6, 7 }, Row(cut, 0));
			Assert.Equal(new byte[] { 8, 0, 0 }, Row(cut, 1));
		}
	}
}
