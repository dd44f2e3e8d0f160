/*
 * Builds a DWF format object. CreateDWFFormat first applies and verifies the data licence,
 * throwing NOT_LICENSED on failure. Under a lock it then sets the native vector helper's library
 * path, passes it the licence config text and returns a new ImageFormatCodec.
 */
using ImageGear.Core;
using App.Dxf.Arcs;
using Dwf;

namespace ImageGear.Formats.DWF
{
	public sealed class ImGearDWF
	{
		/// <summary>
		/// Throws NOT_LICENSED when the data licence is absent, before any native
		/// setup.
		/// </summary>
		private static void CreateDWF()
		{
			ImGearLicense.ApplyLicense(ToolkitModules.ToolkitModule.Data, 10);

			if (!ImGearLicense.VerifyLicense() )
				ImGearException.ThrowError (ImGearErrorCodes.NOT_LICENSED, "The DWF services failed because the required data for the requested decompression technology is not licensed.");
		}

		public static IImGearFormat CreateDWFFormat()
		{
			return CreateDWFFormat("");
		}

		public static IImGearFormat CreateDWFFormat(string libraryPath)
		{
			CreateDWF();

			// Locks on ImageFormatCodec's static object, so only one thread at a time runs this
			// native setup.
			lock (ImageFormatCodec.m_LockObject)
			{
				return Create3DDWFFormat(libraryPath);
			}
		}

		private static IImGearFormat Create3DDWFFormat(string libraryPath)
		{
			NativeVectorMethods.VersionInfo.SetPath(libraryPath);
			NativeVectorMethods.GpbVectSetLicenseInfo(NativeVectorMethods.ConfigText);

			return new ImageFormatCodec();
		}
	}
}
