/*
 * Carries the inputs and outputs of one imaging request: the request and processed URLs, the
 * source and destination streams, the HTTP context, two thread numbers and two working directory
 * paths. Each is exposed as a plain get/set property with no validation.
 */
using System;
using System.IO;
using System.Web;


namespace ImageGear.Web
{
    /// <summary>
    /// Summary description for PegasusComponentData.
    /// </summary>
    public class PegasusComponentData
    {
        private Uri _imageRequestUrl;
        private Uri _imageProcessedUrl;
        private Stream _imageSourceStream;
        private Stream _imageDestinationStream;
        private HttpContext _context;
        private int _threadRef;
        private int _threadIdentity;
        /// <summary>
        /// The directory defaults are relative paths ending in a backslash, so a file name can be
        /// appended directly. The setters accept any value, including null.
        /// </summary>
        private string _directoryTemp = "TempFiles\\";
        private string _directoryImage = "Images\\";

        /// <summary>
        /// Every field keeps its default of null or 0, apart from the two directory paths
        /// initialised above.
        /// </summary>
        public PegasusComponentData()
        {
        }

        public string DirectoryImage
        {
            get { return _directoryImage; }
            set { _directoryImage = value; }
        }

        public string DirectoryTemp
        {
            get { return _directoryTemp; }
            set { _directoryTemp = value; }
        }

        public int ThreadRef
        {
            get { return _threadRef; }
            set { _threadRef = value; }
        }

        public int ThreadIdentity
        {
            get { return _threadIdentity; }
            set { _threadIdentity = value; }
        }

        public HttpContext Context
        {
            get { return _context; }
            set { _context = value; }
        }

        public Stream ImageDestinationStream
        {
            get { return _imageDestinationStream; }
            set { _imageDestinationStream = value; }
        }

        public Stream ImageSourceStream
        {
            get { return _imageSourceStream; }
            set { _imageSourceStream = value; }
        }

        public Uri ImageRequestUrl
        {
            get { return _imageRequestUrl; }
            set { _imageRequestUrl = value; }
        }

        public Uri ImageProcessedUrl
        {
            get { return _imageProcessedUrl; }
            set { _imageProcessedUrl = value; }
        }
    }
}
