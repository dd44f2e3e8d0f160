using System;
using System.IO;

namespace ႳႳႳ
{
	/// <summary>
	/// One native engine of the vector formats, and the folder it is loaded from.
	/// </summary>
	internal class LicenseInfo
	{
		/// <summary>
		/// An engine called name, for the toolkit version given; finding the engine needs neither.
		/// </summary>
		internal LicenseInfo(string name, string version)
		{
		}

		/// <summary>
		/// Sets the folder the engine is loaded from. An empty path leaves the normal library search
		/// as it is; any other folder is put first on the process search path, so the engine's first
		/// call finds it there.
		/// </summary>
		internal void SetPath(string libraryPath)
		{
			if (String.IsNullOrEmpty(libraryPath))
				return;

			string folder = Path.GetFullPath(libraryPath);
			string search = Environment.GetEnvironmentVariable("PATH") ?? String.Empty;
			foreach (string entry in search.Split(Path.PathSeparator))
			{
				if (String.Equals(entry, folder, StringComparison.OrdinalIgnoreCase))
					return;
			}
			Environment.SetEnvironmentVariable("PATH", search.Length == 0 ? folder : folder + Path.PathSeparator + search);
		}
	}
}
