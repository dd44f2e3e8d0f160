using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using ImageGear.Core;
using ImageGear.ART;
using ImageGear.Display;

namespace PageCoordinates
{
	/// <summary>
	/// A System.Drawing surface that marks draw on.
	/// </summary>
	internal class IGGraphics : ႳႳႳ.DrawTarget
	{
		readonly Graphics m_graphics;

		public IGGraphics(Graphics graphics, IImGearScrollableView view)
		{
			m_graphics = graphics;
		}

		public Graphics GetGraphics()
		{
			return m_graphics;
		}
	}

	/// <summary>
	/// Draws mark shapes given in mark coordinates: the converter turns them into device
	/// coordinates of the surface.
	/// </summary>
	internal class MarkPainter
	{
		internal IGGraphics m_gr;
		readonly Conversion.IGeometryConverter m_converter;

		public MarkPainter(IImGearScrollableView view, IGGraphics gr, Conversion.IGeometryConverter converter)
			: this(view, gr, converter, 0)
		{
		}

		public MarkPainter(IImGearScrollableView view, IGGraphics gr, Conversion.IGeometryConverter converter, int resY)
		{
			m_gr = gr;
			m_converter = converter;
		}

		/// <summary>
		/// True while drawing for a printer; selection handles are then left out.
		/// </summary>
		public bool DoPrint { get; set; }

		Graphics G
		{
			get { return m_gr.GetGraphics(); }
		}

		static Color ToColor(IImGearRGBQuad color, int opacity)
		{
			return Color.FromArgb(Math.Max(0, Math.Min(255, opacity)), color.Red, color.Green, color.Blue);
		}

		internal Rectangle ToDevice(ImGearRectangle rect)
		{
			return m_converter.ToDrawingRectangle(rect);
		}

		internal Point[] ToDevice(ImGearPoint[] points)
		{
			ImGearPoint[] copy = (ImGearPoint[])points.Clone();
			m_converter.ConvertArrayToPoints(copy);
			Point[] result = new Point[copy.Length];
			for (int i = 0; i < copy.Length; i++)
				result[i] = new Point(copy[i].X, copy[i].Y);
			return result;
		}

		Pen CreatePen(IImGearRGBQuad color, int width, ImGearARTPenStyle style, int opacity)
		{
			Pen pen = new Pen(ToColor(color, opacity), Math.Max(1, m_converter.ToDeviceUnits(width)));
			switch (style)
			{
				case ImGearARTPenStyle.DASH: pen.DashStyle = DashStyle.Dash; break;
				case ImGearARTPenStyle.DOT: pen.DashStyle = DashStyle.Dot; break;
				case ImGearARTPenStyle.DASHDOT: pen.DashStyle = DashStyle.DashDot; break;
				case ImGearARTPenStyle.DASHDOTDOT: pen.DashStyle = DashStyle.DashDotDot; break;
				case ImGearARTPenStyle.SOLID: break;
				default: pen.DashStyle = DashStyle.Dash; break;
			}
			return pen;
		}

		internal void FillRectangle(ImGearRectangle rect, IImGearRGBQuad color, int opacity)
		{
			using (Brush brush = new SolidBrush(ToColor(color, opacity)))
				G.FillRectangle(brush, ToDevice(rect));
		}

		internal void DrawRectangle(ImGearRectangle rect, IImGearRGBQuad color, int width, int opacity)
		{
			Rectangle r = ToDevice(rect);
			using (Pen pen = CreatePen(color, width, ImGearARTPenStyle.SOLID, opacity))
				G.DrawRectangle(pen, r.X, r.Y, r.Width - 1, r.Height - 1);
		}

		internal void FillEllipse(ImGearRectangle rect, IImGearRGBQuad color, int opacity)
		{
			using (Brush brush = new SolidBrush(ToColor(color, opacity)))
				G.FillEllipse(brush, ToDevice(rect));
		}

		internal void DrawEllipse(ImGearRectangle rect, IImGearRGBQuad color, int width, int opacity)
		{
			Rectangle r = ToDevice(rect);
			using (Pen pen = CreatePen(color, width, ImGearARTPenStyle.SOLID, opacity))
				G.DrawEllipse(pen, r.X, r.Y, r.Width - 1, r.Height - 1);
		}

		internal void DrawLines(ImGearPoint[] points, IImGearRGBQuad color, int width, ImGearARTPenStyle style, int opacity, bool closed)
		{
			if (points.Length < 2)
				return;
			using (Pen pen = CreatePen(color, width, style, opacity))
			{
				if (closed)
					G.DrawPolygon(pen, ToDevice(points));
				else
					G.DrawLines(pen, ToDevice(points));
			}
		}

		internal void FillPolygon(ImGearPoint[] points, IImGearRGBQuad color, int opacity)
		{
			if (points.Length < 3)
				return;
			using (Brush brush = new SolidBrush(ToColor(color, opacity)))
				G.FillPolygon(brush, ToDevice(points));
		}

		internal void DrawCurve(ImGearPoint[] points, float tension, IImGearRGBQuad color, int width, int opacity)
		{
			if (points.Length < 2)
				return;
			using (Pen pen = CreatePen(color, width, ImGearARTPenStyle.SOLID, opacity))
				G.DrawCurve(pen, ToDevice(points), tension);
		}

		/// <summary>
		/// Draws an open arrow head at the tip, its arms at the angle to the shaft.
		/// </summary>
		internal void DrawHead(ImGearPoint tail, ImGearPoint tip, int angle, int length, IImGearRGBQuad color, int width, int opacity)
		{
			Point[] ends = ToDevice(new ImGearPoint[] { tail, tip });
			double shaft = Math.Atan2(ends[0].Y - ends[1].Y, ends[0].X - ends[1].X);
			double spread = angle * Math.PI / 180.0;
			using (Pen pen = CreatePen(color, width, ImGearARTPenStyle.SOLID, opacity))
				foreach (double a in new double[] { shaft + spread, shaft - spread })
					G.DrawLine(pen, ends[1], new Point(ends[1].X + (int)Math.Round(length * Math.Cos(a)), ends[1].Y + (int)Math.Round(length * Math.Sin(a))));
		}

		internal void DrawText(ImGearRectangle rect, string text, string fontName, float fontSize, ImGearARTFontStyles styles, IImGearRGBQuad color, int opacity)
		{
			ImageGear.ART.XML.ImGearARTXMLfont fontXml = new ImageGear.ART.XML.ImGearARTXMLfont();
			fontXml.Name = fontName;
			fontXml.Size = fontSize;
			fontXml.Style = (int)styles;
			using (Font font = m_converter.GetFont(fontXml))
			using (Brush brush = new SolidBrush(ToColor(color ?? new ImGearRGBQuad(0, 0, 0), opacity)))
				G.DrawString(text, font, brush, ToDevice(rect));
		}

		internal void DrawImage(ImGearRectangle rect, byte[] data)
		{
			using (MemoryStream stream = new MemoryStream(data, false))
			using (Image image = Image.FromStream(stream))
				G.DrawImage(image, ToDevice(rect));
		}

		/// <summary>
		/// Small squares at the corners and edge middles of the bounds.
		/// </summary>
		internal void DrawSelection(ImGearRectangle rect)
		{
			if (DoPrint)
				return;
			Rectangle r = ToDevice(rect);
			int[] xs = { r.Left, r.Left + r.Width / 2, r.Right - 1 };
			int[] ys = { r.Top, r.Top + r.Height / 2, r.Bottom - 1 };
			foreach (int x in xs)
				foreach (int y in ys)
					if (x != xs[1] || y != ys[1])
					{
						G.FillRectangle(Brushes.White, x - 3, y - 3, 7, 7);
						G.DrawRectangle(Pens.Black, x - 3, y - 3, 6, 6);
					}
		}

		/// <summary>
		/// Distance from the point to the segment between the two ends.
		/// </summary>
		internal static double DistanceToSegment(ImGearDoublePoint p, ImGearPoint a, ImGearPoint b)
		{
			double dx = b.X - a.X, dy = b.Y - a.Y;
			double length2 = dx * dx + dy * dy;
			double t = length2 == 0 ? 0 : Math.Max(0, Math.Min(1, ((p.X - a.X) * dx + (p.Y - a.Y) * dy) / length2));
			double x = a.X + t * dx - p.X, y = a.Y + t * dy - p.Y;
			return Math.Sqrt(x * x + y * y);
		}
	}
}
