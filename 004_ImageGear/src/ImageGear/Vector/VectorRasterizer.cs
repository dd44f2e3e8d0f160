using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Text;
using ImageGear.Core;
using Dwf;

namespace ImageGear.Vector
{
	/// <summary>
	/// Draws the entities of a drawing held by the vector engine on a raster image: lines,
	/// polylines and polygons, ellipses, arcs (open, pie or chord), Bezier and B-spline curves,
	/// solids and text, with their
	/// draw and fill colours, thicknesses and dash patterns. Blocks and insertions are followed
	/// with their transforms; surfaces and other 3D entities are not drawn.
	/// </summary>
	/// <remarks>
	/// An entity's matrix is 16 floats, row-major, applied to row vectors: x' = x*m[0] + y*m[4] +
	/// z*m[8] + m[12], y' = x*m[1] + y*m[5] + z*m[9] + m[13]. A block's matrix applies to all it
	/// holds. The drawing's first view gives the area shown (its min/max; when empty, the extent of
	/// the entities) and the background colour. Drawing y grows upwards; the area is fitted to the
	/// image keeping its proportions, centred.
	/// </remarks>
	internal static class VectorRasterizer
	{
		private const int ArcSteps = 96;

		/// <summary>
		/// One thing to draw, in drawing coordinates.
		/// </summary>
		private sealed class Shape
		{
			internal List<PointF[]> Figures = new List<PointF[]>();
			internal bool Closed;
			internal bool Fill;
			internal Color DrawColor = Color.Black;
			internal Color FillColor = Color.Black;
			internal float Thickness;
			internal int LinePattern;
			internal float LinePatternLength;
			internal string Text;
			internal float TextHeight;
			internal float TextAngle;
		}

		/// <summary>
		/// Renders the drawing on image (its whole area); a zero drawing leaves the image as it is.
		/// </summary>
		internal static void Render(IntPtr drawing, ImGearDIB image)
		{
			if (drawing == IntPtr.Zero || image.Width == 0 || image.Height == 0)
				return;

			IntPtr view = IntPtr.Zero;
			NativeVectorMethods.DrwngGetView(drawing, 0, ref view);
			if (view == IntPtr.Zero)
				return;

			Color background = Color.White;
			ImGearVectorColor bk = new ImGearVectorColor();
			if (NativeVectorMethods.ViewGetBkColor(view, ref bk) == 0)
				background = Color.FromArgb(bk.m_r, bk.m_g, bk.m_b);

			List<Shape> shapes = new List<Shape>();
			IntPtr content = IntPtr.Zero;
			NativeVectorMethods.ViewGetContent(view, ref content);
			if (content != IntPtr.Zero)
				CollectEntity(drawing, content, Identity(), shapes, 0);

			ImGearVectorMinMax area = new ImGearVectorMinMax();
			NativeVectorMethods.ViewGetMinMax(view, ref area);
			if (!(area.m_xmax > area.m_xmin) || !(area.m_ymax > area.m_ymin))
				area = Extent(shapes);

			using (Bitmap bitmap = new Bitmap(image.Width, image.Height, PixelFormat.Format32bppArgb))
			{
				using (Graphics graphics = Graphics.FromImage(bitmap))
				{
					graphics.Clear(background);
					graphics.SmoothingMode = image.BitDepth > 1 ? SmoothingMode.AntiAlias : SmoothingMode.None;
					float width = area.m_xmax - area.m_xmin;
					float height = area.m_ymax - area.m_ymin;
					if (width > 0f || height > 0f)
					{
						float scale = Math.Min(width > 0f ? image.Width / width : float.MaxValue, height > 0f ? image.Height / height : float.MaxValue);
						float offsetX = (image.Width - width * scale) / 2f;
						float offsetY = (image.Height - height * scale) / 2f;
						foreach (Shape shape in shapes)
							Draw(graphics, shape, area, scale, offsetX, offsetY);
					}
				}
				CopyPixels(bitmap, image);
			}
		}

		private static float[] Identity()
		{
			return new float[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 };
		}

		/// <summary>
		/// a x b for row-major 4 x 4 matrices with row vectors (a applied first).
		/// </summary>
		internal static float[] Multiply(float[] a, float[] b)
		{
			float[] r = new float[16];
			for (int i = 0; i < 4; i++)
				for (int j = 0; j < 4; j++)
					for (int k = 0; k < 4; k++)
						r[i * 4 + j] += a[i * 4 + k] * b[k * 4 + j];
			return r;
		}

		private static PointF Apply(float[] m, float x, float y)
		{
			return new PointF(x * m[0] + y * m[4] + m[12], x * m[1] + y * m[5] + m[13]);
		}

		/// <summary>
		/// The entity's matrix followed by parent.
		/// </summary>
		private static float[] Combine(IntPtr entity, float[] parent)
		{
			float[] own = Identity();
			if (NativeVectorMethods.EntGetMatrix(entity, own) != 0)
				own = Identity();
			return Multiply(own, parent);
		}

		private static void CollectContainer(IntPtr drawing, IntPtr container, float[] matrix, List<Shape> shapes, int depth)
		{
			int count = 0;
			NativeVectorMethods.EntContGetCount(container, ref count);
			for (int i = 0; i < count; i++)
			{
				IntPtr entity = IntPtr.Zero;
				NativeVectorMethods.EntContGetEntity(container, i, ref entity);
				if (entity != IntPtr.Zero)
					CollectEntity(drawing, entity, matrix, shapes, depth);
			}
		}

		private static void CollectEntity(IntPtr drawing, IntPtr entity, float[] parent, List<Shape> shapes, int depth)
		{
			// Blocks that insert themselves are cut off.
			if (depth > 32)
				return;
			int deleted = 0;
			NativeVectorMethods.EntGetDeleted(entity, ref deleted);
			if (deleted != 0)
				return;

			ImGearVectEntities type = ImGearVectEntities.UNKNOWN;
			NativeVectorMethods.EntGetType(entity, ref type);
			float[] m = Combine(entity, parent);
			IntPtr container = IntPtr.Zero;
			Shape shape;
			switch (type)
			{
				case ImGearVectEntities.BLOCK:
					NativeVectorMethods.BlockGetEntityCont(entity, ref container);
					if (container != IntPtr.Zero)
						CollectContainer(drawing, container, m, shapes, depth + 1);
					return;

				case ImGearVectEntities.INSERTION:
					IntPtr block = IntPtr.Zero;
					NativeVectorMethods.InsertionGetBlockRef(entity, ref block);
					if (block != IntPtr.Zero)
						CollectEntity(drawing, block, m, shapes, depth + 1);
					return;

				case ImGearVectEntities.EASYLINE:
					ImGearVectorPoint3D start = new ImGearVectorPoint3D(), end = new ImGearVectorPoint3D();
					NativeVectorMethods.EasyLineGetStartPoint(entity, ref start);
					NativeVectorMethods.EasyLineGetEndPoint(entity, ref end);
					shape = NewShape(drawing, entity);
					shape.Figures.Add(new PointF[] { Apply(m, start.m_x, start.m_y), Apply(m, end.m_x, end.m_y) });
					shape.Fill = false;
					break;

				case ImGearVectEntities.POLYLINE:
					NativeVectorMethods.PolylineGetVertexCont(entity, ref container);
					shape = NewShape(drawing, entity);
					AddVertices(shape, container, m);
					shape.Closed = shape.Fill;
					break;

				case ImGearVectEntities.POLYLINEEX:
					shape = NewShape(drawing, entity);
					int contours = 0;
					NativeVectorMethods.PolylineExGetContourCount(entity, ref contours);
					if (contours < 1)
						contours = 1;
					for (int c = 0; c < contours; c++)
					{
						NativeVectorMethods.PolylineExSetContour(entity, c);
						container = IntPtr.Zero;
						NativeVectorMethods.PolylineExGetVertexCont(entity, ref container);
						AddVertices(shape, container, m);
					}
					// A polygon is closed; the last contour stays current for the engine.
					shape.Closed = true;
					break;

				case ImGearVectEntities.ELLIPSE:
					float rx = 0f, ry = 0f;
					NativeVectorMethods.EllipseGetRadiusX(entity, ref rx);
					NativeVectorMethods.EllipseGetRadiusY(entity, ref ry);
					shape = NewShape(drawing, entity);
					shape.Figures.Add(ArcPoints(m, rx, ry, 0f, (float)(2 * Math.PI), ImGearVectArcCloseType.NONE));
					shape.Closed = true;
					break;

				case ImGearVectEntities.ARC:
					shape = NewShape(drawing, entity);
					shape.Figures.Add(ArcFigure(entity, m, out shape.Closed));
					if (!shape.Closed)
						shape.Fill = false;
					break;

				case ImGearVectEntities.BEZIER_CURVE:
					shape = NewShape(drawing, entity);
					shape.Figures.Add(BezierPoints(entity, m));
					shape.Fill = false;
					break;

				case ImGearVectEntities.NURBS_CURVE:
					NativeVectorMethods.NurbsCurveGetVertexCont(entity, ref container);
					shape = NewShape(drawing, entity);
					shape.Figures.Add(SplinePoints(entity, container, m));
					shape.Fill = false;
					break;

				case ImGearVectEntities.SOLID:
					PointF[] corners = new PointF[4];
					int[] order = { 0, 1, 3, 2 };
					for (int i = 0; i < 4; i++)
					{
						ImGearVectorPoint3D p = new ImGearVectorPoint3D();
						NativeVectorMethods.SolidGetPoint(entity, order[i], ref p);
						corners[i] = Apply(m, p.m_x, p.m_y);
					}
					shape = NewShape(drawing, entity);
					shape.Figures.Add(corners);
					shape.Closed = true;
					shape.Fill = true;
					shape.FillColor = shape.DrawColor;
					break;

				case ImGearVectEntities.TEXT:
					CollectText(drawing, entity, m, shapes);
					return;

				default:
					return;
			}
			if (shape.Figures.Count > 0)
				shapes.Add(shape);
		}

		/// <summary>
		/// A shape with the entity's colours, thickness and line type. An entity with a fill type
		/// (zero or more) is filled; -1 means none.
		/// </summary>
		private static Shape NewShape(IntPtr drawing, IntPtr entity)
		{
			Shape shape = new Shape();
			ImGearVectorColorEx color = new ImGearVectorColorEx();
			if (NativeVectorMethods.EntGetDrawColor(entity, ref color) == 0)
				shape.DrawColor = ToColor(color);
			int fillType = -1;
			NativeVectorMethods.EntGetFillTypeIndex(entity, ref fillType);
			if (fillType >= 0)
			{
				shape.Fill = true;
				ImGearVectorColorEx fill = new ImGearVectorColorEx();
				shape.FillColor = NativeVectorMethods.EntGetFillColor(entity, ref fill) == 0 ? ToColor(fill) : shape.DrawColor;
			}
			NativeVectorMethods.EntGetLineThickness(entity, ref shape.Thickness);
			int lineType = -1;
			NativeVectorMethods.EntGetLineTypeIndex(entity, ref lineType);
			if (lineType >= 0)
			{
				IntPtr type = IntPtr.Zero;
				NativeVectorMethods.DrwngGetLineType(drawing, lineType, ref type);
				if (type != IntPtr.Zero)
				{
					NativeVectorMethods.LinetypeGetPattern(type, ref shape.LinePattern);
					NativeVectorMethods.LinetypeGetPatternLen(type, ref shape.LinePatternLength);
				}
			}
			return shape;
		}

		private static Color ToColor(ImGearVectorColorEx color)
		{
			return Color.FromArgb(color.m_color.m_r, color.m_color.m_g, color.m_color.m_b);
		}

		/// <summary>
		/// The vertices of a container as figures: a hidden vertex ends the figure, so the leg from
		/// it to the next vertex is not drawn.
		/// </summary>
		private static void AddVertices(Shape shape, IntPtr container, float[] m)
		{
			if (container == IntPtr.Zero)
				return;
			int count = 0;
			NativeVectorMethods.VertexContGetCount(container, ref count);
			List<PointF> figure = new List<PointF>();
			for (int i = 0; i < count; i++)
			{
				ImGearVectorVertex vertex = new ImGearVectorVertex();
				NativeVectorMethods.VertexContGetVertexValue(container, i, ref vertex);
				figure.Add(Apply(m, vertex.m_point.m_x, vertex.m_point.m_y));
				int hidden = 0;
				NativeVectorMethods.VertexContGetHiddenEx1(container, i, ref hidden);
				if (hidden != 0 && !shape.Fill)
				{
					if (figure.Count > 0)
						shape.Figures.Add(figure.ToArray());
					figure.Clear();
				}
			}
			if (figure.Count > 0)
				shape.Figures.Add(figure.ToArray());
		}

		/// <summary>
		/// The outline of an arc: centred on the entity's origin, from its start angle to its end
		/// angle (radians), counter-clockwise unless the arc is clockwise. A pie adds the centre, a
		/// chord closes the ends; both are closed.
		/// </summary>
		private static PointF[] ArcFigure(IntPtr entity, float[] m, out bool closed)
		{
			float rx = 0f, ry = 0f, startAngle = 0f, endAngle = 0f;
			int clockwise = 0;
			ImGearVectArcCloseType closeType = ImGearVectArcCloseType.NONE;
			NativeVectorMethods.ArcGetRadiusX(entity, ref rx);
			NativeVectorMethods.ArcGetRadiusY(entity, ref ry);
			NativeVectorMethods.ArcGetStartAngle(entity, ref startAngle);
			NativeVectorMethods.ArcGetEndAngle(entity, ref endAngle);
			NativeVectorMethods.ArcGetClockwise(entity, ref clockwise);
			NativeVectorMethods.ArcGetCloseType(entity, ref closeType);

			float sweep = endAngle - startAngle;
			float full = (float)(2 * Math.PI);
			if (clockwise != 0)
			{
				while (sweep >= 0f) sweep -= full;
				while (sweep < -full) sweep += full;
			}
			else
			{
				while (sweep <= 0f) sweep += full;
				while (sweep > full) sweep -= full;
			}
			closed = closeType != ImGearVectArcCloseType.NONE;
			return ArcPoints(m, rx, ry, startAngle, sweep, closeType);
		}

		private static PointF[] ArcPoints(float[] m, float rx, float ry, float start, float sweep, ImGearVectArcCloseType closeType)
		{
			int steps = Math.Max(4, (int)Math.Ceiling(ArcSteps * Math.Abs(sweep) / (2 * Math.PI)));
			List<PointF> points = new List<PointF>(steps + 2);
			for (int i = 0; i <= steps; i++)
			{
				double angle = start + sweep * i / steps;
				points.Add(Apply(m, (float)(rx * Math.Cos(angle)), (float)(ry * Math.Sin(angle))));
			}
			if (closeType == ImGearVectArcCloseType.SECTOR)
				points.Add(Apply(m, 0f, 0f));
			return points.ToArray();
		}

		/// <summary>
		/// A Bezier curve of its degree (all its points but one when unset): consecutive segments
		/// share their end points.
		/// </summary>
		private static PointF[] BezierPoints(IntPtr entity, float[] m)
		{
			int count = 0, degree = 0;
			NativeVectorMethods.BezierCurveGetPointCount(entity, ref count);
			NativeVectorMethods.BezierCurveGetDegree(entity, ref degree);
			PointF[] control = new PointF[count];
			for (int i = 0; i < count; i++)
			{
				ImGearVectorPoint3D p = new ImGearVectorPoint3D();
				NativeVectorMethods.BezierCurveGetPoint(entity, i, ref p);
				control[i] = Apply(m, p.m_x, p.m_y);
			}
			if (degree < 1 || degree >= count)
				degree = Math.Max(1, count - 1);
			List<PointF> points = new List<PointF>();
			if (count > 0)
				points.Add(control[0]);
			for (int first = 0; first + degree < count; first += degree)
			{
				for (int step = 1; step <= 24; step++)
				{
					double t = step / 24.0;
					double[] x = new double[degree + 1], y = new double[degree + 1];
					for (int i = 0; i <= degree; i++)
					{
						x[i] = control[first + i].X;
						y[i] = control[first + i].Y;
					}
					for (int level = degree; level > 0; level--)
						for (int i = 0; i < level; i++)
						{
							x[i] = x[i] + (x[i + 1] - x[i]) * t;
							y[i] = y[i] + (y[i + 1] - y[i]) * t;
						}
					points.Add(new PointF((float)x[0], (float)y[0]));
				}
			}
			return points.ToArray();
		}

		/// <summary>
		/// A B-spline through the vertices as control points, of the curve's order (4 when unset,
		/// at most the number of points), on clamped uniform knots.
		/// </summary>
		private static PointF[] SplinePoints(IntPtr entity, IntPtr container, float[] m)
		{
			List<PointF> control = new List<PointF>();
			if (container != IntPtr.Zero)
			{
				int count = 0;
				NativeVectorMethods.VertexContGetCount(container, ref count);
				for (int i = 0; i < count; i++)
				{
					ImGearVectorVertex vertex = new ImGearVectorVertex();
					NativeVectorMethods.VertexContGetVertexValue(container, i, ref vertex);
					control.Add(Apply(m, vertex.m_point.m_x, vertex.m_point.m_y));
				}
			}
			int n = control.Count;
			int order = 0;
			NativeVectorMethods.NurbsCurveGetOrder(entity, ref order);
			if (order < 2)
				order = 4;
			order = Math.Min(order, n);
			if (n < 3 || order < 3)
				return control.ToArray();

			double[] knots = new double[n + order];
			for (int i = 0; i < knots.Length; i++)
				knots[i] = i < order ? 0 : (i >= n ? n - order + 1 : i - order + 1);
			double end = n - order + 1;
			List<PointF> points = new List<PointF>();
			int steps = 16 * n;
			for (int s = 0; s <= steps; s++)
			{
				double u = end * s / steps;
				int span = order - 1;
				while (span < n - 1 && u >= knots[span + 1])
					span++;
				// de Boor's algorithm on the span's control points.
				double[] x = new double[order], y = new double[order];
				for (int j = 0; j < order; j++)
				{
					x[j] = control[span - order + 1 + j].X;
					y[j] = control[span - order + 1 + j].Y;
				}
				for (int r = 1; r < order; r++)
					for (int j = order - 1; j >= r; j--)
					{
						int i = span - order + 1 + j;
						double denominator = knots[i + order - r] - knots[i];
						double a = denominator == 0 ? 0 : (u - knots[i]) / denominator;
						x[j] = (1 - a) * x[j - 1] + a * x[j];
						y[j] = (1 - a) * y[j - 1] + a * y[j];
					}
				points.Add(new PointF((float)x[order - 1], (float)y[order - 1]));
			}
			return points.ToArray();
		}

		private static void CollectText(IntPtr drawing, IntPtr entity, float[] m, List<Shape> shapes)
		{
			int count = 0;
			NativeVectorMethods.TextGetTextObjCount(entity, ref count);
			float baseline = 0f;
			NativeVectorMethods.TextGetBaseline(entity, ref baseline);
			PointF origin = Apply(m, 0f, 0f);
			for (int i = 0; i < count; i++)
			{
				IntPtr textObj = IntPtr.Zero;
				NativeVectorMethods.TextGetTextObj(entity, i, ref textObj);
				if (textObj == IntPtr.Zero)
					continue;
				byte[] buffer = new byte[1024];
				NativeVectorMethods.TextObjGetText(textObj, buffer, buffer.Length);
				string text = NativeText.GetText(buffer);
				if (text.Length == 0)
					continue;
				Shape shape = new Shape();
				shape.Text = text;
				NativeVectorMethods.TextObjGetFontHeight(textObj, ref shape.TextHeight);
				ImGearVectorColorEx color = new ImGearVectorColorEx();
				shape.DrawColor = NativeVectorMethods.TextObjGetColor(textObj, ref color) == 0 ? ToColor(color) : Color.Black;
				shape.TextAngle = baseline;
				shape.Figures.Add(new PointF[] { origin });
				shapes.Add(shape);
				// Each further text object starts a line lower.
				origin = new PointF(origin.X + (float)Math.Sin(baseline) * shape.TextHeight * 1.5f,
					origin.Y - (float)Math.Cos(baseline) * shape.TextHeight * 1.5f);
			}
		}

		private static ImGearVectorMinMax Extent(List<Shape> shapes)
		{
			ImGearVectorMinMax area = new ImGearVectorMinMax();
			area.m_xmin = area.m_ymin = float.MaxValue;
			area.m_xmax = area.m_ymax = float.MinValue;
			foreach (Shape shape in shapes)
			{
				foreach (PointF[] figure in shape.Figures)
				{
					foreach (PointF p in figure)
					{
						area.m_xmin = Math.Min(area.m_xmin, p.X);
						area.m_xmax = Math.Max(area.m_xmax, p.X);
						area.m_ymin = Math.Min(area.m_ymin, p.Y);
						area.m_ymax = Math.Max(area.m_ymax, p.Y);
					}
				}
				if (shape.Text != null && shape.Figures.Count > 0)
				{
					PointF p = shape.Figures[0][0];
					area.m_xmax = Math.Max(area.m_xmax, p.X + shape.TextHeight * shape.Text.Length * 0.6f);
					area.m_ymax = Math.Max(area.m_ymax, p.Y + shape.TextHeight);
				}
			}
			if (area.m_xmin > area.m_xmax)
				return new ImGearVectorMinMax();
			return area;
		}

		private static void Draw(Graphics graphics, Shape shape, ImGearVectorMinMax area, float scale, float offsetX, float offsetY)
		{
			Func<PointF, PointF> toImage = p => new PointF(offsetX + (p.X - area.m_xmin) * scale,
				offsetY + (area.m_ymax - p.Y) * scale);

			if (shape.Text != null)
			{
				DrawText(graphics, shape, toImage(shape.Figures[0][0]), scale);
				return;
			}

			using (GraphicsPath path = new GraphicsPath(FillMode.Alternate))
			{
				foreach (PointF[] figure in shape.Figures)
				{
					PointF[] points = Array.ConvertAll(figure, p => toImage(p));
					path.StartFigure();
					if (points.Length == 1)
						path.AddLine(points[0], points[0]);
					else
						path.AddLines(points);
					if (shape.Closed)
						path.CloseFigure();
				}
				if (shape.Fill)
				{
					using (Brush brush = new SolidBrush(shape.FillColor))
						graphics.FillPath(brush, path);
				}
				float width = Math.Max(1f, shape.Thickness * scale);
				using (Pen pen = new Pen(shape.DrawColor, width))
				{
					float[] dashes = Dashes(shape.LinePattern, shape.LinePatternLength * scale / width);
					if (dashes != null)
						pen.DashPattern = dashes;
					graphics.DrawPath(pen, path);
				}
			}
		}

		/// <summary>
		/// The dash and gap lengths (in pen widths) of a 16-bit pattern spread over length, the
		/// highest bit first; null for a solid line (0 or all bits set).
		/// </summary>
		private static float[] Dashes(int pattern, float length)
		{
			pattern &= 0xFFFF;
			if (pattern == 0 || pattern == 0xFFFF || length <= 0f)
				return null;
			// Start on a dash: rotate until the top bit is set and the lowest is clear.
			int shift = 0;
			while (((pattern & 0x8000) == 0 || (pattern & 1) != 0) && shift < 16)
			{
				pattern = ((pattern << 1) | (pattern >> 15)) & 0xFFFF;
				shift++;
			}
			List<float> runs = new List<float>();
			int run = 0;
			bool on = true;
			for (int bit = 15; bit >= 0; bit--)
			{
				bool set = (pattern & (1 << bit)) != 0;
				if (set != on)
				{
					runs.Add(Math.Max(0.1f, run * length / 16f));
					run = 0;
					on = set;
				}
				run++;
			}
			runs.Add(Math.Max(0.1f, run * length / 16f));
			if (runs.Count % 2 != 0)
				runs.Add(0.1f);
			return runs.ToArray();
		}

		private static void DrawText(Graphics graphics, Shape shape, PointF origin, float scale)
		{
			float size = shape.TextHeight * scale;
			if (size < 1f)
				size = 1f;
			GraphicsState state = graphics.Save();
			try
			{
				graphics.TranslateTransform(origin.X, origin.Y);
				graphics.RotateTransform((float)(-shape.TextAngle * 180.0 / Math.PI));
				using (Font font = new Font(FontFamily.GenericSansSerif, size, GraphicsUnit.Pixel))
				using (Brush brush = new SolidBrush(shape.DrawColor))
				{
					// The origin is the left end of the baseline.
					float ascent = size * font.FontFamily.GetCellAscent(font.Style) / font.FontFamily.GetEmHeight(font.Style);
					graphics.DrawString(shape.Text, font, brush, 0f, -ascent, StringFormat.GenericTypographic);
				}
			}
			finally
			{
				graphics.Restore(state);
			}
		}

		/// <summary>
		/// The bitmap's pixels into the image: RGB samples as they are, grey and 1-bit as luminance
		/// (1-bit at half), indexed as the nearest palette entry.
		/// </summary>
		private static void CopyPixels(Bitmap bitmap, ImGearDIB image)
		{
			int width = image.Width;
			int channels = image.ChannelCount;
			int depth = image.BitsPerChannel;
			ImGearColorSpaceIDs space = image.ColorSpace.Value & ImGearColorSpaceIDs.ColorMask;
			ImGearRGBQuad[] palette = image.Palette;
			int maximum = (1 << Math.Min(depth, 16)) - 1;
			Dictionary<int, int> nearest = new Dictionary<int, int>();

			BitmapData data = bitmap.LockBits(new Rectangle(0, 0, width, image.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
			try
			{
				byte[] row = new byte[width * 4];
				for (int y = 0; y < image.Height; y++)
				{
					System.Runtime.InteropServices.Marshal.Copy(new IntPtr(data.Scan0.ToInt64() + (long)y * data.Stride), row, 0, row.Length);
					ImGearPixelArray pixels = new ImGearPixelArray(width, channels, depth);
					Array samples = pixels.Data;
					for (int x = 0; x < width; x++)
					{
						int b = row[x * 4], g = row[x * 4 + 1], r = row[x * 4 + 2];
						if (space == ImGearColorSpaceIDs.I && palette != null && palette.Length > 0)
						{
							int key = (r << 16) | (g << 8) | b;
							int index;
							if (!nearest.TryGetValue(key, out index))
							{
								index = NearestEntry(palette, r, g, b);
								nearest[key] = index;
							}
							SetSample(samples, x * channels, index);
						}
						else if (channels >= 3 && space == ImGearColorSpaceIDs.RGB)
						{
							SetSample(samples, x * channels, r * maximum / 255);
							SetSample(samples, x * channels + 1, g * maximum / 255);
							SetSample(samples, x * channels + 2, b * maximum / 255);
						}
						else
						{
							int luminance = (r * 299 + g * 587 + b * 114) / 1000;
							int value = depth == 1 ? (luminance >= 128 ? 1 : 0) : luminance * maximum / 255;
							for (int c = 0; c < channels; c++)
								SetSample(samples, x * channels + c, value);
						}
					}
					image.UpdateRowFrom(0, y, pixels);
				}
			}
			finally
			{
				bitmap.UnlockBits(data);
			}
		}

		private static void SetSample(Array samples, int index, int value)
		{
			if (samples is byte[])
				((byte[])samples)[index] = (byte)value;
			else if (samples is short[])
				((short[])samples)[index] = (short)value;
			else
				((int[])samples)[index] = value;
		}

		private static int NearestEntry(ImGearRGBQuad[] palette, int r, int g, int b)
		{
			int best = 0;
			int bestDistance = int.MaxValue;
			for (int i = 0; i < palette.Length; i++)
			{
				int dr = palette[i].Red - r, dg = palette[i].Green - g, db = palette[i].Blue - b;
				int distance = dr * dr + dg * dg + db * db;
				if (distance < bestDistance)
				{
					bestDistance = distance;
					best = i;
				}
			}
			return best;
		}
	}
}
