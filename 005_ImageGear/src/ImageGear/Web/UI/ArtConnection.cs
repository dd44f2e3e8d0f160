using System;
using System.Collections.ObjectModel;
using ImageGear.Web.DataProviders;
using System.IO;
using System.Collections.Generic;
using System.Transactions;
using App.DocumentStorage;
using App.Layout;

namespace ImageGear.Web.UI
{
    /// <summary>
    /// An instance of a connection to read and save ART information. This connection revolves around the identifier of the image.
    /// </summary>
    public class ArtConnection : IDisposable
    {

        ArtDataConnection _connection;

        /// <summary>
        /// Construct an Art Connection. 
        /// </summary>
        public ArtConnection()
        {
            // The connection is opened at construction time, so a provider failure surfaces from
            // the constructor.
            _connection = ImageDataProviderManager.Provider.OpenArtData();
        }

        /// <summary>
        /// Reads a single page of art data from associate data store and returns the art data in XML format.
        /// </summary>
        /// <param name="documentIdentifier">The documentIdentifier of the page to read from the datastore</param>
        /// <param name="pageNumber">The page number of the page to read from the datastore.</param>
        /// <returns>A string containing the art data in XML format.</returns>
        public string Read(string documentIdentifier, int pageNumber)
        {
            string retval=string.Empty;
            using (ArtDocumentDataConnection documentConnection=_connection.OpenDocument(documentIdentifier))
            {
               Stream imageData=documentConnection.Read();
               retval= ArtDocumentCodec.ReadDocumentText(imageData,pageNumber);          
            }
            return retval;

        }

        /// <summary>
        /// Reads ART information for specified collection pages.
        /// </summary>
        /// <param name="documentIdentifier">The documentIdentifier of the page to read from the datastore.</param>
        /// <param name="firstPageNumber">page number to start reading at</param>
        /// <param name="countOfPages">The number of pages to read from the dataStore. This number must be greater than zero</param>
        /// <returns>A readonly collection of pairs where pair object has page number and art data read.</returns>
        public ReadOnlyCollection<ArtPageJsonPair> Read(string documentIdentifier, int firstPageNumber, int countOfPages)
        {
            ReadOnlyCollection<ArtPageJsonPair> retval = null;
            List<ArtPageJsonPair> pages = new List<ArtPageJsonPair>();
            using (ArtDocumentDataConnection documentConnection = _connection.OpenDocument(documentIdentifier))
            {
                Stream stream = documentConnection.Read();
                object pageStuffObject = ArtDocumentCodec.ReadDocument(stream);
                // The store stream is closed as soon as parsing ends. Exports below work only on
                // the parsed object.
                if (stream != null)
                    stream.Close();

                // A count of zero or less returns an empty collection. Pages run from
                // firstPageNumber to firstPageNumber + countOfPages - 1.
                for (int i = 0; i < countOfPages; i++)
                {
                    int curPageNumber = i + firstPageNumber;
                    string artMarks = ArtDocumentCodec.ExportPagesText(pageStuffObject, curPageNumber);
                    pages.Add(new ArtPageJsonPair(curPageNumber, artMarks));
                }

                
            }
            
            retval = new ReadOnlyCollection<ArtPageJsonPair>(pages);

            // we're done
            return retval;
        }

        /// <summary>
        /// Writes the specified art data to the specified document.
        /// </summary>
        /// <param name="documentIdentifier">The documentIdentifier of the art data</param>
        /// <param name="pageNumber">The page number of the art data</param>
        /// <param name="artPageJson">The json page to save.</param>
        public void Write(string documentIdentifier, int pageNumber, string artPageJson)
        {
            using (ArtDocumentDataConnection documentConnection = _connection.OpenDocument(documentIdentifier))
            {
                // Required joins an ambient transaction when one exists. Without Complete the
                // scope does not commit the change.
                using (TransactionScope transaction = new TransactionScope(TransactionScopeOption.Required))
                {
                    Stream artStream = documentConnection.Read();
                    // The document must be parsed before the stream is rewound and overwritten
                    // below.
                    object pageStuffObject = ArtDocumentCodec.ReadDocument(artStream);

                    // Reset the stream position for overwrite
                    artStream.Seek(0, SeekOrigin.Begin);
                    List<ShapeElement> marks = ShapeElement.ParseElements(artPageJson);

                    ArtDocumentCodec.SavePage(marks, artStream, pageNumber,pageStuffObject);
                    documentConnection.Write(artStream);

                    // complete the change-set transaction
                    transaction.Complete();
                }    
            }
        }


        /// <summary>
        /// Writes multiple pages of art data to a document.
        /// </summary>
        /// <param name="documentIdentifier">The documentIdentifier of the document.</param>
        /// <param name="pagesToWrite">The pages to write, you must specify the page number and the art information.</param>
        public void Write(string documentIdentifier, IEnumerable<ArtPageJsonPair> pagesToWrite)
        {
            // pageCount ends up as the highest page number given. It is 0 when the input is empty
            // or every page number is 0 or less.
            int pageCount = 0;
            foreach (ArtPageJsonPair pair in pagesToWrite)
            {
                if (pair.PageNumber > pageCount)
                {
                    pageCount = pair.PageNumber;
                }
            }

            using (ArtDocumentDataConnection documentConnection = _connection.OpenDocument(documentIdentifier))
            {
                using (TransactionScope transaction = new TransactionScope(TransactionScopeOption.Required))
                {
                    // read the stream
                    Stream artStream = documentConnection.Read();
                    object pageStuffObject = ArtDocumentCodec.ReadDocument(artStream);

                    // now write the pages to the document
                    foreach (ArtPageJsonPair pair in pagesToWrite)
                    {
                        int pageNumber = pair.PageNumber;
                        string jsonArtData = pair.ArtMarks;

                        // Each page is saved from the start of the same stream, so later pages are
                        // written over the result of earlier ones.
                        artStream.Seek(0, SeekOrigin.Begin);
                        List<ShapeElement> marks = ShapeElement.ParseElements(jsonArtData);
                        ArtDocumentCodec.SavePageAt(marks, artStream, pageNumber, pageCount,pageStuffObject);
                    }

                    // write the data back out to the datastore
                    documentConnection.Write(artStream);

                    // complete the change-set transaction
                    transaction.Complete();
                }
            }
        }

        /// <summary>
        /// Closes the current connection to the art data provider.
        /// </summary>
        public void Close()
        {
            // Same as Dispose.
            Dispose();
        }

        #region IDisposable

        public void Dispose()
        {
            ReleaseResources(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Called when the instance is being releases
        /// </summary>
        /// <param name="disposing">True when called from Dispose.</param>
        internal virtual void ReleaseResources(bool disposing)
        {
            // Clearing the field makes a second call a no-op. After this, Read and Write have no
            // connection to use.
            if (_connection != null)
            {
                _connection.Close();
                _connection = null;
            }
        }
        #endregion

    }
}
