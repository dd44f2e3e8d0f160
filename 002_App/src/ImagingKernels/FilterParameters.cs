namespace ImagingKernels
{
    /// <summary>
    /// The size of a filter window and where it lies around the pixel it computes: rows from
    /// y + TopOffset to y + BottomOffset and columns from x + LeftOffset to x + RightOffset. The
    /// pixel is the window's middle cell; an even side puts the extra cell before it.
    /// </summary>
    internal sealed class FilterParameters
    {
        private readonly int width;
        private readonly int height;

        public FilterParameters(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public int Width
        {
            get { return width; }
        }

        public int Height
        {
            get { return height; }
        }

        public int LeftOffset
        {
            get { return -(width / 2); }
        }

        public int RightOffset
        {
            get { return width - 1 - width / 2; }
        }

        public int TopOffset
        {
            get { return -(height / 2); }
        }

        public int BottomOffset
        {
            get { return height - 1 - height / 2; }
        }
    }
}
