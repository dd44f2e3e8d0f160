using Conversion;

namespace PageCoordinates
{
    // Class to hold start and end lines and locations for marker info for pages
    internal class PageBounds
    {
        public TextSpan pageStart;
        public TextSpan pageEnd;
        /// <summary>
        /// Null when the document has no page at the requested index.
        /// </summary>
        public TextSpan pageNum;
        public TextSpan docEnd;

        public PageBounds()
        {
            pageStart = null;
            pageEnd = null;
            pageNum = null;
            docEnd = null;
        }
    }
}
