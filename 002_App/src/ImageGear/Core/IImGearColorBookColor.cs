/*
 * Declares a read-only named color entry with a numeric ID and a method that returns its pixel
 * value.
 */
namespace ImageGear.Core
{
	public interface IImGearColorBookColor
	{
		string Name																	{get;}
		long ID							 											{get;}
		ImGearPixel GetColorValueCopy();
	}
}
