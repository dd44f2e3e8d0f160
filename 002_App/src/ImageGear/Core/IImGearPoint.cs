/*
 * Declares a mutable integer point with a void Offset that takes x and y deltas.
 */
namespace ImageGear.Core
{
	public interface IImGearPoint
	{
		int X 																					{get; set;}
		int Y 																					{get; set;}
		void Offset(int offsetX, int offsetY);
	}
}
