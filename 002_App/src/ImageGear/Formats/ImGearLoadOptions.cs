namespace ImageGear.Formats
{
	/// <summary>
	/// Options for loading a page.
	/// </summary>
	public class ImGearLoadOptions
	{
		private ImGearFormats format;
		private bool thumbnailLoading;

		/// <summary>
		/// The format to load the page as.
		/// </summary>
		public ImGearFormats Format
		{
			get { return format; }
			set { format = value; }
		}

		/// <summary>
		/// Whether the page's thumbnail is loaded in place of the page.
		/// </summary>
		public bool ThumbnailLoading
		{
			get { return thumbnailLoading; }
			set { thumbnailLoading = value; }
		}

		/// <summary>
		/// True if the other options hold the same values.
		/// </summary>
		public bool ValueEquals(ImGearLoadOptions other)
		{
			return other != null && format == other.format && thumbnailLoading == other.thumbnailLoading;
		}
	}
}
