using System.Text;
using App.Plotting;
using ImageGear.Core;
using ImageGear.Vector;
using ToolkitModules;
using Xunit;

namespace Imaging.Tests
{
	// V1 HPGL: detection and page counting run in managed code alone (no drawing is built);
	// V7 the vector page: its operations and rasterizing a page without a drawing.
	public class VectorTests
	{
		static FileHandle Text(string text)
		{
			return FileHandle.FromBytes(Encoding.ASCII.GetBytes(text));
		}

		static int CountPages(string text)
		{
			PlotterOptions options = new PlotterOptions();
			options.m_Width = 512;
			return new HpglFormat().GetPageCount(Text(text), options);
		}

		[Fact]
		public void HpglIsDetectedFromItsCommands()
		{
			HpglFormat format = new HpglFormat();
			Assert.True(format.IsSignatureValid(Text("IN;SP1;PU0,0;PD100,100,200,0;")));
			Assert.True(format.IsSignatureValid(Text("in;sp1;pa 10 , 20;")));
			// A PCL job that enters HP-GL/2 with ESC %1B, after a job-language line.
			Assert.True(format.IsSignatureValid(Text("\u001B%-12345X@PJL ENTER LANGUAGE=HPGL2\n\u001BE\u001B%1BIN;PU0,0;")));
		}

		[Fact]
		public void OtherDataIsNotHpgl()
		{
			HpglFormat format = new HpglFormat();
			Assert.False(format.IsSignatureValid(Text("Hello, world. This is plain text.")));
			Assert.False(format.IsSignatureValid(Text("IN;QQ12;")));
			Assert.False(format.IsSignatureValid(FileHandle.FromBytes(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A })));
			Assert.False(format.IsSignatureValid(Text("PA12x34;")));
		}

		[Fact]
		public void DetectionLeavesTheStreamWhereItWas()
		{
			FileHandle file = Text("IN;PU0,0;PD10,10;");
			new HpglFormat().IsSignatureValid(file);
			Assert.Equal(0L, file.Position);
		}

		[Fact]
		public void PagesAreCountedByPageCommands()
		{
			Assert.Equal(1, CountPages("IN;SP1;PU0,0;PD;PA100,100;"));
			Assert.Equal(2, CountPages("IN;SP1;PD;PA100,100;PG;PU0,0;PD;PA50,50;"));
			Assert.Equal(3, CountPages("IN;PA1,1;PG;PR2,2;PG;CI3;"));
		}

		[Fact]
		public void EmptyPagesAreNotCounted()
		{
			// A leading or trailing page command and consecutive page commands add no page.
			Assert.Equal(1, CountPages("PG;IN;SP1;PA100,100;PG;"));
			Assert.Equal(2, CountPages("IN;PA1,1;PG;PG;PG;PA2,2;"));
			// Advance full page (AF) always breaks the page.
			Assert.Equal(2, CountPages("IN;PA1,1;AF;PD2,2;"));
		}

		[Fact]
		public void PagesInsidePclJobsAreCounted()
		{
			Assert.Equal(2, CountPages("\u001BE\u001B%1BIN;PA1,1;PG;PA2,2;\u001B%0A"));
		}

		[Fact]
		public void PolylineEncodedAndLabelsDoNotBreakCounting()
		{
			// PE with encoded coordinates, a label holding letters and a comment.
			Assert.Equal(2, CountPages("IN;PE7=_a;LBPG IN LABEL\u0003;CO\"PG\";PA1,1;PG;PA2,2;"));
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
	}
}
