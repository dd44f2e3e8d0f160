using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Text.RegularExpressions;
using System.Transactions;
using System.Xml.Serialization;
using Annotations.Marks;
using App.DocumentStorage;
using App.Layout;
using ImageGear.ART.XML;
using ImageGear.Core;
using ImageGear.Web;
using ImageGear.Web.DataProviders;
using ImageGear.Web.UI;
using Xunit;

namespace Imaging.Tests
{
	// Page images through the handler, annotations per page in files, XML and the viewer's
	// shape objects, viewer controls with their scripts and styles, the evaluation watermark.
	public class WebUiTests : IDisposable
	{
		readonly string root = Path.Combine(Path.GetTempPath(), "webuitests-" + Guid.NewGuid().ToString("N"));

		public WebUiTests()
		{
			Directory.CreateDirectory(root);
		}

		public void Dispose()
		{
			Directory.Delete(root, true);
		}

		static ImGearARTXMLrgb Rgb(byte r, byte g, byte b)
		{
			return new ImGearARTXMLrgb { Red = r, Green = g, Blue = b };
		}

		static ImGearARTXMLline Line(int width, byte r, byte g, byte b)
		{
			return new ImGearARTXMLline { Width = width, Style = 0, Color = Rgb(r, g, b) };
		}

		static ImGearARTXMLrect Rect(int x, int y, int w, int h)
		{
			return new ImGearARTXMLrect { X = x, Y = y, Width = w, Height = h };
		}

		static ImGearARTXMLpoint[] Points(params int[] xy)
		{
			ImGearARTXMLpoint[] points = new ImGearARTXMLpoint[xy.Length / 2];
			for (int i = 0; i < points.Length; i++)
				points[i] = new ImGearARTXMLpoint { X = xy[2 * i], Y = xy[2 * i + 1] };
			return points;
		}

		static ImGearARTMarkObjectXML Mark(int id, ItemChoiceType kind, ImGearARTMarkBaseXML item, int type, bool visible = true)
		{
			item.Mark = new ImGearARTMarkXML { Type = type, Visible = visible, UserData = string.Empty };
			return new ImGearARTMarkObjectXML { ID = id, CoordinatesType = 1, ItemElementName = kind, Item = item };
		}

		// One mark of each kind the viewer knows, as the annotation XML stores them.
		internal static ImGearARTMarkObjectXML[] StoredMarks()
		{
			return new ImGearARTMarkObjectXML[]
			{
				Mark(0, ItemChoiceType.RECTANGLE, new ImGearARTRectangleXML { Bounds = Rect(10, 20, 30, 40), Border = Line(3, 255, 0, 0), FillColor = Rgb(0, 128, 255), Opacity = 200 }, 600),
				Mark(1, ItemChoiceType.ELLIPSE, new ImGearARTEllipseXML { Bounds = Rect(5, 6, 7, 8), FillColor = Rgb(1, 2, 3), Opacity = 255 }, 601, false),
				Mark(2, ItemChoiceType.POLYGON, new ImGearARTPolygonXML { Bounds = Rect(0, 0, 50, 50), Border = Line(2, 0, 255, 0), Points = Points(0, 0, 50, 0, 25, 50), Opacity = 128 }, 604),
				Mark(3, ItemChoiceType.LINE, new ImGearARTLineXML { Bounds = Rect(1, 1, 99, 99), Line = Line(4, 9, 8, 7), Points = Points(1, 1, 100, 100),
					StartHead = new ImGearARTXMLhead { Type = 1, Angle = 30, Length = 12 }, EndHead = new ImGearARTXMLhead { Type = 4, Angle = 15, Length = 25 }, Opacity = 255 }, 3),
				Mark(4, ItemChoiceType.POLYLINE, new ImGearARTPolylineXML { Bounds = Rect(2, 3, 40, 30), Line = Line(1, 0, 0, 0), Points = Points(2, 3, 20, 33, 42, 3), Opacity = 255 }, 502),
				Mark(5, ItemChoiceType.TEXT, new ImGearARTTextXML { Bounds = Rect(60, 70, 80, 20), Border = Line(1, 0, 0, 255), TextColor = Rgb(10, 20, 30), Text = "Note",
					Font = new ImGearARTXMLfont { Name = "Serif", Size = 14, Style = 1 }, Callout = new ImGearARTXMLcallout { Type = 1, X = 3, Y = 4, Line = Line(2, 40, 50, 60) },
					Opacity = 255, TextOpacity = 100, Orientation = 0, Alignment = 0 }, 605),
			};
		}

		static ImGearARTDocumentXML Document(int pageIndex, List<ShapeElement> marks)
		{
			// The body of ArtDocumentCodec.SavePage behind its licence check.
			ImGearARTDocumentXML document = null;
			ArtDocumentCodec.EnsurePageSlots(ref document, pageIndex);
			document.ARTPage[pageIndex] = ArtDocumentCodec.CreatePage(marks);
			return document;
		}

		internal static List<ShapeElement> Shapes(ImGearARTMarkObjectXML[] marks)
		{
			List<ShapeElement> shapes = new List<ShapeElement>();
			foreach (ImGearARTMarkObjectXML mark in marks)
				shapes.Add(ShapeElement.FromMarkObject(mark));
			return shapes;
		}

		internal static string Xml(object value)
		{
			StringWriter text = new StringWriter();
			new XmlSerializer(value.GetType()).Serialize(text, value);
			return text.ToString();
		}

		internal static MemoryStream Serialized(ImGearARTDocumentXML document)
		{
			MemoryStream stream = new MemoryStream();
			new XmlSerializer(typeof(ImGearARTDocumentXML)).Serialize(stream, document);
			stream.Position = 0;
			return stream;
		}

		[Fact]
		public void StoredMarksBecomeViewerShapesAndComeBackTheSame()
		{
			ImGearARTMarkObjectXML[] stored = StoredMarks();
			// Read as the viewer's shapes through the document's XML, as ArtConnection.Read does.
			ImGearARTDocumentXML document = new ImGearARTDocumentXML { ARTPage = new[] { new ImGearARTPageXML { ZOrder = "0 1 2 3 4 5", ARTGroup = new[] { new ImGearARTGroupXML { Objects = stored } } } } };
			ImGearARTDocumentXML read = (ImGearARTDocumentXML)ArtDocumentCodec.ReadDocument(Serialized(document));
			List<ShapeElement> shapes = Shapes(read.ARTPage[0].ARTGroup[0].Objects);

			Assert.IsType<RectangleMark>(shapes[0]);
			Assert.IsType<EllipseMark>(shapes[1]);
			Assert.IsType<PolygonMark>(shapes[2]);
			Assert.IsType<ArrowLine>(shapes[3]);
			Assert.IsType<PolylineShape>(shapes[4]);
			Assert.IsType<TextMarkObject>(shapes[5]);
			Assert.Equal("#ff0000", shapes[0].Color);
			Assert.Equal(3, shapes[0].LineWidth);
			Assert.Equal(200, shapes[0].Opacity);
			Assert.Equal(new System.Drawing.RectangleF(10, 20, 30, 40), shapes[0].Bounds);
			Assert.False(shapes[1].Visible);

			// Back to XML: every record is the one that was read, the ids aside (CreatePage numbers
			// the marks by their place).
			for (int i = 0; i < stored.Length; i++)
			{
				ImGearARTMarkObjectXML again = shapes[i].ToXmlObject();
				Assert.Equal(stored[i].ItemElementName, again.ItemElementName);
				Assert.Equal(Xml(stored[i].Item), Xml(again.Item));
			}

			// The viewer's text of each shape is written behind the opening brace, as
			// ExportPagesText does; its keys and formats are hidden strings, so what it holds and
			// reading it back (ShapeElement.ParseElements) are not followed here.
			foreach (ShapeElement shape in shapes)
			{
				StringBuilder text = new StringBuilder("{");
				shape.AppendSvg(ref text);
			}
		}

		[Fact]
		public void PageMarksInAFileAreKeptOnCommitAndDroppedOnRollback()
		{
			string artFile = Path.Combine(root, "doc.png.art");
			using (ArtDataConnection connection = WebTests.Provider(root).OpenArtData())
			using (ArtDocumentDataConnection document = connection.OpenDocument("doc.png"))
			{
				// Page 2 gets the six marks; pages 0 and 1 are filled with blank pages.
				using (TransactionScope scope = new TransactionScope())
				{
					Stream stream = document.Read();
					Assert.Null(ArtDocumentCodec.ReadDocument(stream));
					document.Write(Serialized(Document(2, Shapes(StoredMarks()))));
					scope.Complete();
				}
				Assert.True(File.Exists(artFile));

				// A second write that is not completed leaves the file as it was.
				using (new TransactionScope())
				{
					ImGearARTDocumentXML current = (ImGearARTDocumentXML)ArtDocumentCodec.ReadDocument(document.Read());
					current.ARTPage[2] = ArtDocumentCodec.CreatePage(null);
					document.Write(Serialized(current));
					Assert.Single(((ImGearARTDocumentXML)ArtDocumentCodec.ReadDocument(document.Read())).ARTPage[2].ARTGroup[0].Objects);
				}

				ImGearARTDocumentXML kept = (ImGearARTDocumentXML)ArtDocumentCodec.ReadDocument(new MemoryStream(File.ReadAllBytes(artFile)));
				Assert.Equal(3, kept.ARTPage.Length);
				Assert.Equal(ItemChoiceType.ELLIPSE, kept.ARTPage[0].ARTGroup[0].Objects[0].ItemElementName);
				ImGearARTMarkObjectXML[] marks = kept.ARTPage[2].ARTGroup[0].Objects;
				Assert.Equal(6, marks.Length);
				List<ShapeElement> shapes = Shapes(marks);
				Assert.IsType<TextMarkObject>(shapes[5]);
				Assert.Equal("5", shapes[5].Id);
				Assert.Equal(Xml(StoredMarks()[3].Item), Xml(shapes[3].ToXmlObject().Item));
			}
		}

		[Fact]
		public void UnlicensedArtConnectionWriteLeavesTheStoredMarks()
		{
			string artFile = Path.Combine(root, "doc.png.art");
			using (ArtDataConnection connection = WebTests.Provider(root).OpenArtData())
			using (ArtDocumentDataConnection document = connection.OpenDocument("doc.png"))
				document.Write(Serialized(Document(0, Shapes(StoredMarks()))));
			byte[] before = File.ReadAllBytes(artFile);

			// The connection's constructor reads the configured provider; the test hands it the
			// file provider's connection instead.
			ArtConnection art = (ArtConnection)FormatterServices.GetUninitializedObject(typeof(ArtConnection));
			typeof(ArtConnection).GetField("_connection", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(art, WebTests.Provider(root).OpenArtData());
			using (art)
			{
				art.Write("doc.png", 0, "{}");
				// Without a licence no page is replaced and the marks read back are the default text.
				Assert.Equal(Xml(ArtDocumentCodec.ReadDocument(new MemoryStream(before))), Xml(ArtDocumentCodec.ReadDocument(new MemoryStream(File.ReadAllBytes(artFile)))));
				Assert.Equal(ArtDocumentCodec.ExportPagesText(null, 0), art.Read("doc.png", 0));
			}
		}

		// The site's own folder (web/) and the controls' resources, found from the test's build
		// folder upwards.
		internal static string RepositoryPath(params string[] parts)
		{
			string folder = Path.GetDirectoryName(new Uri(typeof(WebUiTests).Assembly.CodeBase).LocalPath);
			while (!File.Exists(Path.Combine(folder, "web", "Viewer.aspx")))
				folder = Path.GetDirectoryName(folder);
			return Path.Combine(folder, Path.Combine(parts));
		}

		static readonly string[] headers = { "User-Agent", "Mozilla/5.0 (X11; Linux x86_64; rv:100.0) Gecko/20100101 Firefox/100.0" };

		// The site of web/ (its web.config and Viewer.aspx) with Imaging.dll in bin/, run by Mono's
		// System.Web in its own application domain, as web/run does with WebHost; it holds the
		// page Viewer.aspx shows, sample.png. The stand-in image component is compiled into this
		// test assembly, which stands in bin/ under the name web.config gives the component.
		WebHost Site(out string site)
		{
			site = Path.Combine(root, "site");
			Directory.CreateDirectory(Path.Combine(site, "bin"));
			Directory.CreateDirectory(Path.Combine(site, "App_Data", "images"));
			File.WriteAllBytes(Path.Combine(site, "App_Data", "images", "sample.png"), WebTests.PagePng());
			string build = Path.GetDirectoryName(new Uri(typeof(WebUiTests).Assembly.CodeBase).LocalPath);
			foreach (string dll in new[] { "Imaging.dll", "Imaging.Tests.dll" })
				File.Copy(Path.Combine(build, dll), Path.Combine(site, "bin", dll));
			File.Copy(Path.Combine(build, "Imaging.Tests.dll"), Path.Combine(site, "bin", "StandInImageComponent.dll"));
			foreach (string file in new[] { "web.config", "Viewer.aspx" })
				File.Copy(RepositoryPath("web", file), Path.Combine(site, file));
			return (WebHost)System.Web.Hosting.ApplicationHost.CreateApplicationHost(typeof(WebHost), "/", site);
		}

		[Fact]
		public void HandlerServesPageImagesFromTheFileProvider()
		{
			string site;
			WebHost host = Site(out site);
			File.WriteAllBytes(Path.Combine(site, "App_Data", "images", "page.png"), WebTests.PagePng());
			string query = "i=" + DocumentIdentifierEncoder.Encode("page.png") + "&p=0&a=";

			WebHost.Reply page = host.Process("GET", "/ImageHandler.ashx", query + "x", headers, new byte[0]);
			Assert.True(200 == page.Status, Encoding.UTF8.GetString(page.Body));
			using (System.Drawing.Bitmap image = new System.Drawing.Bitmap(new MemoryStream(page.Body)))
				Assert.Equal(new System.Drawing.Size(40, 30), image.Size);
			WebHost.Reply scaled = host.Process("GET", "/ImageHandler.ashx", query + "s&scale=0.5", headers, new byte[0]);
			using (System.Drawing.Bitmap image = new System.Drawing.Bitmap(new MemoryStream(scaled.Body)))
				Assert.Equal(new System.Drawing.Size(20, 15), image.Size);
			WebHost.Reply attributes = host.Process("GET", "/ImageHandler.ashx", query + "t", headers, new byte[0]);
			Assert.Contains("\"width\":40,\"height\":30", Encoding.UTF8.GetString(attributes.Body));

			string missing = "i=" + DocumentIdentifierEncoder.Encode("none.png") + "&p=0&a=x";
			Assert.NotEqual(200, host.Process("GET", "/ImageHandler.ashx", missing, headers, new byte[0]).Status);
		}

		[Fact]
		public void PageRequestAfterAFailedOneStillGetsItsImage()
		{
			// The failed request has the pool replace its worker on the worker's own thread, where
			// no request is current; the new worker still finds the component in bin/.
			WebHost host = Site(out _);
			string query = "i=" + DocumentIdentifierEncoder.Encode("sample.png") + "&a=x&p=";
			host.Process("GET", "/ImageHandler.ashx", query + "5", headers, new byte[0]);
			WebHost.Reply page = host.Process("GET", "/ImageHandler.ashx", query + "0", headers, new byte[0]);
			Assert.True(200 == page.Status && page.Body.Length > 0, Encoding.UTF8.GetString(page.Body));
			using (System.Drawing.Bitmap image = new System.Drawing.Bitmap(new MemoryStream(page.Body)))
				Assert.Equal(System.Drawing.Imaging.ImageFormat.Jpeg, image.RawFormat);
		}

		[Fact]
		public void WorkerWithoutAnImageComponentStopsQuietly()
		{
			// The PDF component has no image handler here; stopping its worker must not throw on the
			// worker's thread, where nothing would catch it.
			ComponentWorker worker = new ComponentWorker(new System.Threading.AutoResetEvent(false), ComponentControl.PdfXpress, 0, 0, false);
			worker.StopRequested = true;
			worker.RunWorkerLoop();
		}

		[Fact]
		public void FileProviderWithoutARootReadsFromTheSite()
		{
			// The provider is given no rootDirectory, so it reads from its default root, the site.
			string site;
			Site(out site);
			string config = Path.Combine(site, "web.config");
			File.WriteAllText(config, File.ReadAllText(config).Replace("rootDirectory=\"~/App_Data/images\" ", string.Empty));
			File.WriteAllBytes(Path.Combine(site, "root.png"), WebTests.PagePng());
			WebHost host = (WebHost)System.Web.Hosting.ApplicationHost.CreateApplicationHost(typeof(WebHost), "/", site);
			WebHost.Reply page = host.Process("GET", "/ImageHandler.ashx", "i=" + DocumentIdentifierEncoder.Encode("root.png") + "&p=0&a=x", headers, new byte[0]);
			Assert.True(200 == page.Status, Encoding.UTF8.GetString(page.Body));
		}

		// Checks with node that the script parses, as a browser would take it.
		void AssertParses(string script, string name)
		{
			string file = Path.Combine(root, "check.js");
			File.WriteAllText(file, script);
			System.Diagnostics.ProcessStartInfo start = new System.Diagnostics.ProcessStartInfo("node", "--check \"" + file + "\"") { UseShellExecute = false, RedirectStandardError = true };
			using (System.Diagnostics.Process node = System.Diagnostics.Process.Start(start))
			{
				string error = node.StandardError.ReadToEnd();
				node.WaitForExit();
				Assert.True(node.ExitCode == 0, name + ": " + error);
			}
		}

		[Fact]
		public void ViewerPageServesScriptsThatParseAndThumbnailsThatLoad()
		{
			WebHost host = Site(out string site);

			WebHost.Reply reply = host.Process("GET", "/Viewer.aspx", string.Empty, headers, new byte[0]);
			string html = Encoding.UTF8.GetString(reply.Body);
			Assert.True(200 == reply.Status, html);
			foreach (string id in new[] { "PageView1", "ThumbnailView1", "ImageView1" })
				Assert.Contains("<div id=\"" + id + "\"", html);

			// Every script and style the page links is fetched; the library's own are among them.
			// Every script parses.
			StringBuilder served = new StringBuilder();
			foreach (Match link in Regex.Matches(html, "(src|href)=\"(/(?:Script|Web)Resource\\.axd)\\?([^\"]+)\""))
			{
				WebHost.Reply resource = host.Process("GET", link.Groups[2].Value, System.Web.HttpUtility.HtmlDecode(link.Groups[3].Value), headers, new byte[0]);
				Assert.Equal(200, resource.Status);
				served.Append(Encoding.UTF8.GetString(resource.Body));
				if (link.Groups[1].Value == "src")
					AssertParses(Encoding.UTF8.GetString(resource.Body), link.Value);
			}
			Assert.Contains("rel=\"stylesheet\"", html);
			string resources = RepositoryPath("005_ImageGear", "src", "ImageGear", "Web", "UI", "Resources");
			foreach (string file in new[] { "PageView.js", "ArtDesigner.js", "ArtViewer.js", "ThumbnailView.js", "ScriptResource.js", "PageView.css", "ThumbnailView.css" })
			{
				string first = File.ReadAllLines(Path.Combine(resources, file))[0].Trim();
				Assert.True(served.ToString().Contains(first), file + " was not served");
			}

			// The page's own script blocks parse, once the viewer state script that PageView builds
			// from hidden strings (from its key, a GUID, to the next statement) is left out.
			foreach (Match block in Regex.Matches(html, "<script type=\"text/javascript\">(.*?)</script>", RegexOptions.Singleline))
				AssertParses(Regex.Replace(block.Groups[1].Value, "[0-9a-f]{8}(-[0-9a-f]{4}){3}-[0-9a-f]{12}.*?(?=Sys\\.Application|var ViewerControl_|//\\]\\]>)", string.Empty, RegexOptions.Singleline), block.Value);
			// The types they make are in the scripts served.
			foreach (Match made in Regex.Matches(html, "(?:new |\\$create\\()([A-Za-z]+\\.[A-Za-z.]+)"))
				Assert.Contains(made.Groups[1].Value + " = function", served.ToString());

			// The thumbnail's image URL, as ThumbnailView.js builds it from the handler URL and the
			// state its start-up script hands over, returns a JPEG.
			Uri handler = new Uri(Regex.Match(html, "\"imageHandlerUrl\":\"([^\"]+)\"").Groups[1].Value);
			Match state = Regex.Match(html, "JSObject\\('ThumbnailView1', 'extra=([^&]*)&page=([0-9]+)");
			WebHost.Reply thumbnail = host.Process("GET", handler.AbsolutePath, "i=" + state.Groups[1].Value + "&p=" + state.Groups[2].Value + "&a=h&width=96&height=96", headers, new byte[0]);
			Assert.True(200 == thumbnail.Status, handler + " " + Encoding.UTF8.GetString(thumbnail.Body));
			using (System.Drawing.Bitmap image = new System.Drawing.Bitmap(new MemoryStream(thumbnail.Body)))
				Assert.Equal(System.Drawing.Imaging.ImageFormat.Jpeg, image.RawFormat);

			// A thumbnail handler URL given as an absolute URL, as the control asks for, is kept.
			File.WriteAllText(Path.Combine(site, "Absolute.aspx"), File.ReadAllText(Path.Combine(site, "Viewer.aspx")).Replace("ImageHandlerUrl=\"Image.png\"", "ImageHandlerUrl=\"http://localhost/app/ImageHandler\""));
			string absolute = Encoding.UTF8.GetString(host.Process("GET", "/Absolute.aspx", string.Empty, headers, new byte[0]).Body);
			Assert.Contains("\"imageHandlerUrl\":\"http://localhost/app/ImageHandler\"", absolute);
			Assert.Contains("src=\"http://localhost/app/ImageHandler?extra=", absolute);
		}

		// A page that is not raster, as the watermark provider sees a vector page.
		sealed class NonRasterPage : ImGearPage
		{
		}

		static ImGearPixel Pixel(int r, int g, int b)
		{
			ImGearPixel pixel = new ImGearPixel(3, 8);
			pixel[0] = r;
			pixel[1] = g;
			pixel[2] = b;
			return pixel;
		}

		// A 3 x 2 rendered watermark: a transparent key pixel, a bright pixel and dark pixels.
		static ImGearRasterPage Watermark(params int[] rgb)
		{
			ImGearRasterPage mark = new ImGearRasterPage(3, 2, new ImGearColorSpace(ImGearColorSpaceIDs.RGB), new int[] { 8, 8, 8 }, true);
			byte[] samples = new byte[rgb.Length];
			for (int i = 0; i < rgb.Length; i++)
				samples[i] = (byte)rgb[i];
			mark.DIB.UpdateAreaFrom(0, 0, 2, 1, new ImGearPixelArray(6, 3, 8, samples));
			return mark;
		}

		static int[] Row(ImGearRasterPage page, int y)
		{
			ImGearPixelArray row = page.DIB.GetRowCopy(0, y, page.DIB.Width);
			int[] values = new int[row.Data.Length];
			for (int i = 0; i < values.Length; i++)
				values[i] = Convert.ToInt32(row.Data.GetValue(i));
			return values;
		}

		[Fact]
		public void WatermarkProviderRegisteredWithTheLicenceTakesTheSavedPages()
		{
			// Registered through ImGearLicense.RegisterLicense, the provider is asked for every page
			// saved without a licence. Its raster path renders the WPF watermark on an STA thread,
			// which Mono can't run (no PresentationCore); a page that is not raster comes back as it is.
			WebWatermarkProvider.Register();
			Assert.True(new WebWatermarkProvider().IsReady);
			ImGearPage page = new NonRasterPage();
			Assert.Same(page, ImGearLicense.ApplySaveRestrictions(page));
			Assert.Same(page, new WebWatermarkProvider().ProcessPage(page));
		}

		[Fact]
		public void MaskedWatermarkTakesTheBrightestAndDarkestColoursOfAnIndexedPage()
		{
			IndexedWatermarkKeys(out ImGearPixel key, out ImGearPixel bright);
			ImGearRasterPage page = new ImGearRasterPage(4, 3, new ImGearColorSpace(ImGearColorSpaceIDs.I), new int[] { 8 }, true);
			ImGearRGBQuad[] palette = new ImGearRGBQuad[256];
			for (int i = 0; i < palette.Length; i++)
				palette[i] = new ImGearRGBQuad(128, 128, 128);
			palette[5] = new ImGearRGBQuad(255, 255, 250);
			palette[9] = new ImGearRGBQuad(0, 0, 10);
			page.DIB.Palette = palette;
			page.DIB.UpdateAreaFrom(0, 0, 3, 2, new ImGearPixelArray(12, 1, 8, new byte[] { 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1 }));

			// Row 0: key, bright, dark; row 1: dark, dark, bright. Placed at (2, 1), its last
			// column falls outside the page.
			ImGearRasterPage mark = Watermark(0, 0, 255, 254, 254, 254, 10, 10, 10, 10, 10, 10, 20, 30, 40, 254, 254, 254);
			RasterOps.CopyMaskedRaster(page, mark, key, bright, new ImGearPoint(2, 1));

			Assert.Equal(new[] { 1, 1, 1, 1 }, Row(page, 0));
			Assert.Equal(new[] { 1, 1, 1, 5 }, Row(page, 1));
			Assert.Equal(new[] { 1, 1, 9, 9 }, Row(page, 2));
		}

		[Fact]
		public void MaskedWatermarkPaintsAnRgbPageWhiteAndBlack()
		{
			IndexedWatermarkKeys(out ImGearPixel key, out ImGearPixel bright);
			ImGearRasterPage page = new ImGearRasterPage(2, 1, new ImGearColorSpace(ImGearColorSpaceIDs.RGB), new int[] { 8, 8, 8 }, true);
			page.DIB.UpdateRowFrom(0, 0, new ImGearPixelArray(2, 3, 8, new byte[] { 50, 60, 70, 50, 60, 70 }));
			ImGearRasterPage mark = Watermark(254, 254, 254, 3, 3, 3, 0, 0, 255, 0, 0, 255, 0, 0, 255, 0, 0, 255);
			RasterOps.CopyMaskedRaster(page, mark, key, bright, new ImGearPoint(0, 0));
			Assert.Equal(new[] { 255, 255, 255, 0, 0, 0 }, Row(page, 0));
		}

		[Fact]
		public void TrueColourWatermarkIsConvertedToTheColourSpaceOfThePage()
		{
			ImGearPixel black = Pixel(0, 0, 0);
			ImGearRasterPage page = new ImGearRasterPage(3, 1, new ImGearColorSpace(ImGearColorSpaceIDs.Gy), new int[] { 8 }, true);
			page.DIB.UpdateRowFrom(0, 0, new ImGearPixelArray(3, 1, 8, new byte[] { 7, 7, 7 }));
			ImGearRasterPage mark = Watermark(0, 0, 0, 255, 255, 255, 90, 90, 90, 0, 0, 0, 0, 0, 0, 0, 0, 0);
			RasterOps.CopyRaster(page, mark, black, new ImGearPoint(0, 0));
			Assert.Equal(new[] { 7, 255, 90 }, Row(page, 0));
		}

		// The keys the indexed watermark control holds: transparent blue, bright 254 gray.
		static void IndexedWatermarkKeys(out ImGearPixel key, out ImGearPixel bright)
		{
			key = Pixel(0, 0, 255);
			bright = Pixel(254, 254, 254);
		}
	}
}
