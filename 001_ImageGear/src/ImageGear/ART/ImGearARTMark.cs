using System;
using System.ComponentModel;
using ImageGear.Core;
using ImageGear.ART.XML;

namespace ImageGear.ART
{
	using Archive;
	using Conversion;
	using Headers;
	using Utilities;

	/// <summary>
	/// Base of every annotation mark: its kind, bounds, visibility, colours and, for the kinds
	/// drawn through points, the point list. Bounds are in the mark's own coordinates (image or
	/// device, as the page entry says); Right and Bottom are inclusive.
	/// </summary>
	public abstract partial class ImGearARTMark : ICloneable, INotifyPropertyChanged
	{
		internal readonly ImGearARTMarkType m_type;
		internal ImGearRectangle m_bounds;
		// Null for the kinds defined by their bounds alone.
		internal ImGearPoint[] m_points;
		bool m_visible = true;
		string m_userData = String.Empty;
		internal int m_opacity = 255;
		internal IImGearRGBQuad m_color = new ImGearRGBQuad(0, 0, 0);
		internal IImGearRGBQuad m_fillColor;
		internal int m_width = 1;
		internal ImGearARTPenStyle m_style = ImGearARTPenStyle.SOLID;
		// Set while loading; carries the load events of the reader that built the mark.
		internal MarkContext m_context;

		internal ImGearARTMark(ImGearARTMarkType type)
		{
			m_type = type;
			m_bounds = new ImGearRectangle(0, 0, 1, 1);
		}

		/// <summary>
		/// Takes the attributes the binary format stores for every mark. The type stays the one
		/// of the class; the stored type only chose the class.
		/// </summary>
		internal ImGearARTMark(ImGearARTMarkType type, ArtMarkData markData) : this(type)
		{
			m_bounds = new ImGearRectangle(markData.rcBounds_left, markData.rcBounds_top,
				markData.rcBounds_right - markData.rcBounds_left + 1, markData.rcBounds_bottom - markData.rcBounds_top + 1);
			m_color = ArtMarkData.ToColor(markData.rgbColor1);
			m_fillColor = ArtMarkData.ToColor(markData.rgbColor2);
			m_width = markData.uLineSize;
			m_visible = markData.bVisible != 0;
			m_opacity = markData.bTransparent != 0 ? 128 : 255;
			PointSet points = markData.GetPoints();
			if (points != null && UsesPoints)
			{
				m_points = new ImGearPoint[points.lPoints];
				Array.Copy(points.ptPoint, m_points, points.lPoints);
				UpdateBounds();
			}
		}

		#region Common properties

		public ImGearARTMarkType Type
		{
			get { return m_type; }
		}

		/// <summary>
		/// For point marks the bounds follow the points; setting them moves the points by the
		/// offset of the top-left corner.
		/// </summary>
		public ImGearRectangle Bounds
		{
			get { return m_bounds; }
			set
			{
				if (m_points != null)
				{
					int dx = value.Left - m_bounds.Left;
					int dy = value.Top - m_bounds.Top;
					for (int i = 0; i < m_points.Length; i++)
						m_points[i].Offset(dx, dy);
					UpdateBounds();
				}
				else
					m_bounds = new ImGearRectangle(value);
				OnPropertyChanged("Bounds");
			}
		}

		public bool Visible
		{
			get { return m_visible; }
			set
			{
				if (m_visible != value)
				{
					m_visible = value;
					OnPropertyChanged("Visible");
				}
			}
		}

		#endregion

		#region Events

		public event PropertyChangedEventHandler PropertyChanged;

		public event ImGearARTMarkPointEventHandler PointAdded;

		public event ImGearARTMarkPointEventHandler PointChanged;

		public event ImGearARTMarkEventHandler PointsRemoved;

		protected void OnPropertyChanged(string name)
		{
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
				handler(this, new PropertyChangedEventArgs(name));
		}

		#endregion

		#region Points

		/// <summary>
		/// True for the kinds whose geometry is a list of points.
		/// </summary>
		internal virtual bool UsesPoints
		{
			get { return false; }
		}

		internal ImGearPoint[] PointList
		{
			get { return m_points == null ? new ImGearPoint[0] : (ImGearPoint[])m_points.Clone(); }
		}

		internal void SetPointAt(int index, ImGearPoint point)
		{
			if (m_points == null || index < 0 || index >= m_points.Length)
				ImGearException.ThrowError(ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE, "index");
			m_points[index] = point;
			UpdateBounds();
			ImGearARTMarkPointEventHandler handler = PointChanged;
			if (handler != null)
				handler(this, new ImGearARTMarkPointEventArgs(point, this));
		}

		internal void AddPointAt(ImGearPoint point)
		{
			ImGearPoint[] points = new ImGearPoint[(m_points == null ? 0 : m_points.Length) + 1];
			if (m_points != null)
				Array.Copy(m_points, points, m_points.Length);
			points[points.Length - 1] = point;
			m_points = points;
			UpdateBounds();
			ImGearARTMarkPointEventHandler handler = PointAdded;
			if (handler != null)
				handler(this, new ImGearARTMarkPointEventArgs(point, this));
		}

		/// <summary>
		/// Resizes the point list, keeping the leading points; new slots repeat the last point.
		/// </summary>
		internal void SetPointCount(int count)
		{
			if (count < 0)
				ImGearException.ThrowError(ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE, "index");
			ImGearPoint[] points = new ImGearPoint[count];
			int old = m_points == null ? 0 : m_points.Length;
			for (int i = 0; i < count; i++)
				points[i] = i < old ? m_points[i] : (old > 0 ? m_points[old - 1] : new ImGearPoint());
			m_points = points;
			UpdateBounds();
			OnPropertyChanged("NumberOfPoints");
		}

		/// <summary>
		/// The bounds of a point mark are the smallest rectangle holding every point, edges
		/// included.
		/// </summary>
		internal void UpdateBounds()
		{
			if (m_points == null || m_points.Length == 0)
				return;
			int left = m_points[0].X, top = m_points[0].Y, right = left, bottom = top;
			foreach (ImGearPoint p in m_points)
			{
				left = Math.Min(left, p.X);
				top = Math.Min(top, p.Y);
				right = Math.Max(right, p.X);
				bottom = Math.Max(bottom, p.Y);
			}
			m_bounds = new ImGearRectangle(left, top, right - left + 1, bottom - top + 1);
		}

		#endregion

		#region Cloning

		/// <summary>
		/// A deep copy without the event subscribers of the original.
		/// </summary>
		public virtual object Clone()
		{
			ImGearARTMark copy = (ImGearARTMark)MemberwiseClone();
			copy.PropertyChanged = null;
			copy.PointAdded = null;
			copy.PointChanged = null;
			copy.PointsRemoved = null;
			copy.m_bounds = new ImGearRectangle(m_bounds);
			if (m_points != null)
				copy.m_points = (ImGearPoint[])m_points.Clone();
			if (m_color != null)
				copy.m_color = new ImGearRGBQuad(m_color);
			if (m_fillColor != null)
				copy.m_fillColor = new ImGearRGBQuad(m_fillColor);
			return copy;
		}

		#endregion

		#region Storage

		/// <summary>
		/// Brings derived state (the bounds of point marks) up to date before the mark is
		/// written.
		/// </summary>
		internal void UpdateBeforeWrite()
		{
			UpdateBounds();
		}

		/// <summary>
		/// Keeps the context of the reader that built this mark.
		/// </summary>
		internal void SetContext(MarkContext context)
		{
			m_context = context;
		}

		/// <summary>
		/// Builds the XML object for this mark.
		/// </summary>
		internal abstract object ToXml();

		/// <summary>
		/// The XML kind that stores this mark.
		/// </summary>
		internal abstract ArtObjectType GetObjectType();

		/// <summary>
		/// Fills the common XML record.
		/// </summary>
		internal ImGearARTMarkXML ToMarkXml()
		{
			ImGearARTMarkXML xml = ArtPageMapper.NewMarkXml();
			xml.Type = (int)m_type;
			xml.Visible = m_visible;
			xml.UserData = m_userData;
			return xml;
		}

		/// <summary>
		/// Takes the common record and bounds of an XML mark.
		/// </summary>
		internal void FromXml(ImGearARTMarkXML markXml, ImGearARTXMLrect bounds)
		{
			if (markXml != null)
			{
				m_visible = markXml.Visible;
				m_userData = markXml.UserData;
			}
			if (bounds != null)
				m_bounds = ArtPageMapper.ToRectangle(bounds);
		}

		internal static ImGearARTXMLpoint[] ToPointsXml(ImGearPoint[] points)
		{
			ImGearARTXMLpoint[] xml = new ImGearARTXMLpoint[points == null ? 0 : points.Length];
			for (int i = 0; i < xml.Length; i++)
				xml[i] = ArtPageMapper.ToPointXml(points[i]);
			return xml;
		}

		internal static ImGearPoint[] FromPointsXml(ImGearARTXMLpoint[] xml)
		{
			if (xml == null)
				return new ImGearPoint[0];
			ImGearPoint[] points = new ImGearPoint[xml.Length];
			for (int i = 0; i < xml.Length; i++)
				if (xml[i] != null)
					points[i] = ArtPageMapper.ToPoint(xml[i]);
			return points;
		}

		/// <summary>
		/// The mark type stored in the XML record, or the fallback when there is none.
		/// </summary>
		static ImGearARTMarkType TypeOf(ImGearARTMarkXML markXml, ImGearARTMarkType fallback)
		{
			if (markXml == null || markXml.Type == 0)
				return fallback;
			return (ImGearARTMarkType)markXml.Type;
		}

		/// <summary>
		/// Writes the attributes the binary format stores for every mark, and the point list
		/// of point marks. Kinds with more data add their own blocks.
		/// </summary>
		internal virtual void FillMarkData(ArtMarkData markData)
		{
			markData.rgbColor1 = ArtMarkData.FromColor(m_color);
			markData.rgbColor2 = ArtMarkData.FromColor(m_fillColor);
			markData.uLineSize = m_width;
			markData.bVisible = m_visible ? 1 : 0;
			markData.bTransparent = m_opacity < 255 ? 1 : 0;
			if (m_points != null)
			{
				PointSet points = new PointSet(m_points.Length);
				Array.Copy(m_points, points.ptPoint, m_points.Length);
				markData.SetText(ArtPageWriter.ART_BLOCK_ANODAT, points);
			}
		}

		#endregion

		#region Factories from XML

		internal static ImGearARTMark FromXml(ImGearARTPointXML xml)
		{
			ImGearARTPoint mark = new ImGearARTPoint();
			mark.FromXml(xml.Mark, null);
			if (xml.Point != null)
				mark.m_points = new ImGearPoint[] { ArtPageMapper.ToPoint(xml.Point) };
			mark.m_color = ArtPageMapper.ToRgbQuad(xml.Color) ?? mark.m_color;
			mark.m_width = xml.Width;
			mark.m_opacity = xml.Opacity;
			mark.UpdateBounds();
			return mark;
		}

		internal static ImGearARTMark FromXml(ImGearARTPolylineXML xml)
		{
			ImGearARTPolyline mark = TypeOf(xml.Mark, ImGearARTMarkType.POLYLINE) == ImGearARTMarkType.FREEHAND_LINE
				? new ImGearARTFreeLine() : new ImGearARTPolyline();
			mark.FromLineXml(xml);
			mark.IsClosed = xml.Closed;
			return mark;
		}

		internal static ImGearARTMark FromXml(ImGearARTTextXML xml)
		{
			ImGearARTText mark;
			switch (TypeOf(xml.Mark, ImGearARTMarkType.TEXT))
			{
				case ImGearARTMarkType.TYPED_TEXT: mark = new ImGearARTTypedText(); break;
				case ImGearARTMarkType.TEXT_FROM_FILE: mark = new ImGearARTTextFromFile(); break;
				case ImGearARTMarkType.TEXT_STAMP: mark = new ImGearARTTextStamp(); break;
				case ImGearARTMarkType.ATTACH_A_NOTE: mark = new ImGearARTNote(); break;
				case ImGearARTMarkType.PIN_UP_TEXT: mark = new ImGearARTPinUpText(); break;
				case ImGearARTMarkType.CALLOUT: mark = new ImGearARTTextCallout(); break;
				default: mark = new ImGearARTText(); break;
			}
			mark.FromXml(xml.Mark, xml.Bounds);
			mark.FromBoxXml(xml.Border, xml.FillColor, xml.Opacity);
			mark.Text = xml.Text;
			mark.TextType = (ImGearARTTextType)xml.TextType;
			mark.TextColor = ArtPageMapper.ToRgbQuad(xml.TextColor);
			mark.TextOpacity = xml.TextOpacity;
			mark.m_textOrientation = xml.Orientation;
			mark.m_textAlignment = xml.Alignment;
			if (xml.Font != null)
			{
				mark.FontName = xml.Font.Name;
				mark.FontSize = (float)xml.Font.Size;
				mark.FontStyleART = (ImGearARTFontStyles)xml.Font.Style;
				mark.FontDisablePPM = xml.Font.DisablePPM;
			}
			mark.Pin = ArtPageMapper.ToPin(xml.Pin);
			mark.Callout = ArtPageMapper.ToCallout(xml.Callout);
			return mark;
		}

		internal static ImGearARTMark FromXml(ImGearARTLineXML xml)
		{
			ImGearARTLine mark = TypeOf(xml.Mark, ImGearARTMarkType.LINE) == ImGearARTMarkType.ARROW
				? new ImGearARTArrow() : new ImGearARTLine();
			mark.FromLineXml(xml);
			return mark;
		}

		internal static ImGearARTMark FromXml(ImGearARTProtractorXML xml)
		{
			ImGearARTProtractor mark = new ImGearARTProtractor();
			mark.FromRulerXml(xml);
			return mark;
		}

		internal static ImGearARTMark FromXml(ImGearARTRectangleXML xml)
		{
			ImGearARTRectangle mark;
			switch (TypeOf(xml.Mark, ImGearARTMarkType.RECTANGLE))
			{
				case ImGearARTMarkType.FILLED_RECTANGLE: mark = new ImGearARTFilledRectangle(); break;
				case ImGearARTMarkType.HOLLOW_RECTANGLE: mark = new ImGearARTHollowRectangle(); break;
				case ImGearARTMarkType.HIGHLIGHTER: mark = new ImGearARTHighlighter(); break;
				case ImGearARTMarkType.REDACTION: mark = new ImGearARTRedaction(); break;
				default: mark = new ImGearARTRectangle(); break;
			}
			mark.FromXml(xml.Mark, xml.Bounds);
			mark.FromBoxXml(xml.Border, xml.FillColor, xml.Opacity);
			return mark;
		}

		internal static ImGearARTMark FromXml(ImGearARTAudioXML xml)
		{
			ImGearARTAudio mark = new ImGearARTAudio();
			mark.FromXml(xml.Mark, xml.Bounds);
			mark.FileName = xml.FileName;
			return mark;
		}

		internal static ImGearARTMark FromXml(ImGearARTRulerXML xml)
		{
			ImGearARTRuler mark = new ImGearARTRuler();
			mark.FromRulerXml(xml);
			return mark;
		}

		internal static ImGearARTMark FromXml(ImGearARTCurveXML xml)
		{
			ImGearARTCurve mark = new ImGearARTCurve();
			mark.FromXml(xml.Mark, xml.Bounds);
			mark.m_points = FromPointsXml(xml.Points);
			mark.FromLine(xml.Line);
			mark.Tension = xml.Tension;
			mark.m_opacity = xml.Opacity;
			mark.UpdateBounds();
			return mark;
		}

		internal static ImGearARTMark FromXml(ImGearARTImageXML xml)
		{
			ImGearARTImage mark;
			switch (TypeOf(xml.Mark, ImGearARTMarkType.IMAGE))
			{
				case ImGearARTMarkType.IMAGE_EMBEDDED: mark = new ImGearARTImageEmb(); break;
				case ImGearARTMarkType.IMAGE_REFERENCE: mark = new ImGearARTImageRef(); break;
				default: mark = new ImGearARTImage(); break;
			}
			mark.FromXml(xml.Mark, xml.Bounds);
			mark.FileName = xml.FileName;
			mark.Data = xml.Data;
			return mark;
		}

		internal static ImGearARTMark FromXml(ImGearARTPolyRulerXML xml)
		{
			ImGearARTPolyRuler mark = new ImGearARTPolyRuler();
			mark.FromRulerXml(xml);
			return mark;
		}

		internal static ImGearARTMark FromXml(ImGearARTCustomMarkXML xml)
		{
			ImGearARTCustomMark mark = new ImGearARTCustomMark(xml.UserType);
			mark.FromXml(xml.Mark, xml.Bounds);
			return mark;
		}

		internal static ImGearARTMark FromXml(ImGearARTHotSpotXML xml)
		{
			ImGearARTHotSpot mark = new ImGearARTHotSpot();
			mark.FromXml(xml.Mark, xml.Bounds);
			mark.m_fillColor = ArtPageMapper.ToRgbQuad(xml.FillColor);
			return mark;
		}

		internal static ImGearARTMark FromXml(ImGearARTEncryptionXML xml)
		{
			ImGearARTEncryption mark = new ImGearARTEncryption();
			mark.FromXml(xml.Mark, xml.Bounds);
			if (xml.Data != null)
				mark.Password = xml.Data.Password;
			return mark;
		}

		internal static ImGearARTMark FromXml(ImGearARTButtonXML xml)
		{
			ImGearARTButton mark = new ImGearARTButton();
			mark.FromXml(xml.Mark, xml.Bounds);
			mark.m_fillColor = ArtPageMapper.ToRgbQuad(xml.FillColor);
			mark.TextColor = ArtPageMapper.ToRgbQuad(xml.TextColor);
			mark.Text = xml.Text;
			return mark;
		}

		internal static ImGearARTMark FromXml(ImGearARTRichTextXML xml)
		{
			ImGearARTRichText mark = new ImGearARTRichText();
			mark.FromXml(xml.Mark, xml.Bounds);
			mark.RTF = xml.RTF;
			return mark;
		}

		internal static ImGearARTMark FromXml(ImGearARTPolygonXML xml)
		{
			ImGearARTPolygon mark;
			switch (TypeOf(xml.Mark, ImGearARTMarkType.POLYGON))
			{
				case ImGearARTMarkType.FILLED_POLYGON: mark = new ImGearARTFilledPolygon(); break;
				case ImGearARTMarkType.HOLLOW_POLYGON: mark = new ImGearARTHollowPolygon(); break;
				default: mark = new ImGearARTPolygon(); break;
			}
			mark.FromXml(xml.Mark, xml.Bounds);
			mark.m_points = FromPointsXml(xml.Points);
			mark.FromBoxXml(xml.Border, xml.FillColor, xml.Opacity);
			mark.UpdateBounds();
			return mark;
		}

		internal static ImGearARTMark FromXml(ImGearARTEllipseXML xml)
		{
			ImGearARTEllipse mark;
			switch (TypeOf(xml.Mark, ImGearARTMarkType.ELLIPSE))
			{
				case ImGearARTMarkType.FILLED_ELLIPSE: mark = new ImGearARTFilledEllipse(); break;
				case ImGearARTMarkType.HOLLOW_ELLIPSE: mark = new ImGearARTHollowEllipse(); break;
				default: mark = new ImGearARTEllipse(); break;
			}
			mark.FromXml(xml.Mark, xml.Bounds);
			mark.FromBoxXml(xml.Border, xml.FillColor, xml.Opacity);
			return mark;
		}

		#endregion
	}
}
