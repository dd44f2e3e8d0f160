namespace ImageGear.Formats
{
	/// <summary>
	/// Whether a thumbnail is saved with a page, and the box it is fitted in.
	/// </summary>
	public class ImGearSaveThumbnailOptions
	{
		private bool enabled;
		private int width = 128;
		private int height = 128;

		public bool Enabled
		{
			get { return enabled; }
			set { enabled = value; }
		}

		public int Width
		{
			get { return width; }
			set { width = value; }
		}

		public int Height
		{
			get { return height; }
			set { height = value; }
		}
	}
}
