/*
 * Declares the managed entry points of a native 3D engine library, together with the callback
 * delegate shapes the engine calls back through. Callers register four delegates: one sets a
 * buffer size, one adds texture data a byte at a time, one parses a texture and one encodes a
 * texture. They then call the read or write entry points. Reading fills a ReadState from an
 * in-memory byte array. Writing hands back a native buffer handle that is copied out with
 * U3DBUF_copyto and released with U3DBUF_destroy. After a failure, errors are fetched by index
 * through the error count and error query functions.
 */
using System;
using System.Runtime.InteropServices;
using ImageGear.Core;
using App.Strings;

namespace Dwf
{
    //----------------------------------------------------------------------
    // P/Invoke
    //----------------------------------------------------------------------
    internal class U3dEngine
    {
		/// <summary>
		/// Every import below binds to this one library name, so changing the library means
		/// changing only this constant.
		/// </summary>
		internal const string LibraryName = "igu3d19nu.dll";

        [DllImport(LibraryName, EntryPoint = "U3D_init")]
        internal static extern void U3D_init();

        [DllImport(LibraryName, EntryPoint = "U3D_deinit")]
        internal static extern void U3D_deinit();

        [DllImport(LibraryName, EntryPoint = "U3D_register_setbufsize_proc")]
        internal static extern void U3D_register_setbufsize_proc(
			[MarshalAs(UnmanagedType.FunctionPtr)]SetBufferSizeCallback callback);

        [DllImport(LibraryName, EntryPoint = "U3D_register_addtexdata_proc")]
        internal static extern void U3D_register_addtexdata_proc(
			[MarshalAs(UnmanagedType.FunctionPtr)]AddTexDataCallback callback);

        [DllImport(LibraryName, EntryPoint = "U3D_register_parsetex_proc")]
        internal static extern void U3D_register_parsetex_proc(
			[MarshalAs(UnmanagedType.FunctionPtr)]ParseTexCallback callback);

        [DllImport(LibraryName, EntryPoint = "U3D_register_encodetex_proc")]
        internal static extern void U3D_register_encodetex_proc([MarshalAs(UnmanagedType.FunctionPtr)]EncodeTexCallback callback);

        /// <summary>
        /// Returns 0 on success, as ReadPage checks. The array is marshaled without a fixed size,
        /// so its length is passed separately in bufferSize.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "U3D_read_memory_dotnet")]
        internal static extern int U3D_read_memory_dotnet(
            [MarshalAs(UnmanagedType.LPArray,SizeConst=0)]
			byte[] buffer, 
			int bufferSize, int width, int backgroundColor, float scale,
            ref ReadState state);

        /// <summary>
        /// On return, buffer holds a native handle and bufferSize holds its byte length. WritePage
        /// copies the bytes out with U3DBUF_copyto and then releases the handle with
        /// U3DBUF_destroy.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "U3D_write_dotnet")]
        internal static extern int U3D_write_dotnet(
            IntPtr drawing, int width, 
            ref IntPtr buffer,
			ref int bufferSize);

        [DllImport(LibraryName, EntryPoint = "U3DBUF_copyto")]
        internal static extern void U3DBUF_copyto(
            IntPtr handle,
			byte[] output,
			int size);

        [DllImport(LibraryName, EntryPoint = "U3DBUF_destroy")]
        internal static extern void U3DBUF_destroy(
            IntPtr handle);

        /// <summary>
        /// A nonzero result means the header bytes were recognised. Its caller passes IntPtr.Zero
        /// as the first argument.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "U3D_detect")]
        internal static extern int U3D_detect(
            IntPtr reserved, 
			[MarshalAs(UnmanagedType.LPArray, SizeConst = 0)]
			byte[] buffer,
			uint bufferSize);

        [DllImport(LibraryName, EntryPoint = "U3D_set_license_info")]
        internal static extern int U3D_set_license_info(
			[MarshalAs(UnmanagedType.LPStr)] string licenseInfo);

        [DllImport(LibraryName, EntryPoint = "U3D_get_error_count")]
        internal static extern int U3D_get_error_count();

        /// <summary>
        /// Fills errorCode and writes the message as bytes into the caller's array, limited to
        /// bufferSize. ReadPage passes U3D_get_error_count() - 1 to fetch the last entry.
        /// </summary>
        [DllImport(LibraryName, EntryPoint = "U3D_get_error")]
        internal static extern int U3D_get_error(int index, ref int errorCode, 
			byte[] message,
			int bufferSize);

        internal static ႳႳႳ.LicenseInfo FormatInfo =
                    new ႳႳႳ.LicenseInfo(App.Plotting.LineNames.GetString(1539843556), ImGearVersion.VersionString);

        //-----------------------------------------------------------------------
        // Method to read / write / encode memory
		// *****************************
		internal delegate uint ParseTexCallback(
		[MarshalAs(UnmanagedType.LPArray,SizeConst=0)] 
        ref byte[] pixels);
		//
		internal delegate void AddTexDataCallback(
        byte value);
		//
		internal delegate void SetBufferSizeCallback(uint size);
		//
		internal delegate uint EncodeTexCallback(uint width, uint height, uint format,
		[MarshalAs(UnmanagedType.LPArray,SizeConst=0)]
		ref byte[] output);
		// *****************************
    }
}
