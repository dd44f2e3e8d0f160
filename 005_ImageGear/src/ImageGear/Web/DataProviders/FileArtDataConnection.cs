using System.Collections.Generic;
using System.IO;
using System.Transactions;
using App.Layout;
using ComponentFactory;

namespace ImageGear.Web.DataProviders
{
	/// <summary>
	/// Represents a connection to a data source where document ImageArtD data is stored by the <see cref="ImageDataProvider"/>.
	/// </summary>
	/// <remarks>
	/// When your server side code calls <see cref="WebViewer.PrepareRequest(System.Web.HttpRequest, System.Web.HttpResponse, IWebConfigurableObject, Initialize(string, NameValueCollection)"/> method, it passes a request and response objects the WebViewer will use.
	/// In this call you can optionally pass to the WebViewer instance of the <see cref="FileArtDataConnection"/> class, in which you are connected to <see cref="FileImageDataProvider"/>.
	/// <para><code>webViewer1.PrepareRequest(HttpContext.Current.Request, HttpContext.Current.Response, new FileImageDataProvider(), dataConnection);</code></para>
	/// WebViewer will use artDataConnection to resolve all possible calls to the ImageDataProvider methods if artDataConnection is passed, so all operation will be executed based on the common datasource connection.
	/// If you don't pass any artDataConnection or null then WebViewer and Config class will try to get ImageDataProvider and will use it for one operation.
	/// </remarks>
	public class FileArtDataConnection : ArtDataConnection, IEnlistmentNotification
	{
		/// <summary>
		/// Per-transaction buffers keyed by file name. Each file gets one TempFileStream, so
		/// repeated reads and writes in the same transaction share the same content.
		/// </summary>
		private Dictionary<string, TempFileStream> m_documents = new Dictionary<string, TempFileStream>();
		private bool m_enlisted = false;
		private string m_artDRootDirectory;
		private string m_artDAppExtension;

		/// <summary>
		/// The directory and extension are set by FileImageDataProvider.OpenArtData right after
		/// construction, and are passed to every TempFileStream.
		/// </summary>
		internal string GetDirectory()
		{
			return m_artDRootDirectory;
		}
		internal void SetDirectory(string value)
		{
			m_artDRootDirectory = value;
		}
		internal string GetStoragePath()
		{
			return m_artDAppExtension;
		}
		internal void SetStoragePath(string value)
		{
			m_artDAppExtension = value;
		}
		internal FileArtDataConnection() 
		{
		}
		/// <summary>
		/// Opens document for ImageArtD reading and writing and returns an instance of <see cref="ArtDocumentDataConnection"/> that
		/// can either read or write or do both (depending of how <see cref="ImageArtDReadConfiguration"/> or <see cref="ImageArtDWriteConfiguration"/>
		/// class is parametrized).
		/// </summary>
		/// <returns>An instance of <see cref="FileArtDocumentConnection"/> that reads or writes a document provided by this provider in a specific data source.</returns>
		public override ArtDocumentDataConnection OpenDocument(string documentIdentifier)
		{
			// The new document connection registers itself with this connection in the base
			// constructor.
			return new FileArtDocumentConnection(this, documentIdentifier);
		}
		#region IEnlistmentNotification Members

		/// <summary>
		/// Signals the transaction manager that this enlistment should commit
		/// </summary>
		/// <param name="enlistment"><see cref="Enlistment"/> to check.</param>
		public void Commit(Enlistment enlistment)
		{
			foreach (var kv in m_documents)
			{
				kv.Value.FlushToFile();
			}

			// Clearing resets m_enlisted, so the next read or write enlists again in whatever
			// transaction is then current.
			InternalClear();
			enlistment.Done();
		}
		/// <summary>
		/// Signals the transaction manager that this enlistment is in doubt
		/// </summary>
		/// <param name="enlistment"><see cref="Enlistment"/> to check.</param>
		public void InDoubt(Enlistment enlistment)
		{
			foreach (var kv in m_documents)
			{
				// No file is written when the outcome is unknown; the buffers are closed and
				// dropped, just as on rollback.
				kv.Value.CloseContent();
			}

			InternalClear();
			enlistment.Done();
		}
		/// <summary>
		/// Signals the transaction manager to try to prepare
		/// </summary>
		/// <param name="preparingEnlistment"><see cref="PreparingEnlistment" /> contains the <see cref="Enlistment" /> and the <see cref="RecoveryInformation" /> BLOB.</param>
		public void Prepare(PreparingEnlistment preparingEnlistment)
		{
			// Prepare does not vote to abort; all the work is deferred to Commit.
			preparingEnlistment.Prepared();
		}
		/// <summary>
		/// Signals the transaction manager that this enlistment should roll back
		/// </summary>
		/// <param name="enlistment"><see cref="Enlistment"/> to check.</param>
		public void Rollback(Enlistment enlistment)
		{
			foreach (var kv in m_documents)
			{
				kv.Value.CloseContent();
			}

			InternalClear();
			enlistment.Done();
		}
		#endregion

		internal Stream ReadDocument(string fileName)
		{
			// Enlistment must happen before m_enlisted is tested, so the first call inside a
			// transaction already uses the buffered path.
			CheckEnlistment();

			TempFileStream value;
			if (!m_enlisted)
			{
				// Outside a transaction, a fresh TempFileStream is made with its second argument
				// false on each call, and nothing is cached.
				value = new TempFileStream(fileName, false, GetDirectory(), GetStoragePath());
				return value.ReadContent();
			}
			if (!this.m_documents.TryGetValue(fileName, out value))
			{
				// Inside a transaction, the second argument is true and the stream is cached, so a
				// later write in the same transaction sees this entry.
				value = new TempFileStream(fileName, true, GetDirectory(), GetStoragePath());
				this.m_documents.Add(fileName, value);
			}
			return value.ReadContent();
		}
		internal void WriteDocument(string fileName, Stream stream)
		{
			CheckEnlistment();

			TempFileStream value;
			if (!m_enlisted)
			{
				value = new TempFileStream(fileName, false, GetDirectory(), GetStoragePath());
				value.SetContent(stream);
				return;
			}
			if (!this.m_documents.TryGetValue(fileName, out value))
			{
				value = new TempFileStream(fileName, true, GetDirectory(), GetStoragePath());
				this.m_documents.Add(fileName, value);
			}
			value.SetContent(stream);
		}
		/// <summary>
		/// Derived classes must implement this method to do actions related to stopping transation operation (with commit or rollback).
		/// </summary>
		protected override void Closed()
		{ }
		private void InternalClear()
		{
			this.m_documents.Clear();
			m_enlisted = false;
		}
		private void CheckEnlistment()
		{
			// Enlisting is volatile and happens at most once per transaction. Only an Active
			// ambient transaction is joined.
			if (!m_enlisted)
			{
				if (Transaction.Current != null && Transaction.Current.TransactionInformation.Status == TransactionStatus.Active)
				{
					Transaction.Current.EnlistVolatile(this, EnlistmentOptions.None);
					m_enlisted = true;
				}
			}
		}
	}
}
