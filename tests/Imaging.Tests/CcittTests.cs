using System;
using System.IO;
using System.Text;
using ImageGear.Core;
using ImageScaling;
using ImageTransforms;
using ToolkitModules;
using Xunit;
using ImageEncoders;
using Ccitt;
using CodecState;

namespace Imaging.Tests
{
	// The CCITT coder that CALS, IOCA, MO:DCA IOCA, BTR, the DC DC format, the SGI-tagged format
	// and ITMG share: run-length rows coded as Group 3 (one- and two-dimensional) and Group 4
	// and decoded back, the T.4 codes of a white fax row, and data with a bad code or cut short.
	public class CcittTests
	{
		const string Eol = "000000000001";

		// 40 x 6: a row starting black, a white (null) row, single pixels, a run past 32, and
		// rows that repeat the one above (so the two-dimensional codings use every mode).
		static BinaryDib Sample()
		{
			string[] rows = {
				"0001111111111111111111111111111111110000",
				null,
				"1010101010101010101010101010101010101011",
				"1010101010101010101010101010101010101011",
				"1111111100000000000000000000000000011111",
				"1111111110000000000000000000000000001111",
			};
			BinaryDib dib = new BinaryDib(40, rows.Length, new ImGearColorSpace(ImGearColorSpaceIDs.I), true);
			for (int y = 0; y < rows.Length; y++)
			{
				if (rows[y] == null)
				{
					dib.Rasters[y] = null;
					continue;
				}
				byte[] packed = new byte[5];
				for (int x = 0; x < 40; x++)
					if (rows[y][x] == '1')
						packed[x >> 3] |= (byte)(0x80 >> (x & 7));
				int[] raster = RasterHelper.AllocateRaster(40);
				RasterHelper.EncodeRuns(packed, 0, raster, 40);
				dib.Rasters[y] = RasterHelper.CopyRaster(raster);
			}
			return dib;
		}

		static string Pixels(BinaryDib dib)
		{
			StringBuilder text = new StringBuilder();
			for (int y = 0; y < dib.Height; y++)
			{
				for (int x = 0; x < dib.Width; x++)
					text.Append(dib.GetPixelColor(x, y));
				text.Append('/');
			}
			return text.ToString();
		}

		static byte[] Encode(BinaryDib dib, Func<FileHandle, ImageEncoder> create)
		{
			MemoryStream data = new MemoryStream();
			FileHandle handle = FileHandle.Wrap(data);
			ImageEncoder encoder = create(handle);
			encoder.BeginEncoding();
			for (int y = 0; y < dib.Height; y++)
				encoder.EncodeLine(handle, dib.Rasters[y] ?? RasterHelper.CreateBlankRaster(dib.Width), dib.Width, y == dib.Height - 1);
			encoder.FinishEncoding(true);
			return data.ToArray();
		}

		static BinaryDib Decode(byte[] data, int width, int height, Action<BitPackEncoder, FileHandle, BinaryDib> decode,
			bool reverseBits = false, bool invert = false)
		{
			BinaryDib dib = new BinaryDib(width, height, new ImGearColorSpace(ImGearColorSpaceIDs.I), true);
			decode(new BitPackEncoder(reverseBits, invert), FileHandle.Wrap(new MemoryStream(data)), dib);
			return dib;
		}

		static string Bits(byte[] data)
		{
			StringBuilder text = new StringBuilder();
			foreach (byte value in data)
				text.Append(Convert.ToString(value, 2).PadLeft(8, '0'));
			return text.ToString();
		}

		[Fact]
		public void EachCodingReadsBackTheRows()
		{
			BinaryDib dib = Sample();
			string pixels = Pixels(dib);
			byte[] g3 = Encode(dib, s => new RunLengthEncoder(s, false, false, 40, ScanlineMode.EndOfLine, false, false));
			Assert.Equal(pixels, Pixels(Decode(g3, 40, 6, (d, s, b) => d.DecodeGroup3(s, 0, b, 6, 0, false, false, false))));
			byte[] mr = Encode(dib, s => new ImageEncoders.TwoDimensionalEncoder(s, ScanlineMode.TwoDimensional, false, false, 40, 2));
			Assert.Equal(pixels, Pixels(Decode(mr, 40, 6, (d, s, b) => d.DecodeModifiedRead(s, 0, b, 6, 0))));
			byte[] g4 = Encode(dib, s => new HuffmanEncoder(s, false, false, 40));
			Assert.Equal(pixels, Pixels(Decode(g4, 40, 6, (d, s, b) => d.DecodeGroup4(s, 0, b, 6, 0))));
			Assert.True(g4.Length < mr.Length && mr.Length < g3.Length);
			// Bytes filled from the low bit and colours swapped on both sides give the same rows;
			// colours swapped on one side only give the negative.
			byte[] swapped = Encode(dib, s => new HuffmanEncoder(s, true, true, 40));
			Assert.Equal(pixels, Pixels(Decode(swapped, 40, 6, (d, s, b) => d.DecodeGroup4(s, 0, b, 6, 0), true, true)));
			string negative = Pixels(Decode(swapped, 40, 6, (d, s, b) => d.DecodeGroup4(s, 0, b, 6, 0), true, false));
			Assert.Equal(pixels.Replace('0', 'x').Replace('1', '0').Replace('x', '1'), negative);
			// Byte-aligned rows without EOL search ("CCITT RLE"), and uncompressed bits (1 black).
			byte[] rle = Encode(dib, s => new RunLengthEncoder(s, false, false, 40, ScanlineMode.EndOfLine, false, true));
			Assert.Equal(pixels, Pixels(Decode(rle, 40, 6, (d, s, b) => d.DecodeCcittRle(s, 0, b, 6, 0))));
			byte[] raw = { 0xE0, 0, 0, 0, 0x0F };
			Assert.Equal("0001111111111111111111111111111111110000/", Pixels(Decode(raw, 40, 1, (d, s, b) => d.DecodeUncompressed(s, 0, b, 1, 0))));
		}

		[Fact]
		public void WhiteFaxRowHasTheT4Codes()
		{
			BinaryDib white = new BinaryDib(1728, 1, new ImGearColorSpace(ImGearColorSpaceIDs.I), true);
			// EOL, make-up 1728, terminating white 0, then RTC (six EOLs) and fill to the byte.
			string g3 = Eol + "010011011" + "00110101" + Eol + Eol + Eol + Eol + Eol + Eol;
			Assert.Equal(g3.PadRight((g3.Length + 7) / 8 * 8, '0'),
				Bits(Encode(white, s => new RunLengthEncoder(s, false, false, 1728, ScanlineMode.EndOfLine, false, false))));
			// Group 4: vertical 0 under the white row above, then EOFB.
			Assert.Equal(("1" + Eol + Eol).PadRight(32, '0'), Bits(Encode(white, s => new HuffmanEncoder(s, false, false, 1728))));
		}

		[Fact]
		public void BadCodesThrowOrAreSkippedAndCutDataStops()
		{
			// 0000001 (an extension code) is no mode code of this coder.
			byte[] bad = { 0x02, 0x00, 0xFF, 0xFF };
			ImGearException e = Assert.Throws<ImGearException>(() => Decode(bad, 16, 2, (d, s, b) => d.DecodeGroup4(s, 0, b, 2, 0)));
			Assert.Equal(ImGearErrorCodes.INVALID_COMPRESSED_DATA, e.ErrorCode);
			// Group 3: EOL, white 16; EOL, a white run of 18 in a row of 16; EOL, white 16. With
			// errors ignored, the bad row repeats the one above and the next EOL resynchronises.
			string bits = Eol + "101010" + Eol + "0100111" + Eol + "101010";
			byte[] g3 = new byte[(bits.Length + 7) / 8];
			for (int i = 0; i < bits.Length; i++)
				if (bits[i] == '1')
					g3[i >> 3] |= (byte)(0x80 >> (i & 7));
			Assert.Throws<ImGearException>(() => Decode(g3, 16, 3, (d, s, b) => d.DecodeGroup3(s, 0, b, 3, 0, false, false, false)));
			Assert.Equal("1111111111111111/1111111111111111/1111111111111111/",
				Pixels(Decode(g3, 16, 3, (d, s, b) => d.DecodeGroup3(s, 0, b, 3, 0, false, false, true))));
			// Group 4 data cut inside its second row (the first takes 27 bits): the rows left stay
			// as they were made.
			byte[] g4 = Encode(Sample(), s => new HuffmanEncoder(s, false, false, 40));
			BinaryDib cut = Decode(new byte[] { g4[0], g4[1], g4[2], g4[3] }, 40, 6, (d, s, b) => d.DecodeGroup4(s, 0, b, 6, 0));
			Assert.Equal(Pixels(Sample()).Substring(0, 41), Pixels(cut).Substring(0, 41));
			Assert.EndsWith("/" + new string('1', 40) + "/", Pixels(cut));
		}
	}
}
