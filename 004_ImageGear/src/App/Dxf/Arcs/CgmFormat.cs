using System;
using Dwf;
using FormatCapabilities;
using ImageGear.Core;
using ImageGear.Formats;
using ImageGear.Vector;
using ToolkitModules;

namespace App.Dxf.Arcs
{
	/// <summary>
	/// The binary CGM (ISO/IEC 8632-3) filter: detects a metafile by its BEGIN METAFILE element,
	/// counts its pictures, and reads a picture into a vector page through VectorEntityReader.
	/// Saving is not supported.
	/// </summary>
	internal class CgmFormat : FormatPlugins.FormatFilter
	{
		/// <summary>
		/// The format id; no other format uses it.
		/// </summary>
		private const ImGearFormats FormatId = (ImGearFormats)62;

		/// <summary>
		/// The page width when the options give none.
		/// </summary>
		private const int DefaultWidth = 512;

		internal CgmFormat()
		{
			m_ID = FormatId;
			m_Name = App.Plotting.LineNames.GetString(1539843558);
			m_FullName = App.Plotting.LineNames.GetString(1539843560);
			m_DefaultExtension = App.Plotting.LineNames.GetString(1539843558);
			// The page width in pixels; CreateDefaultOptions reads it back by the same name.
			m_Parameters.Add(new ImGearControlParameter(App.Plotting.LineNames.GetString(1539843552), DefaultWidth));
		}

		public override CodecModel.LoadOptions CreateDefaultOptions()
		{
			PageMetrics options = new PageMetrics();
			options.m_Width = (int)m_Parameters.GetByName(App.Plotting.LineNames.GetString(1539843552)).Value;
			options.m_ImageFormat = FormatId;
			return options;
		}

		/// <summary>
		/// True when the stream starts with a BEGIN METAFILE element (class 0, id 1) whose name
		/// string fits in its parameters. The stream is left where it was.
		/// </summary>
		public override bool IsSignatureValid(FileHandle stream)
		{
			long start = stream.Position;
			byte[] head = new byte[3];
			int count;
			try
			{
				count = stream.Read(head, 0, head.Length);
			}
			finally
			{
				stream.Seek(start, StreamPosition.BEGIN);
			}
			if (count < 2)
				return false;
			int word = (head[0] << 8) | head[1];
			if ((word & 0xFFE0) != (int)MetafileElementCode.BEGIN_METAFILE)
				return false;
			int length = word & 0x1F;
			// A short parameter list holds the string: its count byte and the characters.
			if (length > 0 && length < 31)
				return count == 3 && head[2] + 1 <= length;
			return true;
		}

		/// <summary>
		/// The number of complete pictures (BEGIN PICTURE to END PICTURE) before END METAFILE or the
		/// end of the stream.
		/// </summary>
		public override int GetPageCount(FileHandle stream, CodecModel.LoadOptions options)
		{
			return CountPictures(stream);
		}

		public override ImGearPage LoadPage(FileHandle stream, int pageNumber, PageLoading.PageParameters parameters, CodecModel.LoadOptions options)
		{
			// Only complete pictures are read, so the reader always meets the picture's end.
			int total = CountPictures(stream);
			if (pageNumber < 0 || pageNumber >= total)
				ImGearException.ThrowError(ImGearErrorCodes.PAGE_NOT_PRESENT, null, pageNumber, total);
			return LoadDrawing(drawing => new VectorEntityReader(drawing).ReadPicture(stream, pageNumber), options);
		}

		/// <summary>
		/// A vector page holding a new drawing that read fills: read returns the extent to show
		/// (left, top, right, bottom, each pair in either order). The page is the options' width (512
		/// when they give none), its height following the extent's proportions.
		/// </summary>
		internal static ImGearPage LoadDrawing(Func<IntPtr, ImGearVectorMinMax> read, CodecModel.LoadOptions options)
		{
			IntPtr drawing = IntPtr.Zero;
			NativeVectorMethods.DataCreate(ref drawing);
			if (drawing == IntPtr.Zero)
				ImGearException.ThrowError(ImGearErrorCodes.INTERNAL_FAILURE);

			ImGearVectorMinMax extent;
			try
			{
				extent = read(drawing);
			}
			catch (Exception)
			{
				// No page will hold the drawing.
				NativeVectorMethods.DataDestroy(drawing);
				throw;
			}

			PageMetrics metrics = options as PageMetrics;
			int width = metrics != null && metrics.m_Width > 0 ? metrics.m_Width : DefaultWidth;
			float xRange = Math.Abs(extent.m_xmax - extent.m_xmin);
			float yRange = Math.Abs(extent.m_ymax - extent.m_ymin);
			int height = xRange > 0f ? Math.Max(1, (int)Math.Round(width * yRange / xRange)) : width;
			ImGearVectPage page = new ImGearVectPage(width, height, new ImGearColorSpace(ImGearColorSpaceIDs.RGB), new int[] { 8, 8, 8 });
			page.VectorData.Handle = drawing;
			return page;
		}

		public override ImGearDocument LoadDocument(FileHandle stream, int firstPage, int pageCount, PageLoading.PageParameters parameters, CodecModel.LoadOptions options)
		{
			ImGearDocument document = new ImGearDocument();
			int start, count;
			ResolvePageRange(stream, document, parameters, options, firstPage, pageCount, out start, out count);
			for (int i = start; i < start + count; i++)
				document.Pages.Add(LoadPage(stream, i, parameters, options));
			return document;
		}

		public override bool CanSavePage(ImGearPage page, ImGearCompressions compression, ImGearSaveOptions options)
		{
			return false;
		}

		/// <summary>
		/// Saving is not supported.
		/// </summary>
		public override void SavePage(ImGearPage page, FileHandle stream, int pageNumber, ImGearCompressions compression, ImGearSavingModes savingMode, ImGearSaveOptions saveOptions, CodecModel.LoadOptions options)
		{
			ImGearException.ThrowError(ImGearErrorCodes.NOT_IMPLEMENTED_YET);
		}

		/// <summary>
		/// Saving is not supported.
		/// </summary>
		public override void SaveDocument(ImGearDocument document, FileHandle stream, int pageNumber, ImGearCompressions compression, ImGearSavingModes savingMode, ImGearSaveOptions saveOptions, CodecModel.LoadOptions options)
		{
			ImGearException.ThrowError(ImGearErrorCodes.NOT_IMPLEMENTED_YET);
		}

		/// <summary>
		/// Walks the element headers from the start of the stream (the same short and long forms the
		/// reader skips) and counts BEGIN PICTURE ... END PICTURE pairs.
		/// </summary>
		private static int CountPictures(FileHandle stream)
		{
			stream.Seek(0L, StreamPosition.BEGIN);
			long size = stream.Length;
			int pictures = 0;
			bool inPicture = false;
			while (true)
			{
				int word = ReadWord(stream);
				if (word < 0)
					break;
				MetafileElementCode code = (MetafileElementCode)(word & 0xFFE0);
				if (code == MetafileElementCode.END_METAFILE)
					break;
				if (code == MetafileElementCode.BEGIN_PICTURE)
					inPicture = true;
				else if (code == MetafileElementCode.END_PICTURE && inPicture)
				{
					pictures++;
					inPicture = false;
				}

				long skip = word & 0x1F;
				if (skip == 31)
				{
					// Long form: partitions, each led by a length word whose bit 15 says another follows.
					long total = 0;
					int partition;
					do
					{
						partition = ReadWord(stream);
						if (partition < 0)
							return pictures;
						long partitionLength = partition & 0x7FFF;
						if (stream.Position + partitionLength > size)
							return pictures;
						stream.Seek(partitionLength, StreamPosition.CURRENT);
						total += partitionLength;
					}
					while ((partition & 0x8000) != 0);
					skip = total & 1;
				}
				else
				{
					skip += skip & 1;
				}
				if (stream.Position + skip > size)
					break;
				stream.Seek(skip, StreamPosition.CURRENT);
			}
			return pictures;
		}

		/// <summary>
		/// The next big-endian 16-bit word, -1 at the end of the stream.
		/// </summary>
		private static int ReadWord(FileHandle stream)
		{
			byte[] data = new byte[2];
			if (stream.Read(data, 0, 2) < 2)
				return -1;
			return (data[0] << 8) | data[1];
		}
	}
}
