/*
 * Declares the extra load options a CAD viewer read carries on top of CodecModel.LoadOptions, and
 * the P/Invoke entry points into the native CAD library. Files are read by name through ReadDotnet
 * or from memory through ReadMemoryDotnet, and both fill a caller-supplied Dwf.ReadState by
 * reference. WriteDotnet hands back a native buffer pointer and its size by reference, and
 * CadbufCopyTo and CadbufDestroy take that same kind of pointer.
 */
using System;
using System.Runtime.InteropServices;

namespace App.Plotting
{
	internal class ViewerSettings: CodecModel.LoadOptions
	{
		public int m_Width;
		public bool m_ShowHidden = false;
		public int m_BkColor;
		/// <summary>
		/// A null string here marshals to a null pointer when passed as szFontPath or szPassword.
		/// </summary>
		public string m_FontPath = null;
		public string m_Password = null;
		public string m_Version = null;
	}

	internal class CadNative
	{
		// how we call these DLL functions in managed code
        internal const string LibraryName = "igcad19nu.dll"; 

		[DllImport(LibraryName, EntryPoint="CAD_init")]
		internal static extern void Init();

		/// <summary>
		/// LPStr sends each string as a null-terminated ANSI string, and the flags are passed as
		/// C-style Int32 values, not bool.
		/// </summary>
		[DllImport(LibraryName, EntryPoint="CAD_read_dotnet")]
		internal static extern Int32 ReadDotnet(
			[MarshalAs(UnmanagedType.LPStr)]string szFileName,
			Int32 format,
			[MarshalAs(UnmanagedType.LPStr)]string szPassword,
			Int32 width,
			Int32 clearScr,
			[MarshalAs(UnmanagedType.LPStr)]string szFontPath,
			ref Dwf.ReadState dibPtr);

		/// <summary>
		/// Only a pointer to the array's first element is passed, so bufSize is the native side's
		/// only length bound.
		/// </summary>
		[DllImport(LibraryName, EntryPoint="CAD_read_memory_dotnet")]
		internal static extern Int32 ReadMemoryDotnet(
			[MarshalAs(UnmanagedType.LPArray)]byte[] buffer,
			Int32 bufSize,
			Int32 format,
			[MarshalAs(UnmanagedType.LPStr)]string szPassword,
			Int32 width,
			Int32 clearScr,
			[MarshalAs(UnmanagedType.LPStr)]string szFontPath,
			ref Dwf.ReadState dibPtr);

		/// <summary>
		/// bufPtr and bufferSize go in by reference so the native side can write the result buffer
		/// and its length into them.
		/// </summary>
		[DllImport(LibraryName, EntryPoint="CAD_write_dotnet")]
		internal static extern Int32 WriteDotnet(
			IntPtr dibPtr,
			ref IntPtr bufPtr,
			ref Int32 bufferSize,
			[MarshalAs(UnmanagedType.LPStr)]string szPassword,
			Int32 format);


		/// <summary>
		/// No length is passed, so the managed array gives the native copy no bound.
		/// </summary>
		[DllImport(LibraryName, EntryPoint="CADBUF_copyto")]
		internal static extern void CadbufCopyTo(
			IntPtr bufPtr,
			[MarshalAs(UnmanagedType.LPArray)]byte[] buffer);


		[DllImport(LibraryName, EntryPoint="CADBUF_destroy")]
		internal static extern void CadbufDestroy(IntPtr bufPtr);

		[DllImport(LibraryName, EntryPoint="DWG_detect")]
		internal static extern Int32 DwgDetect(IntPtr fhd, 
			[MarshalAs(UnmanagedType.LPArray)]byte[] buffer, 
			UInt32 bufSize);

		[DllImport(LibraryName, EntryPoint="DXF_detect")]
		internal static extern Int32 DxfDetect(IntPtr fhd, [MarshalAs(UnmanagedType.LPArray)]byte[] buffer, UInt32 bufSize);

		[DllImport(LibraryName, EntryPoint="CAD_set_license_info")]
		internal static extern Int32 SetLicenseInfo([MarshalAs(UnmanagedType.LPStr)]string info);

		[DllImport(LibraryName, EntryPoint="CAD_get_error_count")]
		internal static extern Int32 GetErrorCount();

		/// <summary>
		/// msg is a caller-allocated byte array of len bytes, and turning those bytes into a string
		/// is left to the caller.
		/// </summary>
		[DllImport(LibraryName, EntryPoint="CAD_get_error")]
		internal static extern Int32 GetError(Int32 n, ref Int32 code, [MarshalAs(UnmanagedType.LPArray)]byte[] msg, Int32 len);


		/// <summary>
		/// Built once when the type initializes, from a string looked up by a numeric key and the
		/// ImageGear version string.
		/// </summary>
		internal static ႳႳႳ.LicenseInfo Default = new ႳႳႳ.LicenseInfo(App.Plotting.LineNames.GetString(1539843567), ImageGear.Core.ImGearVersion.VersionString);
	}
}//namespace
