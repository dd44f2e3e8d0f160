namespace App.DocumentStorage
{
	/// <summary>
	/// What the web watermark provider does with the pages and images handed to it.
	/// </summary>
	internal enum WatermarkMode
	{
		/// <summary>
		/// The evaluation watermark is drawn on them.
		/// </summary>
		Watermark
	}
}
