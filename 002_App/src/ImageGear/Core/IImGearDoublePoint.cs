/*
 * Declares a mutable point with double coordinates and a void Offset that takes x and y deltas.
 */
namespace ImageGear.Core
{
	public interface IImGearDoublePoint
	{
		double X																			{get; set;}
		double Y 																			{get; set;}
		void Offset(double offsetX, double offsetY);
	}
}
