using App.Flags;
using ToolkitModules;

namespace ImageGear.Core
{
  /// <summary>
  /// License class used to set the runtime license of ImageGear for .NET.
  /// </summary>
  /// <remarks>This class is used to set all relevant license data required for running the ImageGear for .NET software.</remarks>
  public sealed partial class ImGearLicense
  {
    /// <summary>
    /// Holds the first registered callback only; RegisterLicense ignores any later ones.
    /// </summary>
    private static ConverterBase licenseCheck;
    /// <summary>
    /// One licensing state serves the whole process, and every static setter below writes into it.
    /// </summary>
    private static LicenseState imGearLicenser = new LicenseState();
    public ImGearLicense()
    {
    }

    /// <summary>
    /// Sets the SolutionName in the Runtime License.
    /// </summary>
    /// <param name="solutionName">Name of the solution.</param>
    public static void SetSolutionName(string solutionName)
    {
      imGearLicenser.SetSolutionName(solutionName);
    }

    /// <summary>
    /// Sets the Solution key in the Runtime License.
    /// </summary>
    /// <param name="key1">First key</param>
    /// <param name="key2">Second key</param>
    /// <param name="key3">Third key</param>
    /// <param name="key4">Fourth key</param>
    public static void SetSolutionKey(uint key1, uint key2, uint key3, uint key4)
    {
      imGearLicenser.SetSolutionKey(key1, key2, key3, key4);
    }

    /// <summary>
    /// Sets the OEM license in the Runtime License
    /// </summary>
    /// <param name="licenseKey">Runtime license key to be used</param>
    public static void SetOEMLicenseKey(string licenseKey)
    {
      imGearLicenser.SetLicenseKey(licenseKey);
    }

    internal static void ApplyLicense(ToolkitModule module, int features)
    {
      imGearLicenser.EnsureLicense(module, features);
    }

    internal static void RegisterLicense(ConverterBase callback)
    {
      if (licenseCheck == null)
      {
        licenseCheck = callback;
      }
    }

    internal static bool IsLicenseValid
    {
      get;
    }

    internal static bool VerifyLicense()
    {
      // Read before SetLicensed(false), so the return value reflects the state before that call.
      bool licensed = imGearLicenser.IsLicensed();

      SetLicensed(false);

      return licensed;
    }

    internal static void RequireLicense(ToolkitModule module, string imgFormat)
    {
      // The license must be applied for this module before VerifyLicense reads it. A failure puts
      // the format name in the error.
      ApplyLicense(module, 10);
      if (!VerifyLicense())
      {
        ImGearException.ThrowError(ImGearErrorCodes.NOT_LICENSED, imgFormat + " format is not licensed.");
      }
    }
  }
}
