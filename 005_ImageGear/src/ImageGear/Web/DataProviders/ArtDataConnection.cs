using System;
using System.Collections.Generic;
using System.Linq;

namespace ImageGear.Web.DataProviders
{
	/// <summary>
	/// Represents a connection to a data source where document ImageArtD data is stored by the <see cref="ImageDataProvider"/>.
	/// </summary>
	/// <remarks>
	/// When your server side code calls <see cref="WebViewer.PrepareRequest(System.Web.HttpRequest, System.Web.HttpResponse, IWebConfigurableObject, Initialize(string, NameValueCollection)"/> method, it passes a request and response objects the WebViewer will use.
	/// In this call you can optionally pass to the WebViewer instance of the <see cref="ArtDataConnection"/> class, in which you are connected to <see cref="ImageDataProvider"/>.
	/// <para><code>webViewer1.PrepareRequest(HttpContext.Current.Request, HttpContext.Current.Response, new FileImageDataProvider(), dataConnection);</code></para>
	/// WebViewer will use artDataConnection to resolve all possible calls to the ImageDataProvider methods if artDataConnection is passed, so all operation will be executed based on the common datasource connection.
	/// If you don't pass any artDataConnection or null then WebViewer and Config class will try to get ImageDataProvider and will use it for one operation.
	/// </remarks>
	public abstract class ArtDataConnection : IDisposable
	{
		/// <summary>
		/// Holds every document connection opened on this connection, so that disposing this
		/// connection also disposes each of them. Documents add themselves on construction and
		/// remove themselves on dispose.
		/// </summary>
		private readonly HashSet<ArtDocumentDataConnection> m_documentConnections = new HashSet<ArtDocumentDataConnection>();

		/// <summary>
		/// Opens document named <paramref name="documentIdentifier" /> for ImageArtD reading and writing.
		/// </summary>
		/// <param name="documentIdentifier">Document name (or "id").</param>
		/// <returns>An instance of <see cref="ArtDocumentDataConnection"/> that reads or writes a document identified by <paramref name="documentIdentifier"/>.</returns>
		public abstract ArtDocumentDataConnection OpenDocument(string documentIdentifier);
		/// <summary>
		/// Closes the connection.
		/// </summary>
		public void Close()
		{
			for (int i = 0; i < m_documentConnections.Count; i++)
			{
				// HashSet has no indexer, so ElementAt walks the set from the start on each pass.
				var documentConnection = m_documentConnections.ElementAt(i);
				if (documentConnection != null)
					documentConnection.Dispose();
			}
			this.Dispose();
		}
		/// <summary>
		/// Releases resources associated with this instance.
		/// </summary>
		public void Dispose()
		{
			// Document connections are disposed first and Closed runs last, so a derived class
			// ends its own session only after every document is released.
			this.DisposeDocuments(true);
			GC.SuppressFinalize(this);
		}
		internal virtual void DisposeDocuments(bool isDisposing)
		{
			// The set is copied with ToList because each Dispose calls RemoveDocument, and
			// changing the set during a foreach over it would throw.
			foreach (var documentConnection in this.m_documentConnections.ToList())
			{
				documentConnection.Dispose();
			}
			// This runs on every call to Dispose, so derived Closed implementations must tolerate
			// being called more than once.
			this.Closed();
		}
		internal void RemoveDocument(ArtDocumentDataConnection documentConnection)
		{
			if (documentConnection != null)
			{
				// Removing a connection that is not in the set does nothing, so disposing a
				// document twice does not fail here.
				this.m_documentConnections.Remove(documentConnection);
			}
		}
		internal void AddDocument(ArtDocumentDataConnection documentConnection)
		{
			// Adding the same instance twice keeps a single entry, because this is a HashSet.
			this.m_documentConnections.Add(documentConnection);
		}
		/// <summary>
		/// Derived classes must implement this method to do actions related to stopping transation operation (with commit or rollback).
		/// </summary>
		protected abstract void Closed();
	}
}
