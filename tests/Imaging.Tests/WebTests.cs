using System;
using System.Collections.Specialized;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using System.Transactions;
using App.Layout;
using ComponentFactory;
using ImageGear.Web;
using ImageGear.Web.DataProviders;
using ImageGear.Web.Stubs;
using Xunit;

namespace Imaging.Tests
{
	// W1, W2, W3 (file annotation storage), W6: the web part's handler pieces, the file provider,
	// the stand-in image component and the licence settings.
	public class WebTests : IDisposable
	{
		readonly string root = Path.Combine(Path.GetTempPath(), "webtests-" + Guid.NewGuid().ToString("N"));

		public WebTests()
		{
			Directory.CreateDirectory(root);
		}

		public void Dispose()
		{
			Directory.Delete(root, true);
		}

		// A 40 x 30 page: left half red, right half blue.
		static byte[] PagePng()
		{
			using (Bitmap page = new Bitmap(40, 30, PixelFormat.Format24bppRgb))
			using (MemoryStream png = new MemoryStream())
			{
				for (int y = 0; y < 30; y++)
					for (int x = 0; x < 40; x++)
						page.SetPixel(x, y, x < 20 ? Color.Red : Color.Blue);
				page.Save(png, ImageFormat.Png);
				return png.ToArray();
			}
		}

		FileImageDataProvider Provider()
		{
			FileImageDataProvider provider = new FileImageDataProvider();
			NameValueCollection config = new NameValueCollection();
			config["rootDirectory"] = root;
			provider.Initialize("files", config);
			return provider;
		}

		static Bitmap Render(ImageComponentData data, bool licensed)
		{
			MemoryStream output = new MemoryStream();
			data.ImageSourceStream = new MemoryStream(PagePng());
			data.ImageDestinationStream = output;
			data.IsPngOutput = true;
			StandInImageComponent component = new StandInImageComponent();
			component.ImageDataRequest = data;
			component.IsControlLicensed = licensed;
			Assert.Equal(0, component.PerformTask());
			output.Position = 0;
			return new Bitmap(output);
		}

		[Fact]
		public void IdentifiersTravelEncodedAndComeBack()
		{
			string id = "folder/page one+two?.png";
			string encoded = DocumentIdentifierEncoder.Encode(id);
			Assert.DoesNotContain("/", encoded);
			Assert.DoesNotContain("+", encoded);
			Assert.DoesNotContain("=", encoded);
			Assert.Equal(id, DocumentIdentifierEncoder.Decode(encoded));
			Assert.Null(DocumentIdentifierEncoder.Decode(null));
			Assert.Throws<FormatException>(() => DocumentIdentifierEncoder.Decode("abcde"));
		}

		[Fact]
		public void HandlerTellsPdfFromImages()
		{
			Assert.True(ImageHandler.IsPdf(new MemoryStream(Encoding.ASCII.GetBytes("%PDF-1.4"))));
			MemoryStream png = new MemoryStream(PagePng());
			Assert.False(ImageHandler.IsPdf(png));
			Assert.Equal(0, png.Position);
		}

		[Fact]
		public void FileProviderServesFilesUnderItsRootOnly()
		{
			File.WriteAllBytes(Path.Combine(root, "page.png"), PagePng());
			File.WriteAllText(Path.Combine(Path.GetTempPath(), "outside-" + Path.GetFileName(root) + ".txt"), "x");
			FileImageDataProvider provider = Provider();
			Assert.Equal("FileImageDataProvider", provider.Name);
			using (Stream stream = provider.GetImage("page.png"))
				Assert.Equal(PagePng().Length, stream.Length);
			Assert.Null(provider.GetImage("missing.png"));
			Assert.Null(provider.GetImage("../outside-" + Path.GetFileName(root) + ".txt"));
			Assert.Null(provider.GetImage(""));
			File.Delete(Path.Combine(Path.GetTempPath(), "outside-" + Path.GetFileName(root) + ".txt"));
		}

		[Fact]
		public void LoaderFindsTheImageComponentOfAnAssembly()
		{
			ComponentAssemblyLoader loader = new ComponentAssemblyLoader(typeof(StandInImageComponent).Assembly);
			Assert.True(loader.Load());
			loader.Initialize();
			Assert.IsType<StandInImageComponent>(loader.Instance);
			Assert.False(new ComponentAssemblyLoader(typeof(Uri).Assembly).Load());
		}

		[Fact]
		public void ComponentRendersPageScaleThumbnailAndRegion()
		{
			using (Bitmap full = Render(new ImageComponentData { Action = ImageAction.Full }, true))
			{
				Assert.Equal(new Size(40, 30), full.Size);
				Assert.Equal(Color.Red.ToArgb(), full.GetPixel(5, 15).ToArgb());
				Assert.Equal(Color.Blue.ToArgb(), full.GetPixel(35, 15).ToArgb());
			}
			using (Bitmap scaled = Render(new ImageComponentData { Action = ImageAction.Scale, ImageScale = 0.5 }, true))
				Assert.Equal(new Size(20, 15), scaled.Size);
			using (Bitmap thumb = Render(new ImageComponentData { Action = ImageAction.Thumbnail, ImageThumbnail = new Size(20, 20) }, true))
				Assert.Equal(new Size(20, 15), thumb.Size);
			// The region is given on the page scaled by 2: x 50..70 is the right (blue) half.
			using (Bitmap region = Render(new ImageComponentData { Action = ImageAction.ScaleCrop, ImageScale = 2, ImageCropBox = new RectangleF(50, 10, 20, 10) }, true))
			{
				Assert.Equal(new Size(20, 10), region.Size);
				Assert.Equal(Color.Blue.ToArgb(), region.GetPixel(10, 5).ToArgb());
			}
		}

		[Fact]
		public void ComponentAnswersAttributesAndRefusesBadRequests()
		{
			ImageComponentData data = new ImageComponentData { Action = ImageAction.QueryAttribute };
			MemoryStream output = new MemoryStream();
			data.ImageSourceStream = new MemoryStream(PagePng());
			data.ImageDestinationStream = output;
			StandInImageComponent component = new StandInImageComponent { ImageDataRequest = data, IsControlLicensed = true };
			component.PerformTask();
			Assert.Contains("\"width\":40,\"height\":30,\"pageCount\":1", Encoding.UTF8.GetString(output.ToArray()));
			Assert.Equal(new Size(40, 30), data.ImageDimensions);

			Assert.Throws<ArgumentOutOfRangeException>(() => Render(new ImageComponentData { Action = ImageAction.Full, PageIndex = 1 }, true));
			Assert.Throws<ArgumentOutOfRangeException>(() => Render(new ImageComponentData { Action = ImageAction.Scale, ImageScale = 0 }, true));
			Assert.Throws<ArgumentOutOfRangeException>(() => Render(new ImageComponentData { Action = ImageAction.ScaleCrop, ImageScale = 1, ImageCropBox = new RectangleF(100, 100, 5, 5) }, true));
		}

		[Fact]
		public void UnlicensedComponentMarksThePage()
		{
			using (Bitmap marked = Render(new ImageComponentData { Action = ImageAction.Full }, false))
			{
				// The corner-to-corner band crosses the page centre.
				Color centre = marked.GetPixel(20, 15);
				Assert.True(centre.R > 150 && centre.B < 160, centre.ToString());
				Assert.Equal(Color.Red.ToArgb(), marked.GetPixel(5, 25).ToArgb());
			}
		}

		[Fact]
		public void AnnotationFileIsWrittenOnlyWhenTheTransactionCommits()
		{
			FileImageDataProvider provider = Provider();
			string artFile = Path.Combine(root, "doc.png.art");
			using (ArtDataConnection connection = provider.OpenArtData())
			using (ArtDocumentDataConnection document = connection.OpenDocument("doc.png"))
			{
				using (new TransactionScope())
				{
					document.Write(new MemoryStream(Encoding.UTF8.GetBytes("<rolled back/>")));
					Assert.Equal("<rolled back/>", new StreamReader(document.Read()).ReadToEnd());
				}
				Assert.Equal(string.Empty, new StreamReader(document.Read()).ReadToEnd());

				using (TransactionScope scope = new TransactionScope())
				{
					document.Write(new MemoryStream(Encoding.UTF8.GetBytes("<kept/>")));
					scope.Complete();
				}
				Assert.Equal("<kept/>", File.ReadAllText(artFile));
				Assert.Equal("<kept/>", new StreamReader(document.Read()).ReadToEnd());

				document.Write(new MemoryStream(Encoding.UTF8.GetBytes("<direct/>")));
				Assert.Equal("<direct/>", File.ReadAllText(artFile));
			}
		}

		[Fact]
		public void LicenceSettingsFromAppSettingsLeaveTheCheckRefusing()
		{
			Assert.False(LicenseInitializer.EnsureInitialized());
			Assert.False(LicenseInitializer.VerifyLicense());
		}
	}
}
