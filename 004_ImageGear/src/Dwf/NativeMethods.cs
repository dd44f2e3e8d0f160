/*
 * Declares the entry points into one native DWF library, with no managed logic of its own. A
 * caller can test a byte buffer with DWFDetect, open a reader handle, count its pages, query each
 * page's type and read raster or vector content. A writer is created from an existing reader
 * handle, writes content, and hands its output back through FlushInternalBuffer into a managed
 * buffer. Native errors are read by count and index, then cleared.
 */
using System;
using System.Runtime.InteropServices;
using App.Strings;
using ႳႳႳ;

namespace Dwf
{
    internal class NativeMethods
	{
        /// <summary>
        /// Every DllImport below binds to this single constant, so renaming the library changes all
        /// entry points at once.
        /// </summary>
        internal const string  LibraryName = "igDWF19nu.dll";
        
		[DllImport(LibraryName,EntryPoint="DWFDetect")]
        internal static extern int DWFDetect([MarshalAs(UnmanagedType.LPArray)]byte[] buffer, int bufferSize);
			
		[DllImport(LibraryName,EntryPoint="DWFCreateReader")]
        internal static extern IntPtr CreateReader([MarshalAs(UnmanagedType.LPArray)]byte[] streamDescriptor, int bufferSize, int options);
		
		[DllImport(LibraryName,EntryPoint="DWFDestroyReader")]
        internal static extern void DestroyReader(IntPtr readerHandle);
			
		[DllImport(LibraryName,EntryPoint="DWFGetPageCount")]
        internal static extern int GetPageCount(IntPtr readerHandle);
			
		[DllImport(LibraryName,EntryPoint="DWFGetPageType")]
        internal static extern void GetPageType(IntPtr readerHandle, int page, ref int type, ref int isVector);
			
		[DllImport(LibraryName,EntryPoint="DWFReadRasterPage")]
        internal static extern void ReadRasterPage(IntPtr readerHandle, int page, [MarshalAs(UnmanagedType.LPArray)]byte[] buffer, int bufferSize);
			
		[DllImport(LibraryName,EntryPoint="DWFReadVectorPage")]
        internal static extern void ReadVectorPage(IntPtr readerHandle, int page, ref IntPtr objects, ref int count, ref int longestWord);
			
		[DllImport(LibraryName,EntryPoint="DWFCreateWriter")]
        internal static extern IntPtr CreateWriter(IntPtr readerHandle, int pageIndices, int count, int jpegQuality, [MarshalAs(UnmanagedType.LPArray)]byte[] outFilename, int outFilenameLength);

        [DllImport(LibraryName,EntryPoint="DWFDestroyWriter")]
        internal static extern IntPtr DestroyWriter(IntPtr writerHandle);
		
		[DllImport(LibraryName,EntryPoint="DWFWriteContent")]
        internal static extern int WriteContent(IntPtr writerHandle);

        [DllImport(LibraryName, EntryPoint = "DWFFlushInternalBuffer")]
        internal static extern void FlushInternalBuffer(IntPtr writerHandle, [MarshalAs(UnmanagedType.LPArray)]byte[] buffer, int bufferSize, int offset);
		
		[DllImport(LibraryName,EntryPoint="DWFGetErrorCount")]
        internal static extern int GetErrorCount();

        [DllImport(LibraryName,EntryPoint="DWFGetError")]
        internal static extern int GetError(int index, ref int code, [MarshalAs(UnmanagedType.LPArray)]byte[] message, int messageSize);

        [DllImport(LibraryName,EntryPoint="DWFClearErrors")]
        internal static extern void ClearErrors();

		/// <summary>
		/// Built once when the type is first used, pairing a looked-up string with the ImageGear
		/// version string.
		/// </summary>
		static internal LicenseInfo VersionCheck = new LicenseInfo(App.Plotting.LineNames.GetString(1539843554), ImageGear.Core.ImGearVersion.VersionString);
	}
}
