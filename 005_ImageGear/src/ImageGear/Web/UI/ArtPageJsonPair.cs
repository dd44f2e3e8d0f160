namespace ImageGear.Web.UI
{
    /// <summary>
    /// Used to correlate a page number to a block of ART data.
    /// </summary>
    public class ArtPageJsonPair
    {
        int _pageNumber;
        string _artMark;

        /// <summary>
        /// Initializes a new instance of the ArtPageJsonPair class
        /// </summary>
        /// <param name="pageNumber">The page number of these marks</param>
        /// <param name="artMark">The marks associated with this page.</param>
        public ArtPageJsonPair(int pageNumber, string artMark)
        {
            this._pageNumber = pageNumber;
            this._artMark = artMark;
        }

        /// <summary>
        /// The page number associated with these marks
        /// </summary>
        public int PageNumber
        {
            get { return _pageNumber; }
            set { _pageNumber = value; }
        }

        /// <summary>
        /// The art data
        /// </summary>
        public string ArtMarks
        {
            get { return _artMark; }
            set { _artMark = value; }
        }
    }
}
