using ImageGear.Core;
using App.Dxf.Arcs;
using Dwf;

namespace ImageGear.Formats.CGM
{
	/// <summary>
	/// Static class that provides creation methods for the CGM format.
	/// </summary>
	public sealed class ImGearCGM
	{
		/// <summary>
		/// Throws NOT_LICENSED when the data licence is absent, before any native
		/// helper is configured.
		/// </summary>
		private static void CreateCGM()
		{
			ImGearLicense.ApplyLicense(ToolkitModules.ToolkitModule.Data, 10);

			if (!ImGearLicense.VerifyLicense() )
				ImGearException.ThrowError (ImGearErrorCodes.NOT_LICENSED, "The CGM services failed because the required data for the requested decompression technology is not licensed.");
		}

		/// <summary>
		/// Function that creates a new CGM format object.
		/// </summary>
		public static IImGearFormat CreateCGMFormat()
		{
			// An empty string is passed through as the library folder.
			return CreateCGMFormat("");
		}

		/// <summary>
		/// Function that creates a new CGM format object.
		/// </summary>
		public static IImGearFormat CreateCGMFormat(string libraryPath)
		{
			CreateCGM();

			// Unlike the DWG, DWF and U3D entry points, this one takes no lock around the native
			// setup.
			return CreateVectorCGMFormat(libraryPath);
		}

		private static IImGearFormat CreateVectorCGMFormat(string libraryPath)
		{
			// The path is set before the licence configuration is passed to the vector helpers.
			NativeVectorMethods.VersionInfo.SetPath(libraryPath);
			NativeVectorMethods.GpbVectSetLicenseInfo(NativeVectorMethods.ConfigText);

			return new CgmFormat();
		}
	}
}
