using System.Collections.Generic;

namespace ImageGear.Web.DataProviders.Statics
{
	/// <summary>
	/// Resource table of the messages the provider manager reports.
	/// </summary>
	internal static class ErrorMessages
	{
		internal const string ConfigurationNameNotFound = "ConfigurationNameNotFound";
		internal const string ProviderNotFound = "ProviderNotFound";
		internal const string TraceProviderNotFound = "TraceProviderNotFound";
		internal const string TraceProviderInitialize = "TraceProviderInitialize";

		private static readonly Dictionary<string, string> s_table = new Dictionary<string, string>
		{
			{ ConfigurationNameNotFound, "The configuration section imageGear/dataConfig was not found." },
			{ ProviderNotFound, "The default image data provider named in imageGear/dataConfig is not among its providers." },
			{ TraceProviderNotFound, "ImageDataProviderManager: the default image data provider was not found." },
			{ TraceProviderInitialize, "ImageDataProviderManager: the image data providers could not be initialized." }
		};

		/// <summary>
		/// Returns the message of the given name; every name above has one.
		/// </summary>
		internal static string GetRequired(string name)
		{
			return s_table[name];
		}
	}
}
