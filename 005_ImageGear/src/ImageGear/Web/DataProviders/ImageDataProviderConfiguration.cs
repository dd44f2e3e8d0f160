using System.Configuration;
using ImageGear.Web.DataProviders.Statics;

namespace ImageGear.Web.DataProviders
{
	/// <summary>
	/// Data provider configuration section.
	/// </summary>
	public class ImageDataProviderConfiguration : ConfigurationSection
	{
		/// <summary>
		/// Initializes new instance of the <see cref="ImageDataProviderConfiguration" /> class.
		/// </summary>
		public ImageDataProviderConfiguration()
			: base() { }

		/// <summary>
		/// Gets the default provider configuration.
		/// </summary>
		[ConfigurationProperty("providers")]
		public ProviderSettingsCollection Providers
		{
			get
			{
				// The indexer key comes from a resource and has to match the attribute names
				// "providers" and "default" to read the declared properties.
				return (ProviderSettingsCollection)this[Resources.GetRequired(Resources.Keys.ConfigurationSchemeProviders)];
			}
		}

		/// <summary>
		/// Gets the default provider.
		/// </summary>
		[ConfigurationProperty("default", DefaultValue = "SqlImageProvider")]
		public string Default
		{
			get
			{
				return (string)this[Resources.GetRequired(Resources.Keys.ConfigurationSchemeDefault)];
			}
			set
			{
				this[Resources.GetRequired(Resources.Keys.ConfigurationSchemeDefault)] = value;
			}
		}

		/// <summary>
		/// Gets the assembly for configure module.
		/// </summary>
		public string Assembly
		{
			get
			{
				return (string)this[Resources.GetRequired(Resources.Keys.ConfigurationSchemeAssembly)];
			}
			set
			{
				this[Resources.GetRequired(Resources.Keys.ConfigurationSchemeAssembly)] = value;
			}
		}

		/// <summary>
		/// Gets the namespace and class name for configure module.
		/// </summary>
		public string ProviderBaseClass
		{
			get
			{
				return (string)this[Resources.GetRequired(Resources.Keys.ConfigurationSchemeProviderBaseClass)];
			}
			set
			{
				this[Resources.GetRequired(Resources.Keys.ConfigurationSchemeProviderBaseClass)] = value;
			}
		}
	}
}
