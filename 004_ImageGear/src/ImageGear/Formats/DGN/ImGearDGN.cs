using ImageGear.Core;
using App.Dxf.Arcs;
using Dwf;

namespace ImageGear.Formats.DGN
{
	/// <summary>
	/// Static class that provides creation methods for the DGN format.
	/// </summary>
	public sealed class ImGearDGN
	{
		/// <summary>
		/// Throws NOT_LICENSED when the data licence is absent, before any native
		/// helper is configured.
		/// </summary>
		private static void CreateDGN()
		{
			ImGearLicense.ApplyLicense(ToolkitModules.ToolkitModule.Data, 10);

			if (!ImGearLicense.VerifyLicense() )
				ImGearException.ThrowError (ImGearErrorCodes.NOT_LICENSED, "The DGN services failed because the required data for the requested decompression technology is not licensed.");
		}

		/// <summary>
		/// Function that creates a new DGN format object.
		/// </summary>
		public static IImGearFormat CreateDGNFormat()
		{
			// An empty string is passed through as the library folder.
			return CreateDGNFormat("");
		}

		/// <summary>
		/// Function that creates a new DGN format object.
		/// </summary>
		public static IImGearFormat CreateDGNFormat(string libraryPath)
		{
			CreateDGN();

			// No lock is taken here, unlike the entry points that guard their native setup.
			return CreateVectorDGNFormat(libraryPath);
		}

		private static IImGearFormat CreateVectorDGNFormat(string libraryPath)
		{
			// The path is set before the licence configuration is passed to the vector helpers.
			NativeVectorMethods.VersionInfo.SetPath(libraryPath);
			NativeVectorMethods.GpbVectSetLicenseInfo(NativeVectorMethods.ConfigText);

			return new DgnFormat();
		}
	}
}
