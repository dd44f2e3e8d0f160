using System.Configuration.Provider;
using ImageGear.Web.DataProviders.Interfaces;

namespace ImageGear.Web.DataProviders
{
	/// <summary>
	/// Image data provider collection
	/// </summary>
	public class ImageDataProviderCollection : ProviderCollection
	{
		/// <summary>
		/// Initializes new instance of the <see cref="ImageDataProviderCollection" /> class.
		/// </summary>
		public ImageDataProviderCollection()
			: base()
		{
		}
		/// <summary>
		/// Returns instance of the <see cref="ImageDataProvider"/> by name.
		/// </summary>
		/// <param name="name">Name of the <see cref="ImageDataProvider" />.</param>
		/// <returns>Instance of <see cref="ImageDataProvider" />.</returns>
		public new IImageDataProvider this[string name]
		{
			get
			{
				// Throws InvalidCastException if a configured provider does not implement
				// IImageDataProvider. Returns null for an unknown name.
				return (IImageDataProvider)(base[name]);
			}
		}
	}
}
