/*
 * Declares a mutable integer width and height pair.
 */
namespace ImageGear.Core
{
	public interface IImGearSize
	{
		int Width 											{get; set;}
		int Height 											{get; set;}
	}
}
