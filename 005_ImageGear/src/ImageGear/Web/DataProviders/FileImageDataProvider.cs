/*
 * Serves stored ImageArtD documents from a directory on disk and hands out file-backed connections
 * for reading and writing them. Initialize runs first and reads the document root, cache root,
 * size limit, cache lifetime, caching switch and file extension from the provider's configuration
 * collection; missing or unparsable values fall back to defaults. GetImage then maps a document
 * identifier to a file under the root and can serve or store its bytes in the ASP.NET cache.
 * OpenArtData passes the cache root and the extension to a new FileArtDataConnection.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Web;
using System.Web.Caching;
using System.Web.Hosting;
using Annotations.Marks;
using App.Layout;
using ImageGear.Web.DataProviders.Statics;

namespace ImageGear.Web.DataProviders
{
	/// <summary>
	/// ImageDataProvider, that gets data from file system.
	/// </summary>
	public class FileImageDataProvider : ImageDataProvider
	{
		#region Default configuration settings.
		/// <summary>
		/// These defaults apply until Initialize replaces them; every Initialize call overwrites
		/// the extension, either from config or from a resource default.
		/// </summary>
		private string m_applicationExtension = ".art";
		private string m_rootDirectory = @"~/";
		/// <summary>
		/// Upper size for caching a file in GetImage: 512 * 1024 = 524,288 bytes. Larger files are
		/// still returned but are never cached.
		/// </summary>
		private long m_maxSizeInBytes = 512 * 1024;
		/// <summary>
		/// Sliding expiration, in minutes, of the cache entries that GetImage inserts.
		/// </summary>
		private int m_cacheMinutes = 5;
		/// <summary>
		/// When false, GetImage neither reads from nor writes to HttpContext.Current.Cache.
		/// </summary>
		private bool m_useIISCachingSupport = false;
		private string m_name = Resources.GetRequired(Resources.Keys.FileImageDataProviderName);
		#endregion
		/// <summary>
		/// OpenArtData hands this directory to FileArtDataConnection. Initialize sets it in every
		/// branch, falling back to m_rootDirectory.
		/// </summary>
		private string m_cacheRootDirectory = Resources.GetRequired(Resources.Keys.FileImageDataProviderDescription);

		#region Traces
		private Logger trace = Logger.GetInstance();
		#endregion

		/// <summary>
		/// Initializes a new instance of the <see cref="FileImageDataProvider"/> class.
		/// </summary>
		public FileImageDataProvider()
		{
		}

		#region Overrides
		/// <summary>
		/// Gets the name of the FileImageDataProvider.
		/// </summary>
		public override string Name
		{
			get
			{
				return this.m_name;
			}
		}
		/// <summary>
		/// Gets the internal description of the FileImageDataProvider.
		/// </summary>
		public override string Description
		{
			get
			{
				return Resources.GetRequired(Resources.Keys.FileImageDataProviderDescription);
			}
		}
		/// <summary>
		/// Initializes the private properties by read in them values from a config collection.
		/// </summary>
		/// <param name="name">Name of the provider to initialize.</param>
		/// <param name="config">NameValueCollection that will provide settings for the provider.</param>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public override void Initialize(string name, NameValueCollection config)
		{
			// ProviderBase.Initialize throws if it is called twice, so a second Initialize on the
			// same instance stops here; m_name then takes the name the provider was registered
			// under.
			base.Initialize(name, config);
			this.m_name = name;

			////////////////////////// RootDir
			string tempApplicationArtDRootDirectory = config[Resources.GetRequired(Resources.Keys.FileImageDataProviderParamArtDRootDirectory)];
			int traceTypeID;
			string reasorDescription;

			if (String.IsNullOrEmpty(tempApplicationArtDRootDirectory))
			{
				traceTypeID = 2;
				reasorDescription = string.Format(CultureInfo.InvariantCulture, Resources.GetRequired(Resources.Keys.FileImageDataProviderParamArtDRootDirectoryInvalidTrace));
				trace.TraceError(traceTypeID, reasorDescription);
				// When no root is configured, the value falls back to the default root rather
				// than throwing.
				this.m_rootDirectory = HostingEnvironment.MapPath(this.m_rootDirectory) ?? this.m_rootDirectory;
			}
			else if (tempApplicationArtDRootDirectory.StartsWith(Resources.GetRequired(Resources.Keys.FileImageDataProviderTokenTilda), StringComparison.Ordinal))
			{
				// Mapping a ~ path needs the current HTTP request. Calling Initialize outside a
				// request lands in the catch and throws ConfigurationErrorsException instead of
				// falling back.
				try
				{
					m_rootDirectory = HttpContext.Current.Request.MapPath(tempApplicationArtDRootDirectory);
				}
				catch (Exception)
				{
					traceTypeID = 2;
					reasorDescription = string.Format(CultureInfo.InvariantCulture, Resources.GetRequired(Resources.Keys.FileImageDataProviderParamArtDRootDirectoryInvalidTrace));
					trace.TraceError(traceTypeID, reasorDescription);

					throw new ConfigurationErrorsException(reasorDescription);
				}
			}
			else
			{
				// Any other value is taken as a literal path, relative or absolute, without
				// checking that it exists.
				m_rootDirectory = tempApplicationArtDRootDirectory;
			}

			// Last check that the branches above produced a non-empty root before the remaining
			// settings are read.
			if (string.IsNullOrEmpty(m_rootDirectory))
			{
				throw new ConfigurationErrorsException(Resources.GetRequired(Resources.Keys.FileImageDataProviderParamArtDRootDirectoryInvalidTrace));
			}


			/////////////////////////////
			string maxSizeInBytes = config[Resources.GetRequired(Resources.Keys.FileImageDataProviderParamMaxSizeMegabytes)];
			if (!string.IsNullOrEmpty(maxSizeInBytes))
			{
				try
				{
					// The configured number is multiplied by 1024, so a value of 2048 gives
					// 2,097,152 bytes. A value that Convert cannot parse falls back to 524,288.
					m_maxSizeInBytes = Convert.ToInt64(maxSizeInBytes, CultureInfo.InvariantCulture) * 1024;
				}
				catch (Exception exp)
				{
					exp.ToString();
					this.m_maxSizeInBytes = 512 * 1024;
				}
			}
			else
			{
				this.m_maxSizeInBytes = 512 * 1024;
			}
			////////////////////////////
			string cacheMinutes = config[Resources.GetRequired(Resources.Keys.FileImageDataProviderParamCacheMinutes)];
			if (!string.IsNullOrEmpty(cacheMinutes))
			{
				try
				{
					// Parsed with the invariant culture; text that fails to parse restores the
					// five-minute default instead of failing Initialize.
					m_cacheMinutes = Convert.ToInt32(cacheMinutes, CultureInfo.InvariantCulture);
				}
				catch (Exception exp)
				{
					exp.ToString();
					this.m_cacheMinutes = 5;
				}
			}
			else
			{
				this.m_cacheMinutes = 5;
			}
			//////////////////////////////
			string useIISCachingSupport = config[Resources.GetRequired(Resources.Keys.FileImageDataProviderParamUseIISCachingSupport)];
			if (String.IsNullOrEmpty(useIISCachingSupport))
			{
				this.m_useIISCachingSupport = false;
			}
			else
			{
				try
				{
					// Convert.ToBoolean accepts only "true" or "false", in any letter case;
					// anything else, such as "1", leaves caching off.
					m_useIISCachingSupport = Convert.ToBoolean(useIISCachingSupport, CultureInfo.InvariantCulture);
				}
				catch (Exception exp)
				{
					exp.ToString();
					this.m_useIISCachingSupport = false;
				}
			}
			///////////////////////////////
			string positionApplicationRoot = config[Resources.GetRequired(Resources.Keys.FileImageDataProviderParamCacheRootDirectory)];
			// Unlike the document root, a cache root that is missing, cannot be mapped or maps to
			// empty falls back silently to the resolved document root.
			if (string.IsNullOrEmpty(positionApplicationRoot))
			{
				m_cacheRootDirectory = m_rootDirectory;
			}
			else
			{
				if (positionApplicationRoot.StartsWith(Resources.GetRequired(Resources.Keys.FileImageDataProviderTokenTilda), StringComparison.Ordinal))
				{
					try
					{
						m_cacheRootDirectory = HttpContext.Current.Request.MapPath(positionApplicationRoot);
					}
					catch (Exception)
					{
						m_cacheRootDirectory = m_rootDirectory;
					}
				}
				else
				{
					this.m_cacheRootDirectory = positionApplicationRoot;
				}
				if (string.IsNullOrEmpty(this.m_cacheRootDirectory))
				{
					m_cacheRootDirectory = m_rootDirectory;
				}
			}

			///////////////////////////////
			string appExtension = config[Resources.GetRequired(Resources.Keys.FileImageDataProviderParamArtDAppExtension)];
			if (string.IsNullOrEmpty(appExtension))
			{
				// This replaces the ".art" field initializer even when no extension is configured.
				this.m_applicationExtension = Resources.GetRequired(Resources.Keys.FileImageDataProviderArtDAppExtension);
			}
			else
			{
				this.m_applicationExtension = appExtension;
			}

		}

		/// <summary>
		/// Retrieves the ART file from a file system.
		/// </summary>
		/// <param name="documentIdentifier">ART file name.</param>
		/// <returns>Instance of <see cref="Stream"/> that represents the specified ART file.</returns>
		public override Stream GetImage(string documentIdentifier)
		{
			// Null or empty identifiers are traced and answered with null rather than an
			// exception, so callers must check for null.
			if (string.IsNullOrEmpty(documentIdentifier))
			{
				trace.TraceError(2, string.Format(CultureInfo.InvariantCulture, Resources.GetRequired(Resources.Keys.FileImageProviderMethodGetImageDocumentIDNullOrEmptyTrace)));
				return null;
			}

			string reasonDescription = String.Empty;
			Stream documentStream = null;

			// Path.Combine returns the identifier alone when it is rooted, so an absolute
			// identifier ignores the root; the containment check below then rejects it unless it
			// still lies under the root.
			string filePath = Path.Combine(this.m_rootDirectory, documentIdentifier);

			// A path outside the root and a missing file get the same trace and the same null
			// result, so callers cannot tell them apart.
			if (!IsWithinDirectory(this.m_rootDirectory, filePath) || !File.Exists(filePath))
			{
				reasonDescription = string.Format(CultureInfo.InvariantCulture, Resources.GetRequired(Resources.Keys.FileImageDataProviderMethodGetImageNoFilePathTrace) + documentIdentifier);
				trace.TraceError(2, reasonDescription);

				return null;
			}

			ImageBuffer cachedImage = null;
			if (m_useIISCachingSupport)
			{
				// Cache entries are keyed by the combined path string, so every identifier that
				// produces the same string shares one entry until it expires.
				cachedImage = (ImageBuffer)HttpContext.Current.Cache.Get(filePath);
				if (cachedImage != null)
				{
					// A cache hit returns a MemoryStream over the cached array itself; the file on
					// disk is not read or checked for changes.
					documentStream = new MemoryStream(cachedImage.GetBuffer());
					return documentStream;
				}
			}

			try
			{
				if (trace != null && trace.IsEnabled(SourceLevels.Information))
				{
					string information = string.Format(CultureInfo.InvariantCulture, Resources.GetRequired(Resources.Keys.FileImageDataProviderMethodGetImageBeginReadFromFileTrace), filePath);

					trace.TraceInformation(information);
				}
				// The FileStream is returned open and is not disposed here, so the caller owns it
				// and must close it.
				documentStream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
				if (this.m_useIISCachingSupport && documentStream.Length <= this.m_maxSizeInBytes)
				{
					cachedImage = new ImageBuffer();
					cachedImage.SetBuffer(new byte[documentStream.Length]);
					// The file bytes are read into a buffer sized to the stream length, then the
					// stream is rewound to position 0 so the caller still reads from the start.
					documentStream.Read(cachedImage.GetBuffer(), 0, Convert.ToInt32(documentStream.Length));
					documentStream.Seek(0, SeekOrigin.Begin);

					// DateTime.MaxValue turns off absolute expiry, so the entry lives until
					// m_cacheMinutes pass without a Get of the same key.
					HttpContext.Current.Cache.Insert(filePath, cachedImage, null, DateTime.MaxValue, TimeSpan.FromMinutes(this.m_cacheMinutes));
				}

				if (trace != null && trace.IsEnabled(SourceLevels.Information))
				{
					trace.TraceInformation(string.Format(CultureInfo.InvariantCulture, Resources.GetRequired(Resources.Keys.FileImageProviderMethodGetImageFinishReadFromFileTrace), filePath));
				}
			}
			catch (Exception exp)
			{
				string errorMessage = string.Format(CultureInfo.InvariantCulture, Resources.GetRequired(Resources.Keys.FileImageDataProviderMethodGetImageNoFilePathTrace) + documentIdentifier + Resources.GetRequired(Resources.Keys.FileImageDataProviderMethodGetImageNoFilePathTrace2) + exp.Message);

				// Any failure inside the try, such as a locked or vanished file, surfaces as
				// InvalidOperationException with the original message appended.
				throw new InvalidOperationException(errorMessage);
			}
			return documentStream;
		}

		/// <summary>
		/// Opens the data access level channel (ADO.NET) to the file system to read from and to write to ART files.
		/// </summary>
		/// <returns></returns>
		public override ArtDataConnection OpenArtData()
		{
			// Each call builds a new connection. It gets the cache root, not the document root,
			// along with the extension stored through SetStoragePath.
			FileArtDataConnection artDataLayerFile = new FileArtDataConnection();

			artDataLayerFile.SetDirectory(m_cacheRootDirectory);
			artDataLayerFile.SetStoragePath(m_applicationExtension);
			return artDataLayerFile;
		}
		#endregion

		/// <summary>
		/// Resolves both paths with Path.GetFullPath and tests for a case-insensitive prefix match.
		/// The base gets a trailing separator so that C:\art does not also admit C:\artwork\x. With
		/// base C:\art, the path C:\art\..\x.art resolves to C:\x.art and returns false.
		/// </summary>
		private static bool IsWithinDirectory(string baseDirectory, string path)
		{
			string fullBase = Path.GetFullPath(baseDirectory);
			if (!fullBase.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal) &&
				!fullBase.EndsWith(Path.AltDirectorySeparatorChar.ToString(), StringComparison.Ordinal))
			{
				fullBase += Path.DirectorySeparatorChar;
			}
			string fullPath = Path.GetFullPath(path);
			return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
		}
	}
}
