using System;
using System.Drawing;
using ImageGear.ART;
using ImageGear.ART.XML;
using ImageGear.Core;
using ImageGear.Display;

namespace Conversion
{
	/// <summary>
	/// Converts for marks kept in device coordinates: points pass unchanged.
	/// </summary>
	internal class GraphicsCoordinateConverter : IGeometryConverter
	{
		protected readonly IImGearScrollableView m_view;
		protected readonly ImGearPageDisplay m_display;
		protected readonly Graphics m_graphics;
		IImGearPoint m_origin = new ImGearPoint(0, 0);

		public GraphicsCoordinateConverter(IImGearScrollableView view, ImGearPageDisplay display, Graphics graphics)
		{
			m_view = view;
			m_display = display;
			m_graphics = graphics;
		}

		/// <summary>
		/// Mark coordinates to device coordinates.
		/// </summary>
		public virtual void ConvertArrayToPoints(Array array)
		{
		}

		/// <summary>
		/// Device coordinates to mark coordinates.
		/// </summary>
		public virtual void ConvertArrayFromPoints(Array array)
		{
		}

		public IImGearPoint Origin
		{
			get { return m_origin; }
			set { m_origin = value; }
		}

		public int GetResolution()
		{
			return m_graphics == null ? 96 : (int)Math.Round(m_graphics.DpiY);
		}

		/// <summary>
		/// Device length of one mark unit, measured over a long span.
		/// </summary>
		double Scale
		{
			get
			{
				ImGearDoublePoint[] points = { new ImGearDoublePoint(0, 0), new ImGearDoublePoint(1000, 1000) };
				ConvertArrayToPoints(points);
				return Math.Max(Math.Abs(points[1].X - points[0].X), Math.Abs(points[1].Y - points[0].Y)) / 1000.0;
			}
		}

		public float ToDeviceUnits(float scale, float fontSize)
		{
			return ImGearART.DisablePPM ? fontSize : fontSize * scale;
		}

		public float ToPoints(float fontSize)
		{
			return ToDeviceUnits((float)Scale, fontSize);
		}

		public Font CreateFont(ImGearARTXMLfont font, float fontSize)
		{
			return new Font(font.Name ?? "Arial", Math.Max(1f, ToDeviceUnits((float)Scale, fontSize)), (FontStyle)font.Style, GraphicsUnit.Point);
		}

		public Font GetFont(ImGearARTXMLfont font)
		{
			return CreateFont(font, (float)font.Size);
		}

		public Rectangle ToDrawingRectangle(IImGearRectangle rect)
		{
			ImGearPoint[] corners = { new ImGearPoint(rect.Left, rect.Top), new ImGearPoint(rect.Right + 1, rect.Bottom + 1) };
			ConvertArrayToPoints(corners);
			return Rectangle.FromLTRB(Math.Min(corners[0].X, corners[1].X), Math.Min(corners[0].Y, corners[1].Y),
				Math.Max(corners[0].X, corners[1].X), Math.Max(corners[0].Y, corners[1].Y));
		}

		public Rectangle ToGearRectangle(IImGearRectangle rect)
		{
			ImGearPoint[] corners = { new ImGearPoint(rect.Left, rect.Top), new ImGearPoint(rect.Right + 1, rect.Bottom + 1) };
			ConvertArrayFromPoints(corners);
			return Rectangle.FromLTRB(Math.Min(corners[0].X, corners[1].X), Math.Min(corners[0].Y, corners[1].Y),
				Math.Max(corners[0].X, corners[1].X), Math.Max(corners[0].Y, corners[1].Y));
		}

		public Point ToDrawingPoint(IImGearPoint point)
		{
			ImGearPoint[] points = { new ImGearPoint(point) };
			ConvertArrayToPoints(points);
			return new Point(points[0].X, points[0].Y);
		}

		public ImGearPoint ToGearPoint(IImGearPoint point)
		{
			ImGearPoint[] points = { new ImGearPoint(point) };
			ConvertArrayFromPoints(points);
			return points[0];
		}

		public int ToDeviceUnits(int n)
		{
			return (int)Math.Round(n * Scale);
		}

		public int ToImageUnits(int n)
		{
			double scale = Scale;
			return scale == 0 ? n : (int)Math.Round(n / scale);
		}

		public Size ToDrawingSize(IImGearSize sz)
		{
			return new Size(ToDeviceUnits(sz.Width), ToDeviceUnits(sz.Height));
		}

		public Size ToGearSize(IImGearSize sz)
		{
			return new Size(ToImageUnits(sz.Width), ToImageUnits(sz.Height));
		}
	}

	/// <summary>
	/// Converts for marks kept in image coordinates: through the page display when it shows a
	/// page, then shifted by the drawing offsets.
	/// </summary>
	internal class CoordinateConverter : GraphicsCoordinateConverter
	{
		readonly ImGearARTPage m_page;
		readonly int m_offsetLeft;
		readonly int m_offsetTop;

		public CoordinateConverter(IImGearScrollableView view, ImGearPageDisplay display, ImGearARTPage page, Graphics graphics, int offsetLeft, int offsetTop)
			: base(view, display, graphics)
		{
			m_page = page;
			m_offsetLeft = offsetLeft;
			m_offsetTop = offsetTop;
		}

		bool HasDisplay
		{
			get { return m_display != null && m_display.Page != null; }
		}

		public override void ConvertArrayToPoints(Array array)
		{
			if (HasDisplay)
				m_display.ConvertCoordinates(m_view, m_graphics, ImGearCoordConvModes.IMAGE_TO_DEVICE, array);
			Shift(array, m_offsetLeft, m_offsetTop);
		}

		public override void ConvertArrayFromPoints(Array array)
		{
			Shift(array, -m_offsetLeft, -m_offsetTop);
			if (HasDisplay)
				m_display.ConvertCoordinates(m_view, m_graphics, ImGearCoordConvModes.DEVICE_TO_IMAGE, array);
		}

		static void Shift(Array array, int dx, int dy)
		{
			if (dx == 0 && dy == 0)
				return;
			ImGearPoint[] points = array as ImGearPoint[];
			if (points != null)
				for (int i = 0; i < points.Length; i++)
					points[i].Offset(dx, dy);
			ImGearDoublePoint[] doubles = array as ImGearDoublePoint[];
			if (doubles != null)
				for (int i = 0; i < doubles.Length; i++)
					doubles[i].Offset(dx, dy);
		}
	}
}
