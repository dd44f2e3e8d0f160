using System;
using System.Collections.Generic;
using System.Configuration;
using System.Configuration.Provider;
using System.Data.SqlClient;
using System.IO;
using System.Transactions;
using System.Web.Configuration;
using App.DocumentStorage;
using App.Layout;
using ImageGear.ART.XML;
using ImageGear.Web.DataProviders;
using Xunit;

namespace Imaging.Tests
{
	// Page images and annotations on SQL: the site's SQL provider and SQL annotation connection, as web/web.config
	// sets them, against the SQL Server stand-in serving a SQLite file that the test seeds.
	public class SqlTests : IDisposable
	{
		readonly string root = Path.Combine(Path.GetTempPath(), "sqltests-" + Guid.NewGuid().ToString("N"));
		readonly SqlServerStandIn server;

		public SqlTests()
		{
			Directory.CreateDirectory(root);
			server = new SqlServerStandIn(0, Path.Combine(root, "imaging.db"));
		}

		public void Dispose()
		{
			server.Dispose();
			Directory.Delete(root, true);
		}

		// Runs in an application domain whose configuration file is the site's web.config, where the
		// provider is built from its entry as ImageDataProviderManager builds it.
		public sealed class InSite : MarshalByRefObject
		{
			readonly ImageDataProvider provider = Provider();

			static ImageDataProvider Provider()
			{
				ProviderSettings settings = ((ImageDataProviderConfiguration)ConfigurationManager.GetSection("imageGear/dataConfig")).Providers["SqlImageDataProvider"];
				return (ImageDataProvider)ProvidersHelper.InstantiateProvider(settings, typeof(ImageDataProvider));
			}

			public byte[] Image(string id)
			{
				using (Stream image = provider.GetImage(id))
				{
					if (image == null)
						return null;
					MemoryStream copy = new MemoryStream();
					image.CopyTo(copy);
					return copy.ToArray();
				}
			}

			// Marks on pages 0 and 1 written in a completed transaction, page 1 emptied in one that
			// is not completed; then page 0 as written and as read back, the number of marks read
			// back on page 1, and what an unknown document reads as.
			public string[] Annotations()
			{
				ImGearARTDocumentXML document = null;
				ArtDocumentCodec.EnsurePageSlots(ref document, 1);
				List<ShapeElement> shapes = WebUiTests.Shapes(WebUiTests.StoredMarks());
				document.ARTPage[0] = ArtDocumentCodec.CreatePage(shapes.GetRange(0, 2));
				document.ARTPage[1] = ArtDocumentCodec.CreatePage(shapes.GetRange(2, 4));
				using (ArtDataConnection connection = provider.OpenArtData())
				using (ArtDocumentDataConnection art = connection.OpenDocument("doc.png"))
				{
					using (TransactionScope scope = new TransactionScope())
					{
						art.Write(WebUiTests.Serialized(document));
						scope.Complete();
					}
					using (new TransactionScope())
					{
						ImGearARTDocumentXML current = (ImGearARTDocumentXML)ArtDocumentCodec.ReadDocument(art.Read());
						current.ARTPage[1] = ArtDocumentCodec.CreatePage(null);
						art.Write(WebUiTests.Serialized(current));
					}
				}
				using (ArtDataConnection connection = provider.OpenArtData())
				{
					ImGearARTDocumentXML read = (ImGearARTDocumentXML)ArtDocumentCodec.ReadDocument(connection.OpenDocument("doc.png").Read());
					Stream unknown = connection.OpenDocument("none.png").Read();
					// The connection still takes commands after reading a document it has no row for.
					connection.OpenDocument("new.png").Write(WebUiTests.Serialized(document));
					return new[] { WebUiTests.Xml(document.ARTPage[0]), WebUiTests.Xml(read.ARTPage[0]), read.ARTPage[1].ARTGroup[0].Objects.Length.ToString(),
						unknown.Length + " " + (ArtDocumentCodec.ReadDocument(unknown) == null) };
				}
			}
		}

		[Fact]
		public void SqlProviderServesImagesAndKeepsPageMarks()
		{
			using (SqlConnection connection = new SqlConnection("Data Source=127.0.0.1," + server.Port + ";User ID=test;Password=test"))
			{
				connection.Open();
				SqlCommand command = connection.CreateCommand();
				command.CommandText = "CREATE TABLE pages (name nvarchar(256) PRIMARY KEY, data varbinary(max)); CREATE TABLE annotations (name nvarchar(256) PRIMARY KEY, data nvarchar(max))";
				command.ExecuteNonQuery();
				command.CommandText = "INSERT INTO pages (name, data) VALUES (@name, @data)";
				command.Parameters.AddWithValue("@name", "page.png");
				command.Parameters.AddWithValue("@data", WebTests.PagePng());
				Assert.Equal(1, command.ExecuteNonQuery());
			}
			string config = Path.Combine(root, "web.config");
			File.WriteAllText(config, File.ReadAllText(WebUiTests.RepositoryPath("web", "web.config")).Replace("127.0.0.1,14330", "127.0.0.1," + server.Port));
			AppDomainSetup setup = new AppDomainSetup { ApplicationBase = Path.GetDirectoryName(new Uri(typeof(SqlTests).Assembly.CodeBase).LocalPath), ConfigurationFile = config };
			AppDomain domain = AppDomain.CreateDomain("site", null, setup);
			InSite inSite = (InSite)domain.CreateInstanceAndUnwrap(typeof(InSite).Assembly.FullName, typeof(InSite).FullName);

			Assert.Equal(WebTests.PagePng(), inSite.Image("page.png"));
			Assert.Null(inSite.Image("none.png"));

			// The write in the transaction that was not completed stays: each write runs at once on
			// the connection's own session, and rollback only clears the entries. An unknown document
			// reads as an empty stream, which holds no document.
			string[] annotations = inSite.Annotations();
			Assert.Equal(annotations[0], annotations[1]);
			Assert.Equal("1", annotations[2]);
			Assert.Equal("0 True", annotations[3]);
			AppDomain.Unload(domain);

			// Without a parameter size the identifier goes in as an untyped parameter.
			File.WriteAllText(config, File.ReadAllText(config).Replace(" parameterSize=\"256\"", ""));
			Assert.Equal(WebTests.PagePng(), ImageInNewSite(setup, "page.png"));

			// With the images in files, the query gives the file name in its output column, which
			// here is not the first.
			File.WriteAllBytes(Path.Combine(root, "page.png"), WebTests.PagePng());
			File.WriteAllText(config, File.ReadAllText(config).Replace("outputColumnName=\"data\"", "outputColumnName=\"file\" storeImagesInDatabase=\"false\" pageServerPath=\"" + root + "\"")
				.Replace("SELECT data FROM pages", "SELECT data, name AS file FROM pages"));
			Assert.Equal(WebTests.PagePng(), ImageInNewSite(setup, "page.png"));
		}

		// The image that the provider serves in a new application domain of the site.
		static byte[] ImageInNewSite(AppDomainSetup setup, string id)
		{
			AppDomain domain = AppDomain.CreateDomain("site", null, setup);
			byte[] image = ((InSite)domain.CreateInstanceAndUnwrap(typeof(InSite).Assembly.FullName, typeof(InSite).FullName)).Image(id);
			AppDomain.Unload(domain);
			return image;
		}
	}
}
