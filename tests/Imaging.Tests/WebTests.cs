using System;
using System.Collections.Specialized;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Text;
using App.Layout;
using ComponentFactory;
using ImageGear.Core;
using ImageGear.Web;
using ImageGear.Web.DataProviders;
using Xunit;

namespace Imaging.Tests
{
	// The web part's handler pieces, the file provider and the licence settings (the
	// handler serving pages runs in WebUiTests, inside the site).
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
		internal static byte[] PagePng()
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

		// The file provider over the folder given.
		internal static FileImageDataProvider Provider(string root)
		{
			FileImageDataProvider provider = new FileImageDataProvider();
			NameValueCollection config = new NameValueCollection();
			config["rootDirectory"] = root;
			provider.Initialize("files", config);
			return provider;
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
			FileImageDataProvider provider = Provider(root);
			Assert.Equal("files", provider.Name);
			using (Stream stream = provider.GetImage("page.png"))
				Assert.Equal(PagePng().Length, stream.Length);
			Assert.Null(provider.GetImage("missing.png"));
			Assert.Null(provider.GetImage("../outside-" + Path.GetFileName(root) + ".txt"));
			Assert.Null(provider.GetImage(""));
			File.Delete(Path.Combine(Path.GetTempPath(), "outside-" + Path.GetFileName(root) + ".txt"));
		}

		// Asks in a domain of its own, so what the web part's statics hold comes from the question
		// alone; the domain reads the configuration file given.
		public sealed class OwnDomain : MarshalByRefObject
		{
			public string DefaultProvider()
			{
				ImageDataProvider provider = (ImageDataProvider)ImageDataProviderManager.Provider;
				return provider.Name + " " + provider.GetType().Name;
			}

			// The converter that pages saved without a licence are handed to.
			public string SaveRestriction()
			{
				LicenseInitializer.EnsureInitialized();
				object converter = typeof(ImGearLicense).GetField("licenseCheck", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
				return converter == null ? null : converter.GetType().Name;
			}

			// Whether the worker pool hands out a worker for an image request.
			public string AcquiresAWorker()
			{
				App.DocumentStorage.WorkerPool.GetInstance();
				bool acquired = App.DocumentStorage.WorkerPool.AcquireWorker(ComponentControl.DrarivanImage, 0) != null;
				App.DocumentStorage.WorkerPool.ShutdownWorkers();
				return acquired.ToString();
			}

			internal static string Ask(string config, Func<OwnDomain, string> question)
			{
				AppDomainSetup setup = new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config };
				AppDomain domain = AppDomain.CreateDomain("own", null, setup);
				try
				{
					return question((OwnDomain)domain.CreateInstanceAndUnwrap(typeof(OwnDomain).Assembly.FullName, typeof(OwnDomain).FullName));
				}
				finally
				{
					AppDomain.Unload(domain);
				}
			}
		}

		[Fact]
		public void DefaultSqlProviderIsFoundByItsConfiguredName()
		{
			// The section leaves out its default, so the default name SqlImageProvider is looked up.
			string config = Path.Combine(root, "site.config");
			File.WriteAllText(config, "<configuration><configSections><sectionGroup name=\"imageGear\"><section name=\"dataConfig\" type=\""
				+ typeof(ImageDataProviderConfiguration).AssemblyQualifiedName + "\" /></sectionGroup></configSections><imageGear><dataConfig><providers>"
				+ "<add name=\"SqlImageProvider\" type=\"" + typeof(SqlImageDataProvider).AssemblyQualifiedName + "\" connectionStringName=\"images\""
				+ " commandText=\"SELECT image FROM images WHERE id = @id\" parameterName=\"@id\" outputColumnName=\"image\""
				+ " pathColumn=\"path\" valueColumn=\"art\" tableName=\"art\" labelColumn=\"label\" /></providers></dataConfig></imageGear></configuration>");
			Assert.Equal("SqlImageProvider SqlImageDataProvider", OwnDomain.Ask(config, domain => domain.DefaultProvider()));
		}

		[Fact]
		public void WorkerPoolWithoutProductSettingsStillHandsOutAWorker()
		{
			// Neither product setting is given, so the pool counts no room for its workers.
			string config = Path.Combine(root, "pool.config");
			File.WriteAllText(config, "<configuration><appSettings><add key=\"DrarivanImagePathReference\" value=\""
				+ new Uri(typeof(WebTests).Assembly.CodeBase).LocalPath + "\" /></appSettings></configuration>");
			Assert.Equal("True", OwnDomain.Ask(config, domain => domain.AcquiresAWorker()));
		}

		[Fact]
		public void LoaderRefusesAnAssemblyWithoutAnImageComponent()
		{
			Assert.False(new ComponentAssemblyLoader(typeof(Uri).Assembly).Load());
		}

		[Fact]
		public void LicenceSettingsFromAppSettingsLeaveTheCheckRefusing()
		{
			Assert.False(LicenseInitializer.EnsureInitialized());
			Assert.False(LicenseInitializer.VerifyLicense());
		}

		[Fact]
		public void LicenceStartRegistersTheWatermarkForSavedPages()
		{
			Assert.Equal("WebWatermarkProvider", OwnDomain.Ask(null, domain => domain.SaveRestriction()));
		}
	}
}
