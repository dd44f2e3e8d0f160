using System.IO;

namespace ImageGear.Web.DataProviders
{
	/// <summary>
	/// Binds one annotation document, named by its identifier, to a file art data connection;
	/// reads and writes go through that connection, inside its transaction when there is one.
	/// </summary>
	internal sealed class FileArtDocumentConnection : ArtDocumentDataConnection
	{
		internal FileArtDocumentConnection(FileArtDataConnection artDataConnection, string documentIdentifier)
			: base(artDataConnection, documentIdentifier)
		{
		}

		/// <summary>
		/// Reads the document; a document with no file yet reads as an empty stream.
		/// </summary>
		public override Stream Read()
		{
			return ((FileArtDataConnection)ArtDataConnection).ReadDocument(DocumentIdentifier);
		}

		/// <summary>
		/// Saves the stream as the document's content.
		/// </summary>
		public override void Write(Stream artDStream)
		{
			((FileArtDataConnection)ArtDataConnection).WriteDocument(DocumentIdentifier, artDStream);
		}

		/// <summary>
		/// Nothing to release: the files belong to the connection.
		/// </summary>
		protected override void Closed()
		{
		}
	}
}
