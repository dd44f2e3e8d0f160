using ImageGear.Core;

namespace ImageGear.Processing
{
	/// <summary>
	/// A callback that changes one pixel at a time. The pixel handed in holds every channel of
	/// the source pixel; the changes made to its channels are written back to the image.
	/// </summary>
	public interface IImGearPixelProcessor
	{
		void ProcessPixel(ImGearPixel pixel);
	}
}
