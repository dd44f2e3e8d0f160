using System.Linq;
using App.Plotting;
using ImageGear.Core;
using ImageGear.Vector;
using ToolkitModules;
using Xunit;

using static Imaging.Tests.Files;

namespace Imaging.Tests
{
	// HPGL: detection and page counting run in managed code alone (no drawing is built);
	// The vector page: its operations and rasterizing a page without a drawing.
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
			ImGearVectPage page = (ImGearVectPage)new HpglFormat().LoadPage(Text("IN;SP1;PU0,0;PD4000,4000;"), 0, PageLoading.PageParameters.READ_METADATA, options);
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
			Assert.Throws<ImGearException>(() => new HpglFormat().LoadPage(Text("IN;SP1;PU0,0;PD4000,4000;"), 3, PageLoading.PageParameters.READ_METADATA, options));
		}

		// True when a pixel within one of (x, y) is light.
		static bool Lit(ImGearPage page, int x, int y)
		{
			for (int row = y - 1; row <= y + 1; row++)
			{
				byte[] samples = Row(page, row);
				for (int i = (x - 1) * 3; i < (x + 2) * 3; i++)
					if (samples[i] >= 100)
						return true;
			}
			return false;
		}

		[Fact]
		public void HpglPageCommandAfterPenDownLinesStartsTheNextPage()
		{
			// A rising line on the first page, a falling one on the second.
			const string file = "IN;SP1;PU0,0;PD4000,4000;PG;PU0,4000;PD4000,0;";
			Assert.Equal(2, CountPages(file));
			PlotterOptions options = new PlotterOptions();
			options.m_Width = 64;
			ImGearRasterPage first = ((ImGearVectPage)new HpglFormat().LoadPage(Text(file), 0, PageLoading.PageParameters.READ_METADATA, options)).Rasterize();
			ImGearRasterPage second = ((ImGearVectPage)new HpglFormat().LoadPage(Text(file), 1, PageLoading.PageParameters.READ_METADATA, options)).Rasterize();
			// The drawing takes the page's lower left; at its left edge the first line is at the
			// bottom, the second at the top.
			int bottom = first.DIB.Height - 3, top = first.DIB.Height - 30;
			Assert.True(Lit(first, 3, bottom));
			Assert.False(Lit(first, 3, top));
			Assert.True(Lit(second, 3, top));
			Assert.False(Lit(second, 3, bottom));
		}

		// The first page of an HPGL file, 64 pixels wide.
		static ImGearVectPage HpglPage(string text)
		{
			PlotterOptions options = new PlotterOptions();
			options.m_Width = 64;
			return (ImGearVectPage)new HpglFormat().LoadPage(Text(text), 0, PageLoading.PageParameters.READ_METADATA, options);
		}

		// The first entity of the given type that the first page of an HPGL file draws.
		static System.IntPtr HpglEntity(string text, ImGearVectEntities type)
		{
			return Drawn(HpglPage(text), type);
		}

		// The entities of the page's first view.
		static System.IntPtr Container(ImGearVectPage page)
		{
			System.IntPtr view = System.IntPtr.Zero, content = System.IntPtr.Zero, container = System.IntPtr.Zero;
			Dwf.NativeVectorMethods.DrwngGetView(page.VectorData.Handle, 0, ref view);
			Dwf.NativeVectorMethods.ViewGetContent(view, ref content);
			Dwf.NativeVectorMethods.BlockGetEntityCont(content, ref container);
			return container;
		}

		// The first entity of the given type in the page's first view.
		static System.IntPtr Drawn(ImGearVectPage page, ImGearVectEntities type)
		{
			System.IntPtr container = Container(page), entity = System.IntPtr.Zero;
			int count = 0;
			Dwf.NativeVectorMethods.EntContGetCount(container, ref count);
			for (int i = 0; i < count; i++)
			{
				ImGearVectEntities found = ImGearVectEntities.BLOCK;
				Dwf.NativeVectorMethods.EntContGetEntity(container, i, ref entity);
				Dwf.NativeVectorMethods.EntGetType(entity, ref found);
				if (found == type)
					return entity;
			}
			throw new Xunit.Sdk.XunitException("No " + type + " was drawn.");
		}

		[Fact]
		public void HpglArcsTextDirectionAndTicksFollowTheirParameters()
		{
			// A three-point arc from (0,0) through (100,100) to (0,200) turns anticlockwise.
			int clockwise = 0;
			Dwf.NativeVectorMethods.ArcGetClockwise(HpglEntity("IN;SP1;PA0,0;PD;AT100,100,0,200;", ImGearVectEntities.ARC), ref clockwise);
			Assert.Equal(0, clockwise);

			// The default plot window is 8128 by 10160: DR 1,1 points along its diagonal, and a Y
			// tick of TL 1,1 reaches the window's height each way.
			float baseline = 0f;
			Dwf.NativeVectorMethods.TextGetBaseline(HpglEntity("IN;SP1;PA0,0;DR1,1;LBA\u0003;", ImGearVectEntities.TEXT), ref baseline);
			Assert.Equal(System.Math.Atan2(10160, 8128), baseline, 4);
			System.IntPtr tick = HpglEntity("IN;SP1;PA500,500;PD;TL1,1;YT;", ImGearVectEntities.EASYLINE);
			ImGearVectorPoint3D start = new ImGearVectorPoint3D(), end = new ImGearVectorPoint3D();
			Dwf.NativeVectorMethods.EasyLineGetStartPoint(tick, ref start);
			Dwf.NativeVectorMethods.EasyLineGetEndPoint(tick, ref end);
			Assert.Equal(2 * 10160f, end.m_y - start.m_y);

			// An arc about (0,0) inside a polygon adds its end point.
			System.IntPtr polygon = HpglEntity("IN;SP1;PA0,0;PM0;PD;PA100,0;AA0,0,90;PM2;", ImGearVectEntities.POLYLINEEX);
			System.IntPtr vertices = System.IntPtr.Zero;
			int count = 0;
			Dwf.NativeVectorMethods.PolylineExGetVertexCont(polygon, ref vertices);
			Dwf.NativeVectorMethods.VertexContGetCount(vertices, ref count);
			ImGearVectorVertex last = new ImGearVectorVertex();
			Dwf.NativeVectorMethods.VertexContGetVertexValue(vertices, count - 1, ref last);
			Assert.Equal(0.0, last.m_point.m_x, 2);
			Assert.Equal(100.0, last.m_point.m_y, 2);

			// After a rectangle filled solid, a wedge is filled with the fill type that FT sets (hatching
			// at 45 degrees: pattern 1), not with the line type.
			ImGearVectPage wedgePage = HpglPage("IN;SP1;PA0,0;PD;RA10,10;FT3,10,45;WG100,0,90;");
			int fill = -1, hatching = -2;
			Dwf.NativeVectorMethods.EntGetFillTypeIndex(Drawn(wedgePage, ImGearVectEntities.ARC), ref fill);
			Dwf.NativeVectorMethods.DrwngGetFillTypeIndex(wedgePage.VectorData.Handle, (ImGearVectFillPattern)1, 0, ref hatching);
			Assert.Equal(hatching, fill);
		}

		[Fact]
		public void VectorPageOperations()
		{
			ImGearVectPage page = new ImGearVectPage(8, 6, new ImGearColorSpace(ImGearColorSpaceIDs.RGB), new int[] { 8, 8, 8 });
			Assert.True(page.SupportsOperations(App.Imaging2.ImageOperations.Rasterize | App.Imaging2.ImageOperations.Rotate));
			Assert.True(page.SupportsOperations(App.Imaging2.ImageOperations.Crop | App.Imaging2.ImageOperations.Flip | App.Imaging2.ImageOperations.Resize));
			Assert.False(page.SupportsOperations(App.Imaging2.ImageOperations.ResizeCanvas));
			Assert.False(page.SupportsOperations(App.Imaging2.ImageOperations.All));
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

		// CGM: a binary metafile built here, element by element (big-endian words: class << 12 |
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
			ImGearPage loaded = format.LoadPage(FileHandle.FromBytes(Metafile(2)), 1, PageLoading.PageParameters.READ_METADATA, format.CreateDefaultOptions());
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

		// The line colour of a POLYLINE drawn with LINE COLOUR (0,128,255) after the given picture
		// descriptor and attribute elements.
		static ImGearVectorColor CgmLineColour(int version, System.Action<System.Collections.Generic.List<byte>> descriptors, System.Action<System.Collections.Generic.List<byte>> attributes)
		{
			var data = new System.Collections.Generic.List<byte>();
			Element(data, 0, 1, 1, (byte)'T');
			Element(data, 1, 1, BigEndian16(version));
			Element(data, 0, 3, 1, (byte)'P');
			Element(data, 2, 2, BigEndian16(1));
			Element(data, 2, 6, BigEndian16(0, 0, 1000, 500));
			descriptors(data);
			Element(data, 0, 4);
			attributes(data);
			Element(data, 5, 4, 0, 128, 255);
			Element(data, 4, 1, BigEndian16(10, 20, 300, 400, 900, 100));
			Element(data, 0, 5);
			Element(data, 0, 2);
			App.Dxf.Arcs.CgmFormat format = new App.Dxf.Arcs.CgmFormat();
			ImGearVectPage page = (ImGearVectPage)format.LoadPage(FileHandle.FromBytes(data.ToArray()), 0, PageLoading.PageParameters.READ_METADATA, format.CreateDefaultOptions());
			System.IntPtr view = System.IntPtr.Zero, content = System.IntPtr.Zero, container = System.IntPtr.Zero, entity = System.IntPtr.Zero;
			Dwf.NativeVectorMethods.DrwngGetView(page.VectorData.Handle, 0, ref view);
			Dwf.NativeVectorMethods.ViewGetContent(view, ref content);
			Dwf.NativeVectorMethods.BlockGetEntityCont(content, ref container);
			Dwf.NativeVectorMethods.EntContGetEntity(container, 0, ref entity);
			ImGearVectorColorEx color = new ImGearVectorColorEx();
			Dwf.NativeVectorMethods.EntGetDrawColor(entity, ref color);
			Dwf.NativeVectorMethods.DataDestroy(page.VectorData.Handle);
			return color.m_color;
		}

		[Fact]
		public void CgmLineBundlesDefinedOutOfOrderAreKept()
		{
			// LINE REPRESENTATION 3 (colour 1,2,3), then 1; LINE BUNDLE INDEX 3 with the line colour bundled.
			ImGearVectorColor color = CgmLineColour(1, d =>
			{
				Element(d, 2, 11, BigEndian16(3, 1, 5).Concat(new byte[] { 1, 2, 3 }).ToArray());
				Element(d, 2, 11, BigEndian16(1, 1, 5).Concat(new byte[] { 9, 9, 9 }).ToArray());
			}, d =>
			{
				Element(d, 5, 1, BigEndian16(3));
				Element(d, 5, 35, BigEndian16(2, 1));
			});
			Assert.Equal(new[] { 1, 2, 3 }, new int[] { color.m_r, color.m_g, color.m_b });
		}

		[Fact]
		public void CgmGroupedAspectSourceFlagTakesItsValue()
		{
			// Version 3: ASPECT SOURCE FLAGS "all line" individual, then the line colour bundled.
			ImGearVectorColor color = CgmLineColour(3, d => Element(d, 2, 11, BigEndian16(1, 1, 5).Concat(new byte[] { 1, 2, 3 }).ToArray()), d =>
			{
				Element(d, 5, 1, BigEndian16(1));
				Element(d, 5, 35, BigEndian16(510, 0, 2, 1));
			});
			Assert.Equal(new[] { 1, 2, 3 }, new int[] { color.m_r, color.m_g, color.m_b });
		}

		// A one-picture metafile (VDC EXTENT 0,0 to 1000,500) with the given picture body, loaded.
		static ImGearVectPage CgmPicture(System.Action<System.Collections.Generic.List<byte>> body)
		{
			var data = new System.Collections.Generic.List<byte>();
			Element(data, 0, 1, 1, (byte)'T');
			Element(data, 1, 1, BigEndian16(1));
			Element(data, 0, 3, 1, (byte)'P');
			Element(data, 2, 6, BigEndian16(0, 0, 1000, 500));
			Element(data, 0, 4);
			body(data);
			Element(data, 0, 5);
			Element(data, 0, 2);
			App.Dxf.Arcs.CgmFormat format = new App.Dxf.Arcs.CgmFormat();
			return (ImGearVectPage)format.LoadPage(FileHandle.FromBytes(data.ToArray()), 0, PageLoading.PageParameters.READ_METADATA, format.CreateDefaultOptions());
		}

		[Fact]
		public void CgmReadsTwentyFourBitVdcAndSplineKnotsAcrossPartitions()
		{
			// VDC INTEGER PRECISION 24, then a polyline from (-100, 20) to (300, 400).
			ImGearVectPage page = CgmPicture(data =>
			{
				Element(data, 3, 1, BigEndian16(24));
				Element(data, 4, 1, 0xFF, 0xFF, 0x9C, 0, 0, 20, 0, 1, 0x2C, 0, 1, 0x90);
			});
			System.IntPtr vertices = System.IntPtr.Zero;
			Dwf.NativeVectorMethods.PolylineGetVertexCont(Drawn(page, ImGearVectEntities.POLYLINE), ref vertices);
			ImGearVectorVertex first = new ImGearVectorVertex();
			Dwf.NativeVectorMethods.VertexContGetVertexValue(vertices, 0, ref first);
			Assert.Equal(-100f, first.m_point.m_x);
			Dwf.NativeVectorMethods.DataDestroy(page.VectorData.Handle);

			// A long-form NON-UNIFORM B-SPLINE of order 2 with 2 control points: the last of its
			// four knots (fixed point 16.16) and the parameter range are in the second partition.
			page = CgmPicture(data => data.AddRange(BigEndian16((4 << 12) | (24 << 5) | 31, 0x8000 | 24, 2, 2, 0, 0, 100, 100, 0, 0, 0, 0, 1, 0, 12, 1, 0, 0, 0, 1, 0)));
			// Written out in the vector engine's text form (a DWF page), the curve keeps its four knots.
			Assert.Contains("knots 2 4 0 0 1 1\n", System.Text.Encoding.ASCII.GetString(NativeFormatTests.WriteDwf(page)));
		}

		[Fact]
		public void CgmSegmentsOfTheSameDisplayPriorityAreAllDrawn()
		{
			// Segments AA and BB, each drawn where it is defined, then again at END PICTURE by their
			// display priorities, which are equal.
			ImGearVectPage page = CgmPicture(data =>
			{
				foreach (byte name in new[] { (byte)'A', (byte)'B' })
				{
					Element(data, 0, 6, 2, name, name);
					Element(data, 4, 1, BigEndian16(10, 20, 300, 400));
					Element(data, 0, 7);
				}
				Element(data, 8, 6, 2, (byte)'A', (byte)'A', 0, 5);
				Element(data, 8, 6, 2, (byte)'B', (byte)'B', 0, 5);
			});
			int count = 0;
			Dwf.NativeVectorMethods.EntContGetCount(Container(page), ref count);
			Assert.Equal(4, count);
			Dwf.NativeVectorMethods.DataDestroy(page.VectorData.Handle);
		}

		[Fact]
		public void CgmPictureOutsideTheMetafileIsRefused()
		{
			App.Dxf.Arcs.CgmFormat format = new App.Dxf.Arcs.CgmFormat();
			ImGearException error = Assert.Throws<ImGearException>(() => format.LoadPage(FileHandle.FromBytes(Metafile(1)), 1, PageLoading.PageParameters.READ_METADATA, null));
			Assert.Equal(ImGearErrorCodes.PAGE_NOT_PRESENT, error.ErrorCode);
			Assert.False(format.CanSavePage(null, ImageGear.Formats.ImGearCompressions.AUTO, null));
		}

		// DGN: a design file built here. 32-bit values are middle-endian (high word first, each
		// word little-endian); doubles are VAX D-float.
		static byte[] Middle32(params int[] values)
		{
			byte[] b = new byte[values.Length * 4];
			for (int i = 0; i < values.Length; i++)
			{
				b[i * 4] = (byte)(values[i] >> 16);
				b[i * 4 + 1] = (byte)(values[i] >> 24);
				b[i * 4 + 2] = (byte)values[i];
				b[i * 4 + 3] = (byte)(values[i] >> 8);
			}
			return b;
		}

		static byte[] VaxD(params double[] values)
		{
			var data = new System.Collections.Generic.List<byte>();
			foreach (double value in values)
			{
				long bits = System.BitConverter.DoubleToInt64Bits(value);
				// IEEE's exponent (bias 1023, 1.f) as VAX's (bias 128, 0.1f), fraction 55 bits.
				ulong vax = value == 0 ? 0UL : (ulong)(bits & long.MinValue) | (ulong)(((bits >> 52) & 0x7FF) - 1023 + 129) << 55 | (ulong)(bits & 0xFFFFFFFFFFFFFL) << 3;
				for (int shift = 48; shift >= 0; shift -= 16)
				{
					data.Add((byte)(vax >> shift));
					data.Add((byte)(vax >> (shift + 8)));
				}
			}
			return data.ToArray();
		}

		// An element: level and type, words to follow, the range block (offset by 2^31; z left 0),
		// graphic group, attribute index, properties, symbology with the colour index, then data.
		static byte[] DgnElement(int level, int type, int colour, int xlow, int ylow, int xhigh, int yhigh, params byte[][] data)
		{
			byte[] body = Join(data);
			byte[] e = new byte[36 + body.Length + (body.Length & 1)];
			e[0] = (byte)level;
			e[1] = (byte)type;
			e[2] = (byte)((e.Length - 4) / 2);
			e[3] = (byte)((e.Length - 4) / 2 >> 8);
			Middle32(xlow ^ int.MinValue, ylow ^ int.MinValue, int.MinValue, xhigh ^ int.MinValue, yhigh ^ int.MinValue, int.MinValue).CopyTo(e, 4);
			e[35] = (byte)colour;
			body.CopyTo(e, 36);
			return e;
		}

		// The design file header (TCB): 2D, 10 sub-units a master unit, 100 UORs a sub-unit; the
		// given elements; the end-of-design word.
		static byte[] Design(params byte[][] elements)
		{
			byte[] tcb = new byte[1536];
			tcb[0] = 0x08; tcb[1] = 0x09; tcb[2] = 0xFE; tcb[3] = 0x02;
			Middle32(10, 100).CopyTo(tcb, 1112);
			return Join(tcb, Join(elements), new byte[] { 0xFF, 0xFF });
		}

		[Fact]
		public void DgnLineShapeAndArcAreLoadedIntoAVectorPageAndRasterized()
		{
			byte[] file = Design(
				DgnElement(1, 3, 0, 1000, 1000, 9000, 2000, Middle32(1000, 2000, 9000, 1000)),
				DgnElement(2, 6, 0, 2000, 3000, 4000, 5000, new byte[] { 5, 0 }, Middle32(2000, 3000, 4000, 3000, 4000, 5000, 2000, 5000, 2000, 3000)),
				// A quarter turn from 0 degrees, radius 2000 about (6000, 6000).
				DgnElement(3, 16, 0, 6000, 6000, 8000, 8000, Middle32(0, 90 * 360000), VaxD(2000, 2000), Middle32(0), VaxD(6000, 6000)));
			App.Dxf.Arcs.DgnFormat format = new App.Dxf.Arcs.DgnFormat();
			ImGearVectPage page = Assert.IsType<ImGearVectPage>(format.LoadPage(FileHandle.FromBytes(file), 0, PageLoading.PageParameters.READ_METADATA, null));
			// The elements' range, 8 x 7 master units, on a 512-pixel page: 64 pixels a unit, from
			// (1, 8) at the top left.
			Assert.Equal(512, page.DIB.Width);
			Assert.Equal(448, page.DIB.Height);
			ImGearRasterPage raster = page.Rasterize();
			// White on black: the line's middle, the shape's left side but not its inside, the arc at
			// 45 degrees but not at 225.
			Assert.True(Lit(raster, 256, 416));
			Assert.True(Lit(raster, 64, 256));
			Assert.False(Lit(raster, 128, 256));
			Assert.True(Lit(raster, 410, 37));
			Assert.False(Lit(raster, 229, 218));
		}

		[Fact]
		public void DgnColourIndexGoesThroughTheColourTableAndTheLevelIsTheEntityId()
		{
			// Colour table (type 5, level 1): the background first, then indexes 0 to 254.
			byte[] table = new byte[770];
			table[4] = 64;
			table[2 + 3 + 3 * 7] = 255;
			byte[] file = Design(
				DgnElement(1, 5, 0, 0, 0, 0, 0, table),
				DgnElement(12, 3, 7, 1000, 1000, 9000, 2000, Middle32(1000, 2000, 9000, 1000)));
			ImGearVectPage page = (ImGearVectPage)new App.Dxf.Arcs.DgnFormat().LoadPage(FileHandle.FromBytes(file), 0, PageLoading.PageParameters.READ_METADATA, null);
			System.IntPtr view = System.IntPtr.Zero, content = System.IntPtr.Zero, container = System.IntPtr.Zero, entity = System.IntPtr.Zero;
			Dwf.NativeVectorMethods.DrwngGetView(page.VectorData.Handle, 0, ref view);
			ImGearVectorColor background = new ImGearVectorColor();
			Dwf.NativeVectorMethods.ViewGetBkColor(view, ref background);
			Assert.Equal(64, background.m_b);
			Dwf.NativeVectorMethods.ViewGetContent(view, ref content);
			Dwf.NativeVectorMethods.BlockGetEntityCont(content, ref container);
			Dwf.NativeVectorMethods.EntContGetEntity(container, 0, ref entity);
			ImGearVectorColorEx colour = new ImGearVectorColorEx();
			Dwf.NativeVectorMethods.EntGetDrawColor(entity, ref colour);
			Assert.Equal(255, colour.m_color.m_r);
			Assert.Equal(0, colour.m_color.m_b);
			int index = -1;
			Dwf.NativeVectorMethods.DrwngFindEntityIndex(page.VectorData.Handle, "12", 0, ref index);
			System.IntPtr found = System.IntPtr.Zero;
			Dwf.NativeVectorMethods.DrwngGetEntity(page.VectorData.Handle, index, ref found);
			Assert.Equal(entity, found);
			// Master units: 1000 UORs a master unit.
			ImGearVectorPoint3D start = new ImGearVectorPoint3D();
			Dwf.NativeVectorMethods.EasyLineGetStartPoint(entity, ref start);
			Assert.Equal(1f, start.m_x);
			Assert.Equal(2f, start.m_y);
			Dwf.NativeVectorMethods.DataDestroy(page.VectorData.Handle);
		}

		// 3D and V8 design files are detected but not read.
		[Fact]
		public void DgnIsDetectedAndOnlyTwoDimensionalV7FilesAreLoaded()
		{
			App.Dxf.Arcs.DgnFormat format = new App.Dxf.Arcs.DgnFormat();
			byte[] design2D = Design();
			byte[] design3D = (byte[])design2D.Clone();
			design3D[0] = 0xC8;
			byte[] design8 = { 0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1, 0, 0 };
			FileHandle file = FileHandle.FromBytes(design2D);
			Assert.True(format.IsSignatureValid(file));
			Assert.Equal(0L, file.Position);
			Assert.True(format.IsSignatureValid(FileHandle.FromBytes(design3D)));
			Assert.True(format.IsSignatureValid(FileHandle.FromBytes(design8)));
			// A cell library (type 5 header) and other data are not design files.
			Assert.False(format.IsSignatureValid(FileHandle.FromBytes(new byte[] { 0x08, 0x05, 0x17, 0x00, 0, 0 })));
			Assert.False(format.IsSignatureValid(FileHandle.FromBytes(Metafile(1))));
			Assert.False(format.IsSignatureValid(FileHandle.FromBytes(new byte[] { 0x08, 0x09 })));

			Assert.Equal(1, format.GetPageCount(FileHandle.FromBytes(design2D), null));
			Assert.Equal(ImGearErrorCodes.NOT_IMPLEMENTED_YET, Assert.Throws<ImGearException>(() => format.LoadPage(FileHandle.FromBytes(design3D), 0, PageLoading.PageParameters.READ_METADATA, null)).ErrorCode);
			Assert.Equal(ImGearErrorCodes.NOT_IMPLEMENTED_YET, Assert.Throws<ImGearException>(() => format.LoadPage(FileHandle.FromBytes(design8), 0, PageLoading.PageParameters.READ_METADATA, null)).ErrorCode);
			Assert.Equal(ImGearErrorCodes.PAGE_NOT_PRESENT, Assert.Throws<ImGearException>(() => format.LoadPage(FileHandle.FromBytes(design2D), 1, PageLoading.PageParameters.READ_METADATA, null)).ErrorCode);
			Assert.False(format.CanSavePage(null, ImageGear.Formats.ImGearCompressions.AUTO, null));
		}
	}
}
