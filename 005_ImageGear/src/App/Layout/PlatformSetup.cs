using System;
using ImageGear.Formats;

namespace App.Layout
{
	/// <summary>
	/// Readies, once per process, the shared parts the web part's worker threads use: the
	/// format registry is created on the thread that reads the licence settings, before any
	/// worker loads a page through it.
	/// </summary>
	internal static class PlatformSetup
	{
		static readonly object syncRoot = new object();
		static bool initialized;

		/// <summary>
		/// Creates the format registry if it is not there yet; later calls do nothing.
		/// </summary>
		internal static void Initialize()
		{
			lock (syncRoot)
			{
				if (initialized)
					return;
				if (ImGearFileFormats.Filters == null || ImGearFileFormats.GetAllFilters() == null)
					throw new InvalidOperationException("The format registry could not be created.");
				initialized = true;
			}
		}
	}
}
