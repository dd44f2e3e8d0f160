namespace ImageGear.Formats
{
	/// <summary>
	/// The messages of the errors a codec raises while it reads or writes pixels; the format id
	/// and the offending value follow them in the error text.
	/// </summary>
	internal static class ImGearImagingMessages
	{
		/// <summary>
		/// A header names a bit depth that the format's reader does not take.
		/// </summary>
		public const string ImGear_Decoding_Message_3 = "Bit depth not supported for reading in this format";

		/// <summary>
		/// A page has a bit depth that the format's writer does not take.
		/// </summary>
		public const string ImGear_Encoding_Message_9 = "Bit depth not supported for writing in this format";

		/// <summary>
		/// The format can't write the page with the compression asked for.
		/// </summary>
		public const string ImGear_Encoding_Message_10 = "The page can't be saved in this format with this compression";
	}
}
