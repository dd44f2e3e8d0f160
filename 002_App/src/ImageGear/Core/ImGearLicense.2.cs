using ToolkitModules;

namespace ImageGear.Core
{
  public sealed partial class ImGearLicense
  {
    /// <summary>
    /// Checks the licence before a page is saved. With validate false nothing is checked;
    /// otherwise the CORE module must be licensed, or NOT_LICENSED is thrown.
    /// </summary>
    internal static void ValidateSaveLicense(bool validate)
    {
      if (!validate)
      {
        return;
      }
      ApplyLicense(ToolkitModule.CORE, 10);
      if (!VerifyLicense())
      {
        ImGearException.ThrowError(ImGearErrorCodes.NOT_LICENSED, "Saving is not licensed.");
      }
    }

    /// <summary>
    /// Returns the page that is to be saved. Without a valid licence a registered converter that
    /// is ready (the evaluation watermark) returns a marked copy; otherwise the page itself is
    /// returned.
    /// </summary>
    internal static ImGearPage ApplySaveRestrictions(ImGearPage page)
    {
      if (!IsLicenseValid && licenseCheck != null && licenseCheck.IsReady)
      {
        return licenseCheck.ProcessPage(page);
      }
      return page;
    }

    /// <summary>
    /// VerifyLicense calls this with false after reading the state, so every check has to apply
    /// the licence again.
    /// </summary>
    private static void SetLicensed(bool licensed)
    {
      imGearLicenser.SetLicensed(licensed);
    }

    /// <summary>
    /// The runtime licence settings of the process and the result of the last check.
    /// </summary>
    private sealed class LicenseState
    {
      private string solutionName;
      private uint[] solutionKey;
      private string licenseKey;
      private ToolkitModule module;
      private int features;
      private bool licensed;

      public void SetSolutionName(string solutionName)
      {
        this.solutionName = solutionName;
      }

      public void SetSolutionKey(uint key1, uint key2, uint key3, uint key4)
      {
        this.solutionKey = new uint[] { key1, key2, key3, key4 };
      }

      public void SetLicenseKey(string licenseKey)
      {
        this.licenseKey = licenseKey;
      }

      /// <summary>
      /// Records the module and feature level asked for and decides whether the stored settings
      /// license them. This library holds no key validator, so no solution name, solution key or
      /// OEM key is accepted and the state stays unlicensed.
      /// </summary>
      public void EnsureLicense(ToolkitModule module, int features)
      {
        this.module = module;
        this.features = features;
        this.licensed = false;
      }

      public bool IsLicensed()
      {
        return this.licensed;
      }

      public void SetLicensed(bool licensed)
      {
        this.licensed = licensed;
      }
    }
  }
}
