using System.IO;

namespace ImageGear.Web.DataProviders.Interfaces
{
	/// <summary>
	/// What the image handler and the viewer controls need from an image data provider.
	/// </summary>
	public interface IImageDataProvider
	{
		/// <summary>
		/// Returns the image stream by the specified image name, or null when there is none.
		/// </summary>
		/// <param name="documentIdentifier">Name (or "id") of requested file.</param>
		Stream GetImage(string documentIdentifier);
		/// <summary>
		/// Opens data channel to read and write the annotation data of the provider's documents.
		/// </summary>
		ArtDataConnection OpenArtData();
	}
}
