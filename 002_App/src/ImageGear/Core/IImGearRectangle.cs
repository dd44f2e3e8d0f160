/*
 * Declares an integer rectangle shape that raises property-change notifications, with settable
 * edges and read-only Width and Height. Its operations test form and emptiness, clear, shift,
 * intersect, copy, test whether a point is inside and join with a point.
 */
using System.ComponentModel;

namespace ImageGear.Core
{
	public interface IImGearRectangle : INotifyPropertyChanged, IImGearShape
	{
			
		int Left											 			{get; set;}
		int Top 																{get; set;}
		int Right			 															{get; set;}
		int Bottom 															{get; set;}
		int Width										 				{get;}
		int Height 															{get;}
		bool IsWellFormed();
		bool IsEmpty();
		void Empty();
		void Offset(int offsetX, int offsetY);
		bool Intersect(IImGearRectangle rect);
		void CopyFrom(IImGearRectangle rect);
		bool Contains(IImGearPoint point);
		void Join(IImGearPoint point);
	}
}
