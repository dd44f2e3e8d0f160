using System;
using ImageGear.Core;
using ImageGear.Display;

namespace ImageGear.ART
{
	using Conversion;
	using PageCoordinates;

	public partial class ImGearARTPage
	{
		/// <summary>
		/// The id of the frontmost visible mark under the device point, or -1 when there is
		/// none. Image-coordinate marks are tested through the page display and offsets when
		/// the display has a page; other marks are in device coordinates.
		/// </summary>
		internal int HitTest(ImGearPoint devicePoint, IImGearScrollableView pageView, ImGearPageDisplay pageDisplay, IGGraphics gr, int offsetLeft, int offsetTop)
		{
			System.Drawing.Graphics graphics = gr == null ? null : gr.GetGraphics();
			CoordinateConverter pageIterator = pageDisplay != null && pageDisplay.Page != null ? new ViewPageTransform(pageView, pageDisplay, this, graphics, offsetLeft, offsetTop, 1.0) : null;
			DrawContext context = new DrawContext(graphics, false);
			object[] entries = new object[markEntries.Count];
			int count = 0;
			foreach (MarkEntry entry in markEntries)
				entries[count++] = entry;
			for (int i = count - 1; i >= 0; i--)
			{
				MarkEntry entry = (MarkEntry)entries[i];
				if (!entry.m_mark.Visible)
					continue;
				CoordinateConverter converter = entry.m_Type == ImGearARTCoordinatesType.IMAGE_COORD ? pageIterator : null;
				IImGearPoint point = devicePoint;
				// The transform adds the offsets towards the device only, so they are taken off here.
				if (converter != null)
					point = converter.ToImagePoint(new ImGearPoint(devicePoint.X - offsetLeft, devicePoint.Y - offsetTop));
				if (transformCache.HitTest(entry.m_mark, new ImGearDoublePoint(point.X, point.Y), context, converter, false) != ImGearARTMarkHitTest.OUTSIDE)
					return entry.m_nID;
			}
			return -1;
		}
	}
}
