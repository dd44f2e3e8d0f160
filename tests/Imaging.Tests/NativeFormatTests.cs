using System;
using System.IO;
using System.Text;
using App.Dxf.Arcs;
using App.Plotting;
using App.Psd;
using Dwf;
using ImageGear.Core;
using ImageGear.Formats;
using ImageGear.Vector;
using ToolkitModules;
using Xunit;

using static Imaging.Tests.Files;

namespace Imaging.Tests
{
	// DWG/DXF, DWF and U3D through the codecs and the native engines' stand-ins in
	// stubs/native (built by `make -C stubs/native`, found on LD_LIBRARY_PATH). Saving starts just
	// behind the save licence check: the codecs' own SavePage stops at it.
	[Collection("File formats")]
	public class NativeFormatTests
	{
		const string Dxf =
			"999\nmade by a test\n  0\nSECTION\n  2\nHEADER\n  9\n$ACADVER\n  1\nAC1009\n" +
			"  9\n$EXTMIN\n 10\n0.0\n 20\n0.0\n  9\n$EXTMAX\n 10\n20.0\n 20\n10.0\n  0\nENDSEC\n" +
			"  0\nSECTION\n  2\nTABLES\n  0\nTABLE\n  2\nLAYER\n  0\nLAYER\n  2\nOFF\n 62\n-1\n  0\nENDTAB\n  0\nENDSEC\n" +
			"  0\nSECTION\n  2\nENTITIES\n" +
			"  0\nLINE\n  8\n0\n 62\n1\n 10\n0.0\n 20\n0.0\n 11\n20.0\n 21\n10.0\n" +
			"  0\nCIRCLE\n  8\n0\n 10\n10.0\n 20\n5.0\n 40\n2.5\n" +
			"  0\nLWPOLYLINE\n  8\n0\n 90\n3\n 70\n1\n 10\n1.0\n 20\n1.0\n 10\n4.0\n 20\n1.0\n 10\n4.0\n 20\n3.0\n" +
			"  0\nTEXT\n  8\n0\n 10\n2.0\n 20\n8.0\n 40\n1.0\n  1\nHELLO\n" +
			"  0\nLINE\n  8\nOFF\n 10\n0.0\n 20\n10.0\n 11\n20.0\n 21\n0.0\n" +
			"  0\nENDSEC\n  0\nEOF\n";

		const PageLoading.PageParameters Scope = PageLoading.PageParameters.READ_METADATA;

		static ViewerSettings CadOptions()
		{
			ViewerSettings settings = new ViewerSettings();
			settings.m_Width = 200;
			settings.m_BkColor = 0xFFFFFF;
			settings.m_Version = "AC1009";
			return settings;
		}

		/// <summary>
		/// The entities in the model space of the drawing's first view.
		/// </summary>
		static int ModelSpaceCount(IntPtr drawing)
		{
			IntPtr view = IntPtr.Zero, content = IntPtr.Zero, container = IntPtr.Zero;
			Assert.Equal(0, NativeVectorMethods.DrwngGetView(drawing, 0, ref view));
			NativeVectorMethods.ViewGetContent(view, ref content);
			NativeVectorMethods.BlockGetEntityCont(content, ref container);
			int count = 0;
			NativeVectorMethods.EntContGetCount(container, ref count);
			return count;
		}

		static int DarkPixels(ImGearRasterPage page)
		{
			int dark = 0;
			for (int y = 0; y < page.DIB.Height; y++)
			{
				ImGearArrayRef row = page.DIB.GetRaster(y);
				byte[] samples = (byte[])row.Content;
				for (int x = 0; x < page.DIB.Width; x++)
				{
					int i = row.Offset + x * 3;
					if (samples[i] + samples[i + 1] + samples[i + 2] < 384)
						dark++;
				}
			}
			return dark;
		}

		[Fact]
		public void FormatsAreMadeOnlyWithALicence()
		{
			foreach (Action create in new Action[] { () => ImageGear.Formats.CAD.ImGearCAD.CreateDXFFormat(), () => ImageGear.Formats.CAD.ImGearCAD.CreateDWGFormat(),
				() => ImageGear.Formats.DWF.ImGearDWF.CreateDWFFormat(), () => ImageGear.Formats.U3D.ImGearU3D.CreateU3DFormat() })
			{
				ImGearException e = Assert.Throws<ImGearException>(create);
				Assert.Equal(ImGearErrorCodes.NOT_LICENSED, e.ErrorCode);
			}
		}

		[Fact]
		public void DxfAndDwgAreToldApartBySignature()
		{
			DxfFormat dxf = new DxfFormat();
			DwgFormat dwg = new DwgFormat();
			byte[] dwgFile = Ascii("AC1015\0\0\0\0\0\0binary drawing data");
			Assert.True(dxf.IsSignatureValid(Text(Dxf)));
			Assert.False(dwg.IsSignatureValid(Text(Dxf)));
			Assert.True(dwg.IsSignatureValid(FileHandle.FromBytes(dwgFile)));
			Assert.False(dxf.IsSignatureValid(FileHandle.FromBytes(dwgFile)));
			Assert.False(dxf.IsSignatureValid(Text("Hello, world.\nThis is plain text.\n")));
		}

		[Fact]
		public void DxfLoadsIntoAVectorPageAndIsWrittenBack()
		{
			DxfFormat format = new DxfFormat();
			ImGearVectPage page = Assert.IsType<ImGearVectPage>(format.LoadPage(Text(Dxf), 0, Scope, CadOptions()));
			// 200 wide, as high as the header's 20 by 10 extent makes it; the line on the switched
			// off layer is left out.
			Assert.Equal(200, page.DIB.Width);
			Assert.Equal(100, page.DIB.Height);
			IntPtr drawing = page.VectorData.Handle;
			Assert.Equal(4, ModelSpaceCount(drawing));
			Assert.InRange(DarkPixels(page.Rasterize()), 100, 200 * 100 / 2);

			// Saving stops at the licence check; just behind it the engine writes the DXF.
			ImGearException e = Assert.Throws<ImGearException>(() =>
				format.SavePage(page, FileHandle.FromBytes(new byte[0]), 0, (ImGearCompressions)0, ImGearSavingModes.OVERWRITE, null, CadOptions()));
			Assert.Equal(ImGearErrorCodes.NOT_LICENSED, e.ErrorCode);
			IntPtr buffer = IntPtr.Zero;
			int size = 0;
			Assert.Equal(0, ((FormatLocks)format).ExportToBuffer(drawing, ref buffer, ref size, "AC1009"));
			byte[] written = new byte[size];
			CadNative.CadbufCopyTo(buffer, written);
			CadNative.CadbufDestroy(buffer);
			string text = Encoding.ASCII.GetString(written);
			Assert.Contains("LINE", text);
			Assert.Contains("CIRCLE", text);
			Assert.Contains("HELLO", text);

			ImGearVectPage again = (ImGearVectPage)format.LoadPage(FileHandle.FromBytes(written), 0, Scope, CadOptions());
			Assert.Equal(4, ModelSpaceCount(again.VectorData.Handle));
			Assert.Equal(100, again.DIB.Height);
		}

		[Fact]
		public void DwgIsNotReadNorWrittenByTheStandIn()
		{
			DwgFormat format = new DwgFormat();
			byte[] dwgFile = Ascii("AC1015\0\0\0\0\0\0binary drawing data");
			ImGearException e = Assert.Throws<ImGearException>(() => format.LoadPage(FileHandle.FromBytes(dwgFile), 0, Scope, CadOptions()));
			Assert.Equal(ImGearErrorCodes.INTERNAL_FAILURE, e.ErrorCode);
			e = Assert.Throws<ImGearException>(() => new DxfFormat().LoadPage(Text("0\nNOTHING\n"), 0, Scope, CadOptions()));
			Assert.Equal(ImGearErrorCodes.INTERNAL_FAILURE, e.ErrorCode);

			ImGearVectPage page = (ImGearVectPage)new DxfFormat().LoadPage(Text(Dxf), 0, Scope, CadOptions());
			IntPtr buffer = IntPtr.Zero;
			int size = 0;
			Assert.NotEqual(0, ((FormatLocks)format).ExportToBuffer(page.VectorData.Handle, ref buffer, ref size, "AC1015"));
			Assert.Equal(IntPtr.Zero, buffer);
			Assert.Equal(0, size);
		}

		// ---- DWF ----

		static uint Crc32(byte[] data)
		{
			uint crc = 0xFFFFFFFF;
			foreach (byte b in data)
			{
				crc ^= b;
				for (int k = 0; k < 8; k++)
					crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
			}
			return ~crc;
		}

		/// <summary>
		/// A DWF package: the signature, then a ZIP of stored entries.
		/// </summary>
		static byte[] Package(params object[] entries)
		{
			MemoryStream zip = new MemoryStream();
			BinaryWriter w = new BinaryWriter(zip);
			MemoryStream central = new MemoryStream();
			BinaryWriter c = new BinaryWriter(central);
			for (int i = 0; i < entries.Length; i += 2)
			{
				byte[] name = Ascii((string)entries[i]);
				byte[] data = (byte[])entries[i + 1];
				uint offset = (uint)zip.Position;
				w.Write(0x04034b50u); w.Write((short)10); w.Write((short)0); w.Write((short)0); w.Write(0);
				w.Write(Crc32(data)); w.Write(data.Length); w.Write(data.Length); w.Write((short)name.Length); w.Write((short)0);
				w.Write(name); w.Write(data);
				c.Write(0x02014b50u); c.Write((short)20); c.Write((short)10); c.Write((short)0); c.Write((short)0); c.Write(0);
				c.Write(Crc32(data)); c.Write(data.Length); c.Write(data.Length); c.Write((short)name.Length);
				c.Write((short)0); c.Write((short)0); c.Write((short)0); c.Write((short)0); c.Write(0); c.Write(offset);
				c.Write(name);
			}
			uint at = (uint)zip.Position;
			w.Write(central.ToArray());
			w.Write(0x06054b50u); w.Write((short)0); w.Write((short)0);
			w.Write((short)(entries.Length / 2)); w.Write((short)(entries.Length / 2));
			w.Write((int)central.Length); w.Write(at); w.Write((short)0);
			byte[] signature = Ascii("(DWF V06.00)");
			byte[] result = new byte[signature.Length + zip.Length];
			signature.CopyTo(result, 0);
			zip.ToArray().CopyTo(result, signature.Length);
			return result;
		}

		static byte[] Pnm()
		{
			return Join(Ascii("P6\n2 2\n255\n"), new byte[] { 0, 20, 40, 60, 80, 100, 120, 140, 160, 180, 200, 220 });
		}

		// The vector stand-in's text form: a model space holding one line from (0,0) to (10,5).
		const string VectorPage =
			"IGVECT 1\nentity 1 2a4d6f64656c5f5370616365\nchildren 1 1\nend\n" +
			"entity 2 -\npoints 0 0 0 10 5 0 0 0 0 0 0 0\nend\nview 0 0 10 0 5 0 0 255 255 255 255\n";

		static PageMetrics DwfOptions()
		{
			PageMetrics metrics = new PageMetrics();
			metrics.m_Width = 100;
			metrics.m_ImageFormat = (ImGearFormats)14;
			return metrics;
		}

		[Fact]
		public void DwfPagesAreCountedAndLoaded()
		{
			Files.Register(new PnmFormat());
			ImageFormatCodec codec = new ImageFormatCodec();
			byte[] file = Package("manifest.xml", Ascii("<Manifest/>"),
				"page1.pnm", Pnm(), "page2.igv", Ascii(VectorPage));
			Assert.True(codec.IsSignatureValid(FileHandle.FromBytes(file)));
			Assert.False(codec.IsSignatureValid(Text("(DWF X06.00) not a package")));
			Assert.Equal(2, codec.GetPageCount(FileHandle.FromBytes(file), DwfOptions()));

			ImGearRasterPage raster = Assert.IsType<ImGearRasterPage>(codec.LoadPage(FileHandle.FromBytes(file), 0, Scope, DwfOptions()));
			Assert.Equal(2, raster.DIB.Width);
			Assert.Equal(2, raster.DIB.Height);

			ImGearVectPage vector = Assert.IsType<ImGearVectPage>(codec.LoadPage(FileHandle.FromBytes(file), 1, Scope, DwfOptions()));
			Assert.Equal(100, vector.DIB.Width);
			Assert.Equal(50, vector.DIB.Height);
			Assert.Equal(1, ModelSpaceCount(vector.VectorData.Handle));

			ImGearDocument document = codec.LoadDocument(FileHandle.FromBytes(file), 0, -1, Scope, DwfOptions());
			Assert.Equal(2, document.Pages.Count);
			// One page from the second: the vector page.
			ImGearDocument fromSecond = codec.LoadDocument(FileHandle.FromBytes(file), 1, 1, Scope, DwfOptions());
			Assert.Equal(1, fromSecond.Pages.Count);
			Assert.IsType<ImGearVectPage>(fromSecond.Pages[0]);
		}

		[Fact]
		public void DwfErrorsAreReported()
		{
			ImageFormatCodec codec = new ImageFormatCodec();
			// A signature with no package after it, and a page that is not there.
			ImGearException e = Assert.Throws<ImGearException>(() =>
				codec.GetPageCount(Text("(DWF V06.00) and nothing else"), DwfOptions()));
			Assert.Equal((ImGearErrorCodes)35, e.ErrorCode);
			byte[] file = Package("page1.igv", Ascii(VectorPage), "page2.w2d", new byte[] { 1, 2, 3 });
			Assert.Equal(2, codec.GetPageCount(FileHandle.FromBytes(file), DwfOptions()));
			Assert.Throws<ImGearException>(() => codec.LoadPage(FileHandle.FromBytes(file), 1, Scope, DwfOptions()));
			Assert.Throws<ImGearException>(() => codec.LoadPage(FileHandle.FromBytes(file), 5, Scope, DwfOptions()));
		}

		// What SavePage does behind the check: the vector page written as a one-page package.
		internal static byte[] WriteDwf(ImGearVectPage page)
		{
			NativeMethods.ClearErrors();
			IntPtr writer = NativeMethods.CreateWriter(page.VectorData.Handle, page.DIB.Width, page.DIB.Height, 33, null, 0);
			int total = NativeMethods.WriteContent(writer);
			byte[] written = new byte[total];
			byte[] chunk = new byte[4096];
			for (int offset = 0; offset < total; offset += chunk.Length)
			{
				int length = Math.Min(chunk.Length, total - offset);
				NativeMethods.FlushInternalBuffer(writer, chunk, offset, length);
				Array.Copy(chunk, 0, written, offset, length);
			}
			NativeMethods.DestroyWriter(writer);
			Assert.Equal(0, NativeMethods.GetErrorCount());
			return written;
		}

		[Fact]
		public void DwfVectorPageIsWrittenBehindTheLicenceCheck()
		{
			ImageFormatCodec codec = new ImageFormatCodec();
			byte[] file = Package("page1.igv", Ascii(VectorPage));
			ImGearVectPage page = (ImGearVectPage)codec.LoadPage(FileHandle.FromBytes(file), 0, Scope, DwfOptions());
			ImGearException e = Assert.Throws<ImGearException>(() =>
				codec.SavePage(page, FileHandle.FromBytes(new byte[0]), 0, (ImGearCompressions)0, ImGearSavingModes.OVERWRITE, null, DwfOptions()));
			Assert.Equal(ImGearErrorCodes.NOT_LICENSED, e.ErrorCode);

			byte[] written = WriteDwf(page);
			Assert.True(codec.IsSignatureValid(FileHandle.FromBytes(written)));
			Assert.Equal(1, codec.GetPageCount(FileHandle.FromBytes(written), DwfOptions()));
			ImGearVectPage again = (ImGearVectPage)codec.LoadPage(FileHandle.FromBytes(written), 0, Scope, DwfOptions());
			Assert.Equal(1, ModelSpaceCount(again.VectorData.Handle));
			Assert.Equal(50, again.DIB.Height);
		}

		// ---- U3D ----

		/// <summary>
		/// A U3D file of its File Header block alone (version 0.0, base profile, UTF-8), with a
		/// comment in its metadata so it is longer than the 256 bytes detection reads.
		/// </summary>
		static byte[] U3d()
		{
			MemoryStream meta = new MemoryStream();
			BinaryWriter m = new BinaryWriter(meta);
			byte[] key = Ascii("Comment");
			byte[] value = Ascii(new string('x', 240));
			m.Write(1); m.Write(0); m.Write((short)key.Length); m.Write(key); m.Write((short)value.Length); m.Write(value);
			while (meta.Length % 4 != 0)
				m.Write((byte)0);
			int total = 12 + 24 + (int)meta.Length;
			MemoryStream stream = new MemoryStream();
			BinaryWriter w = new BinaryWriter(stream);
			w.Write(0x00443355u); w.Write(24); w.Write((int)meta.Length);
			w.Write((short)0); w.Write((short)0); w.Write(0); w.Write(total); w.Write((long)total); w.Write(106);
			w.Write(meta.ToArray());
			return stream.ToArray();
		}

		[Fact]
		public void U3dSceneIsDetectedLoadedAndWrittenBack()
		{
			U3dFormat format = new U3dFormat();
			Assert.True(format.IsSignatureValid(FileHandle.FromBytes(U3d())));
			Assert.False(format.IsSignatureValid(Text(Dxf)));
			Assert.Equal(1, format.GetPageCount(FileHandle.FromBytes(U3d()), format.CreateDefaultOptions()));

			ImGearVectPage page = Assert.IsType<ImGearVectPage>(format.LoadPage(FileHandle.FromBytes(U3d()), 0, Scope, format.CreateDefaultOptions()));
			Assert.Equal(page.DIB.Width, page.DIB.Height);

			// Saving stops at the licence check; behind it the engine hands the scene back.
			ImGearException e = Assert.Throws<ImGearException>(() =>
				format.SavePage(page, FileHandle.FromBytes(new byte[0]), 0, (ImGearCompressions)0, ImGearSavingModes.OVERWRITE, null, format.CreateDefaultOptions()));
			Assert.Equal(ImGearErrorCodes.NOT_LICENSED, e.ErrorCode);
			IntPtr buffer = IntPtr.Zero;
			int size = 0;
			Assert.Equal(0, U3dEngine.U3D_write_dotnet(page.VectorData.Handle, page.DIB.Width, ref buffer, ref size));
			byte[] written = new byte[size];
			U3dEngine.U3DBUF_copyto(buffer, written, size);
			U3dEngine.U3DBUF_destroy(buffer);
			Assert.Equal(U3d(), written);
		}

		[Fact]
		public void TexturePagesAreConvertedToTheFormatAsked()
		{
			// The conversion U3dFormat.ParseTexture asks for: an RGB page given as RGBA rows.
			ImGearRasterPage page = new ImGearRasterPage(2, 1, new ImGearColorSpace(ImGearColorSpaceIDs.RGB), new int[] { 8, 8, 8 }, true);
			ImGearArrayRef row = page.DIB.GetRaster(0);
			byte[] rgb = { 10, 20, 30, 40, 50, 60 };
			Array.Copy(rgb, 0, (byte[])row.Content, row.Offset, rgb.Length);
			PageWriting.PageWriter.SaveConversionOptions options = new PageWriting.PageWriter.SaveConversionOptions();
			options.SupportedPixelFormats = new System.Collections.ArrayList();
			options.SupportedPixelFormats.Add(new CodecColorSpaces.ColorSpaceEntry(ImGearColorSpaceIDs.RGBA, 8, 0, null));
			options.CompleteConstruction = true;
			PageWriting.PageWriter writer = ColorConversion.ColorSpaceBuilder.Convert(page, options);
			Assert.Equal(ImGearColorSpaceIDs.RGBA, writer.ColorSpace.Value);
			ImGearArrayRef converted = writer.GetRaster(page.DIB, 0, writer);
			byte[] samples = (byte[])converted.Content;
			Assert.Equal(new byte[] { 10, 20, 30 }, new byte[] { samples[converted.Offset], samples[converted.Offset + 1], samples[converted.Offset + 2] });
			Assert.Equal(new byte[] { 40, 50, 60 }, new byte[] { samples[converted.Offset + 4], samples[converted.Offset + 5], samples[converted.Offset + 6] });
		}

		[Fact]
		public void DamagedU3dIsRefused()
		{
			U3dFormat format = new U3dFormat();
			byte[] cut = U3d();
			Array.Resize(ref cut, cut.Length - 8);
			ImGearException e = Assert.Throws<ImGearException>(() => format.LoadPage(FileHandle.FromBytes(cut), 0, Scope, format.CreateDefaultOptions()));
			Assert.Equal(ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE, e.ErrorCode);

			// A drawing that holds no scene is not written.
			IntPtr drawing = IntPtr.Zero, buffer = IntPtr.Zero;
			int size = 0;
			NativeVectorMethods.DataCreate(ref drawing);
			Assert.NotEqual(0, U3dEngine.U3D_write_dotnet(drawing, 100, ref buffer, ref size));
			Assert.Equal(0, size);
			NativeVectorMethods.DataDestroy(drawing);
		}
	}
}
