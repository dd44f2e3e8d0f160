/*
 * Declares a rectangle shape with double-precision edges and read-only Width and Height. It also
 * has operations to test form and emptiness, clear, shift, intersect with another rectangle and
 * copy from one.
 */
namespace ImageGear.Core
{
	public interface IImGearDoubleRectangle : IImGearShape
	{
		double Left 																	{get; set;}
		double Top 																		{get; set;}
		double Right 																	{get; set;}
		double Bottom 																{get; set;}
		double Width														 							{get;}
		double Height 																{get;}
		bool IsWellFormed();
		bool IsEmpty();
		void Empty();
		void Offset(double offsetX, double offsetY);
		bool Intersect(IImGearDoubleRectangle rect);
		void CopyFrom(IImGearDoubleRectangle rect);
	}
}
