using ImageGear.Core;
using App.Plotting;
using Dwf;

namespace ImageGear.Formats.CAD
{
	/// <summary>
	/// Static class that provides creation methods for the CAD formats.
	/// </summary>
	public sealed class ImGearCAD
	{
		/// <summary>
		/// Runs before any native setup, so a missing data licence throws NOT_LICENSED
		/// and no helper library is touched.
		/// </summary>
		private static void CreateCAD()
		{
			ImGearLicense.ApplyLicense(ToolkitModules.ToolkitModule.Data, 10);

			if (!ImGearLicense.VerifyLicense())
				ImGearException.ThrowError(ImGearErrorCodes.NOT_LICENSED, "The CAD services failed because the required data for the requested decompression technology is not licensed.");
		}

		/// <summary>
		/// Function that creates a new DWG format object.
		/// </summary>
		public static IImGearFormat CreateDWGFormat()
		{
			// An empty path is passed on as the library folder; the native helpers receive it
			// unchanged.
			return CreateDWGFormat("");
		}

		/// <summary>
		/// Function that creates a new DWG format object.
		/// </summary>
		public static IImGearFormat CreateDWGFormat(string libraryPath)
		{
			CreateCAD();

			// DWG and DXF creation share FormatLocks.m_LockObject, so the process-wide native path
			// and licence setup never runs for both at once.
			lock (FormatLocks.m_LockObject)
			{
				return Create3DDWGFormat(libraryPath);
			}
		}

		/// <summary>
		/// Function that creates a new DXF format object.
		/// </summary>
		public static IImGearFormat CreateDXFFormat()
		{
			return CreateDXFFormat("");
		}

		/// <summary>
		/// Function that creates a new DXF format object.
		/// </summary>
		public static IImGearFormat CreateDXFFormat(string libraryPath)
		{
			CreateCAD();

			lock (FormatLocks.m_LockObject)
			{
				return Create3DDXFFormat(libraryPath);
			}
		}

		private static IImGearFormat Create3DDWGFormat(string libraryPath)
		{
			CadNative.Default.SetPath(libraryPath);
		
			// Init follows SetPath so the CAD library is loaded from the chosen folder.
			CadNative.Init();

			NativeVectorMethods.VersionInfo.SetPath(libraryPath);

			// The vector helpers and the CAD library both receive the same ConfigText; the vector
			// helpers are set up first.
			NativeVectorMethods.GpbVectSetLicenseInfo(NativeVectorMethods.ConfigText);
			CadNative.SetLicenseInfo(NativeVectorMethods.ConfigText);

			return new DwgFormat();
		}

		private static IImGearFormat Create3DDXFFormat(string libraryPath)
		{
			// Same steps in the same order as the DWG path; only the returned object differs.
			CadNative.Default.SetPath(libraryPath);
		
			CadNative.Init();
		
			NativeVectorMethods.VersionInfo.SetPath(libraryPath);
		
			NativeVectorMethods.GpbVectSetLicenseInfo(NativeVectorMethods.ConfigText);
			CadNative.SetLicenseInfo(NativeVectorMethods.ConfigText);
		
			return new DxfFormat();
		}
}
}
