namespace ImageGear.Formats
{
	/// <summary>
	/// Options for saving a page.
	/// </summary>
	public class ImGearSaveOptions
	{
		private static readonly ImGearSaveOptions defaultOptions = new ImGearSaveOptions();

		private ImGearSaveThumbnailOptions thumbnail = new ImGearSaveThumbnailOptions();
		private bool validateLicense = true;
		private bool applyRestrictions = true;
		private ImGearRasterConversionModes conversionMode = ImGearRasterConversionModes.RCM_OPTIMAL;
		private bool embedColorProfile;

		/// <summary>
		/// The options used when a caller gives none.
		/// </summary>
		public static ImGearSaveOptions Default
		{
			get { return defaultOptions; }
		}

		/// <summary>
		/// Whether, and at what size, a thumbnail is saved with the page.
		/// </summary>
		public ImGearSaveThumbnailOptions Thumbnail
		{
			get { return thumbnail; }
		}

		/// <summary>
		/// How a page whose format the codec does not take is converted to one it does.
		/// </summary>
		public ImGearRasterConversionModes ConversionMode
		{
			get { return conversionMode; }
			set { conversionMode = value; }
		}

		/// <summary>
		/// Whether the page's colour profile is saved with it; when false the colours are written
		/// in the standard space of their model.
		/// </summary>
		public bool EmbedColorProfile
		{
			get { return embedColorProfile; }
			set { embedColorProfile = value; }
		}

		/// <summary>
		/// Whether the save checks the licence; only the library itself turns it off, for a page
		/// it encodes inside another format's save that was already checked.
		/// </summary>
		internal bool ValidateLicense
		{
			get { return validateLicense; }
			set { validateLicense = value; }
		}

		/// <summary>
		/// Whether the licence's restrictions on saved pages are applied.
		/// </summary>
		internal bool ApplyRestrictions
		{
			get { return applyRestrictions; }
			set { applyRestrictions = value; }
		}
	}
}
