using System;
using System.IO;

namespace ImageGear.Web.DataProviders
{
	/// <summary>
	/// Represents a connection to a data source for specific document in the data source where ImageArtD document data is stored by the <see cref="ImageDataProvider"/>.
	/// </summary>
	public abstract class ArtDocumentDataConnection : IDisposable
	{
		private string m_documentIdentifier;
		private ArtDataConnection m_artDataConnection;

		/// <summary>
		/// Initializes new instance of the <see cref="ArtDocumentDataConnection" /> class with specified artDataConnection and documentIdentifier
		/// </summary>
		/// <param name="artDataConnection">Instance of <see cref="ArtDataConnection" /> class.</param>
		/// <param name="documentIdentifier">Document name (or "id").</param>
		protected ArtDocumentDataConnection(ArtDataConnection artDataConnection, string documentIdentifier)
		{
			// The parent must not be null: registration below dereferences it, and so does
			// ReleaseDocument.
			m_artDataConnection = artDataConnection;
			m_documentIdentifier = documentIdentifier;
			// Registration happens in the base constructor, before the derived constructor body
			// runs. The parent can therefore dispose this instance even if derived setup later
			// fails.
			m_artDataConnection.AddDocument(this);
		}
		/// <summary>
		/// Reads ImageArtD data from the data source until end of the document.
		/// </summary>
		/// <returns>Steram with connected ImageArtD.</returns>
		public abstract Stream Read();
		/// <summary>
		/// Writes ImageArtD data to data source into document.
		/// </summary>
		/// <param name="artDStream">Steram with ImageArtD</param>
		public abstract void Write(Stream artDStream);
		/// <summary>
		/// Closes the connection.
		/// </summary>
		public void Close()
		{
			this.Dispose();
		}
		/// <summary>
		/// Gets the name (or "id") of a document.
		/// </summary>
		/// <returns>Name (or "id") of a document in data store.</returns>
		public string DocumentIdentifier
		{
			get
			{
				return m_documentIdentifier;
			}
		}
		/// <summary>
		/// Gets an instance of <see cref="ArtDataConnection" /> this instance is associated with.
		/// </summary>
		public ArtDataConnection ArtDataConnection
		{
			get
			{
				return m_artDataConnection;
			}
		}
		/// <summary>
		/// Releases resources associated with this instance.
		/// </summary>
		public void Dispose()
		{
			this.ReleaseDocument(true);
			GC.SuppressFinalize(this);
		}
		internal virtual void ReleaseDocument(bool isDisposing)
		{
			// Unregister before Closed runs, so the parent's dispose loop does not reach this
			// instance again.
			this.m_artDataConnection.RemoveDocument(this);
			this.Closed();
		}
		/// <summary>
		/// Derived classes must implement this method to do actions related to stopping transation operation (with commit or rollback).
		/// </summary>
		protected abstract void Closed();
	}
}
