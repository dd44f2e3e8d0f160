using System;
using System.IO;

namespace ႳႳႳ
{
	/// <summary>
	/// Names one native engine of the vector formats with the toolkit version it is built for, and
	/// the folder it is loaded from.
	/// </summary>
	internal class LicenseInfo
	{
		private readonly string name;
		private readonly string version;
		private string path = String.Empty;

		/// <summary>
		/// An engine called name, for the toolkit version given.
		/// </summary>
		internal LicenseInfo(string name, string version)
		{
			this.name = name;
			this.version = version;
		}

		/// <summary>
		/// Sets the folder the engine is loaded from. An empty path leaves the normal library search
		/// as it is; any other folder is put first on the process search path, so the engine's first
		/// call finds it there.
		/// </summary>
		internal void SetPath(string libraryPath)
		{
			path = libraryPath ?? String.Empty;
			if (path.Length == 0)
				return;

			string folder = Path.GetFullPath(path);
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
