using System.Configuration.Provider;
using System.IO;

namespace ImageGear.Web.DataProviders
{
	/// <summary>
	/// Base abstract class for image data providers.
	/// </summary>
	public abstract class ImageDataProvider : System.Configuration.Provider.ProviderBase, Interfaces.IImageDataProvider
	{
		/// <summary>
		/// Returns the ImageArtD stream by the specified image name.
		/// </summary>
		/// <param name="documentIdentifier">Name (or "id") of requested file.</param>
		/// <returns>Steam with ImageArtD</returns>
		public abstract Stream GetImage(string documentIdentifier);
		/// <summary>
		/// Opens data channel with specific <see cref="ImageDataProvider"/> to read and write ImageArtD data.
		/// </summary>
		/// <returns>Instance of <see cref="ArtDataConnection"/> that can read and write ImageArtD data.</returns>
		public abstract ArtDataConnection OpenArtData();
	}
}
