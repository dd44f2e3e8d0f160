using System.IO;
using App.Psd;
using ImageGear.Core;
using ImageGear.Formats;
using RasterFormats;
using ToolkitModules;
using Xunit;

using static Imaging.Tests.Files;

namespace Imaging.Tests
{
	// DCX pages read and written through the PCX codec; the format list is shared, so the
	// classes that register formats run one after another.
	[Collection("File formats")]
	public class PcxTests
	{
		static void Register()
		{
			Files.Register(new MultiPageRasterFormat(), new PcxFormat());
		}

		// A 128-byte PCX header, version 5, run-length coded.
		static byte[] Header(int width, int height, int bitsPerPixel, int planes, int bytesPerLine)
		{
			byte[] h = new byte[128];
			h[0] = 0x0A; h[1] = 5; h[2] = 1; h[3] = (byte)bitsPerPixel;
			h[8] = (byte)(width - 1); h[10] = (byte)(height - 1);
			h[12] = 72; h[14] = 72;
			h[65] = (byte)planes; h[66] = (byte)bytesPerLine; h[68] = 1;
			return h;
		}

		// 3 x 2, 8-bit indexed: rows 5 5 5 and 1 2 200 (200 needs a run of one), then the palette.
		static byte[] EightBitPage()
		{
			byte[] palette = new byte[769];
			palette[0] = 0x0C;
			for (int i = 0; i < 256; i++)
			{
				palette[1 + i * 3] = (byte)i;
				palette[2 + i * 3] = (byte)(255 - i);
				palette[3 + i * 3] = (byte)(i / 2);
			}
			return Join(Header(3, 2, 8, 1, 4), new byte[] { 0xC3, 5, 0, 1, 2, 0xC1, 200, 0 }, palette);
		}

		// 2 x 2 RGB as three planes a row: red, green, blue.
		static byte[] RgbPage()
		{
			return Join(Header(2, 2, 8, 3, 2), new byte[] { 10, 20, 30, 40, 50, 60, 0xC2, 255, 0xC2, 0, 128, 7 });
		}

		static byte[] Dcx(params byte[][] pages)
		{
			byte[] table = new byte[4 + 1024 * 4];
			System.BitConverter.GetBytes(987654321).CopyTo(table, 0);
			int offset = table.Length;
			for (int i = 0; i < pages.Length; i++)
			{
				System.BitConverter.GetBytes(offset).CopyTo(table, 4 + i * 4);
				offset += pages[i].Length;
			}
			byte[][] parts = new byte[pages.Length + 1][];
			parts[0] = table;
			pages.CopyTo(parts, 1);
			return Join(parts);
		}

		static void AssertFirstPage(ImGearPage page)
		{
			Assert.Equal(3, page.DIB.Width);
			Assert.Equal(2, page.DIB.Height);
			Assert.Equal(8, page.DIB.BitDepth);
			Assert.Equal(new byte[] { 5, 5, 5 }, Row(page, 0));
			Assert.Equal(new byte[] { 1, 2, 200 }, Row(page, 1));
			Assert.Equal(200, page.DIB.Palette[200].Red);
			Assert.Equal(55, page.DIB.Palette[200].Green);
			Assert.Equal(100, page.DIB.Palette[200].Blue);
		}

		static void AssertSecondPage(ImGearPage page)
		{
			Assert.Equal(ImGearColorSpaceIDs.RGB, page.DIB.ColorSpace.Value);
			Assert.Equal(new byte[] { 10, 30, 50, 20, 40, 60 }, Row(page, 0));
			Assert.Equal(new byte[] { 255, 0, 128, 255, 0, 7 }, Row(page, 1));
		}

		[Fact]
		public void DcxGivesBothPcxPagesAndSavedPageByPageReadsBack()
		{
			Register();
			byte[] file = Dcx(EightBitPage(), RgbPage());
			ImGearRasterPage first = (ImGearRasterPage)Load(file);
			ImGearRasterPage second = (ImGearRasterPage)Load(file, 1);
			AssertFirstPage(first);
			AssertSecondPage(second);

			// Saved from just behind the save licence check.
			MemoryStream saved = new MemoryStream();
			FileHandle handle = FileHandle.Wrap(saved);
			MultiPageRasterFormat dcx = new MultiPageRasterFormat();
			dcx.WritePage(first, handle, 0, ImGearCompressions.AUTO, ImGearSavingModes.OVERWRITE, null, null);
			dcx.WritePage(second, handle, 1, ImGearCompressions.AUTO, ImGearSavingModes.APPEND, null, null);
			handle.Flush();

			byte[] written = saved.ToArray();
			Assert.Equal(2, dcx.GetPageCount(FileHandle.Wrap(new MemoryStream(written)), null));
			AssertFirstPage(Load(written));
			AssertSecondPage(Load(written, 1));
		}

		[Fact]
		public void OneAndFourBitPagesReadBack()
		{
			Register();
			foreach (int depth in new[] { 1, 4 })
			{
				ImGearRasterPage page = new ImGearRasterPage(11, 3, new ImGearColorSpace(ImGearColorSpaceIDs.I), new[] { depth }, true);
				byte[] pixels = new byte[11];
				for (int x = 0; x < 11; x++)
					pixels[x] = (byte)((x * 7) % (1 << depth));
				page.DIB.UpdateRowFrom(0, 1, new ImGearPixelArray(11, 1, depth, pixels));

				ImGearPage read = Load(Save(new PcxFormat(), page, ImGearCompressions.AUTO));
				Assert.Equal(depth, read.DIB.BitDepth);
				Assert.Equal(pixels, Row(read, 1));
				Assert.Equal(Row(page, 0), Row(read, 0));
				Assert.Equal(page.DIB.Palette[1].Red, read.DIB.Palette[1].Red);
			}
		}

		[Fact]
		public void RunPastTheRowIsRefused()
		{
			Register();
			// The second run repeats 5 bytes into a 4-byte row.
			byte[] page = Join(Header(3, 2, 8, 1, 4), new byte[] { 0xC4, 1, 0xC5, 2, 0, 0 });
			ImGearException e = Assert.Throws<ImGearException>(() => Load(Dcx(page)));
			Assert.Equal(ImGearErrorCodes.INVALID_COMPRESSED_DATA, e.ErrorCode);
		}

		[Fact]
		public void WrongDcxMagicIsNotDetected()
		{
			Register();
			byte[] file = Dcx(RgbPage());
			System.BitConverter.GetBytes(0x11111111).CopyTo(file, 0);
			Assert.False(new MultiPageRasterFormat().IsSignatureValid(FileHandle.Wrap(new MemoryStream(file))));
			ImGearException e = Assert.Throws<ImGearException>(() => Load(file));
			Assert.Equal(ImGearErrorCodes.CANT_DETECT_FORMAT, e.ErrorCode);
		}
	}
}
