using ImageGear.Core;
using App.Plotting;
using Dwf;

namespace ImageGear.Formats.HPGL
{
	/// <summary>
	/// Static class that provides creation methods for the HPGL format.
	/// </summary>
	public sealed class ImGearHPGL
	{
		/// <summary>
		/// Throws NOT_LICENSED when the data licence is absent, before any native
		/// helper is configured.
		/// </summary>
		private static void CreateHPGL()
		{
			ImGearLicense.ApplyLicense(ToolkitModules.ToolkitModule.Data, 10);

			if (!ImGearLicense.VerifyLicense() )
				ImGearException.ThrowError (ImGearErrorCodes.NOT_LICENSED, "The HPGL services failed because the required data for the requested decompression technology is not licensed.");
		}

		/// <summary>
		/// Function that creates a new HPGL format object.
		/// </summary>
		public static IImGearFormat CreateHPGLFormat()
		{
			// An empty string is passed through as the library folder.
			return CreateHPGLFormat("");
		}

		/// <summary>
		/// Function that creates a new HPGL format object.
		/// </summary>
		public static IImGearFormat CreateHPGLFormat(string libraryPath)
		{
			CreateHPGL();

			// No lock is taken around the native setup here.
			return CreateVectorHPGLFormat(libraryPath);
		}

		private static IImGearFormat CreateVectorHPGLFormat(string libraryPath)
		{
			// The path is set before the licence configuration is passed to the vector helpers.
			NativeVectorMethods.VersionInfo.SetPath(libraryPath);
			NativeVectorMethods.GpbVectSetLicenseInfo(NativeVectorMethods.ConfigText);

			return new HpglFormat();
		}
	}
}
