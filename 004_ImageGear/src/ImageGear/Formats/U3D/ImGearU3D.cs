using ImageGear.Core;
using Dwf;

namespace ImageGear.Formats.U3D
{
	/// <summary>
	/// Static class that provides creation methods for the U3D format.
	/// </summary>
	public sealed class ImGearU3D
	{
		/// <summary>
		/// Throws NOT_LICENSED when the data licence is absent, before the U3D engine
		/// is loaded.
		/// </summary>
		private static void CreateU3D()
		{
			ImGearLicense.ApplyLicense(ToolkitModules.ToolkitModule.Data, 10);

			if (!ImGearLicense.VerifyLicense() )
				ImGearException.ThrowError (ImGearErrorCodes.NOT_LICENSED, "The U3D services failed because the required data for the requested decompression technology is not licensed.");
		}

		/// <summary>
		/// Function that creates a new U3D format object.
		/// </summary>
		public static IImGearFormat CreateU3DFormat()
		{
			return CreateU3DFormat("");
		}

		/// <summary>
		/// Function that creates a new U3D format object.
		/// </summary>
		public static IImGearFormat CreateU3DFormat(string libraryPath)
		{
			CreateU3D();

			// Uses U3dFormat.m_LockObject, separate from the CAD and DWF locks.
			lock (U3dFormat.m_LockObject)
			{
				return Create3DU3DFormat(libraryPath);
			}
		}

		private static IImGearFormat Create3DU3DFormat(string libraryPath)
		{
			// SetPath precedes Init so the engine is loaded from the chosen folder.
			U3dEngine.FormatInfo.SetPath(libraryPath);
			U3dEngine.U3D_init();

			NativeVectorMethods.VersionInfo.SetPath(libraryPath);
			NativeVectorMethods.GpbVectSetLicenseInfo(NativeVectorMethods.ConfigText);
			// The engine gets the same ConfigText as the vector helpers, after they are
			// configured.
			U3dEngine.U3D_set_license_info(NativeVectorMethods.ConfigText);

			return new U3dFormat();
		}
	}
}
