/*
 * Configures the imaging toolkit's licence once per process from three application settings and
 * reports whether it verified. The first call to EnsureInitialized or VerifyLicense builds the
 * single private instance under a lock. Its constructor reads the settings and passes the solution
 * name, key and OEM key to ImGearLicense. It then applies the web viewer module and stores the
 * verification result in isInitialized. VerifyLicense reapplies and rechecks the annotations
 * module on every call. Licensing failures are logged rather than thrown, so callers see only
 * false or the last stored result.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using ImageGear.Core;
using App.DocumentStorage;
using Drawing.Resources;

namespace App.Layout
{
	/// <summary>
	/// This class contains static members to retrieve and validate the license info.
	/// </summary>
	internal sealed class LicenseInitializer
	{
		/// <summary>
		/// Assigned only after the constructor has finished, so the null checks in both static
		/// methods mean that construction has not yet completed.
		/// </summary>
		static LicenseInitializer instance;
		static string solutionName;
		static string solutionKey;
		static string oemLicenseKey;

		/// <summary>
		/// Written to the trace in place of the key values, so the log shows that a key was set
		/// without showing the key.
		/// </summary>
		const string MaskedValue = "****";

		/// <summary>
		/// initialize the licensing info by retrieving from <c>App.config</c> and doing some validation
		/// </summary>
		LicenseInitializer()
		{
			// Every trace call below checks logger for null, so licensing proceeds even when no
			// logger is available.
			Logger logger = Logger.GetInstance();

			try
			{

				solutionName = ConfigurationManager.AppSettings[StringDecoder2.GetString(454670968)];
				solutionKey = ConfigurationManager.AppSettings[StringDecryptor.Decrypt(454670961)];
				oemLicenseKey = ConfigurationManager.AppSettings[StringDecoder.DecodeString(454670951)];

				PlatformSetup.Initialize();
				// Pages saved without a licence go through the evaluation watermark.
				WebWatermarkProvider.Register();

				// IntPtr.Size is 8 in a 64-bit process and 4 in a 32-bit one; the same test picks
				// the default solution name below.
				if (IntPtr.Size == 8)
				{

					if (logger != null && logger.IsEnabled(SourceLevels.Information))
						logger.TraceInformation(StringDecoder.DecodeString(454670968));
				}
				else
				{

					if (logger != null && logger.IsEnabled(SourceLevels.Information))
						logger.TraceInformation(StringDecoder2.GetString(454670969));
				}

				// An unset or empty setting falls back to a built-in name chosen by process
				// bitness; only a configured name is logged.
				if (solutionName == null || solutionName.Length == 0)
				{
					if (IntPtr.Size == 8)
					{
						ImGearLicense.SetSolutionName(StringDecoder.DecodeString(454670969));
					}
					else
					{
						ImGearLicense.SetSolutionName(StringDecoder.DecodeString(454670970));
					}
				}
				else
				{

					if (logger != null && logger.IsEnabled(SourceLevels.Information))
					{
						string message = string.Format(CultureInfo.InvariantCulture, StringDecoder.DecodeString(454670971), solutionName);
						logger.TraceInformation(message);
					}

					ImGearLicense.SetSolutionName(solutionName);
				}

				if (solutionKey != null && solutionKey.Length != 0)
				{

					// Up to four parts separated by ',' or ';' fill the four slots. Slots with no
					// part, and parts that fail TryParse, stay 0, and parts after the fourth are
					// ignored. For example, "12;34", with neither part holding the marker text,
					// gives {12, 34, 0, 0}.
					int[] solutionKeyArray = new int[4];
					char[] charArray = new char[] { ',', ';' };
					solutionKey = solutionKey.ToLower(CultureInfo.InvariantCulture);
					string[] stringArray = solutionKey.Split(charArray);
					int count = Math.Min(stringArray.Length, 4);
					for (int i = 0; i < count; i++)
					{
						// A part containing the marker text has it removed and the rest is read as
						// hexadecimal; any other part is read as decimal.
						if (stringArray[i].Contains(StringDecryptor.Decrypt(454670962)))
						{
							stringArray[i] = stringArray[i].Replace(StringDecryptor.Decrypt(454670962), string.Empty);
							int.TryParse(stringArray[i], System.Globalization.NumberStyles.HexNumber,
								CultureInfo.InvariantCulture, out solutionKeyArray[i]);
						}
						else
						{
							int.TryParse(stringArray[i], out solutionKeyArray[i]);
						}
					}

					if (logger != null && logger.IsEnabled(SourceLevels.Information))
					{
						string message = string.Format(CultureInfo.InvariantCulture, StringDecryptor.Decrypt(454670963),
							MaskedValue, MaskedValue, MaskedValue, MaskedValue);
						logger.TraceInformation(message);
					}

					ImGearLicense.SetSolutionKey((uint)solutionKeyArray[0], (uint)solutionKeyArray[1], (uint)solutionKeyArray[2],
						(uint)solutionKeyArray[3]);
				}

				if (oemLicenseKey != null && oemLicenseKey.Length != 0)
				{
					if (logger != null && logger.IsEnabled(SourceLevels.Information))
					{
						string message = string.Format(CultureInfo.InvariantCulture, StringDecryptor.Decrypt(454670964), MaskedValue);
						logger.TraceInformation(message);
					}

					ImGearLicense.SetOEMLicenseKey(oemLicenseKey);
				}

				if (logger != null && logger.IsEnabled(SourceLevels.Verbose))
				{
					string message =
						string.Format(CultureInfo.InvariantCulture, StringDecoder2.GetString(454670970));
					logger.TraceVerbose(message);
				}

				// Applying and verifying comes after the name and keys are passed, so the check
				// uses them; the result becomes what EnsureInitialized returns.
				ImGearLicense.ApplyLicense(ToolkitModules.ToolkitModule.WebViewer, FeatureLevel);

				isInitialized = ImGearLicense.VerifyLicense();

				if (logger != null && logger.IsEnabled(SourceLevels.Verbose))
				{
					string message = string.Format(CultureInfo.InvariantCulture, StringDecoder2.GetString(454670971),
						isInitialized.ToString(CultureInfo.InvariantCulture));
					logger.TraceVerbose(message);
				}
			}
			catch (Exception exception)
			{
				// Errors are only logged. isInitialized keeps the false set by the static
				// constructor unless the failure came after it was assigned.
				if (logger != null)
				{
					int eventId = 0;
					string message =
						string.Format(CultureInfo.InvariantCulture, StringDecoder.DecodeString(454670972), exception.Message);
					logger.TraceError(eventId, message);
				}
			}

		}
		const int FeatureLevel = 10;

		/// <summary>
		/// Runs before any static member is used, so syncRoot exists before the first lock is
		/// taken.
		/// </summary>
		static LicenseInitializer()
		{

			syncRoot = new object();
			isInitialized = false;
			isLicenseValid = false;
		}
		static object syncRoot;
		static bool isInitialized;
		static bool isLicenseValid;

		/// <summary>
		/// Creates the licensing info once and tells whether it was initialized successfully.
		/// </summary>
		/// <returns>
		/// <c>true</c> if the licensing was initialized successfully; otherwise, <c>false</c>.
		/// </returns>
		internal static bool EnsureInitialized()
		{
			// Double-checked locking. The outer test skips the lock once the instance exists, and
			// the inner test stops two threads that both saw null from constructing twice.
			if (instance == null)
			{
				bool lockTaken = false;
				try
				{
					// lockTaken becomes true only if the lock was acquired, so the finally block
					// exits the monitor only when it is held.
					System.Threading.Monitor.Enter(syncRoot, ref lockTaken);

					if (instance == null)
					{
						instance = new LicenseInitializer();
					}
				}
				finally
				{
					if (lockTaken)
						System.Threading.Monitor.Exit(syncRoot);
				}
			}

			// Later calls skip construction and return the stored result without checking the
			// licence again.
			return isInitialized;

		}
		/// <summary>
		/// Checks whether the license for the web feature is valid.
		/// </summary>
		/// <returns>
		/// <c>true</c> if the license is valid; otherwise, <c>false</c>.
		/// </returns>
		internal static bool VerifyLicense()
		{
			Logger logger = Logger.GetInstance();

			if (instance == null)
			{
				bool lockTaken = false;
				try
				{
					System.Threading.Monitor.Enter(syncRoot, ref lockTaken);

					if (instance == null)
					{
						instance = new LicenseInitializer();
					}
				}
				finally
				{
					if (lockTaken)
						System.Threading.Monitor.Exit(syncRoot);
				}
			}

			try
			{
				// Unlike EnsureInitialized, the annotations module is applied and verified on
				// every call, so the result can change between calls.
				ImGearLicense.ApplyLicense(ToolkitModules.ToolkitModule.WebAnnotations, FeatureLevel);

				isLicenseValid = ImGearLicense.VerifyLicense();

				if (logger != null && logger.IsEnabled(SourceLevels.Verbose))
				{
					string message = string.Format(CultureInfo.InvariantCulture, StringDecoder.DecodeString(454670950),
						isLicenseValid.ToString(CultureInfo.InvariantCulture));
					logger.TraceVerbose(message);
				}
			}
			catch (Exception exception)
			{
				// On failure the last stored isLicenseValid is returned; it stays false until a
				// verification sets it true.
				if (logger != null)
				{
					int eventId = 0;
					string message = string.Format(CultureInfo.InvariantCulture, StringDecryptor.Decrypt(454670960),
						exception.Message);
					logger.TraceError(eventId, message);
				}
			}

			return isLicenseValid;

		}
	}
}
