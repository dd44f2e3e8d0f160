/*
 * Base for native-backed vector formats. Each locked public load and save entry point takes one
 * static lock shared by all instances of all subclasses, so those native calls never overlap, and
 * then delegates to a private Core method. Loading builds options from the registered control
 * parameters, lets the native reader fill a ReadState, and wraps the returned drawing handle in a
 * vector page. Saving asks the overridable ExportToBuffer for a native buffer, copies it out and
 * writes it, and every file counts as one page.
 */
using App.Strings;
using ImageGear.Formats;
using System;
using System.IO;
using System.Threading;
using ToolkitModules;
using PageLoading;

namespace App.Plotting
{
    internal abstract class FormatLocks : FormatPlugins.FormatFilter
    {
        /// <summary>
        /// The field is static, so there is one lock for the whole process rather than one per
        /// format. Monitor is reentrant, so a thread that already holds it can enter it again.
        /// </summary>
        public static object m_LockObject = new object();

        internal FormatLocks()
        {
            this.InitParameters();
        }

        /// <summary>
        /// Registers six named parameters with typed defaults (int, string, bool, int, string,
        /// string). CreateDefaultOptions unboxes values by exact type, so each default must keep
        /// the type its reader casts to.
        /// </summary>
        private void InitParameters()
        {
            var parameters = this.m_Parameters;
            ImGearControlParameter parameter = new ImGearControlParameter(LineNames.GetString(1539843555), 512);
            parameters.Add(parameter);
            var parameters2 = this.m_Parameters;
            ImGearControlParameter parameter2 = new ImGearControlParameter(LineNames.GetString(1539843567), LineNames.GetString(1539843567));
            parameters2.Add(parameter2);
            var parameters3 = this.m_Parameters;
            ImGearControlParameter parameter3 = new ImGearControlParameter(LineNames.GetString(1539843560), false);
            parameters3.Add(parameter3);
            var parameters4 = this.m_Parameters;
            ImGearControlParameter parameter4 = new ImGearControlParameter(LineNames.GetString(1539843564), 0);
            parameters4.Add(parameter4);
            var parameters5 = this.m_Parameters;
            ImGearControlParameter parameter5 = new ImGearControlParameter(LineNames.GetString(1539843564), LineNames.GetString(1539843567));
            parameters5.Add(parameter5);
            var parameters6 = this.m_Parameters;
            ImGearControlParameter parameter6 = new ImGearControlParameter(LineNames.GetString(1539843561), LineNames.GetString(1539843566));
            parameters6.Add(parameter6);
        }

        /// <summary>
        /// Copies parameter values into a fresh ViewerSettings, looking each one up by name. An
        /// unboxing cast throws InvalidCastException if the stored type differs, for example a bool
        /// stored where (int) is expected.
        /// </summary>
        public override CodecModel.LoadOptions CreateDefaultOptions()
        {
            ViewerSettings settings = new ViewerSettings();
            settings.m_Width = (int)this.m_Parameters.GetByName(LineNames.GetString(1539843555)).Value;
            settings.m_ShowHidden = (bool)this.m_Parameters.GetByName(LineNames.GetString(1539843564)).Value;
            settings.m_FontPath = (string)this.m_Parameters.GetByName(LineNames.GetString(1539843565)).Value;
            settings.m_BkColor = (int)this.m_Parameters.GetByName(LineNames.GetString(1539843562)).Value;
            settings.m_Password = (string)this.m_Parameters.GetByName(LineNames.GetString(1539843563)).Value;
            settings.m_Version = (string)this.m_Parameters.GetByName(LineNames.GetString(1539843560)).Value;
            return settings;
        }

        /// <summary>
        /// Fixed at one page per file, whatever the reader holds.
        /// </summary>
        public override int GetPageCount(FileHandle reader, CodecModel.LoadOptions options)
        {
            return 1;
        }

        /// <summary>
        /// The lock is taken with Monitor.Enter and released in finally, so an exception from the
        /// native reader cannot leave it held.
        /// </summary>
        public override ImageGear.Core.ImGearPage LoadPage(FileHandle reader, int pageIndex, PageParameters pageParameters, CodecModel.LoadOptions options)
        {
            object lockObj;
            Monitor.Enter(lockObj = FormatLocks.m_LockObject);
            ImageGear.Core.ImGearPage result;
            try
            {
                result = this.LoadPageCore(reader, pageIndex, pageParameters, options);
            }
            finally
            {
                Monitor.Exit(lockObj);
            }
            return result;
        }

        public override ImageGear.Core.ImGearRasterPage LoadRasterPage(FileHandle reader, int pageIndex, PageParameters pageParameters, CodecModel.LoadOptions options)
        {
            ImageGear.Core.ImGearException.ThrowError(ImageGear.Core.ImGearErrorCodes.NOT_IMPLEMENTED_YET);
            return null;
        }

        public override ImageGear.Core.ImGearDocument LoadDocument(FileHandle reader, int pageIndex, int pageCount, PageParameters pageParameters, CodecModel.LoadOptions options)
        {
            object lockObj;
            Monitor.Enter(lockObj = FormatLocks.m_LockObject);
            ImageGear.Core.ImGearDocument result;
            try
            {
                result = this.LoadDocumentCore(reader, pageIndex, pageCount, pageParameters, options);
            }
            finally
            {
                Monitor.Exit(lockObj);
            }
            return result;
        }

        /// <summary>
        /// Accepts any page; SavePageCore rejects non-vector pages only once saving starts.
        /// </summary>
        public override bool CanSavePage(ImageGear.Core.ImGearPage page, ImGearCompressions compression, ImGearSaveOptions saveOptions)
        {
            return true;
        }

        public override void SavePage(ImageGear.Core.ImGearPage page, FileHandle writer, int pageNumber, ImGearCompressions compression, ImGearSavingModes savingMode, ImGearSaveOptions saveOptions, CodecModel.LoadOptions options)
        {
            object lockObj;
            Monitor.Enter(lockObj = FormatLocks.m_LockObject);
            try
            {
                this.SavePageCore(page, writer, pageNumber, compression, savingMode, saveOptions, options);
            }
            finally
            {
                Monitor.Exit(lockObj);
            }
        }

        public override void SaveDocument(ImageGear.Core.ImGearDocument document, FileHandle writer, int pageNumber, ImGearCompressions compression, ImGearSavingModes savingMode, ImGearSaveOptions saveOptions, CodecModel.LoadOptions options)
        {
            ImageGear.Core.ImGearException.ThrowError(ImageGear.Core.ImGearErrorCodes.NOT_IMPLEMENTED_YET);
        }

        /// <summary>
        /// Returns null when the native reader succeeds without producing a drawing handle. Any
        /// nonzero status becomes an INTERNAL_FAILURE exception that carries the last native error
        /// message.
        /// </summary>
        private ImageGear.Core.ImGearPage LoadPageCore(FileHandle reader, int pageIndex, PageParameters pageParameters, CodecModel.LoadOptions options)
        {
            ImageGear.Vector.ImGearVectPage imageGearPage = null;
            int status = -1;
            Dwf.ReadState state = default(Dwf.ReadState);
            // 1024 bytes is 256 palette entries of 4 bytes each, matching the SizeConst the
            // marshaller expects for ReadState.Palette.
            state.Palette = new byte[1024];
            state.Palette[0] = 9;
            ViewerSettings settings = (ViewerSettings)options;
            state.pdrwng = IntPtr.Zero;
            state.lpBuffer = IntPtr.Zero;
            // A file-backed reader passes only the file name, so the native side opens the file
            // itself. Any other stream is copied into a byte array sized by stream.Length, read
            // from the stream's current position.
            if (reader.BaseStream is FileStream)
            {
                FileStream fileStream = (FileStream)reader.BaseStream;
                // ShowHidden is passed as -1 for true and 0 for false.
                status = CadNative.ReadDotnet(fileStream.Name, settings.m_Width, settings.m_FontPath, settings.m_ShowHidden ? -1 : 0, settings.m_BkColor, settings.m_Password, ref state);
            }
            else
            {
                Stream stream = reader.BaseStream;
                byte[] data = new byte[stream.Length];
                stream.Read(data, 0, data.Length);
                status = CadNative.ReadMemoryDotnet(data, data.Length, settings.m_Width, settings.m_FontPath, settings.m_ShowHidden ? -1 : 0, settings.m_BkColor, settings.m_Password, ref state);
            }
            if (status != 0)
            {
                int errorCode = 0;
                byte[] message = new byte[1024];
                // The newest error sits at index GetErrorCount() - 1. Its text is written into the
                // 1024-byte buffer and then converted by NativeText.
                CadNative.GetError(CadNative.GetErrorCount() - 1, ref errorCode, message, message.Length);
                ImageGear.Core.ImGearException.ThrowError(ImageGear.Core.ImGearErrorCodes.INTERNAL_FAILURE, Dwf.NativeText.GetText(message));
            }
            if (state.pdrwng != IntPtr.Zero)
            {
                int[] bitDepths;
                // Color space 1 gets three 8-bit channels and any other ID gets one; for example,
                // ID 1 yields bitDepths {8, 8, 8}.
                if (state.ColorSpaceID == 1)
                {
                    bitDepths = new int[3];
                }
                else
                {
                    bitDepths = new int[1];
                }
                int channel = 0;
                while (channel < bitDepths.Length)
                {
                    bitDepths[channel] = 8;
                    channel++;
                }
                imageGearPage = new ImageGear.Vector.ImGearVectPage(state.Width, state.Height, new ImageGear.Core.ImGearColorSpace((ImageGear.Core.ImGearColorSpaceIDs)state.ColorSpaceID), bitDepths);
                // The page takes the native drawing handle as its vector data, and SavePageCore
                // later reads the same handle back.
                imageGearPage.VectorData.Handle = state.pdrwng;
                // For color space 3 the palette bytes are read four per entry in red, green, blue,
                // reserved order, so entry 2 takes bytes 8 to 11.
                if (state.ColorSpaceID == 3)
                {
                    imageGearPage.DIB.Palette = new ImageGear.Core.ImGearRGBQuad[256];
                    int entry = 0;
                    int offset = 0;
                    while (entry < 256)
                    {
                        imageGearPage.DIB.Palette[entry].Red = state.Palette[offset++];
                        imageGearPage.DIB.Palette[entry].Green = state.Palette[offset++];
                        imageGearPage.DIB.Palette[entry].Blue = state.Palette[offset++];
                        imageGearPage.DIB.Palette[entry].Reserved = state.Palette[offset++];
                        entry++;
                    }
                }
            }
            return imageGearPage;
        }

        /// <summary>
        /// Runs while the lock is already held, so it calls LoadPageCore directly. pageCount
        /// becomes an exclusive end index, so pageIndex 2 with pageCount 3 loads indices 2, 3 and
        /// 4, and a negative pageCount means every page from pageIndex to the total. Null pages are
        /// skipped, so the document may hold fewer pages than requested. LoadPageCore ignores the
        /// index and reads the same reader on each pass.
        /// </summary>
        private ImageGear.Core.ImGearDocument LoadDocumentCore(FileHandle reader, int pageIndex, int pageCount, PageParameters pageParameters, CodecModel.LoadOptions options)
        {
            ImageGear.Core.ImGearDocument imGearDocument = new ImageGear.Core.ImGearDocument();
            if (pageCount < 0)
            {
                pageCount = base.GetTotalPages(reader) - pageIndex;
            }
            pageCount += pageIndex;
            while (pageIndex < pageCount)
            {
                ImageGear.Core.ImGearPage imGearPage = this.LoadPageCore(reader, pageIndex, pageParameters, options);
                if (imGearPage != null)
                {
                    imGearDocument.Pages.Add(imGearPage);
                }
                pageIndex++;
            }
            return imGearDocument;
        }

        /// <summary>
        /// Overrides fill buffer and size with a native buffer and return 0 on success, and
        /// SavePageCore treats any nonzero result as failure. This base version returns 0 and
        /// leaves both untouched.
        /// </summary>
        internal virtual int ExportToBuffer(nint drawing, ref nint buffer, ref int size, string version)
        {
            return 0;
        }

        /// <summary>
        /// The save license is checked before anything else. A vector page with a zero drawing
        /// handle writes nothing.
        /// </summary>
        private void SavePageCore(ImageGear.Core.ImGearPage page, FileHandle writer, int pageNumber, ImGearCompressions compression, ImGearSavingModes savingMode, ImGearSaveOptions saveOptions, CodecModel.LoadOptions options)
        {
            ImageGear.Core.ImGearLicense.ValidateSaveLicense(true);
            if (page is ImageGear.Vector.ImGearVectPage)
            {
                ImageGear.Vector.ImGearVectPage imGearVectPage = (ImageGear.Vector.ImGearVectPage)page;
                IntPtr pdrwng = imGearVectPage.VectorData.Handle;
                if (pdrwng != IntPtr.Zero)
                {
                    ViewerSettings settings = (ViewerSettings)options;
                    IntPtr buffer = IntPtr.Zero;
                    int size = 0;
                    if (this.ExportToBuffer(pdrwng, ref buffer, ref size, settings.m_Version) != 0)
                    {
                        ImageGear.Core.ImGearException.ThrowError(ImageGear.Core.ImGearErrorCodes.INTERNAL_FAILURE);
                    }
                    byte[] data = new byte[size];
                    // The bytes are copied into a managed array and the native buffer is destroyed
                    // before the write, so an exception from writer.Write cannot leave it
                    // allocated.
                    CadNative.CadbufCopyTo(buffer, data);
                    CadNative.CadbufDestroy(buffer);
                    writer.Write(data, 0, data.Length);
                }
            }
            else
            {
                ImageGear.Core.ImGearException.ThrowError(ImageGear.Core.ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE, LineNames.GetString(1539843561));
            }
        }
    }
}
