using ImageGear.Core;
using ImageGear.Display;

namespace Imaging.Tests
{
	// A view whose client area is a fixed rectangle; it keeps the scroll bars it is given.
	sealed class View : IImGearScrollableView
	{
		public ImGearRectangle Client;
		public ImGearScrollInfo Bars;
		readonly bool barsVisible;
		public View(int width, int height, bool barsVisible) { Client = new ImGearRectangle(0, 0, width, height); this.barsVisible = barsVisible; }
		public void GetScrollParams(ImGearScrollBarType scrollBarType, ref ImGearScrollInfo scrollInfo) { scrollInfo = Bars; }
		public void SetScrollParams(ImGearScrollBarType scrollBarType, ImGearScrollInfo scrollInfo, bool redraw) { Bars = scrollInfo; }
		public bool IsScrollBarVisible(ImGearScrollBarType scrollBarType) { return barsVisible; }
		public void ShowScrollBar(ImGearScrollBarType scrollBarType, bool state) { }
		public void EnableScrollBar(ImGearScrollBarType scrollBarType, bool state) { }
		public ImGearSize GetScrollBarDimensions(ImGearScrollBarType scrollBarType) { return new ImGearSize(); }
		public ImGearRectangle ClientRectangle { get { return Client; } }
	}
}
