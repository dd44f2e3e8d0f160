using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using ImageGear.Core;
using ImageGear.ART;
using ImageGear.Display;
using Conversion;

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
	/// Draws marks and tests points against them. The converter turns mark coordinates into
	/// device coordinates of the surface; a null converter means the mark is kept in device
	/// coordinates.
	/// </summary>
	internal class MarkPainter : IMarkRenderer
	{
		/// <summary>
		/// Device pixels around an outline that still count as on it.
		/// </summary>
		const int HitTolerance = 3;

		static Color ToColor(IImGearRGBQuad color, int opacity)
		{
			return Color.FromArgb(Math.Max(0, Math.Min(255, opacity)), color.Red, color.Green, color.Blue);
		}

		static Rectangle ToDevice(CoordinateConverter converter, ImGearRectangle rect)
		{
			IImGearRectangle r = converter == null ? rect : converter.ToDisplayRectangle(rect);
			return new Rectangle(r.Left, r.Top, r.Width, r.Height);
		}

		static Point[] ToDevice(CoordinateConverter converter, ImGearPoint[] points)
		{
			Point[] result = new Point[points.Length];
			for (int i = 0; i < points.Length; i++)
			{
				IImGearPoint p = converter == null ? points[i] : converter.ToDisplayPoint(points[i]);
				result[i] = new Point(p.X, p.Y);
			}
			return result;
		}

		static int ToDevice(CoordinateConverter converter, int length)
		{
			return converter == null ? length : (int)Math.Round(converter.ToDisplayLength(length));
		}

		static Pen CreatePen(CoordinateConverter converter, IImGearRGBQuad color, int width, ImGearARTPenStyle style, int opacity)
		{
			Pen pen = new Pen(ToColor(color, opacity), Math.Max(1, ToDevice(converter, width)));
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

		static void FillRectangle(DrawContext context, CoordinateConverter converter, ImGearRectangle rect, IImGearRGBQuad color, int opacity)
		{
			using (Brush brush = new SolidBrush(ToColor(color, opacity)))
				context.m_graphics.FillRectangle(brush, ToDevice(converter, rect));
		}

		static void DrawRectangle(DrawContext context, CoordinateConverter converter, ImGearRectangle rect, IImGearRGBQuad color, int width, int opacity)
		{
			Rectangle r = ToDevice(converter, rect);
			using (Pen pen = CreatePen(converter, color, width, ImGearARTPenStyle.SOLID, opacity))
				context.m_graphics.DrawRectangle(pen, r.X, r.Y, r.Width - 1, r.Height - 1);
		}

		static void FillEllipse(DrawContext context, CoordinateConverter converter, ImGearRectangle rect, IImGearRGBQuad color, int opacity)
		{
			using (Brush brush = new SolidBrush(ToColor(color, opacity)))
				context.m_graphics.FillEllipse(brush, ToDevice(converter, rect));
		}

		static void DrawLines(DrawContext context, CoordinateConverter converter, ImGearPoint[] points, IImGearRGBQuad color, int width, ImGearARTPenStyle style, int opacity, bool closed)
		{
			if (points.Length < 2)
				return;
			using (Pen pen = CreatePen(converter, color, width, style, opacity))
			{
				if (closed)
					context.m_graphics.DrawPolygon(pen, ToDevice(converter, points));
				else
					context.m_graphics.DrawLines(pen, ToDevice(converter, points));
			}
		}

		/// <summary>
		/// Draws an open arrow head at the tip, its arms at the angle to the shaft.
		/// </summary>
		static void DrawHead(DrawContext context, CoordinateConverter converter, ImGearPoint tail, ImGearPoint tip, int angle, int length, IImGearRGBQuad color, int width, int opacity)
		{
			Point[] ends = ToDevice(converter, new ImGearPoint[] { tail, tip });
			double shaft = Math.Atan2(ends[0].Y - ends[1].Y, ends[0].X - ends[1].X);
			double spread = angle * Math.PI / 180.0;
			using (Pen pen = CreatePen(converter, color, width, ImGearARTPenStyle.SOLID, opacity))
				foreach (double a in new double[] { shaft + spread, shaft - spread })
					context.m_graphics.DrawLine(pen, ends[1], new Point(ends[1].X + (int)Math.Round(length * Math.Cos(a)), ends[1].Y + (int)Math.Round(length * Math.Sin(a))));
		}

		/// <summary>
		/// The font is sized in points, which the surface's graphics turns into its own device
		/// pixels; with DisablePPM it keeps its size whatever the zoom.
		/// </summary>
		static void DrawText(DrawContext context, CoordinateConverter converter, ImGearRectangle rect, string text, string fontName, float fontSize, ImGearARTFontStyles styles, IImGearRGBQuad color, int opacity)
		{
			float scale = converter == null ? 1f : (float)(converter.ToDisplayLength(1000) / 1000.0);
			using (Font font = new Font(fontName ?? "Arial", Math.Max(1f, ImGearART.DisablePPM ? fontSize : fontSize * scale), (FontStyle)styles, GraphicsUnit.Point))
			using (Brush brush = new SolidBrush(ToColor(color ?? new ImGearRGBQuad(0, 0, 0), opacity)))
				context.m_graphics.DrawString(text, font, brush, ToDevice(converter, rect));
		}

		/// <summary>
		/// Small squares at the corners and edge middles of the bounds.
		/// </summary>
		static void DrawSelection(DrawContext context, CoordinateConverter converter, ImGearRectangle rect)
		{
			if (context.m_printing)
				return;
			Rectangle r = ToDevice(converter, rect);
			int[] xs = { r.Left, r.Left + r.Width / 2, r.Right - 1 };
			int[] ys = { r.Top, r.Top + r.Height / 2, r.Bottom - 1 };
			foreach (int x in xs)
				foreach (int y in ys)
					if (x != xs[1] || y != ys[1])
					{
						context.m_graphics.FillRectangle(Brushes.White, x - 3, y - 3, 7, 7);
						context.m_graphics.DrawRectangle(Pens.Black, x - 3, y - 3, 6, 6);
					}
		}

		/// <summary>
		/// Distance from the point to the segment between the two ends.
		/// </summary>
		static double DistanceToSegment(ImGearDoublePoint p, ImGearPoint a, ImGearPoint b)
		{
			double dx = b.X - a.X, dy = b.Y - a.Y;
			double length2 = dx * dx + dy * dy;
			double t = length2 == 0 ? 0 : Math.Max(0, Math.Min(1, ((p.X - a.X) * dx + (p.Y - a.Y) * dy) / length2));
			double x = a.X + t * dx - p.X, y = a.Y + t * dy - p.Y;
			return Math.Sqrt(x * x + y * y);
		}

		/// <summary>
		/// Each mark makes and frees its own pens and brushes: nothing to set up or undo.
		/// </summary>
		public void BeginRender(DrawContext context)
		{
		}

		public void EndRender(DrawContext context)
		{
		}

		/// <summary>
		/// Draws the mark by its kind and, when flag is set, its selection handles. The factor
		/// is the scale the converter was made with; lengths are taken from the converter.
		/// </summary>
		public void DrawMark(ImGearARTMark mark, DrawContext context, CoordinateConverter converter, double factor, bool flag)
		{
			IImGearPageDisplay pageDisplay = null;
			switch (mark)
			{
				case ImGearARTCustomMark custom:
					// The controller is told the selection and draws its own handles.
					ImGearARTCustomDrawingController controller = ImGearARTCustomDrawingController.GetCustomController(custom.UserType);
					if (controller != null)
						controller.Draw(custom, ToDevice(converter, custom.m_bounds), context.m_graphics, flag);
					return;
				case ImGearARTRectangle m: Draw(m, context, converter); break;
				case ImGearARTEllipse m: Draw(m, context, converter); break;
				case ImGearARTText m: Draw(m, context, converter); break;
				case ImGearARTImage m: Draw(m, context, converter, ref pageDisplay); break;
				case ImGearARTLine m: Draw(m, context, converter); break;
				case ImGearARTPolyline m: Draw(m, context, converter); break;
				case ImGearARTPolygon m: Draw(m, context, converter); break;
				case ImGearARTPolyRuler m: Draw(m, context, converter); break;
				case ImGearARTProtractor m: Draw(m, context, converter); break;
				case ImGearARTRuler m: Draw(m, context, converter); break;
				case ImGearARTCurve m: Draw(m, context, converter); break;
				case ImGearARTPoint m: Draw(m, context, converter); break;
				case ImGearARTHotSpot _:
					// A hot spot is an active area; only its fill, when one is set, is drawn.
					if (mark.m_fillColor != null)
						FillRectangle(context, converter, mark.m_bounds, mark.m_fillColor, mark.m_opacity);
					break;
				case ImGearARTButton m:
					if (m.m_fillColor != null)
						FillRectangle(context, converter, m.m_bounds, m.m_fillColor, m.m_opacity);
					DrawRectangle(context, converter, m.m_bounds, new ImGearRGBQuad(0, 0, 0), 1, m.m_opacity);
					if (!String.IsNullOrEmpty(m.Text))
						DrawText(context, converter, m.m_bounds, m.Text, "Arial", 10, ImGearARTFontStyles.Regular, m.TextColor, m.m_opacity);
					break;
				case ImGearARTEncryption _:
					DrawRectangle(context, converter, mark.m_bounds, new ImGearRGBQuad(0, 0, 0), 1, mark.m_opacity);
					break;
				default:
					// Audio and rich text: their outline in the mark's colour.
					DrawRectangle(context, converter, mark.m_bounds, mark.m_color, 1, mark.m_opacity);
					break;
			}
			if (flag)
				DrawSelection(context, converter, mark.m_bounds);
		}

		public void Draw(ImGearARTRectangle mark, DrawContext context, CoordinateConverter converter)
		{
			if (mark.m_fillColor != null)
				FillRectangle(context, converter, mark.m_bounds, mark.m_fillColor, mark.m_opacity);
			if (mark.m_border != null && mark.m_border.Width > 0 && mark.m_border.Color != null)
				DrawRectangle(context, converter, mark.m_bounds, mark.m_border.Color, mark.m_border.Width, mark.m_opacity);
		}

		public void Draw(ImGearARTText mark, DrawContext context, CoordinateConverter converter)
		{
			if (mark.m_fillColor != null)
				FillRectangle(context, converter, mark.m_bounds, mark.m_fillColor, mark.m_opacity);
			if (mark.m_border != null && mark.m_border.Width > 0 && mark.m_border.Color != null)
				DrawRectangle(context, converter, mark.m_bounds, mark.m_border.Color, mark.m_border.Width, mark.m_opacity);
			if (!String.IsNullOrEmpty(mark.Text) && mark.TextType == ImGearARTTextType.DIRECT_TEXT)
				DrawText(context, converter, mark.m_bounds, mark.Text, mark.FontName, mark.FontSize, mark.FontStyleART, mark.TextColor, mark.TextOpacity);
		}

		/// <summary>
		/// The image is drawn from the mark's own data; pageDisplay is not used.
		/// </summary>
		public void Draw(ImGearARTImage mark, DrawContext context, CoordinateConverter converter, ref IImGearPageDisplay pageDisplay)
		{
			if (mark.Data == null)
			{
				DrawRectangle(context, converter, mark.m_bounds, new ImGearRGBQuad(0, 0, 0), 1, mark.m_opacity);
				return;
			}
			using (MemoryStream stream = new MemoryStream(mark.Data, false))
			using (Image image = Image.FromStream(stream))
				context.m_graphics.DrawImage(image, ToDevice(converter, mark.m_bounds));
		}

		public void Draw(ImGearARTPolygon mark, DrawContext context, CoordinateConverter converter)
		{
			if (mark.m_fillColor != null && mark.m_points.Length >= 3)
				using (Brush brush = new SolidBrush(ToColor(mark.m_fillColor, mark.m_opacity)))
					context.m_graphics.FillPolygon(brush, ToDevice(converter, mark.m_points));
			if (mark.m_border != null && mark.m_border.Width > 0 && mark.m_border.Color != null)
				DrawLines(context, converter, mark.m_points, mark.m_border.Color, mark.m_border.Width, mark.m_border.Style, mark.m_opacity, true);
		}

		public void Draw(ImGearARTPolyline mark, DrawContext context, CoordinateConverter converter)
		{
			DrawLines(context, converter, mark.m_points, mark.m_color, mark.m_width, mark.m_style, mark.m_opacity, mark.IsClosed);
		}

		public void Draw(ImGearARTLine mark, DrawContext context, CoordinateConverter converter)
		{
			DrawLines(context, converter, mark.m_points, mark.m_color, mark.m_width, mark.m_style, mark.m_opacity, false);
			if (mark.EndHeadType != ImGearARTLineHeadType.NONE)
				DrawHead(context, converter, mark.m_points[0], mark.m_points[1], mark.EndHead.Angle, mark.EndHead.Length, mark.m_color, mark.m_width, mark.m_opacity);
			if (mark.StartHeadType != ImGearARTLineHeadType.NONE)
				DrawHead(context, converter, mark.m_points[1], mark.m_points[0], mark.StartHead.Angle, mark.StartHead.Length, mark.m_color, mark.m_width, mark.m_opacity);
		}

		public void Draw(ImGearARTEllipse mark, DrawContext context, CoordinateConverter converter)
		{
			if (mark.m_fillColor != null)
				FillEllipse(context, converter, mark.m_bounds, mark.m_fillColor, mark.m_opacity);
			if (mark.m_border != null && mark.m_border.Width > 0 && mark.m_border.Color != null)
			{
				Rectangle r = ToDevice(converter, mark.m_bounds);
				using (Pen pen = CreatePen(converter, mark.m_border.Color, mark.m_border.Width, ImGearARTPenStyle.SOLID, mark.m_opacity))
					context.m_graphics.DrawEllipse(pen, r.X, r.Y, r.Width - 1, r.Height - 1);
			}
		}

		public void Draw(ImGearARTRuler mark, DrawContext context, CoordinateConverter converter)
		{
			DrawLines(context, converter, mark.m_points, mark.m_color, mark.m_width, ImGearARTPenStyle.SOLID, mark.m_opacity, false);
		}

		public void Draw(ImGearARTPolyRuler mark, DrawContext context, CoordinateConverter converter)
		{
			Draw((ImGearARTRuler)mark, context, converter);
		}

		public void Draw(ImGearARTProtractor mark, DrawContext context, CoordinateConverter converter)
		{
			Draw((ImGearARTRuler)mark, context, converter);
		}

		public void Draw(ImGearARTPoint mark, DrawContext context, CoordinateConverter converter)
		{
			int size = Math.Max(1, mark.m_width);
			FillEllipse(context, converter, new ImGearRectangle(mark.m_points[0].X - size / 2, mark.m_points[0].Y - size / 2, size, size), mark.m_color, mark.m_opacity);
		}

		public void Draw(ImGearARTCurve mark, DrawContext context, CoordinateConverter converter)
		{
			if (mark.m_points.Length < 2)
				return;
			using (Pen pen = CreatePen(converter, mark.m_color, mark.m_width, ImGearARTPenStyle.SOLID, mark.m_opacity))
				context.m_graphics.DrawCurve(pen, ToDevice(converter, mark.m_points), mark.Tension);
		}

		public void Draw(ImGearARTCustomMark mark, DrawContext context, CoordinateConverter converter)
		{
			DrawMark(mark, context, converter, 1.0, false);
		}

		/// <summary>
		/// Where the point, in the mark's coordinates, lies against the mark: the outline of a
		/// mark of points, else its bounds. The converter gives the tolerance in mark units;
		/// flag is not read.
		/// </summary>
		public ImGearARTMarkHitTest HitTest(ImGearARTMark mark, ImGearDoublePoint point, DrawContext context, CoordinateConverter converter, bool flag)
		{
			switch (mark)
			{
				case ImGearARTEllipse m: return HitTest(m, point, context, converter, flag);
				case ImGearARTPolygon m: return HitTest(m, point, context, converter, flag);
			}
			double tolerance = Tolerance(converter);
			ImGearPoint[] points = mark.m_points;
			if (points != null && points.Length > 0)
			{
				for (int i = 1; i < points.Length; i++)
					if (DistanceToSegment(point, points[i - 1], points[i]) <= tolerance + mark.m_width / 2.0)
						return ImGearARTMarkHitTest.ONMARK;
				if (points.Length == 1 && new ImGearDoublePoint(point, new ImGearDoublePoint(points[0].X, points[0].Y)).GetLength() <= tolerance + mark.m_width)
					return ImGearARTMarkHitTest.ONMARK;
				return ImGearARTMarkHitTest.OUTSIDE;
			}
			ImGearRectangle bounds = mark.m_bounds;
			bool inside = point.X >= bounds.Left - tolerance && point.X <= bounds.Right + tolerance
				&& point.Y >= bounds.Top - tolerance && point.Y <= bounds.Bottom + tolerance;
			if (!inside)
				return ImGearARTMarkHitTest.OUTSIDE;
			bool inner = point.X > bounds.Left + tolerance && point.X < bounds.Right - tolerance
				&& point.Y > bounds.Top + tolerance && point.Y < bounds.Bottom - tolerance;
			return inner ? ImGearARTMarkHitTest.ONMARK : ImGearARTMarkHitTest.INBOUNDARY;
		}

		static double Tolerance(CoordinateConverter converter)
		{
			return Math.Max(1, converter == null ? HitTolerance : Math.Round(converter.ToImageLength(HitTolerance)));
		}

		public ImGearARTMarkHitTest HitTest(ImGearARTEllipse mark, ImGearDoublePoint point, DrawContext context, CoordinateConverter converter, bool flag)
		{
			double tolerance = Tolerance(converter);
			double rx = mark.m_bounds.Width / 2.0, ry = mark.m_bounds.Height / 2.0;
			double cx = mark.m_bounds.Left + rx - 0.5, cy = mark.m_bounds.Top + ry - 0.5;
			double outer = Math.Pow((point.X - cx) / (rx + tolerance), 2) + Math.Pow((point.Y - cy) / (ry + tolerance), 2);
			if (outer > 1)
				return ImGearARTMarkHitTest.OUTSIDE;
			if (rx <= tolerance || ry <= tolerance)
				return ImGearARTMarkHitTest.INBOUNDARY;
			double inner = Math.Pow((point.X - cx) / (rx - tolerance), 2) + Math.Pow((point.Y - cy) / (ry - tolerance), 2);
			return inner < 1 ? ImGearARTMarkHitTest.ONMARK : ImGearARTMarkHitTest.INBOUNDARY;
		}

		public ImGearARTMarkHitTest HitTest(ImGearARTPolygon mark, ImGearDoublePoint point, DrawContext context, CoordinateConverter converter, bool flag)
		{
			double tolerance = Tolerance(converter);
			ImGearPoint[] points = mark.m_points;
			for (int i = 0; i < points.Length; i++)
				if (DistanceToSegment(point, points[i], points[(i + 1) % points.Length]) <= tolerance)
					return ImGearARTMarkHitTest.INBOUNDARY;
			// Even-odd rule: a ray to the right crosses the outline an odd number of times from inside.
			bool inside = false;
			for (int i = 0, j = points.Length - 1; i < points.Length; j = i++)
				if ((points[i].Y > point.Y) != (points[j].Y > point.Y)
					&& point.X < (points[j].X - points[i].X) * (point.Y - points[i].Y) / (double)(points[j].Y - points[i].Y) + points[i].X)
					inside = !inside;
			return inside ? ImGearARTMarkHitTest.ONMARK : ImGearARTMarkHitTest.OUTSIDE;
		}

		public ImGearARTMarkHitTest HitTest(ImGearARTLine mark, ImGearDoublePoint point, DrawContext context, CoordinateConverter converter, bool flag)
		{
			return HitTest((ImGearARTMark)mark, point, context, converter, flag);
		}

		public ImGearARTMarkHitTest HitTest(ImGearARTText mark, ImGearDoublePoint point, DrawContext context, CoordinateConverter converter, bool flag)
		{
			return HitTest((ImGearARTMark)mark, point, context, converter, flag);
		}

		public ImGearARTMarkHitTest HitTest(ImGearARTPolyline mark, ImGearDoublePoint point, DrawContext context, CoordinateConverter converter, bool flag)
		{
			return HitTest((ImGearARTMark)mark, point, context, converter, flag);
		}

		public ImGearARTMarkHitTest HitTest(ImGearARTRectangle mark, ImGearDoublePoint point, DrawContext context, CoordinateConverter converter, bool flag)
		{
			return HitTest((ImGearARTMark)mark, point, context, converter, flag);
		}

		public ImGearARTMarkHitTest HitTest(ImGearARTRuler mark, ImGearDoublePoint point, DrawContext context, CoordinateConverter converter, bool flag)
		{
			return HitTest((ImGearARTMark)mark, point, context, converter, flag);
		}

		public ImGearARTMarkHitTest HitTest(ImGearARTPolyRuler mark, ImGearDoublePoint point, DrawContext context, CoordinateConverter converter, bool flag)
		{
			return HitTest((ImGearARTMark)mark, point, context, converter, flag);
		}

		public ImGearARTMarkHitTest HitTest(ImGearARTProtractor mark, ImGearDoublePoint point, DrawContext context, CoordinateConverter converter, bool flag)
		{
			return HitTest((ImGearARTMark)mark, point, context, converter, flag);
		}

		public ImGearARTMarkHitTest HitTest(ImGearARTPoint mark, ImGearDoublePoint point, DrawContext context, CoordinateConverter converter, bool flag)
		{
			return HitTest((ImGearARTMark)mark, point, context, converter, flag);
		}

		public ImGearARTMarkHitTest HitTest(ImGearARTCurve mark, ImGearDoublePoint point, DrawContext context, CoordinateConverter converter, bool flag)
		{
			return HitTest((ImGearARTMark)mark, point, context, converter, flag);
		}

		public ImGearARTMarkHitTest HitTest(ImGearARTCustomMark mark, ImGearDoublePoint point, DrawContext context, CoordinateConverter converter, bool flag)
		{
			return HitTest((ImGearARTMark)mark, point, context, converter, flag);
		}
	}
}
