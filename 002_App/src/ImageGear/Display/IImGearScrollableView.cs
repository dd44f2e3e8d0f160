/*
 * Declares what a view must provide for page scrolling: reading and setting each bar's parameters,
 * showing, enabling and querying bars, reporting bar size, and giving its client rectangle.
 */
using ImageGear.Core;

namespace ImageGear.Display
{
	public interface IImGearScrollableView
	{
		/// <summary>
		/// GetScrollParams fills a caller-supplied ImGearScrollInfo through ref instead of
		/// returning one.
		/// </summary>
		void GetScrollParams(ImGearScrollBarType scrollBarType, ref ImGearScrollInfo scrollInfo);
		void SetScrollParams(ImGearScrollBarType scrollBarType, ImGearScrollInfo scrollInfo, bool redraw);
		
		bool IsScrollBarVisible(ImGearScrollBarType scrollBarType);
		void ShowScrollBar(ImGearScrollBarType scrollBarType, bool state);
		void EnableScrollBar(ImGearScrollBarType scrollBarType, bool state);

		ImGearSize GetScrollBarDimensions(ImGearScrollBarType scrollBarType);
	  
		ImGearRectangle ClientRectangle {get;}
	}
}
