/*
 * Plugs a native page codec into the format filter framework, for both loading and saving. On
 * load, the whole stream is copied into a byte array and handed to a native reader. The reader
 * reports each page as either an encoded raster image, which the general loader decodes, or native
 * vector data, which is wrapped in a vector page. On save, the writer gets a vector page's native
 * handle or a raster page encoded in memory. It also gets a mapped format code, and its output is
 * copied to the stream in 4 KB chunks. Every native operation clears the native error list first,
 * checks it afterwards and runs under one shared static lock.
 */
using System;
using System.IO;
using ImageGear.Core;
using ImageGear.Formats;
using ImageGear.Vector;
using App.Strings;
using Dwf;
namespace App.Dxf.Arcs
{
    internal class ImageFormatCodec : FormatPlugins.FormatFilter
    {
        /// <summary>
        /// Identifier this filter registers under; it is copied into m_ID by InitializeFormatInfo.
        /// </summary>
        private const ImGearFormats FormatId = (ImGearFormats)64;
        private const ImGearErrorCodes InvalidParameterError = ImGearErrorCodes.NOT_IMPLEMENTED_YET;
        private const ImGearErrorCodes NullParameterError = ImGearErrorCodes.INVALID_TYPE;
        private const ImGearErrorCodes ConversionFailedError = ImGearErrorCodes.INTERNAL_FAILURE;
        private const ImGearColorSpaceIDs VectorPageColorSpaceId = ImGearColorSpaceIDs.RGB;
        private const ImGearSavingModes RasterSavingMode = ImGearSavingModes.OVERWRITE;
        private const ImGearSavingFormats RasterSavingFormat = (ImGearSavingFormats)14;

        #region Private constructor

        /// <summary>
        /// InitializeParameters must have run before CreateDefaultOptions is called, because that
        /// method looks the parameters up by name.
        /// </summary>
        internal ImageFormatCodec()
        {
            InitializeFormatInfo();
            InitializeParameters();
        }

        #endregion

        #region Private methods
        /// <summary>
        /// The lock is static, so native calls are serialized across every instance of this codec.
        /// The native error list is read through GetErrorCount without any reader handle. If two
        /// calls overlapped, one could clear or report the other's errors.
        /// </summary>
        public static object m_LockObject = new object();
        /// <summary>
        /// The short name and the default extension are read from the same string id, so they are
        /// always equal.
        /// </summary>
        private void InitializeFormatInfo()
        {
            m_ID = FormatId;
            m_Name = App.Plotting.LineNames.GetString(1539843555);
            m_FullName = App.Plotting.LineNames.GetString(1539843554);
            m_DefaultExtension = App.Plotting.LineNames.GetString(1539843555);
        }
        /// <summary>
        /// Registers two named control parameters with the defaults 512 and 14. The first one is
        /// read back as PageMetrics.m_Width, which is the width passed to every CreateReader call.
        /// </summary>
        private void InitializeParameters()
        {
            // new Add ImGearControlParameters:
            m_Parameters.Add(new ImGearControlParameter(App.Plotting.LineNames.GetString(1539843552), 512));
            m_Parameters.Add(new ImGearControlParameter(App.Plotting.LineNames.GetString(1539843557), 14));
        }

        /// <summary>
        /// Builds options from the current parameter values. Every internal load and save casts the
        /// context back to PageMetrics, so a context of any other type fails that cast.
        /// </summary>
        public override CodecModel.LoadOptions CreateDefaultOptions()
        {
            PageMetrics buffer = new PageMetrics();
            buffer.m_Width = (int)m_Parameters.GetByName(App.Plotting.LineNames.GetString(1539843552)).Value;
            buffer.m_ImageFormat = (ImGearFormats)m_Parameters.GetByName(App.Plotting.LineNames.GetString(1539843553)).Value;
            return buffer;
        }
        public override int GetPageCount(ToolkitModules.FileHandle reader, CodecModel.LoadOptions context)
        {
            lock (m_LockObject)
            {
                return GetPageCountInternal(reader, context);
            }
        }

        public override bool IsSignatureValid(ToolkitModules.FileHandle reader)
        {
            lock (m_LockObject)
            {
                return CanReadInternal(reader);
            }
        }
        /// <summary>
        /// Passes null data, so LoadPageInternal reads the stream itself instead of reusing a
        /// buffer.
        /// </summary>
        public override ImGearPage LoadPage(ToolkitModules.FileHandle reader, int pageIndex, PageLoading.PageParameters parameters, CodecModel.LoadOptions context)
        {
            lock (m_LockObject)
            {
                return LoadPageInternal(reader, pageIndex, parameters, context, null);
            }
        }

        public override ImGearRasterPage LoadRasterPage(ToolkitModules.FileHandle reader, int pageIndex, PageLoading.PageParameters parameters, CodecModel.LoadOptions context)
        {
            return null;
        }

        /// <summary>
        /// Holds the lock for the whole document rather than once per page, because pages are
        /// loaded through LoadPageInternal and not through LoadPage.
        /// </summary>
        public override ImGearDocument LoadDocument(ToolkitModules.FileHandle reader, int firstPage, int pageCount, PageLoading.PageParameters parameters, CodecModel.LoadOptions context)
        {
            lock (m_LockObject)
            {
                return LoadDocumentInternal(reader, firstPage, pageCount, parameters, context);
            }
        }
        /// <summary>
        /// Accepts every page and compression; problems surface only when SavePage runs.
        /// </summary>
        public override Boolean CanSavePage(ImGearPage page, ImGearCompressions compression, ImGearSaveOptions options)
        {
            return true;
        }
        public override void SavePage(ImGearPage page, ToolkitModules.FileHandle stream, int pageIndex, ImGearCompressions compression, ImGearSavingModes savingMode, ImGearSaveOptions options, CodecModel.LoadOptions context)
        {
            lock (m_LockObject)
            {
                SavePageInternal(page, stream, pageIndex, compression, savingMode, options, context);
            }
        }

        /// <summary>
        /// Raises InvalidParameterError on every call, so documents cannot be saved through this
        /// method.
        /// </summary>
        public override void SaveDocument(ImGearDocument document, ToolkitModules.FileHandle stream, int pageIndex, ImGearCompressions compression, ImGearSavingModes savingMode, ImGearSaveOptions options, CodecModel.LoadOptions context)
        {
            ImGearException.ThrowError(InvalidParameterError);
        }

        /// <summary>
        /// Turns pending native errors into an exception, reporting only the most recent one. For
        /// example, with three errors queued it reads index 2. The capacity passed is 1023, so the
        /// last byte of the fresh zeroed buffer stays zero after the message is written.
        /// </summary>
        private void CheckErrors()
        {
            Int32 buffer;
            // Get current level of error
            buffer = NativeMethods.GetErrorCount();
            if (buffer > 0)
            {
                // Get error message
                Int32 SizeRequired = 0;
                Byte[] szMsg = new Byte[1024];
                NativeMethods.GetError(buffer - 1, ref SizeRequired, szMsg, szMsg.Length - 1);
                ImGearException.ThrowError(ConversionFailedError, NativeText.GetText(szMsg));
            }
        }

        /// <summary>
        /// A negative pageCount means "to the last page". For example, with 5 total pages and
        /// firstPage 2, the count becomes 3 and indices 2, 3 and 4 are loaded. The stream is read
        /// once, but each page still opens and destroys its own native reader over the shared
        /// bytes.
        /// </summary>
        private ImGearDocument LoadDocumentInternal(ToolkitModules.FileHandle reader, Int32 firstPage, Int32 pageCount, PageLoading.PageParameters parameters, CodecModel.LoadOptions context)
        {
            ImGearDocument buffer = new ImGearDocument();
            // Corrrect Count of Pages to be filled if negative
            if (pageCount < 0)
                pageCount = base.GetTotalPages(reader) - firstPage;
            // Read the whole data once
            reader.Seek(0L, FormatCapabilities.StreamPosition.BEGIN);
            // The buffer is sized by the full stream length, which is why the stream is rewound to
            // offset 0 first.
            Byte[] data = new Byte[reader.Length];
            reader.ReadFully(data, 0, data.Length);
            // Iterate by pages to be filled
            for (Int32 i = firstPage; i < firstPage + pageCount; i++)
            {
                // Convert single page
                ImGearPage newPage = LoadPageInternal(reader, i, parameters, context, data);
                // Skip Page if it is null
                if (newPage == null)
                    continue;
                // Pages that come back null are skipped, so the document can hold fewer pages than
                // were requested.
                buffer.Pages.Add(newPage);
            }
            return buffer;
        }
        private ImGearPage LoadPageInternal(ToolkitModules.FileHandle reader, Int32 pageIndex, PageLoading.PageParameters parameters, CodecModel.LoadOptions context, Byte[] data)
        {
            ImGearPage buffer = null;
            IntPtr readerHandle = IntPtr.Zero;
            IntPtr vectorData = IntPtr.Zero;
            try
            {
                // Clearing first ensures CheckErrors sees only the errors raised by this page
                // load.
                NativeMethods.ClearErrors();
                PageMetrics metrics = (PageMetrics)context;
                // Copy to memory and close docucument
                if (data == null)
                {
                    // This reads from the stream's current position, because LoadPage does not
                    // rewind the stream before calling here.
                    data = new Byte[reader.Length];
                    reader.ReadFully(data, 0, data.Length);
                }
                // Open imref memory file
                readerHandle = NativeMethods.CreateReader(data, data.Length, metrics.m_Width);
                // get page type and size of its data
                Int32 max_of_pages = 0;
                Int32 size = 0;
                // Fills in max_of_pages and size for the page. A max_of_pages of 0 selects the
                // raster branch, where size is the byte length of the encoded image.
                NativeMethods.GetPageType(readerHandle, pageIndex, ref max_of_pages, ref size);
                if (max_of_pages == 0)
                {
                    Byte[] bitmap = new Byte[size];
                    NativeMethods.ReadRasterPage(readerHandle, pageIndex, bitmap, size);
                    MemoryStream memory_stream = new MemoryStream(bitmap);
                    // The native bytes are an encoded image, so the general loader decodes them as
                    // page 0 of an in-memory stream.
                    buffer = ImGearFileFormats.LoadPage(memory_stream, 0);
                    CheckErrors();
                }
                else
                {
                    // Open Page by number
                    Int32[] bitdepth = { 8, 8, 8 };
                    Int32 width = 0;
                    Int32 height = 0;
                    NativeMethods.ReadVectorPage(readerHandle, pageIndex, ref vectorData, ref width, ref height);
                    // Errors are checked before the page wraps the handle, so a failure lands in
                    // the catch block while vectorData is still owned here and can be destroyed.
                    CheckErrors();
                    // The vector page is declared as RGB at 8 bits per channel and takes over the
                    // native vector handle.
                    buffer = new ImGearVectPage(width, height, new ImGearColorSpace(VectorPageColorSpaceId), bitdepth);
                    ((ImGearVectPage)buffer).VectorData.Handle = vectorData;
                }
            }
            catch (Exception ex)
            {
                // Frees the native vector data only on failure; on success the returned page holds
                // the handle.
                if (vectorData != IntPtr.Zero)
                {
                    NativeVectorMethods.DataDestroy(vectorData);
                }
                // ImGearExceptions propagate unchanged, while any other exception becomes
                // ConversionFailedError.
                if (ex is ImGearException)
                {
                    throw ex;
                }
                ImGearException.ThrowError(ConversionFailedError, App.Plotting.LineNames.GetString(1539843552));
            }
            finally
            {
                // Close Document
                if (readerHandle != IntPtr.Zero)
                {
                    // Runs on success and failure alike; the reader is released even though the
                    // vector handle given to the page is kept.
                    NativeMethods.DestroyReader(readerHandle);
                }
            }
            // return the result of conversion or null
            return buffer;
        }

        private void SavePageInternal(ImGearPage page, ToolkitModules.FileHandle stream, Int32 pageIndex, ImGearCompressions compression, ImGearSavingModes savingMode, ImGearSaveOptions options, CodecModel.LoadOptions context)
        {
            // The save licence is validated before any native state is touched.
            ImGearLicense.ValidateSaveLicense(true);
            IntPtr vectorData = IntPtr.Zero;
            Byte[] rasterData = null;
            Int32 rasterSize = 0;
            IntPtr memory_ptr = IntPtr.Zero;
            try
            {
                NativeMethods.ClearErrors();
                // Save vector data to the image ref file
                if (page is ImGearVectPage)
                {
                    ImGearVectPage vectorPage = (ImGearVectPage)page;
                    // The page's own handle goes to the writer and is not freed here, because the
                    // page still owns it.
                    vectorData = vectorPage.VectorData.Handle;
                    // Check that vector data is not empty
                    if (vectorData == IntPtr.Zero)
                        ImGearException.ThrowError(NullParameterError, App.Plotting.LineNames.GetString(1539843555));
                }
                else if (page is ImGearRasterPage)
                {
                    // Save restrictions are applied first, then the page is encoded in memory with
                    // RasterSavingFormat and the bytes are handed to the native writer.
                    ImGearRasterPage rasterPage = (ImGearRasterPage)ImGearLicense.ApplySaveRestrictions(page);
                    MemoryStream rasterStream = new MemoryStream();
                    ImGearFileFormats.SavePage(rasterPage, rasterStream, 0, RasterSavingMode, RasterSavingFormat);
                    rasterData = rasterStream.ToArray();

                    // An empty encoding is rejected with NullParameterError before any native
                    // writer is created.
                    if (rasterData == null || rasterData.Length == 0)
                        ImGearException.ThrowError(NullParameterError, App.Plotting.LineNames.GetString(1539843554));
                    rasterSize = rasterData.Length;
                }
				// set save options
                PageMetrics metrics = (PageMetrics)context;
                Int32 nativeFormat;
                // Maps the configured format's integer value to the writer's code; for example, 12
                // maps to 31. Any value without a case falls back to 33.
                switch ((Int32)metrics.m_ImageFormat)
                {
                    case 1:
                        nativeFormat = 2;
                        break;
                    case 2:
                        nativeFormat = 4;
                        break;
                    case 5:
                        nativeFormat = 14;
                        break;
                    case 12:
                        nativeFormat = 31;
                        break;
                    case 19:
                        nativeFormat = 39;
                        break;
                    case 20:
                        nativeFormat = 40;
                        break;
                    case 46:
                        nativeFormat = 21;
                        break;
                    default:
                        nativeFormat = 33;
                        break;
                }
                // Open image ref to save in memory bitmap file
                memory_ptr = NativeMethods.CreateWriter(vectorData, page.DIB.Width, page.DIB.Height, nativeFormat, rasterData, rasterSize);

                // Read memory data and transfer it to destination stream
                Int32 totalSize = NativeMethods.WriteContent(memory_ptr);
                // Output is copied in chunks of at most 4096 bytes through one reused buffer.
                Byte[] chunk = new Byte[4096];
                Int32 offset = 0;
                // Read by 4KB blocks and save them to the stream.
                while (true)
                {
                    // With totalSize 10000, the chunks are 4096, 4096 and 1808, and then 0 ends
                    // the loop. With totalSize 0, nothing is written.
                    Int32 chunkLength = (totalSize - offset < chunk.Length) ? (totalSize - offset) : chunk.Length;
                    if (chunkLength <= 0)
                        break;
                    // Copies the native output, starting at offset, into the start of chunk; only
                    // chunkLength bytes of chunk are then written.
                    NativeMethods.FlushInternalBuffer(memory_ptr, chunk, offset, chunkLength);
                    offset += chunkLength;
                    stream.Write(chunk, 0, chunkLength);
                }

                // Native errors are checked only after every chunk has reached the stream, so an
                // error is raised after output was already written.
                CheckErrors();
            }
            catch (Exception ex)
            {
                if (ex is ImGearException)
                {
                    throw ex;
                }
                ImGearException.ThrowError(ConversionFailedError, App.Plotting.LineNames.GetString(1539843554));
            }
            finally
            {
                // Free memory buffer
                if (memory_ptr != IntPtr.Zero)
                {
                    // The writer is destroyed on every path, but vectorData is left alone because
                    // the vector page still owns it.
                    NativeMethods.DestroyWriter(memory_ptr);
                }
            }
        }
        /// <summary>
        /// Needs more than 12 bytes, so a file of exactly 12 bytes is rejected. The first 12 bytes
        /// from the current position go to the native detector, and a nonzero result means the
        /// format is recognized. EndOfStreamException is rethrown, while any other exception yields
        /// false.
        /// </summary>
        private Boolean CanReadInternal(ToolkitModules.FileHandle reader)
        {
            try
            {
                // Check for enought data
                if (reader.Length <= 12)
                {
                    // File too small
                    return false;
                }
                else
                {
                    // Enouch data. Initialize buffer
                    Byte[] header = new Byte[12];
                    // Copy data from stream to buffer
                    reader.ReadFully(header, 0, header.Length);
                    // Call DLL for recognition format
                    return NativeMethods.DWFDetect(header, header.Length) != 0;
                }
            }
            catch (System.IO.EndOfStreamException ex)
            {
                throw ex;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Copies the whole stream and opens a native reader over it only to ask for the page
        /// count; the reader is destroyed in finally.
        /// </summary>
        private Int32 GetPageCountInternal(ToolkitModules.FileHandle reader, CodecModel.LoadOptions context)
        {
            Int32 retValue = 0;
            IntPtr readerHandle = IntPtr.Zero;
            try
            {
                NativeMethods.ClearErrors();
                // loading an image reference file and determining the number of pages
                PageMetrics metrics = (PageMetrics)context;
                Byte[] data = new Byte[reader.Length];
                reader.ReadFully(data, 0, data.Length);
                readerHandle = NativeMethods.CreateReader(data, data.Length, metrics.m_Width);
                retValue = NativeMethods.GetPageCount(readerHandle);
                CheckErrors();
            }
            catch (Exception ex)
            {
                if (ex is ImGearException)
                {
                    throw ex;
                }
                // Non-ImGear failures, including a context that is not PageMetrics, are reported
                // as ConversionFailedError.
                ImGearException.ThrowError(ConversionFailedError, App.Plotting.LineNames.GetString(1539843567));
            }
            finally
            {
                if (readerHandle != IntPtr.Zero)
                {
                    NativeMethods.DestroyReader(readerHandle);
                }
            }
            return retValue;
        }
        #endregion
    }
}
