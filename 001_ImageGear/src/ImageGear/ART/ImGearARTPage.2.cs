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
		/// Device pixels around an outline that still count as on it.
		/// </summary>
		const int HitTolerance = 3;

		/// <summary>
		/// The id of the frontmost visible mark under the device point, or -1 when there is
		/// none. Image-coordinate marks are tested through the page display and offsets.
		/// </summary>
		internal int HitTest(ImGearPoint devicePoint, IImGearScrollableView pageView, ImGearPageDisplay pageDisplay, IGGraphics gr, int offsetLeft, int offsetTop)
		{
			IGeometryConverter imageConverter = new CoordinateConverter(pageView, pageDisplay, this, gr == null ? null : gr.GetGraphics(), offsetLeft, offsetTop);
			IGeometryConverter deviceConverter = new GraphicsCoordinateConverter(pageView, pageDisplay, gr == null ? null : gr.GetGraphics());
			object[] entries = new object[markEntries.Count];
			int count = 0;
			foreach (MarkEntry entry in markEntries)
				entries[count++] = entry;
			for (int i = count - 1; i >= 0; i--)
			{
				MarkEntry entry = (MarkEntry)entries[i];
				if (!entry.m_mark.Visible)
					continue;
				IGeometryConverter converter = entry.m_Type == ImGearARTCoordinatesType.IMAGE_COORD ? imageConverter : deviceConverter;
				ImGearDoublePoint[] point = { new ImGearDoublePoint(devicePoint.X + 0.5, devicePoint.Y + 0.5) };
				converter.ConvertArrayFromPoints(point);
				point[0] = new ImGearDoublePoint(point[0].X - 0.5, point[0].Y - 0.5);
				double tolerance = Math.Max(1, converter.ToImageUnits(HitTolerance));
				if (entry.m_mark.m_HitTest(point[0], tolerance) != ImGearARTMarkHitTest.OUTSIDE)
					return entry.m_nID;
			}
			return -1;
		}
	}
}
