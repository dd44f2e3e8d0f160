namespace ImageGear.Formats {
	/// <summary>
	/// Additional file formats for ImageGear for .NET
	/// </summary>
	public sealed class ImGearAdvancedFormats {
		/// <summary>
		/// Private constructor: the class is used only through its static members.
		/// </summary>
		private ImGearAdvancedFormats ( ) {
		}

		/// <summary>
		/// Initialize the ImGearAdvancedFormats module.
		/// </summary>
		/// <remarks>
		/// Adds the file formats available in the ImGearAdvancedFormats namespace to ImGearFileFormats.Filters and to the full list of file formats.
		/// </remarks>
		public static void Initialize ( ) {
			// The product license is checked before any filter is touched, so a failed check
			// leaves both filter lists unchanged; the encoded argument is passed through as given.
			ImageGear.Core.ImGearLicense.RequireLicense(ToolkitModules.ToolkitModule.FormatsAdvanced, EncodedStrings.StringTableFirst.GetString(1263514858));
			// The default filter list and the complete list are separate collections, so each must
			// be updated to make the formats available from both.
			AddFormats(ImGearFileFormats.Filters);
			AddFormats(ImGearFileFormats.GetAllFilters());
		}

		/// <summary>
		/// Add the new formats from this namespace for specific filters.
		/// </summary>
		/// <param name="filters">The filters will be updated with the format objects.</param>
		private static void AddFormats ( ImGearFileFilters filters ) {
			// Each call creates its own handler instances, so the two lists never share a format
			// object; the order here is the order the formats are appended to each list.
			filters.Add(new App.Psd.LayerRecordWriter());
			filters.Add(new App.Psd.FormatHandler02());
			filters.Add(new App.Psd.PcxFormat());
			filters.Add(new RasterFormats.MultiPageRasterFormat());
			filters.Add(new App.Psd.FormatHandler05());
			filters.Add(new App.Psd.PnmFormat());
			filters.Add(new Codecs.Ioca.SunRasterFormat());
			filters.Add(new RasterFormats.RasterFormatHandler());
			filters.Add(new AfpPtoca.ScitexCtHandler());
			filters.Add(new App.Psd.SgiCodec());
			filters.Add(new Codecs.Monochrome.FormatHandler11());
			filters.Add(new Codecs.Ioca.WpgImageFormat());
			filters.Add(new AfpPtoca.CalFormat());
			filters.Add(new Codecs.Monochrome.PagedRasterFormat());
			filters.Add(new App.Psd.SgiFormat());
			filters.Add(new RasterFormats.RasterFormat());
			filters.Add(new RasterFormats.FormatHandler17());
			filters.Add(new Codecs.Monochrome.RasterFormatHandler());
			filters.Add(new Codecs.Ioca.RasterFormatCodec());
			filters.Add(new RasterFormats.RasterPageFormat());
			filters.Add(new Codecs.Monochrome.MonochromeFormat());
			filters.Add(new Codecs.Monochrome.XwdCodec());
			filters.Add(new Codecs.Monochrome.InterpressFormat());
			filters.Add(new AfpPtoca.FormatHandler24());
			filters.Add(new Codecs.Monochrome.XpmFormat());
			filters.Add(new Codecs.Ioca.IocaFormat());
			filters.Add(new Codecs.Ioca.IocaCodec());
			filters.Add(new AfpPtoca.PtocaFormatPlugin());
			filters.Add(new App.Psd.FormatHandler29());
			filters.Add(new AfpPtoca.ScanlineFormat());
		}
	}
}
