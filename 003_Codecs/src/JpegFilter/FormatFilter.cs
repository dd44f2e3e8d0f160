namespace JpegFilter
{
	/// <summary>
	/// The JPEG format filter (format 46) as the codecs that embed JPEG data see it: a filter with
	/// the settings JPEG data is written with. No JPEG codec is in this tree, so ImGearFileFormats
	/// holds a format-46 filter only when one derived from this class is registered.
	/// </summary>
	internal abstract class FormatFilter : FormatPlugins.FormatFilter, CodecModel.ISettingsSource
	{
		private readonly FilterSettings settings = new FilterSettings();

		/// <summary>
		/// The JPEG save settings.
		/// </summary>
		internal sealed class FilterSettings
		{
			/// <summary>Quality, 1 (smallest) to 100 (best).</summary>
			public int Quality;
			/// <summary>The chroma subsampling.</summary>
			public int DecimationType;
			/// <summary>The predictor of lossless JPEG.</summary>
			public int Predictor;
		}

		/// <summary>
		/// The settings of the filter (a FilterSettings), which the derived filter fills.
		/// </summary>
		object CodecModel.ISettingsSource.GetSettings()
		{
			return settings;
		}
	}
}
