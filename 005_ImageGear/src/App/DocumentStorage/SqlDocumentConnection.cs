using System.Data.SqlClient;
using System.Web;
using System.IO;
using ImageGear.Core;
using ImageGear.Web;
using ImageGear.Web.DataProviders;

namespace App.DocumentStorage
{
        /// <summary>
        /// Binds one annotation document, named by its identifier, to a SQL-backed art data
        /// connection; every read and write goes through that shared connection rather than a
        /// connection of its own.
        /// </summary>
        internal sealed class SqlDocumentConnection : ArtDocumentDataConnection
        {
                /// <summary>	
                /// Creates a new instance of the <see cref="SqlDocumentConnection"/> class
                /// </summary>
                /// <param name="artDataConnection">An <see cref="T:ImageGear.Web.DataProviders.SqlArtDataConnection"/> instance</param>
                /// <param name="documentIdentifier">A string representing the document identifier</param>
                public SqlDocumentConnection(SqlArtDataConnection artDataConnection, string documentIdentifier) : base(artDataConnection, documentIdentifier) { }
                /// <summary>
                /// Reads the document
                /// </summary>
                public override Stream Read()
                {
                        // The cast holds because the constructor only accepts a
                        // SqlArtDataConnection and passes it to the base class.
                        return ((SqlArtDataConnection)ArtDataConnection).ReadDocument(DocumentIdentifier);
                }

                /// <summary>
                /// Saves the stream as this document's content under the same identifier that Read
                /// uses.
                /// </summary>
                public override void Write(Stream stream)
                {
                        ((SqlArtDataConnection)ArtDataConnection).WriteDocument(DocumentIdentifier, stream);
                }
                /// <summary>
                /// Left empty because closing needs no cleanup here; the shared connection outlives
                /// this document.
                /// </summary>
                protected override void Closed() { }
        }
}
