namespace ImageGear.Core
{
	/// <summary>
	/// The version of the toolkit.
	/// </summary>
	public static class ImGearVersion
	{
		/// <summary>
		/// The toolkit's version, as major.minor.build.revision of this assembly; the native engines
		/// are handed it to check they match.
		/// </summary>
		public static string VersionString
		{
			get { return typeof(ImGearVersion).Assembly.GetName().Version.ToString(); }
		}
	}
}
