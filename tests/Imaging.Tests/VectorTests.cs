using System.Linq;
using App.Plotting;
using ImageGear.Core;
using ImageGear.Vector;
using ToolkitModules;
using Xunit;

using static Imaging.Tests.Files;

namespace Imaging.Tests
{
	// V1 HPGL: detection and page counting run in managed code alone (no drawing is built);
	// V7 the vector page: its operations and rasterizing a page without a drawing.
	public class VectorTests
	{
		static int CountPages(string text)
		{
			PlotterOptions options = new PlotterOptions();
			options.m_Width = 512;
			return new HpglFormat().GetPageCount(Text(text), options);
		}

		[Fact]
		public void HpglIsDetectedFromItsCommandsAndLeavesTheStreamWhereItWas()
		{
			HpglFormat format = new HpglFormat();
			Assert.True(format.IsSignatureValid(Text("IN;SP1;PU0,0;PD100,100,200,0;")));
			Assert.True(format.IsSignatureValid(Text("in;sp1;pa 10 , 20;")));
			// A PCL job that enters HP-GL/2 with ESC %1B, after a job-language line.
			Assert.True(format.IsSignatureValid(Text("\u001B%-12345X@PJL ENTER LANGUAGE=HPGL2\n\u001BE\u001B%1BIN;PU0,0;")));

			Assert.False(format.IsSignatureValid(Text("Hello, world. This is plain text.")));
			Assert.False(format.IsSignatureValid(Text("IN;QQ12;")));
			Assert.False(format.IsSignatureValid(FileHandle.FromBytes(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A })));
			Assert.False(format.IsSignatureValid(Text("PA12x34;")));

			FileHandle file = Text("IN;PU0,0;PD10,10;");
			format.IsSignatureValid(file);
			Assert.Equal(0L, file.Position);
		}

		[Fact]
		public void PagesAreCountedByPageCommands()
		{
			Assert.Equal(1, CountPages("IN;SP1;PU0,0;PD;PA100,100;"));
			Assert.Equal(2, CountPages("IN;SP1;PD;PA100,100;PG;PU0,0;PD;PA50,50;"));
			Assert.Equal(3, CountPages("IN;PA1,1;PG;PR2,2;PG;CI3;"));
			// A leading or trailing page command and consecutive page commands add no page.
			Assert.Equal(1, CountPages("PG;IN;SP1;PA100,100;PG;"));
			Assert.Equal(2, CountPages("IN;PA1,1;PG;PG;PG;PA2,2;"));
			// Advance full page (AF) always breaks the page.
			Assert.Equal(2, CountPages("IN;PA1,1;AF;PD2,2;"));
			// Pages inside a PCL job.
			Assert.Equal(2, CountPages("\u001BE\u001B%1BIN;PA1,1;PG;PA2,2;\u001B%0A"));
			// PE with encoded coordinates, a label holding letters and a comment.
			Assert.Equal(2, CountPages("IN;PE7=_a;LBPG IN LABEL\u0003;CO\"PG\";PA1,1;PG;PA2,2;"));
		}

		[Fact]
		public void HpglLineIsLoadedIntoAVectorPageAndRasterized()
		{
			PlotterOptions options = new PlotterOptions();
			options.m_Width = 64;
			ImGearVectPage page = (ImGearVectPage)new HpglFormat().LoadPage(Text("IN;SP1;PU0,0;PD4000,4000;"), 0, ႳႤႠ.PageParameters.READ_METADATA, options);
			Assert.Equal(64, page.DIB.Width);
			ImGearRasterPage raster = page.Rasterize();
			// Background colour 0 gives a black page, on which pen 1 draws white: one light line.
			int light = 0;
			for (int y = 0; y < raster.DIB.Height; y++)
			{
				byte[] row = (byte[])raster.DIB.GetRowCopy(0, y, raster.DIB.Width).Data;
				for (int i = 0; i < row.Length; i++)
					if (row[i] >= 128)
						light++;
			}
			Assert.InRange(light, raster.DIB.Width, raster.DIB.Width * 3 * 3);
			Assert.Throws<ImGearException>(() => new HpglFormat().LoadPage(Text("IN;SP1;PU0,0;PD4000,4000;"), 3, ႳႤႠ.PageParameters.READ_METADATA, options));
		}

		[Fact]
		public void VectorPageOperations()
		{
			ImGearVectPage page = new ImGearVectPage(8, 6, new ImGearColorSpace(ImGearColorSpaceIDs.RGB), new int[] { 8, 8, 8 });
			Assert.True(page.ႣႼ(App.Imaging2.ImageOperations.Rasterize | App.Imaging2.ImageOperations.Rotate));
			Assert.True(page.ႣႼ(App.Imaging2.ImageOperations.Crop | App.Imaging2.ImageOperations.Flip | App.Imaging2.ImageOperations.Resize));
			Assert.False(page.ႣႼ(App.Imaging2.ImageOperations.ResizeCanvas));
			Assert.False(page.ႣႼ(App.Imaging2.ImageOperations.All));
		}

		[Fact]
		public void RasterizingWithoutDrawingGivesABlankPageOfTheSameKind()
		{
			ImGearVectPage page = new ImGearVectPage(8, 6, new ImGearColorSpace(ImGearColorSpaceIDs.RGB), new int[] { 8, 8, 8 });
			Assert.Equal(System.IntPtr.Zero, page.VectorData.Handle);
			ImGearRasterPage raster = page.Rasterize();
			Assert.Equal(8, raster.DIB.Width);
			Assert.Equal(6, raster.DIB.Height);
			Assert.Equal(ImGearColorSpaceIDs.RGB, raster.DIB.ColorSpace.Value);
			Assert.Equal(3, raster.DIB.ChannelCount);
		}

		// V2 CGM: a binary metafile built here, element by element (big-endian words: class << 12 |
		// id << 5 | parameter length, then the parameters padded to an even length).
		static void Element(System.Collections.Generic.List<byte> data, int elementClass, int id, params byte[] parameters)
		{
			int word = (elementClass << 12) | (id << 5) | parameters.Length;
			data.Add((byte)(word >> 8));
			data.Add((byte)word);
			data.AddRange(parameters);
			if ((parameters.Length & 1) != 0)
				data.Add(0);
		}

		// BEGIN METAFILE, METAFILE VERSION, then per picture: BEGIN PICTURE, COLOUR SELECTION MODE
		// direct, VDC EXTENT 0,0 to 1000,500, BEGIN PICTURE BODY, LINE COLOUR (0,128,255), a
		// three-point POLYLINE and END PICTURE; then END METAFILE.
		static byte[] Metafile(int pictures)
		{
			var data = new System.Collections.Generic.List<byte>();
			Element(data, 0, 1, 1, (byte)'T');
			Element(data, 1, 1, BigEndian16(1));
			for (int i = 0; i < pictures; i++)
			{
				Element(data, 0, 3, 1, (byte)'P');
				Element(data, 2, 2, BigEndian16(1));
				Element(data, 2, 6, BigEndian16(0, 0, 1000, 500));
				Element(data, 0, 4);
				Element(data, 5, 4, 0, 128, 255);
				Element(data, 4, 1, BigEndian16(10, 20, 300, 400, 900, 100));
				Element(data, 0, 5);
			}
			Element(data, 0, 2);
			return data.ToArray();
		}

		[Fact]
		public void CgmIsDetectedByItsBeginMetafileElement()
		{
			App.Dxf.Arcs.CgmFormat format = new App.Dxf.Arcs.CgmFormat();
			FileHandle file = FileHandle.FromBytes(Metafile(1));
			Assert.True(format.IsSignatureValid(file));
			Assert.Equal(0L, file.Position);
			Assert.False(format.IsSignatureValid(Text("IN;SP1;PU0,0;PD100,100;")));
			Assert.False(format.IsSignatureValid(FileHandle.FromBytes(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A })));
			// BEGIN METAFILE whose name is longer than its parameters.
			Assert.False(format.IsSignatureValid(FileHandle.FromBytes(new byte[] { 0x00, 0x22, 0x05, 0x41 })));
		}

		[Fact]
		public void CgmPicturesAreCounted()
		{
			App.Dxf.Arcs.CgmFormat format = new App.Dxf.Arcs.CgmFormat();
			Assert.Equal(1, format.GetPageCount(FileHandle.FromBytes(Metafile(1)), format.CreateDefaultOptions()));
			Assert.Equal(3, format.GetPageCount(FileHandle.FromBytes(Metafile(3)), format.CreateDefaultOptions()));

			// A long-form FONT LIST in two partitions is stepped over; a picture cut off before its
			// end is not counted.
			var data = new System.Collections.Generic.List<byte>();
			Element(data, 0, 1, 1, (byte)'T');
			data.AddRange(BigEndian16((1 << 12) | (13 << 5) | 31, 0x8004, 0x0341, 0x4243, 0x0002, 0x0158));
			data.AddRange(Metafile(2).Skip(4));
			byte[] whole = data.ToArray();
			Assert.Equal(2, format.GetPageCount(FileHandle.FromBytes(whole), null));
			Assert.Equal(1, format.GetPageCount(FileHandle.FromBytes(whole.Take(whole.Length - 6).ToArray()), null));
		}

		[Fact]
		public void CgmPolylineIsLoadedIntoAVectorPage()
		{
			App.Dxf.Arcs.CgmFormat format = new App.Dxf.Arcs.CgmFormat();
			ImGearPage loaded = format.LoadPage(FileHandle.FromBytes(Metafile(2)), 1, ႳႤႠ.PageParameters.READ_METADATA, format.CreateDefaultOptions());
			ImGearVectPage page = Assert.IsType<ImGearVectPage>(loaded);
			// 512 pixels wide, the height following the 1000 x 500 VDC extent.
			Assert.Equal(512, page.DIB.Width);
			Assert.Equal(256, page.DIB.Height);

			System.IntPtr drawing = page.VectorData.Handle;
			System.IntPtr view = System.IntPtr.Zero, content = System.IntPtr.Zero, container = System.IntPtr.Zero;
			System.IntPtr entity = System.IntPtr.Zero, vertices = System.IntPtr.Zero;
			Assert.Equal(0, Dwf.NativeVectorMethods.DrwngGetView(drawing, 0, ref view));
			ImGearVectorMinMax window = new ImGearVectorMinMax();
			Dwf.NativeVectorMethods.ViewGetMinMax(view, ref window);
			Assert.Equal(1000f, window.m_xmax);
			Assert.Equal(500f, window.m_ymax);
			Dwf.NativeVectorMethods.ViewGetContent(view, ref content);
			Dwf.NativeVectorMethods.BlockGetEntityCont(content, ref container);
			int count = 0;
			Dwf.NativeVectorMethods.EntContGetCount(container, ref count);
			Assert.Equal(1, count);
			Dwf.NativeVectorMethods.EntContGetEntity(container, 0, ref entity);
			ImGearVectEntities type = ImGearVectEntities.BLOCK;
			Dwf.NativeVectorMethods.EntGetType(entity, ref type);
			Assert.Equal(ImGearVectEntities.POLYLINE, type);

			Dwf.NativeVectorMethods.PolylineGetVertexCont(entity, ref vertices);
			Dwf.NativeVectorMethods.VertexContGetCount(vertices, ref count);
			Assert.Equal(3, count);
			ImGearVectorVertex vertex = new ImGearVectorVertex();
			Dwf.NativeVectorMethods.VertexContGetVertexValue(vertices, 1, ref vertex);
			Assert.Equal(300f, vertex.m_point.m_x);
			Assert.Equal(400f, vertex.m_point.m_y);

			ImGearVectorColorEx color = new ImGearVectorColorEx();
			Dwf.NativeVectorMethods.EntGetDrawColor(entity, ref color);
			Assert.Equal(0, color.m_color.m_r);
			Assert.Equal(128, color.m_color.m_g);
			Assert.Equal(255, color.m_color.m_b);
			// The default scaled line width: a thousandth of the extent's smaller side.
			float thickness = 0f;
			Dwf.NativeVectorMethods.EntGetLineThickness(entity, ref thickness);
			Assert.Equal(0.5f, thickness, 3);
			Dwf.NativeVectorMethods.DataDestroy(drawing);
		}

		[Fact]
		public void CgmPictureOutsideTheMetafileIsRefused()
		{
			App.Dxf.Arcs.CgmFormat format = new App.Dxf.Arcs.CgmFormat();
			ImGearException error = Assert.Throws<ImGearException>(() => format.LoadPage(FileHandle.FromBytes(Metafile(1)), 1, ႳႤႠ.PageParameters.READ_METADATA, null));
			Assert.Equal(ImGearErrorCodes.PAGE_NOT_PRESENT, error.ErrorCode);
			Assert.False(format.CanSavePage(null, ImageGear.Formats.ImGearCompressions.AUTO, null));
		}

		// V6 DGN: detection of V7 and V8 headers; loading is refused.
		[Fact]
		public void DgnIsDetectedAndLoadingIsRefused()
		{
			App.Dxf.Arcs.DgnFormat format = new App.Dxf.Arcs.DgnFormat();
			byte[] design2D = new byte[1536];
			design2D[0] = 0x08; design2D[1] = 0x09; design2D[2] = 0xFE; design2D[3] = 0x02;
			byte[] design3D = (byte[])design2D.Clone();
			design3D[0] = 0xC8;
			FileHandle file = FileHandle.FromBytes(design2D);
			Assert.True(format.IsSignatureValid(file));
			Assert.Equal(0L, file.Position);
			Assert.True(format.IsSignatureValid(FileHandle.FromBytes(design3D)));
			Assert.True(format.IsSignatureValid(FileHandle.FromBytes(new byte[] { 0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1, 0, 0 })));
			// A cell library (type 5 header) and other data are not design files.
			Assert.False(format.IsSignatureValid(FileHandle.FromBytes(new byte[] { 0x08, 0x05, 0x17, 0x00, 0, 0 })));
			Assert.False(format.IsSignatureValid(FileHandle.FromBytes(Metafile(1))));
			Assert.False(format.IsSignatureValid(FileHandle.FromBytes(new byte[] { 0x08, 0x09 })));

			Assert.Equal(1, format.GetPageCount(FileHandle.FromBytes(design2D), null));
			ImGearException error = Assert.Throws<ImGearException>(() => format.LoadPage(FileHandle.FromBytes(design2D), 0, ႳႤႠ.PageParameters.READ_METADATA, null));
			Assert.Equal(ImGearErrorCodes.NOT_IMPLEMENTED_YET, error.ErrorCode);
		}
	}
}
