using System;
using ImageGear.Core;
using ImageGear.Formats;

namespace FormatPlugins
{
	/// <summary>
	/// The base of every file format filter: its identity, its parameters, detection, page count and
	/// the page and document reading and writing that ImGearFileFormats calls.
	/// </summary>
	internal abstract class FormatFilter : IImGearFormat
	{
		/// <summary>
		/// The format id; the registry finds a filter by it.
		/// </summary>
		protected ImGearFormats m_ID;

		/// <summary>
		/// The short name of the format.
		/// </summary>
		protected string m_Name;

		/// <summary>
		/// The full name of the format.
		/// </summary>
		protected string m_FullName;

		/// <summary>
		/// The file name extension written by default, without the dot.
		/// </summary>
		protected string m_DefaultExtension;

		/// <summary>
		/// The MIME type of the format.
		/// </summary>
		protected string m_MIMEType;

		/// <summary>
		/// False for a format that has no signature: the registry then never picks it by detection.
		/// </summary>
		protected bool m_DetectionEnabled;

		/// <summary>
		/// The format's control parameters, read back by name when the options are made.
		/// </summary>
		protected ImGearControlParameters m_Parameters;

		/// <summary>
		/// Parameters the format keeps for itself and does not offer to callers.
		/// </summary>
		protected ImGearControlParameters m_InternalParameters;

		protected FormatFilter()
		{
			m_DetectionEnabled = true;
			m_Parameters = new ImGearControlParameters();
			m_InternalParameters = new ImGearControlParameters();
		}

		/// <summary>
		/// The format id.
		/// </summary>
		public ImGearFormats Format
		{
			get { return m_ID; }
		}

		/// <summary>
		/// Whether the registry may pick this filter by detection.
		/// </summary>
		public bool DetectionEnabled
		{
			get { return m_DetectionEnabled; }
		}

		#region Slots

		/// <summary>
		/// True if the stream, at its start, holds this format.
		/// </summary>
		public abstract bool IsSignatureValid(ToolkitModules.FileHandle file);

		/// <summary>
		/// The number of pages in the stream.
		/// </summary>
		public abstract int GetPageCount(ToolkitModules.FileHandle file, CodecModel.LoadOptions context);

		/// <summary>
		/// The format's options for one load or save, made from its parameters (null if it has none).
		/// </summary>
		public abstract CodecModel.LoadOptions CreateDefaultOptions();

		public abstract ImGearPage LoadPage(ToolkitModules.FileHandle file, int pageIndex, PageLoading.PageParameters scope, CodecModel.LoadOptions context);

		public abstract ImGearDocument LoadDocument(ToolkitModules.FileHandle file, int firstPage, int pageCount, PageLoading.PageParameters scope, CodecModel.LoadOptions context);

		public abstract void SavePage(ImGearPage page, ToolkitModules.FileHandle file, int pageIndex, ImGearCompressions compression, ImGearSavingModes savingMode, ImGearSaveOptions options, CodecModel.LoadOptions context);

		public abstract void SaveDocument(ImGearDocument document, ToolkitModules.FileHandle file, int pageIndex, ImGearCompressions compression, ImGearSavingModes savingMode, ImGearSaveOptions options, CodecModel.LoadOptions context);

		/// <summary>
		/// True if the page can be written in this format with the compression.
		/// </summary>
		public abstract bool CanSavePage(ImGearPage page, ImGearCompressions compression, ImGearSaveOptions options);

		/// <summary>
		/// Loads a page that must be raster.
		/// </summary>
		public virtual ImGearRasterPage LoadRasterPage(ToolkitModules.FileHandle file, int pageIndex, PageLoading.PageParameters scope, CodecModel.LoadOptions context)
		{
			ImGearRasterPage page = LoadPage(file, pageIndex, scope, context) as ImGearRasterPage;
			if (page == null)
			{
				ImGearException.ThrowError(ImGearErrorCodes.CANT_READ_PIXELS);
			}
			return page;
		}

		/// <summary>
		/// Loads a page with the result of an earlier detection and the caller's load options.
		/// </summary>
		public virtual ImGearPage LoadPageWithOptions(ToolkitModules.FileHandle file, int pageIndex, PageLoading.PageParameters scope, CodecModel.LoadOptions context, IGDetectData detectData, ImGearLoadOptions loadOptions)
		{
			return LoadPage(file, pageIndex, scope, context);
		}

		/// <summary>
		/// Loads a document with the result of an earlier detection.
		/// </summary>
		public virtual ImGearDocument LoadDocumentDetected(ToolkitModules.FileHandle file, int firstPage, int pageCount, PageLoading.PageParameters scope, CodecModel.LoadOptions context, IGDetectData detectData)
		{
			return LoadDocument(file, firstPage, pageCount, scope, context);
		}

		#endregion

		/// <summary>
		/// The number of pages in the stream, counted from its start with the format's default
		/// options.
		/// </summary>
		protected int GetTotalPages(ToolkitModules.FileHandle file)
		{
			file.Seek(0L, FormatCapabilities.StreamPosition.BEGIN);
			return GetPageCount(file, CreateDefaultOptions());
		}

		/// <summary>
		/// The pages to load: from firstPage, pageCount of them or, when pageCount is negative, all
		/// the rest. A first page outside the stream is refused.
		/// </summary>
		protected void ResolvePageRange(ToolkitModules.FileHandle file, ImGearDocument document, PageLoading.PageParameters scope, CodecModel.LoadOptions context, int firstPage, int pageCount, out int start, out int count)
		{
			file.Seek(0L, FormatCapabilities.StreamPosition.BEGIN);
			int total = GetPageCount(file, context);

			if (firstPage < 0 || firstPage >= total)
			{
				ImGearException.ThrowError(ImGearErrorCodes.PAGE_NOT_PRESENT, null, firstPage, total);
			}

			start = firstPage;
			count = total - firstPage;
			if (pageCount >= 0 && pageCount < count)
			{
				count = pageCount;
			}
		}
	}
}
