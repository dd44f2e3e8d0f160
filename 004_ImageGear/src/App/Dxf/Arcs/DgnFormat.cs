using System;
using FormatCapabilities;
using ImageGear.Core;
using ImageGear.Formats;
using ToolkitModules;

namespace App.Dxf.Arcs
{
	/// <summary>
	/// The DGN design file filter. It recognises a file and counts its one page, but cannot load
	/// it: nothing in the library reads DGN and the vector engine has no entry point for it, so
	/// loading is refused with NOT_IMPLEMENTED_YET, as the other vector filters refuse what they
	/// do not support. Saving is not supported either.
	/// </summary>
	internal class DgnFormat : FormatPlugins.FormatFilter
	{
		/// <summary>
		/// The format id; no other format uses it.
		/// </summary>
		private const ImGearFormats FormatId = (ImGearFormats)63;

		/// <summary>
		/// The signature of an OLE compound file, the container of a V8 design file.
		/// </summary>
		private static readonly byte[] CompoundFileSignature = { 0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1 };

		internal DgnFormat()
		{
			m_ID = FormatId;
			m_Name = App.Plotting.LineNames.GetString(1539843559);
			m_FullName = App.Plotting.LineNames.GetString(1539843561);
			m_DefaultExtension = App.Plotting.LineNames.GetString(1539843559);
		}

		/// <summary>
		/// The filter has no options.
		/// </summary>
		public override ႳႳ.LoadOptions CreateDefaultOptions()
		{
			return null;
		}

		/// <summary>
		/// True for a V7 design file, whose first element is the type 9 design file header on
		/// level 8 (its first byte 0x08 in a 2D file, 0xC8 in a 3D one) with 766 words to follow, and for a
		/// V8 design file, an OLE compound file: its inner layout is not public, so any compound
		/// file passes. The stream is left where it was.
		/// </summary>
		public override bool IsSignatureValid(FileHandle stream)
		{
			long start = stream.Position;
			byte[] head = new byte[CompoundFileSignature.Length];
			int count;
			try
			{
				count = stream.Read(head, 0, head.Length);
			}
			finally
			{
				stream.Seek(start, StreamPosition.BEGIN);
			}
			if (count < 4)
				return false;
			// Element header: level (low 6 bits) and flags, type (low 7 bits) and the deleted bit,
			// then the words to follow, little-endian.
			if ((head[0] == 0x08 || head[0] == 0xC8) && head[1] == 0x09 && head[2] == 0xFE && head[3] == 0x02)
				return true;
			if (count < CompoundFileSignature.Length)
				return false;
			for (int i = 0; i < CompoundFileSignature.Length; i++)
			{
				if (head[i] != CompoundFileSignature[i])
					return false;
			}
			return true;
		}

		/// <summary>
		/// A design file is one page.
		/// </summary>
		public override int GetPageCount(FileHandle stream, ႳႳ.LoadOptions options)
		{
			return 1;
		}

		/// <summary>
		/// Loading is not supported.
		/// </summary>
		public override ImGearPage LoadPage(FileHandle stream, int pageNumber, ႳႤႠ.PageParameters parameters, ႳႳ.LoadOptions options)
		{
			ImGearException.ThrowError(ImGearErrorCodes.NOT_IMPLEMENTED_YET);
			return null;
		}

		/// <summary>
		/// Loading is not supported.
		/// </summary>
		public override ImGearDocument LoadDocument(FileHandle stream, int firstPage, int pageCount, ႳႤႠ.PageParameters parameters, ႳႳ.LoadOptions options)
		{
			ImGearException.ThrowError(ImGearErrorCodes.NOT_IMPLEMENTED_YET);
			return null;
		}

		public override bool CanSavePage(ImGearPage page, ImGearCompressions compression, ImGearSaveOptions options)
		{
			return false;
		}

		/// <summary>
		/// Saving is not supported.
		/// </summary>
		public override void SavePage(ImGearPage page, FileHandle stream, int pageNumber, ImGearCompressions compression, ImGearSavingModes savingMode, ImGearSaveOptions saveOptions, ႳႳ.LoadOptions options)
		{
			ImGearException.ThrowError(ImGearErrorCodes.NOT_IMPLEMENTED_YET);
		}

		/// <summary>
		/// Saving is not supported.
		/// </summary>
		public override void SaveDocument(ImGearDocument document, FileHandle stream, int pageNumber, ImGearCompressions compression, ImGearSavingModes savingMode, ImGearSaveOptions saveOptions, ႳႳ.LoadOptions options)
		{
			ImGearException.ThrowError(ImGearErrorCodes.NOT_IMPLEMENTED_YET);
		}
	}
}
