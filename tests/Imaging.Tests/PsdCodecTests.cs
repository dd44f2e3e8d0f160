using System.IO;
using App.Psd;
using ImageGear.Core;
using ImageGear.Formats;
using ImageGear.Processing.Layers;
using ToolkitModules;
using Xunit;

using static Imaging.Tests.Files;

namespace Imaging.Tests
{
	// PSD files with layers, built here, found through the registered filter and loaded with
	// their composite image and layers; pages written from just behind the save licence check and
	// read back.
	[Collection("File formats")]
	public class PsdCodecTests
	{
		static void Register()
		{
			Files.Register(new LayerRecordWriter());
		}

		// A zlib stream: header, deflate data, Adler-32.
		static byte[] Zlib(byte[] data)
		{
			MemoryStream deflated = new MemoryStream();
			using (var deflater = new System.IO.Compression.DeflateStream(deflated, System.IO.Compression.CompressionMode.Compress, true))
				deflater.Write(data, 0, data.Length);
			uint a = 1, b = 0;
			foreach (byte d in data)
			{
				a = (a + d) % 65521;
				b = (b + a) % 65521;
			}
			return Join(new byte[] { 0x78, 0x9C }, deflated.ToArray(), BigEndian32((int)(b << 16 | a)));
		}

		// A layer record: bounds, channel IDs with their data lengths, blend mode, flags, no mask,
		// no blending ranges, and the name padded to 4 bytes.
		static byte[] LayerRecord(int top, int left, int bottom, int right, int[] ids, int[] lengths, byte opacity, byte flags, string name)
		{
			MemoryStream ms = new MemoryStream();
			foreach (byte[] b in new[] { BigEndian32(top), BigEndian32(left), BigEndian32(bottom), BigEndian32(right), BigEndian16(ids.Length) })
				ms.Write(b, 0, b.Length);
			for (int i = 0; i < ids.Length; i++)
			{
				ms.Write(BigEndian16(ids[i]), 0, 2);
				ms.Write(BigEndian32(lengths[i]), 0, 4);
			}
			byte[] nameField = new byte[(1 + name.Length + 3) / 4 * 4];
			nameField[0] = (byte)name.Length;
			Ascii(name).CopyTo(nameField, 1);
			byte[] rest = Join(Ascii("8BIM"), Ascii("norm"), new byte[] { opacity, 0, flags, 0 }, BigEndian32(8 + nameField.Length), BigEndian32(0), BigEndian32(0), nameField);
			ms.Write(rest, 0, rest.Length);
			return ms.ToArray();
		}

		// 4 x 3 RGB, 72 dpi: layer "Back" covers the canvas with ZIP channels (with prediction:
		// each sample after the first of a row is stored as its difference from the one before);
		// layer "Top" (hidden,
		// opacity 128) is 2 x 2 at (1, 1) with transparency and RLE channels. The composite is RLE.
		static byte[] TwoLayerFile()
		{
			byte[] header = Join(Ascii("8BPS"), BigEndian16(1), new byte[6], BigEndian16(3), BigEndian32(3), BigEndian32(4), BigEndian16(8), BigEndian16(3));
			byte[] resolution = Join(Ascii("8BIM"), BigEndian16(1005), new byte[] { 0, 0 }, BigEndian32(16), BigEndian32(72 << 16), BigEndian16(1), BigEndian16(1), BigEndian32(72 << 16), BigEndian16(1), BigEndian16(1));

			// Back: red 10 + x, green 20 + y, blue 30.
			byte[][] back = new byte[3][];
			for (int c = 0; c < 3; c++)
			{
				byte[] deltas = new byte[12];
				for (int y = 0; y < 3; y++)
					for (int x = 0; x < 4; x++)
						deltas[y * 4 + x] = (byte)(x > 0 ? (c == 0 ? 1 : 0) : c == 0 ? 10 : c == 1 ? 20 + y : 30);
				back[c] = Join(BigEndian16(3), Zlib(deltas));
			}
			// Top: alpha 255 255 / 0 64, red runs of 200, green literal 1 2 / 3 4, blue runs of 9.
			byte[][] top = new byte[][]
			{
				Join(BigEndian16(1), BigEndian16(2), BigEndian16(3), new byte[] { 0xFF, 255, 0x01, 0, 64 }),
				Join(BigEndian16(1), BigEndian16(2), BigEndian16(2), new byte[] { 0xFF, 200, 0xFF, 200 }),
				Join(BigEndian16(1), BigEndian16(3), BigEndian16(3), new byte[] { 0x01, 1, 2, 0x01, 3, 4 }),
				Join(BigEndian16(1), BigEndian16(2), BigEndian16(2), new byte[] { 0xFF, 9, 0xFF, 9 }),
			};
			byte[] records = Join(
				BigEndian16(2),
				LayerRecord(0, 0, 3, 4, new[] { 0, 1, 2 }, new[] { back[0].Length, back[1].Length, back[2].Length }, 255, 0, "Back"),
				LayerRecord(1, 1, 3, 3, new[] { 0xFFFF, 0, 1, 2 }, new[] { top[0].Length, top[1].Length, top[2].Length, top[3].Length }, 128, 2, "Top"));
			byte[] channelData = Join(back[0], back[1], back[2], top[0], top[1], top[2], top[3]);
			byte[] layerInfo = Join(records, channelData);
			if ((layerInfo.Length & 1) != 0)
				layerInfo = Join(layerInfo, new byte[1]);
			byte[] layerSection = Join(BigEndian32(layerInfo.Length), layerInfo, BigEndian32(0));

			// Composite, RLE: red 50 50 50 50 each row, green 1 2 3 4 each row, blue 7 7 7 7.
			byte[] counts = new byte[18];
			MemoryStream rows = new MemoryStream();
			for (int c = 0; c < 3; c++)
				for (int y = 0; y < 3; y++)
				{
					byte[] row = c == 1 ? new byte[] { 0x03, 1, 2, 3, 4 } : new byte[] { 0xFD, (byte)(c == 0 ? 50 : 7) };
					BigEndian16(row.Length).CopyTo(counts, (c * 3 + y) * 2);
					rows.Write(row, 0, row.Length);
				}
			return Join(header, BigEndian32(0), BigEndian32(resolution.Length), resolution, BigEndian32(layerSection.Length), layerSection, BigEndian16(1), counts, rows.ToArray());
		}

		// Found by detection through the registered filters and loaded with the codec's options.
		// ImGearFileFormats.LoadPage asks the codec for its default options, which read its control
		// parameters by names that are hidden strings and cannot be made (see the README).
		static ImGearPage Load(byte[] file)
		{
			FileHandle handle = FileHandle.Wrap(new MemoryStream(file));
			FormatPlugins.FormatFilter filter = ImGearFileFormats.Filters.Detect(handle);
			Assert.IsType<LayerRecordWriter>(filter);
			return filter.LoadPage(handle, 0, PageLoading.PageParameters.READ_METADATA, new PsdSaveContext());
		}

		static ImGearRasterPage RgbPage()
		{
			ImGearRasterPage page = new ImGearRasterPage(5, 2, new ImGearColorSpace(ImGearColorSpaceIDs.RGB), new[] { 8, 8, 8 }, true);
			byte[] pixels = new byte[15];
			for (int i = 0; i < pixels.Length; i++)
				pixels[i] = (byte)(i < 9 ? 77 : i * 13);
			page.DIB.UpdateRowFrom(0, 1, new ImGearPixelArray(5, 3, 8, pixels));
			return page;
		}

		static byte[] Save(ImGearRasterPage page, ImGearCompressions compression)
		{
			MemoryStream saved = new MemoryStream();
			FileHandle handle = FileHandle.Wrap(saved);
			new LayerRecordWriter().WritePage(page, handle, 0, compression, ImGearSavingModes.OVERWRITE, null, new PsdSaveContext());
			handle.Flush();
			return saved.ToArray();
		}

		[Fact]
		public void TwoLayerFileLoadsWithCompositeAndLayers()
		{
			Register();
			ImGearPage page = Load(TwoLayerFile());

			Assert.Equal(4, page.DIB.Width);
			Assert.Equal(3, page.DIB.Height);
			Assert.Equal(ImGearColorSpaceIDs.RGB, page.DIB.ColorSpace.Value);
			Assert.Equal(72, page.DIB.ImageResolution.XNumerator);
			for (int y = 0; y < 3; y++)
				Assert.Equal(new byte[] { 50, 1, 7, 50, 2, 7, 50, 3, 7, 50, 4, 7 }, Row(page, y));

			ImGearLayeredPage layered = Assert.IsType<ImGearLayeredPage>(page);
			Assert.Equal(2, layered.Layers.Count);

			ImGearImageLayer back = Assert.IsType<ImGearImageLayer>(layered.Layers[0]);
			Assert.Equal("Back", back.Name);
			Assert.True(back.Visible);
			Assert.Equal(4, back.Image.DIB.Width);
			Assert.Equal(new byte[] { 10, 22, 30, 11, 22, 30, 12, 22, 30, 13, 22, 30 }, Row(back.Image, 2));

			ImGearImageLayer top = Assert.IsType<ImGearImageLayer>(layered.Layers[1]);
			Assert.Equal("Top", top.Name);
			Assert.False(top.Visible);
			Assert.Equal(128, top.Opacity);
			Assert.Equal(1, top.Location.X);
			Assert.Equal(1, top.Location.Y);
			Assert.True(top.Image.DIB.ColorSpace.ContainsAlpha);
			Assert.Equal(new byte[] { 200, 1, 9, 255, 200, 2, 9, 255 }, Row(top.Image, 0));
			Assert.Equal(new byte[] { 200, 3, 9, 0, 200, 4, 9, 64 }, Row(top.Image, 1));
		}

		[Fact]
		public void SavedPageReadsBackRawAndRle()
		{
			Register();
			ImGearRasterPage page = RgbPage();
			foreach (ImGearCompressions compression in new[] { ImGearCompressions.AUTO, ImGearCompressions.RLE })
			{
				byte[] file = Save(page, compression);
				Assert.True(new LayerRecordWriter().IsSignatureValid(FileHandle.Wrap(new MemoryStream(file))));
				ImGearPage read = Load(file);
				Assert.Equal(5, read.DIB.Width);
				Assert.Equal(2, read.DIB.Height);
				Assert.Equal(Row(page, 0), Row(read, 0));
				Assert.Equal(Row(page, 1), Row(read, 1));
			}
		}

		[Fact]
		public void LayerAskedForByIndexIsLoadedAsThePage()
		{
			Register();
			PsdSaveContext options = new PsdSaveContext();
			options.ReadLayerIndex = 1;
			ImGearPage page = new LayerRecordWriter().LoadPage(FileHandle.Wrap(new MemoryStream(TwoLayerFile())), 0, PageLoading.PageParameters.READ_METADATA, options);
			Assert.Equal(2, page.DIB.Width);
			Assert.Equal(2, page.DIB.Height);
			Assert.Equal(new byte[] { 200, 3, 9, 0, 200, 4, 9, 64 }, Row(page, 1));

			options.ReadLayerIndex = 2;
			ImGearException e = Assert.Throws<ImGearException>(() => new LayerRecordWriter().LoadPage(FileHandle.Wrap(new MemoryStream(TwoLayerFile())), 0, PageLoading.PageParameters.READ_METADATA, options));
			Assert.Equal((ImGearErrorCodes)16, e.ErrorCode);
		}

		[Fact]
		public void LoadedLayeredPageSavedKeepsCompositeAndResolution()
		{
			Register();
			ImGearRasterPage page = (ImGearRasterPage)Load(TwoLayerFile());
			ImGearPage read = Load(Save(page, ImGearCompressions.RLE));
			Assert.IsType<ImGearLayeredPage>(read);
			Assert.Equal(72, read.DIB.ImageResolution.XNumerator);
			for (int y = 0; y < 3; y++)
				Assert.Equal(Row(page, y), Row(read, y));
			// The layers are written in a block whose signature and key are hidden strings, which
			// the reader's own (also hidden) key does not match: they are not read back.
		}

		[Fact]
		public void ThumbnailIsMadeOnlyWithALicence()
		{
			ImGearSaveOptions options = new ImGearSaveOptions();
			options.Thumbnail.Enabled = true;
			options.Thumbnail.Width = 2;
			options.Thumbnail.Height = 2;
			ImGearException e = Assert.Throws<ImGearException>(() => new LayerRecordWriter().WritePage(RgbPage(), FileHandle.Wrap(new MemoryStream()), 0, ImGearCompressions.AUTO, ImGearSavingModes.OVERWRITE, options, new PsdSaveContext()));
			Assert.Equal(ImGearErrorCodes.NOT_LICENSED, e.ErrorCode);
		}

		// A saved page with a thumbnail resource (1036) put in its empty resource section.
		static byte[] WithThumbnail(int format, int width, int height, int widthBytes, byte[] data)
		{
			byte[] page = Save(RgbPage(), ImGearCompressions.AUTO);
			byte[] padded = (data.Length & 1) != 0 ? Join(data, new byte[1]) : data;
			byte[] resource = Join(Ascii("8BIM"), BigEndian16(1036), new byte[2], BigEndian32(28 + data.Length),
				BigEndian32(format), BigEndian32(width), BigEndian32(height), BigEndian32(widthBytes), BigEndian32(widthBytes * height), BigEndian32(data.Length), BigEndian16(24), BigEndian16(1), padded);
			byte[] rest = new byte[page.Length - 34];
			System.Array.Copy(page, 34, rest, 0, rest.Length);
			byte[] head = new byte[30];
			System.Array.Copy(page, head, 30);
			return Join(head, BigEndian32(resource.Length), resource, rest);
		}

		static ImGearRasterPage Thumbnail(byte[] file)
		{
			LayerRecordWriter codec = new LayerRecordWriter();
			FileHandle handle = FileHandle.Wrap(new MemoryStream(file));
			FormatPlugins.PartialImage thumbnail = codec.CreateAlternateReader(handle, 0, true, new PsdSaveContext());
			ImGearRasterPage page = codec.DecodePage(thumbnail);
			codec.PrepareWriter(page, handle, thumbnail);
			return page;
		}

		[Fact]
		public void ThumbnailResourceIsRead()
		{
			// Raw RGB rows padded to 4 bytes.
			ImGearRasterPage raw = Thumbnail(WithThumbnail(0, 2, 1, 8, new byte[] { 1, 2, 3, 4, 5, 6, 0, 0 }));
			Assert.Equal(2, raw.DIB.Width);
			Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6 }, Row(raw, 0));

			// JPEG data of a plain 8 x 8 colour.
			MemoryStream jpeg = new MemoryStream();
			using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(8, 8))
			{
				using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bitmap))
					g.Clear(System.Drawing.Color.FromArgb(200, 100, 50));
				bitmap.Save(jpeg, System.Drawing.Imaging.ImageFormat.Jpeg);
			}
			ImGearRasterPage decoded = Thumbnail(WithThumbnail(1, 8, 8, 24, jpeg.ToArray()));
			Assert.Equal(8, decoded.DIB.Height);
			byte[] pixel = Row(decoded, 4);
			Assert.InRange(pixel[0], 190, 210);
			Assert.InRange(pixel[1], 90, 110);
			Assert.InRange(pixel[2], 40, 60);

			// A file without the resource has no thumbnail.
			Assert.Null(new LayerRecordWriter().CreateAlternateReader(FileHandle.Wrap(new MemoryStream(Save(RgbPage(), ImGearCompressions.AUTO))), 0, true, new PsdSaveContext()));
		}

		[Fact]
		public void OtherCompressionsCannotBeSaved()
		{
			ImGearRasterPage page = RgbPage();
			Assert.Null(new LayerRecordWriter().CreateWriter(page, new PsdSaveContext(), ImGearCompressions.JPEG, null, false));
			ImGearException e = Assert.Throws<ImGearException>(() => Save(page, ImGearCompressions.CCITT_G4));
			Assert.Equal((ImGearErrorCodes)21, e.ErrorCode);
		}

		[Fact]
		public void BlockClaimingMoreThanTheFileHoldsIsCut()
		{
			Register();
			// No layer info; a global block claims 1000 bytes where 4 stand in its section: its
			// data is cut to the file, and the raw 1 x 1 composite after the section is read.
			byte[] header = Join(Ascii("8BPS"), BigEndian16(1), new byte[6], BigEndian16(3), BigEndian32(1), BigEndian32(1), BigEndian16(8), BigEndian16(3));
			byte[] block = Join(Ascii("8BIM"), Ascii("abcd"), BigEndian32(1000), new byte[4]);
			byte[] file = Join(header, BigEndian32(0), BigEndian32(0), BigEndian32(8 + block.Length), BigEndian32(0), BigEndian32(0), block, BigEndian16(0), new byte[] { 9, 8, 7 });
			Assert.Equal(new byte[] { 9, 8, 7 }, Row(Load(file), 0));
		}

		[Fact]
		public void SixteenBitGrayIsRead()
		{
			Register();
			// 2 x 1 gray (mode 1), 16 bits a sample, raw, big-endian.
			byte[] header = Join(Ascii("8BPS"), BigEndian16(1), new byte[6], BigEndian16(1), BigEndian32(1), BigEndian32(2), BigEndian16(16), BigEndian16(1));
			byte[] file = Join(header, BigEndian32(0), BigEndian32(0), BigEndian32(0), BigEndian16(0), BigEndian16(0x1234), BigEndian16(0xFFFE));
			ImGearPage page = Load(file);
			Assert.Equal(16, page.DIB.BitDepth);
			Assert.Equal(new short[] { 0x1234, -2 }, (short[])page.DIB.GetRowCopy(0, 0, 2).Data);
		}

		[Fact]
		public void SixteenBitLabReadsAsTheSameColourAsEightBit()
		{
			Register();
			// 1 x 1 Lab (mode 9), raw: full lightness, a = +20, b = 0, in 8 and in 16 bits a sample.
			byte[] eight = Join(Ascii("8BPS"), BigEndian16(1), new byte[6], BigEndian16(3), BigEndian32(1), BigEndian32(1), BigEndian16(8), BigEndian16(9),
				BigEndian32(0), BigEndian32(0), BigEndian32(0), BigEndian16(0), new byte[] { 255, 148, 128 });
			byte[] sixteen = Join(Ascii("8BPS"), BigEndian16(1), new byte[6], BigEndian16(3), BigEndian32(1), BigEndian32(1), BigEndian16(16), BigEndian16(9),
				BigEndian32(0), BigEndian32(0), BigEndian32(0), BigEndian16(0), BigEndian16(65535, 32768 + 20 * 256, 32768));
			byte[] rgb8 = Row(Load(eight), 0);
			short[] rgb16 = (short[])Load(sixteen).DIB.GetRowCopy(0, 0, 1).Data;
			Assert.True(rgb8[1] < rgb8[0]);
			for (int c = 0; c < 3; c++)
				Assert.InRange((ushort)rgb16[c] / 257.0, rgb8[c] - 1, rgb8[c] + 1);
		}

		[Fact]
		public void IndexedImageWithAnExtraChannelKeepsEachPixelsIndex()
		{
			Register();
			// 3 x 1 indexed (mode 2) with two channels, raw: indices 1, 2, 3, then the extra channel,
			// which the page leaves out.
			byte[] file = Join(Ascii("8BPS"), BigEndian16(1), new byte[6], BigEndian16(2), BigEndian32(1), BigEndian32(3), BigEndian16(8), BigEndian16(2),
				BigEndian32(768), new byte[768], BigEndian32(0), BigEndian32(0), BigEndian16(0), new byte[] { 1, 2, 3, 200, 100, 50 });
			Assert.Equal(new byte[] { 1, 2, 3 }, Row(Load(file), 0));
		}

		[Fact]
		public void WrongSignatureOrVersionIsNotDetected()
		{
			Register();
			byte[] file = TwoLayerFile();
			file[3] = (byte)'X';
			Assert.False(new LayerRecordWriter().IsSignatureValid(FileHandle.Wrap(new MemoryStream(file))));
			file = TwoLayerFile();
			file[5] = 3;
			Assert.False(new LayerRecordWriter().IsSignatureValid(FileHandle.Wrap(new MemoryStream(file))));
			ImGearException e = Assert.Throws<ImGearException>(() => Files.Load(file));
			Assert.Equal(ImGearErrorCodes.CANT_DETECT_FORMAT, e.ErrorCode);
		}

		[Fact]
		public void ChannelCutShortReadsAsZero()
		{
			Register();
			// Raw composite cut inside its last channel: that channel's buffer cannot be filled and
			// reads as 0 (with a warning); the channels before it stand.
			byte[] file = Save(RgbPage(), ImGearCompressions.AUTO);
			ImGearPage read = Load(Cut(file, file.Length - 5));
			Assert.Equal(Row(RgbPage(), 0), Row(read, 0));
			Assert.Equal(new byte[] { 77, 77, 0, 77, 77, 0, 77, 77, 0, 117, 130, 0, 156, 169, 0 }, Row(read, 1));
		}
	}
}
