using System.Collections.Generic;

namespace ImageGear.Web.DataProviders.Statics
{
	/// <summary>
	/// Resource table of the file provider and the configuration section: attribute names,
	/// defaults and trace texts.
	/// </summary>
	internal static class Resources
	{
		/// <summary>
		/// Names of the entries of the table.
		/// </summary>
		internal enum Keys
		{
			ConfigurationSchemeProviders,
			ConfigurationSchemeDefault,
			ConfigurationSchemeAssembly,
			ConfigurationSchemeProviderBaseClass,
			FileImageDataProviderName,
			FileImageDataProviderDescription,
			FileImageDataProviderArtDAppExtension,
			FileImageDataProviderParamArtDRootDirectory,
			FileImageDataProviderParamArtDRootDirectoryInvalidTrace,
			FileImageDataProviderParamMaxSizeMegabytes,
			FileImageDataProviderParamCacheMinutes,
			FileImageDataProviderParamUseIISCachingSupport,
			FileImageDataProviderParamCacheRootDirectory,
			FileImageDataProviderParamArtDAppExtension,
			FileImageDataProviderTokenTilda,
			FileImageProviderMethodGetImageDocumentIDNullOrEmptyTrace,
			FileImageDataProviderMethodGetImageNoFilePathTrace,
			FileImageDataProviderMethodGetImageNoFilePathTrace2,
			FileImageDataProviderMethodGetImageBeginReadFromFileTrace,
			FileImageProviderMethodGetImageFinishReadFromFileTrace
		}

		private static readonly Dictionary<Keys, string> s_table = new Dictionary<Keys, string>
		{
			{ Keys.ConfigurationSchemeProviders, "providers" },
			{ Keys.ConfigurationSchemeDefault, "default" },
			{ Keys.ConfigurationSchemeAssembly, "assembly" },
			{ Keys.ConfigurationSchemeProviderBaseClass, "providerBaseClass" },
			{ Keys.FileImageDataProviderName, "FileImageDataProvider" },
			{ Keys.FileImageDataProviderDescription, "Image data provider that reads images from the file system." },
			{ Keys.FileImageDataProviderArtDAppExtension, "{0}.art" },
			{ Keys.FileImageDataProviderParamArtDRootDirectory, "rootDirectory" },
			{ Keys.FileImageDataProviderParamArtDRootDirectoryInvalidTrace, "The rootDirectory attribute of the file image data provider is missing or cannot be mapped." },
			{ Keys.FileImageDataProviderParamMaxSizeMegabytes, "maxCachedSize" },
			{ Keys.FileImageDataProviderParamCacheMinutes, "cacheMinutes" },
			{ Keys.FileImageDataProviderParamUseIISCachingSupport, "useIISCachingSupport" },
			{ Keys.FileImageDataProviderParamCacheRootDirectory, "artRootDirectory" },
			{ Keys.FileImageDataProviderParamArtDAppExtension, "artFileNameFormat" },
			{ Keys.FileImageDataProviderTokenTilda, "~" },
			{ Keys.FileImageProviderMethodGetImageDocumentIDNullOrEmptyTrace, "GetImage was called with an empty document identifier." },
			{ Keys.FileImageDataProviderMethodGetImageNoFilePathTrace, "No image file for document " },
			{ Keys.FileImageDataProviderMethodGetImageNoFilePathTrace2, ": " },
			{ Keys.FileImageDataProviderMethodGetImageBeginReadFromFileTrace, "Reading image file {0}." },
			{ Keys.FileImageProviderMethodGetImageFinishReadFromFileTrace, "Read image file {0}." }
		};

		/// <summary>
		/// Returns the entry; every key has one.
		/// </summary>
		internal static string GetRequired(Keys key)
		{
			return s_table[key];
		}
	}
}
