/*
 * Holds one process-wide set of image data providers built from the imageGear/dataConfig
 * configuration section. The static constructor calls LoadConfiguration before the first member
 * access. LoadConfiguration instantiates every configured provider, which runs each provider's
 * Initialize, then makes the collection read-only and picks the default by name. Any failure is
 * traced and rethrown, so a bad configuration makes the type itself fail to initialize.
 */
using System;
using System.Configuration;
using System.Globalization;
using System.Web.Configuration;
using App.Layout;
using ImageGear.Web.DataProviders.Interfaces;
using ImageGear.Web.DataProviders.Statics;

namespace ImageGear.Web.DataProviders
{
    /// <summary>
    /// Serves the configuration data for the image data providers.
    /// </summary>
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public sealed class ImageDataProviderManager
    {
        #region Default INSTANCES.
        /// <summary>
        /// Both fields get the same lookup of the configured default name; the null check in
        /// LoadConfiguration uses the internal copy.
        /// </summary>
        private static IImageDataProvider _defaultProvider;
        private static IImageDataProvider _internalProvider;
        private static ImageDataProviderCollection _imageDataProviders;
        #endregion
        private static bool initialized = false;
        static ImageDataProviderManager()
        {
            initialized = false;
            LoadConfiguration();
            initialized = true;
        }
        /// <summary>
        /// Gets the default reference to the image data provider.
        /// </summary>
        public static ImageDataProviderCollection Providers
        {
            get
            {
                return _imageDataProviders;
            }
        }
        /// <summary>
        /// Gets data provider.
        /// </summary>
        public static IImageDataProvider Provider
        {
            get
            {
                // When no default is held, this reloads the whole configuration and replaces the
                // provider collection.
                if (_defaultProvider == null)
                {
                    LoadConfiguration();
                }
                return _defaultProvider;
            }
        }

        private static void LoadConfiguration()
        {
            try
            {
                //Read and initialize the configuration section
                var dataConfiguration = (ImageDataProviderConfiguration)
                    ConfigurationManager.GetSection("imageGear/dataConfig");

                if (dataConfiguration == null) throw new ConfigurationErrorsException(ErrorMessages.GetRequired(ErrorMessages.ConfigurationNameNotFound));

                //Init the providerCollection
                _imageDataProviders = new ImageDataProviderCollection();
                ProvidersHelper.InstantiateProviders(dataConfiguration.Providers, _imageDataProviders, typeof(ImageDataProvider));
                // After SetReadOnly, adding or removing providers throws NotSupportedException.
                _imageDataProviders.SetReadOnly();
                //Get the reference to the default provider
                _internalProvider = (IImageDataProvider)_imageDataProviders[dataConfiguration.Default];

                _defaultProvider = (IImageDataProvider)_imageDataProviders[dataConfiguration.Default];

                // A default name that matches no configured provider gives null here; that case is
                // traced and turned into an ArgumentException.
                if (_internalProvider == null)
                {
                    const int traceTypeID = -1;
                    var reasorDescription = string.Format(CultureInfo.InvariantCulture, ErrorMessages.GetRequired(ErrorMessages.TraceProviderNotFound));
                    Logger.GetInstance().TraceError(traceTypeID, reasorDescription);

                    throw new ArgumentException(ErrorMessages.GetRequired(ErrorMessages.ProviderNotFound));
                }
            }
            catch (Exception)
            {
                // Every failure, including the ArgumentException above, is traced here and
                // rethrown with its original stack, so the missing-provider case is traced twice.
                const int traceTypeID = -1;
                var reasorDescription = string.Format(CultureInfo.InvariantCulture, ErrorMessages.GetRequired(ErrorMessages.TraceProviderInitialize));
                Logger.GetInstance().TraceError(traceTypeID, reasorDescription);
                throw;
            }
        }
    }
}
