/*
 * Connects a native 3D format to the toolkit's format filter model. It detects the format from a
 * 256-byte header, loads a file as one vector page backed by a native drawing handle, and saves a
 * vector page by letting the native engine serialize that handle. The engine also works with
 * raster textures through four registered callbacks. AllocateBuffer and AddTexData fill
 * textureBuffer. Then ParseTexture decodes that buffer as an image into a power-of-two RGBA
 * texture, or EncodeTexture compresses raw RGBA from it into BMP, JPEG or PNG. Because
 * textureBuffer and texturePosition are shared instance state and registration is global to the
 * native library, registration, detection, loading and saving each run under one static lock.
 * MeshData is a separate fixed-capacity holder for vertex, edge and polygon index arrays.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Collections;
using ImageGear.Core;
using ImageGear.Formats;
using ImageGear.Vector;
using App.Strings;
using App.Plotting;

namespace Dwf
{
	internal class U3dFormat : FormatPlugins.FormatFilter
    {
        //---------------------------------------------------------------------
        // Data
        //---------------------------------------------------------------------
        private byte[] textureBuffer;
        /// <summary>
        /// Next write index into textureBuffer. AllocateBuffer resets it to 0, and each AddTexData
        /// call advances it by one.
        /// </summary>
        private uint texturePosition;

		//
		// Read/Write delegates
		//
		internal U3dEngine.SetBufferSizeCallback SetBufferSizeProc;
		/// <summary>
		/// All four delegate fields are handed to native code as function pointers. Holding them
		/// here keeps them referenced for as long as this object lives, since a function pointer
		/// alone does not keep a delegate from being garbage-collected.
		/// </summary>
		internal U3dEngine.AddTexDataCallback AddTexDataProc;
		internal U3dEngine.ParseTexCallback ParseTexProc;
		internal U3dEngine.EncodeTexCallback EncodeTexProc;

		//
		// Constructor
		//
		public U3dFormat()
		{
            //
            // Basic information about file format.
            //
			InitFormatInfo();

            //
            // Supported format parameters.
            //
			InitParameters();

            //
            // Create file format's delegates.
            //
            SetBufferSizeProc = new U3dEngine.SetBufferSizeCallback(AllocateBuffer);
            // The delegates must be assigned before RegisterNativeCallbacks runs, because
            // registration passes these field values. A field still null would be marshaled as a
            // null function pointer.
            AddTexDataProc = new U3dEngine.AddTexDataCallback(AddTexData);
            ParseTexProc = new U3dEngine.ParseTexCallback(ParseTexture);
            EncodeTexProc = new U3dEngine.EncodeTexCallback(EncodeTexture);

            // Registration changes process-wide native state. It therefore takes the same static
            // lock as detection, loading and saving, so it cannot interleave with those native
            // calls made from this class.
            lock (m_LockObject)
            {
                RegisterNativeCallbacks();
            }
		}

        /// <summary>
        /// Being static, this single lock serialises native calls across every instance of this
        /// class. Being public, it can also be taken from outside the class.
        /// </summary>
        public static object m_LockObject = new object();

        //---------------------------------------------------------------------
        // One-time initialization
        //---------------------------------------------------------------------
		internal void RegisterNativeCallbacks()
		{
            //
            // Register the callbacks of the engine
            //
			try
			{
                // An exception from any registration is caught and dropped, so construction still
                // succeeds. Any registrations after the one that failed are skipped.
                U3dEngine.U3D_register_setbufsize_proc(this.SetBufferSizeProc);
                U3dEngine.U3D_register_addtexdata_proc(AddTexDataProc);
                U3dEngine.U3D_register_parsetex_proc(ParseTexProc);
                U3dEngine.U3D_register_encodetex_proc(EncodeTexProc);
			}
            catch (Exception)
            {
			}
		}

        //---------------------------------------------------------------------
        // InitFormatInfo.
        //---------------------------------------------------------------------
        private void InitFormatInfo()
        {
            //
            // Basic information about the format.
            //
            m_ID = ImGearFormats.ImGearFormatU3D;
            m_Name = LineNames.GetString(1539843558);
            m_FullName = LineNames.GetString(1539843559);
            m_DefaultExtension = LineNames.GetString(1539843556);
            m_MIMEType = LineNames.GetString(1539843559);
        }

        //---------------------------------------------------------------------
        // InitParameters.
        //---------------------------------------------------------------------
        private void InitParameters() 
        {
            //
            // Supported collection parameters.
            //
            m_Parameters.Add(new ImGearControlParameter(LineNames.GetString(1539843557), (object)0));
            m_Parameters.Add(new ImGearControlParameter(LineNames.GetString(1539843556), (object)512));

            //
            // Internal parameters.
            //
            m_InternalParameters.Add(new ImGearControlParameter(LineNames.GetString(1539843559), (object)1f));
        }

        //---------------------------------------------------------------------
        // CreateDefaultOptions.
        //---------------------------------------------------------------------
		public override CodecModel.LoadOptions CreateDefaultOptions()
		{
			// Builds the options object that ReadPage and WritePage cast their context to. Each
			// value is unboxed with an exact cast, so a parameter whose value holds another
			// numeric type throws InvalidCastException here.
			RenderSettings settings = new RenderSettings();
            settings.m_BkColor = (int)m_Parameters.GetByName(LineNames.GetString(1539843557)).Value;
            settings.m_Width = (int)m_Parameters.GetByName(LineNames.GetString(1539843554)).Value;
            settings.Scale = (float)m_InternalParameters.GetByName(LineNames.GetString(1539843555)).Value;
            return settings;
        }

        //-----------------------------------------------------------------------
        // IsSignatureValid.
        //-----------------------------------------------------------------------
		public override bool IsSignatureValid(ToolkitModules.FileHandle reader)
		{
            //
            // Checks if it is file of the supported format.
            //
            try
            {
                // Detection calls into the native engine, so it runs under the shared lock.
                lock (m_LockObject)
				{
					return DetectFormat(reader);
				}
			}
            catch (System.IO.EndOfStreamException)
			{
				// An EndOfStreamException goes to the caller unchanged. Every other exception is
				// reported as a warning, and the file is treated as not matching.
				throw;
			}
			catch (Exception exception)
			{
				ImGearWarning.Report(ImGearErrorCodes.CANT_DETECT_FORMAT, exception.Message);
				return false;
			}
		}

		private bool DetectFormat(ToolkitModules.FileHandle reader)
		{
			// Exactly 256 bytes are read from the current position and passed with their length.
			// The native detector returns nonzero for a match.
			byte[] header = new byte[256];
			reader.ReadFully(header, 0, 256);
			bool isValid = ! (U3dEngine.U3D_detect(System.IntPtr.Zero, header, 256) == 0);
		    // Rewinds to the start whatever the result, so the next reader begins at byte 0.
		    // ReadPage reads the base stream from its current position.
		    reader.Seek(0, FormatCapabilities.StreamPosition.BEGIN);
			return isValid; 
		}

        //-----------------------------------------------------------------------
        // GetPageCount.
        //-----------------------------------------------------------------------
		public override int GetPageCount(ToolkitModules.FileHandle reader, CodecModel.LoadOptions context)
		{
            // 
            // Returns the number of pages in the file
            //
			return 1;
		}

        //-----------------------------------------------------------------------
        // LoadRasterPage.
        //-----------------------------------------------------------------------
		public override ImGearRasterPage LoadRasterPage(ToolkitModules.FileHandle reader, int pageNumber, PageLoading.PageParameters parameters, CodecModel.LoadOptions context)
		{
            //
            // This format doesn't support that kind of a page, so return null.
            // 
			return null;
		}

        //-----------------------------------------------------------------------
        // LoadPage.
        //-----------------------------------------------------------------------
		public override ImGearPage LoadPage(ToolkitModules.FileHandle reader, int pageNumber, PageLoading.PageParameters parameters, CodecModel.LoadOptions context)
		{
			// ImGearException propagates to the caller. Any other exception, such as a context
			// that is not a RenderSettings, becomes a warning, and null is returned.
			try
			{
                lock (m_LockObject)
				{
					return ReadPage(reader, pageNumber, parameters, context);
				}
			}
			catch (ImGearException imGearException)
			{
				throw imGearException;
			}
			catch (Exception exception)
			{
				ImGearWarning.Report(ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE, exception.Message);
				return null;
			}
		}

        //-----------------------------------------------------------------------
        // SavePage.
        //-----------------------------------------------------------------------
		public override void SavePage(ImGearPage page, ToolkitModules.FileHandle stream, int pageNumber, ImGearCompressions compression, ImGearSavingModes savingMode, ImGearSaveOptions options, CodecModel.LoadOptions context)
		{
			// Same pattern as LoadPage: toolkit exceptions propagate, while any other exception is
			// reported as a warning and the method returns normally.
			try
			{
                lock (m_LockObject)
				{
					this.WritePage(page, stream, pageNumber, compression, savingMode, options, context);
				}
			}
			catch (ImGearException imGearException)
			{
				throw imGearException;
			}
			catch (Exception exception)
			{
				ImGearWarning.Report(ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE, exception.Message);
			}
		}

        //-----------------------------------------------------------------------
        // LoadDocument.
        //-----------------------------------------------------------------------
		public override ImGearDocument LoadDocument(ToolkitModules.FileHandle reader, int firstPage, int pageCount, PageLoading.PageParameters parameters, CodecModel.LoadOptions context)
		{
			// Only page 0 is loaded; firstPage and pageCount are not used. Whatever LoadPage
			// returns, including null after a reported warning, is added as the single page.
			ImGearDocument document = new ImGearDocument();
			document.Pages.Add(this.LoadPage(reader, 0, parameters, context));
			return document;
		}

        //-----------------------------------------------------------------------
        // SaveDocument.
        //-----------------------------------------------------------------------
		public override void SaveDocument(ImGearDocument document, ToolkitModules.FileHandle stream, int pageIndex, ImGearCompressions compression, ImGearSavingModes savingMode, ImGearSaveOptions options, CodecModel.LoadOptions context)
		{
            // An index past the last page saves nothing and raises no error. For example, a
            // one-page document with pageIndex 1 returns here.
            if (document.Pages.Count <= pageIndex)
                return;

            // The page number is fixed at 1; WritePage does not read it.
            this.SavePage(document.Pages[pageIndex], stream, 1, compression, savingMode, options, context);
		}

        //-----------------------------------------------------------------------
        // CanSavePage.
        //-----------------------------------------------------------------------
		public override bool CanSavePage(ImGearPage page, ImGearCompressions compression, ImGearSaveOptions options)
		{
            //
            // Checks if given parameters compatible with the supported format.
            //
			return true;
		}

        //-----------------------------------------------------------------------
        // WritePage.
        //-----------------------------------------------------------------------
		private void WritePage(ImGearPage page, ToolkitModules.FileHandle stream, int pageNumber, ImGearCompressions compression, ImGearSavingModes savingMode, ImGearSaveOptions options, CodecModel.LoadOptions context)
		{
            //
            // Check license validity
            //
            ImGearLicense.ValidateSaveLicense(true);

			// Only a vector page carries the native drawing handle that the engine serializes. The
			// return after ThrowError ends the method if that call returns.
			if ( ! (page is ImGearVectPage))
            {
                ImGearException.ThrowError(ImGearErrorCodes.INVALID_TYPE, LineNames.GetString(1539843556));
                return;
            }

			ImGearVectPage vectPage = (ImGearVectPage)page;
			IntPtr drawing = vectPage.VectorData.Handle;
			// The loop body runs at most once: a zero handle writes nothing, and the break ends
			// the loop after one write.
			while (drawing != IntPtr.Zero)
			{
				// The context must be the RenderSettings built by CreateDefaultOptions. Only its
				// width is passed to the writer.
				RenderSettings settings = (RenderSettings)context;
    			IntPtr buffer = IntPtr.Zero; int bufferSize =  0;
				// The engine allocates the output itself and reports its handle and size through
				// the ref arguments.
				U3dEngine.U3D_write_dotnet(drawing, settings.m_Width, ref buffer, ref bufferSize);
				byte[] output = new byte[bufferSize];
				// The bytes are copied into managed memory before the native buffer is destroyed.
				// Reversing the two calls would copy from a released handle.
				U3dEngine.U3DBUF_copyto(buffer, output, bufferSize);
				U3dEngine.U3DBUF_destroy(buffer);

                // The whole serialized drawing is written in one call at the stream's current
                // position.
                stream.Write(output, 0, output.Length);	

				break;
			}
		}

        //-----------------------------------------------------------------------
        // ReadPage.
        //-----------------------------------------------------------------------
        private ImGearPage ReadPage(ToolkitModules.FileHandle reader, int pageNumber, PageLoading.PageParameters parameters, CodecModel.LoadOptions context)
        {
            ImGearVectPage page = null;
            int result = -1;

            ReadState state = new ReadState();

            RenderSettings settings = (RenderSettings)context;

            // Both pointers start at zero so the check below can tell whether the engine produced
            // a drawing.
            state.pdrwng = IntPtr.Zero;
            state.lpBuffer = IntPtr.Zero;

            // The engine parses from a byte array, so the base stream is read into an array sized
            // by its total length.
            byte[] data = new byte[reader.BaseStream.Length];
            reader.BaseStream.Read(data, 0, data.Length);
            // Width, background colour and scale from the options are passed to the engine. It
            // writes the drawing handle, the page size and the colour space ID back into state.
            result = U3dEngine.U3D_read_memory_dotnet(data, data.Length, settings.m_Width, settings.m_BkColor, settings.Scale, ref state);

            // 0 means success. A success that leaves the drawing handle at zero still returns
            // null.
            if (result == 0)
            {
                if (state.pdrwng != IntPtr.Zero)
                {
                    // Three channels of 8 bits each are declared for the page, whatever colour
                    // space ID the engine reports.
                    int[] channelDepths = new int[3];
                    for (int i = 0; i < channelDepths.Length; i++)
                    {
                        channelDepths[i] = 8;
                    }

                    page = new ImGearVectPage(state.Width, state.Height, new ImGearColorSpace((ImGearColorSpaceIDs)state.ColorSpaceID), channelDepths);
                    // The page now holds the native drawing handle, which WritePage later reads
                    // back from VectorData.
                    page.VectorData.Handle = state.pdrwng;
                }
            }
            else
            {
                int errorCode = 0;
                byte[] errorMessage = new byte[1024];

                // Only the last entry in the engine's error list is fetched, into a 1024-byte
                // buffer that NativeText turns into the exception message.
                U3dEngine.U3D_get_error(U3dEngine.U3D_get_error_count() - 1, ref errorCode, errorMessage, errorMessage.Length);
                ImGearException.ThrowError(ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE, NativeText.GetText(errorMessage));
            }

            return page;
        }

        //-----------------------------------------------------------------------
        // NextPowerOfTwo.
        //-----------------------------------------------------------------------
		static private uint NextPowerOfTwo(uint value)
		{
			// Returns the smallest power of two that is at least value: 300 gives 512, 256 gives
			// 256, and 0 or 1 give 1. The loop stops after 31 doublings, so any value above 2^31
			// returns 2^31, which is below the input.
			uint power = 1;
			uint shift = 0;
			while (shift < 31)
			{
				if (power >= value)
					return power;
				power <<= 1;
                shift ++;
			}

			return power;
		}


        /// <summary>
        /// Initiates the data buffer
        /// </summary>
        /// <param name="bufSize">The data buffer size</param>
        public void AllocateBuffer(uint bufSize)
        {
            // The engine calls this before texture bytes arrive. It replaces any previous buffer
            // and restarts writing at index 0, so for each texture it must come before the
            // AddTexData calls.
            textureBuffer = new byte[bufSize];
            texturePosition = 0;
        }

        /// <summary>
        /// Adds data to the buffer
        /// </summary>
        /// <param name="chByte">A byte data to add</param>
        private void AddTexData(byte chByte)
        {
            // Stores one byte per call at the next position. A call past the size given to
            // AllocateBuffer throws IndexOutOfRangeException, and a call before any allocation
            // throws NullReferenceException.
            textureBuffer[texturePosition++] = chByte;
        }

        //-----------------------------------------------------------------------
        // ParseTexture.
        //-----------------------------------------------------------------------
        private uint ParseTexture(
		[MarshalAs(UnmanagedType.LPArray,SizeConst=0)]
		ref byte[] pixels)
		{
            ImGearArrayRef rowRef;

            //
            // Get raster of the image
            //
            MemoryStream stream = new System.IO.MemoryStream(this.textureBuffer);
            // The bytes collected through AddTexData are read as a complete image file, and page 0
            // is loaded.
            ImGearPage image = ImGearFileFormats.LoadPage(stream, 0);

            //
            // Get the image properties.
            //
            int width = image.DIB.Width;
            int height = image.DIB.Height;

            //
            // Find the power of two for the texture sizes
            //
            if (width <= 0 || height <= 0 || width > 0xFFFF || height > 0xFFFF)
                throw new InvalidDataException();

            // Sides are limited to 0xFFFF before rounding up, but rounding can still reach 65536,
            // which the next check rejects. The largest accepted side is therefore 32768. For
            // example, a 300 x 200 image becomes a 512 x 256 texture.
            int textureWidth = (int)NextPowerOfTwo((uint)width);
            int textureHeight = (int)NextPowerOfTwo((uint)height);

            //
            // The texture sizes are returned packed into 16 bits each.
            //
            if (textureWidth > 0xFFFF || textureHeight > 0xFFFF)
                throw new InvalidDataException();

            //
            // Create a buffer for pixel data. 4 equals to RGBA.
            //
            long requiredSize = 4L * textureWidth * textureHeight;
            // The product is computed as long so it cannot wrap. For example, 512 x 256 gives
            // 524288 bytes, while 32768 x 32768 gives 4294967296, which is above int.MaxValue and
            // is rejected.
            if (requiredSize > int.MaxValue)
                throw new InvalidDataException();
            uint bufferSize = (uint)requiredSize;
            // A new array is zero-filled, so padding outside the image's own width and height
            // stays at all-zero RGBA.
            pixels = new byte[bufferSize];

            ArrayList ArrayList = new ArrayList();
            // The only target pixel format allowed is 8-bit RGBA, which is why the copy below
            // takes 4 bytes per pixel from each converted row.
            ArrayList.Add(new CodecColorSpaces.ColorSpaceEntry(ImGearColorSpaceIDs.RGBA, 8, 0, null));

            PageWriting.PageWriter.SaveConversionOptions conversionOptions = new PageWriting.PageWriter.SaveConversionOptions();
            conversionOptions.CompleteConstruction = true;
            conversionOptions.ConversionMode = ImGearRasterConversionModes.ImGearRasterConversionModeDefault;
            conversionOptions.SupportedPixelFormats = ArrayList;
            conversionOptions.StandardizeColorSpace = true;

            PageWriting.PageWriter converter = ColorConversion.ColorSpaceBuilder.Convert(image, conversionOptions);

            //
            // Create the texture
            //
            for (int row = 0; row < height; row++)
            {
                // Each converted row is copied into the top-left part of the texture, starting at
                // 4 * row * textureWidth. For a 300-pixel image in a 512-wide texture, row 1
                // starts at byte 2048, and only its first 1200 bytes are filled.
                rowRef = converter.GetRaster(image.DIB, row, converter);
                byte[] rowData = (byte[])rowRef.Content;
                int sourceIndex = rowRef.Offset;

                int targetIndex = (int)(4 * row * textureWidth);
                for (int column = 0; column < 4 * width; column++)
                {
                    pixels[targetIndex++] = rowData[sourceIndex++];
                }
            }

            // Width goes in the high 16 bits and height in the low 16 bits, so 512 x 256 returns
            // 0x02000100. The earlier 0xFFFF check keeps each side within its 16 bits.
            return (uint)(textureWidth << 16 | textureHeight);
        }

        //-----------------------------------------------------------------------
        // EncodeTexture.
        //-----------------------------------------------------------------------
        private uint EncodeTexture(uint width, uint height, uint format,
            [MarshalAs(UnmanagedType.LPArray, SizeConst = 0)]
			ref byte[] output)
		{
            ImGearSavingFormats savingFormat = ImGearSavingFormats.ImGearSavingFormatBMP;
            ImGearArrayRef rowRef;

            int[] channelDepths = { 8, 8, 8, 8 };

            // The raster has four RGBA channels of 8 bits, matching the 4 bytes per pixel read
            // from textureBuffer.
            ImGearRasterPage page = new ImGearRasterPage((int)width, (int)height, new ImGearColorSpace(ImGearColorSpaceIDs.RGBA), channelDepths, true);

            // Format 40 selects JPEG and 21 selects PNG; any other value keeps the BMP default.
            if (format == 40)
                savingFormat = ImGearSavingFormats.ImGearSavingFormatJPG;
            else if (format == 21)
                savingFormat = ImGearSavingFormats.ImGearSavingFormatPNG;

            // Source bytes are taken one after another from textureBuffer, 4 * width per row with
            // no padding. The buffer must therefore hold at least 4 * width * height bytes, which
            // is 16 for a 2 x 2 texture. Each row is written at its raster row's own offset.
            int sourceIndex = 0;
            for (int row = 0; row < height; row++)
            {
                rowRef = page.DIB.GetRaster(row);
                byte[] rowData = (byte[])rowRef.Content;
                int rowOffset = rowRef.Offset;
                for (int column = 0; column < (4 * width); column++)
                {
                    rowData[rowOffset++] = textureBuffer[sourceIndex++];
                }
            }

            MemoryStream stream = new System.IO.MemoryStream();
            // Encoding happens in memory, and the stream's length after saving is the encoded
            // size.
            ImGearFileFormats.SavePage(page, stream, 0, ImGearSavingModes.OVERWRITE, savingFormat);

            uint size = (uint)stream.Length;
            output = new byte[size];

            // Reading starts from the current position, so the stream is rewound first.
            stream.Seek(0, SeekOrigin.Begin);
            stream.Read(output, 0, (int)size);

            // The byte count is the return value, and the bytes themselves go back through the ref
            // array.
            return size;
        }


		//-----------------------------------------------------------------------
		// Page description structure.
		//-----------------------------------------------------------------------
		private class RenderSettings : CodecModel.LoadOptions
		{
			/// <summary>
			/// The native reader receives width, background colour and Scale; the writer uses only
			/// width.
			/// </summary>
			public int m_Width;
			public int m_BkColor;
			internal float Scale;
		}
	}

    //----------------------------------------------------------------------
    // Store 3D object model in a structure
    //----------------------------------------------------------------------
    internal sealed class MeshData
    {
        /// <summary>
        /// Capacities are fixed at 8 vertices, 12 edges and 30 polygon entries. The constructor
        /// accepts input arrays only when they have exactly these lengths.
        /// </summary>
        private const int MaxVertices = 8; // space for vertices
        private const int MaxEdges = 12; // number of edges
        private const int MaxPolygons = 30; // number of polygons

        /// <summary>
        /// Number of vertices.
        /// </summary>
        public int nverts;
        /// <summary>
        /// Vertices's array.
        /// </summary>
        public int[] verts;
        /// <summary>
        /// Number of edges.
        /// </summary>
        public int nedges;
        /// <summary>
        /// Edges's array.
        /// </summary>
        public int[] edges;
        /// <summary>
        /// Number of polygons.
        /// </summary>
        public int npolys;
        /// <summary>
        /// Polygons's array.
        /// </summary>
        public int[] polys;
        // ----------------------------------------------------------------------
        public MeshData(int vertexCount, int[] vertices, 
            int edgeCount, int[] edgeList, int polygonCount, int[] polygonList)
        {
            // Counts start at 0 and all arrays start zeroed, so rejected input leaves an empty
            // mesh rather than partial data.
            nverts = nedges = npolys = 0;
            verts = new int[MaxVertices];

            edges = new int[MaxEdges];
            polys = new int[MaxPolygons];

            for (int i = 0; i < MaxVertices; i++)
            {
                verts[i] = 0;
            }
            for (int i = 0; i < MaxEdges; i++)
            {
                edges[i] = 0;
            }
            for (int i = 0; i < MaxPolygons; i++)
            {
                polys[i] = 0;
            }

            // Any length mismatch returns here with every count at 0, and a null array throws
            // NullReferenceException at its Length check.
            if (vertices.Length != MaxVertices)
                return;
            if (edgeList.Length != MaxEdges)
                return;
            if (polygonList.Length != MaxPolygons)
                return;

            // Counts are stored as given, without being compared to the array capacities.
            nverts = vertexCount;
            nedges = edgeCount;
            npolys = polygonCount;

            for (int i = 0; i < MaxVertices; i++)
            {
                verts[i] = vertices[i];
            }

            for (int i = 0; i < MaxEdges; i++)
            {
                edges[i] = edgeList[i];
            }

            for (int i = 0; i < MaxPolygons; i++)
            {
                polys[i] = polygonList[i];                
            }
        // ----------------------------------------------------------------------
        }
    }
}
