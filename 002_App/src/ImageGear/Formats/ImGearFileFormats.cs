using System.IO;
using FormatPlugins;
using ImageGear.Core;

namespace ImageGear.Formats
{
	/// <summary>
	/// The registered file formats, and loading and saving pages through them.
	/// </summary>
	public sealed class ImGearFileFormats
	{
		private static readonly ImGearFileFilters filters = new ImGearFileFilters();
		private static readonly ImGearFileFilters allFilters = new ImGearFileFilters();

		private ImGearFileFormats()
		{
		}

		/// <summary>
		/// The filters that loading and saving use.
		/// </summary>
		public static ImGearFileFilters Filters
		{
			get { return filters; }
		}

		/// <summary>
		/// The complete list of filters, kept apart from <see cref="Filters"/>.
		/// </summary>
		public static ImGearFileFilters GetAllFilters()
		{
			return allFilters;
		}

		/// <summary>
		/// Loads a page, with its metadata, from the stream: the format is found by detection
		/// through <see cref="Filters"/>.
		/// </summary>
		public static ImGearPage LoadPage(Stream stream, int pageNumber)
		{
			ToolkitModules.FileHandle file = ToolkitModules.FileHandle.Wrap(stream);
			FormatFilter filter = filters.Detect(file);
			if (filter == null)
			{
				ImGearException.ThrowError(ImGearErrorCodes.CANT_DETECT_FORMAT);
			}

			return filter.LoadPage(file, pageNumber, PageLoading.PageParameters.READ_METADATA, filter.CreateDefaultOptions());
		}

		/// <summary>
		/// Saves the page into the stream. The saving format holds the format id in its low 16 bits
		/// and the compression above them (zero: the codec's default).
		/// </summary>
		public static void SavePage(ImGearPage page, Stream stream, int pageNumber, ImGearSavingModes savingMode, ImGearSavingFormats savingFormat)
		{
			ImGearFormats format = (ImGearFormats)((int)savingFormat & 0xFFFF);
			ImGearCompressions compression = (ImGearCompressions)((int)savingFormat >> 16);

			FormatFilter filter = filters.Get(format);
			if (filter == null)
			{
				ImGearException.ThrowError(ImGearErrorCodes.CANT_FIND_FORMAT, null, (int)format);
			}

			ToolkitModules.FileHandle file = ToolkitModules.FileHandle.Wrap(stream);
			filter.SavePage(page, file, pageNumber, compression, savingMode, null, filter.CreateDefaultOptions());
			file.Flush();
		}
	}
}
