namespace CodecModel
{
	/// <summary>
	/// A format filter that keeps settings for the codecs that embed its data.
	/// </summary>
	internal interface ISettingsSource
	{
		/// <summary>
		/// The filter's current settings.
		/// </summary>
		object GetSettings();
	}
}
