using System;
using ImageGear.Core;
using ImageGear.ART.XML;

namespace ImageGear.ART
{
	using Archive;
	using Headers;
	using Utilities;

	public abstract partial class ImGearARTMark
	{
		internal ImGearARTBorder m_border;

		/// <summary>
		/// Border, fill and opacity of the kinds drawn as a box or polygon.
		/// </summary>
		internal void FromBoxXml(ImGearARTXMLline border, ImGearARTXMLrgb fill, int opacity)
		{
			m_border = ArtPageMapper.ToBorder(border);
			m_fillColor = ArtPageMapper.ToRgbQuad(fill);
			m_opacity = opacity;
		}

		internal void FromLine(ImGearARTXMLline line)
		{
			if (line == null)
				return;
			m_width = line.Width;
			m_style = (ImGearARTPenStyle)line.Style;
			m_color = ArtPageMapper.ToRgbQuad(line.Color) ?? m_color;
		}

		internal ImGearARTXMLline ToLineXmlOfPen()
		{
			return ArtPageMapper.CreateLineXml(m_width, (int)m_style, m_color);
		}

		/// <summary>
		/// Fills the parts shared by the mark kinds of the box family.
		/// </summary>
		internal T ToBoxXml<T>(T xml) where T : ImGearARTMarkBaseXML
		{
			xml.Mark = ToMarkXml();
			xml.Bounds = ArtPageMapper.ToRectangleXml(m_bounds);
			return xml;
		}

		/// <summary>
		/// The binary format knows only the filled and hollow kinds: a mark of the plain kind is
		/// stored as filled when it has a fill (the fill then is the stored colour), else as
		/// hollow with its border.
		/// </summary>
		internal void LegacyBoxType(ArtMarkData markData, ImGearARTMarkType plain, ImGearARTMarkType filled, ImGearARTMarkType hollow)
		{
			if (m_type != plain)
				return;
			if (m_fillColor != null)
			{
				markData.dwType = (int)filled;
				markData.rgbColor1 = ArtMarkData.FromColor(m_fillColor);
			}
			else
			{
				markData.dwType = (int)hollow;
				if (m_border != null)
				{
					markData.rgbColor1 = ArtMarkData.FromColor(m_border.Color);
					markData.uLineSize = m_border.Width;
				}
			}
		}

		/// <summary>
		/// The text blocks of the binary format, read back as a string.
		/// </summary>
		internal static string TextOf(ArtMarkData markData)
		{
			BinaryAnnotation text = markData.GetBlock(ArtPageWriter.ART_BLOCK_ANTEXT) as BinaryAnnotation;
			return text == null ? null : text.Text;
		}
	}

	/// <summary>
	/// Outline of a box, ellipse, polygon or text mark.
	/// </summary>
	public class ImGearARTBorder
	{
		int m_width;
		ImGearARTPenStyle m_style;
		IImGearRGBQuad m_color;

		public ImGearARTBorder(int width, ImGearARTPenStyle style, IImGearRGBQuad color)
		{
			m_width = width;
			m_style = style;
			m_color = color;
		}

		internal ImGearARTBorder(ImGearARTXMLline lineXml)
			: this(lineXml.Width, (ImGearARTPenStyle)lineXml.Style, ArtPageMapper.ToRgbQuad(lineXml.Color))
		{
		}

		public int Width { get { return m_width; } set { m_width = value; } }
		public ImGearARTPenStyle Style { get { return m_style; } set { m_style = value; } }
		public IImGearRGBQuad Color { get { return m_color; } set { m_color = value; } }
	}

	/// <summary>
	/// Where the base point of a text mark sits.
	/// </summary>
	public class ImGearARTPin
	{
		internal ImGearARTPin(ImGearARTXMLpin pinXml)
		{
			Alignment = (ImGearARTPinAlignment)pinXml.Alignment;
			Color = ArtPageMapper.ToRgbQuad(pinXml.Color);
		}

		public ImGearARTPinAlignment Alignment { get; set; }
		public IImGearRGBQuad Color { get; set; }
	}

	/// <summary>
	/// The pointer of a text mark: its kind, tip and line.
	/// </summary>
	public class ImGearARTCallout
	{
		internal ImGearARTCallout(ImGearARTXMLcallout calloutXml)
		{
			Type = (ImGearARTCalloutType)calloutXml.Type;
			Point = new ImGearPoint(calloutXml.X, calloutXml.Y);
			Border = ArtPageMapper.ToBorder(calloutXml.Line);
		}

		public ImGearARTCalloutType Type { get; set; }
		public ImGearPoint Point { get; set; }
		public ImGearARTBorder Border { get; set; }
	}

	#region Box kinds

	public class ImGearARTRectangle : ImGearARTMark
	{
		public ImGearARTRectangle() : this(ImGearARTMarkType.RECTANGLE) { }

		public ImGearARTRectangle(ImGearRectangle bounds, IImGearRGBQuad fillColor) : this(ImGearARTMarkType.RECTANGLE)
		{
			m_bounds = new ImGearRectangle(bounds);
			m_fillColor = fillColor;
		}

		internal ImGearARTRectangle(ImGearARTMarkType type) : base(type)
		{
			m_border = new ImGearARTBorder(1, ImGearARTPenStyle.SOLID, new ImGearRGBQuad(0, 0, 0));
		}

		internal ImGearARTRectangle(ImGearARTMarkType type, ArtMarkData markData) : base(type, markData) { }

		public IImGearRGBQuad FillColor { get { return m_fillColor; } set { m_fillColor = value; OnPropertyChanged("FillColor"); } }

		internal override ArtObjectType GetObjectType() { return ArtObjectType.RECTANGLE; }

		internal override object ToXml()
		{
			ImGearARTRectangleXML xml = ToBoxXml(ArtPageMapper.NewRectangleMarkXml());
			xml.Border = ArtPageMapper.ToLineXml(m_border);
			xml.FillColor = ArtPageMapper.ToRgbXml(m_fillColor);
			xml.Opacity = m_opacity;
			return xml;
		}

		internal override void FillMarkData(ArtMarkData markData)
		{
			base.FillMarkData(markData);
			if (m_border != null)
				markData.uLineSize = m_border.Width;
			LegacyBoxType(markData, ImGearARTMarkType.RECTANGLE, ImGearARTMarkType.FILLED_RECTANGLE, ImGearARTMarkType.HOLLOW_RECTANGLE);
		}
	}

	public class ImGearARTFilledRectangle : ImGearARTRectangle
	{
		public ImGearARTFilledRectangle() : base(ImGearARTMarkType.FILLED_RECTANGLE) { m_border = null; m_fillColor = new ImGearRGBQuad(0, 0, 0); }
		internal ImGearARTFilledRectangle(ArtMarkData markData) : base(ImGearARTMarkType.FILLED_RECTANGLE, markData) { m_fillColor = m_color; }
	}

	public class ImGearARTHollowRectangle : ImGearARTRectangle
	{
		public ImGearARTHollowRectangle() : base(ImGearARTMarkType.HOLLOW_RECTANGLE) { }
		internal ImGearARTHollowRectangle(ArtMarkData markData) : base(ImGearARTMarkType.HOLLOW_RECTANGLE, markData)
		{
			m_fillColor = null;
			m_border = new ImGearARTBorder(m_width, ImGearARTPenStyle.SOLID, m_color);
		}
	}

	public class ImGearARTHighlighter : ImGearARTRectangle
	{
		public ImGearARTHighlighter() : base(ImGearARTMarkType.HIGHLIGHTER) { m_border = null; m_fillColor = new ImGearRGBQuad(255, 255, 0); m_opacity = 128; }
		internal ImGearARTHighlighter(ArtMarkData markData) : base(ImGearARTMarkType.HIGHLIGHTER, markData) { m_fillColor = m_color; m_opacity = 128; }
	}

	public class ImGearARTRedaction : ImGearARTRectangle
	{
		public ImGearARTRedaction() : base(ImGearARTMarkType.REDACTION) { m_border = null; m_fillColor = new ImGearRGBQuad(0, 0, 0); }
		internal ImGearARTRedaction(ArtMarkData markData) : base(ImGearARTMarkType.REDACTION, markData) { m_fillColor = m_color; }
	}

	public class ImGearARTEllipse : ImGearARTMark
	{
		public ImGearARTEllipse() : this(ImGearARTMarkType.ELLIPSE) { }
		internal ImGearARTEllipse(ImGearARTMarkType type) : base(type)
		{
			m_border = new ImGearARTBorder(1, ImGearARTPenStyle.SOLID, new ImGearRGBQuad(0, 0, 0));
		}
		internal ImGearARTEllipse(ImGearARTMarkType type, ArtMarkData markData) : base(type, markData) { }

		/// <summary>Full horizontal diameter: the width of the bounds.</summary>
		public int Width { get { return m_bounds.Width; } }
		/// <summary>Full vertical diameter: the height of the bounds.</summary>
		public int Height { get { return m_bounds.Height; } }

		internal override ArtObjectType GetObjectType() { return ArtObjectType.ELLIPSE; }

		internal override object ToXml()
		{
			ImGearARTEllipseXML xml = ToBoxXml(ArtPageMapper.NewEllipseXml());
			xml.Border = ArtPageMapper.ToLineXml(m_border);
			xml.FillColor = ArtPageMapper.ToRgbXml(m_fillColor);
			xml.Opacity = m_opacity;
			return xml;
		}

		internal override void FillMarkData(ArtMarkData markData)
		{
			base.FillMarkData(markData);
			LegacyBoxType(markData, ImGearARTMarkType.ELLIPSE, ImGearARTMarkType.FILLED_ELLIPSE, ImGearARTMarkType.HOLLOW_ELLIPSE);
		}
	}

	public class ImGearARTFilledEllipse : ImGearARTEllipse
	{
		public ImGearARTFilledEllipse() : base(ImGearARTMarkType.FILLED_ELLIPSE) { m_border = null; m_fillColor = new ImGearRGBQuad(0, 0, 0); }
		internal ImGearARTFilledEllipse(ArtMarkData markData) : base(ImGearARTMarkType.FILLED_ELLIPSE, markData) { m_fillColor = m_color; }
	}

	public class ImGearARTHollowEllipse : ImGearARTEllipse
	{
		public ImGearARTHollowEllipse() : base(ImGearARTMarkType.HOLLOW_ELLIPSE) { }
		internal ImGearARTHollowEllipse(ArtMarkData markData) : base(ImGearARTMarkType.HOLLOW_ELLIPSE, markData)
		{
			m_fillColor = null;
			m_border = new ImGearARTBorder(m_width, ImGearARTPenStyle.SOLID, m_color);
		}
	}

	public class ImGearARTText : ImGearARTMark
	{
		public ImGearARTText() : this(ImGearARTMarkType.TEXT) { }
		internal ImGearARTText(ImGearARTMarkType type) : base(type)
		{
			Text = String.Empty;
			FontName = "Arial";
			FontSize = 12;
			TextColor = new ImGearRGBQuad(0, 0, 0);
			TextOpacity = 255;
		}
		internal ImGearARTText(ImGearARTMarkType type, ArtMarkData markData) : base(type, markData)
		{
			Text = TextOf(markData) ?? String.Empty;
			TextColor = m_color;
			TextOpacity = 255;
			FontName = "Arial";
			FontSize = 12;
			FontDisablePPM = markData.lReserved3[9] == 1;
		}

		public string Text { get; set; }
		public ImGearARTTextType TextType { get; set; }
		public IImGearRGBQuad TextColor { get; set; }
		public int TextOpacity { get; set; }
		public string FontName { get; set; }
		public float FontSize { get; set; }
		public ImGearARTFontStyles FontStyleART { get; set; }
		public bool FontDisablePPM { get; set; }
		public ImGearARTPin Pin { get; set; }
		public ImGearARTCallout Callout { get; set; }
		// Orientation and alignment of the text inside its bounds, kept as the XML gives them.
		internal int m_textOrientation;
		internal int m_textAlignment;

		internal override ArtObjectType GetObjectType() { return ArtObjectType.TEXT; }

		internal override object ToXml()
		{
			ImGearARTTextXML xml = ToBoxXml(ArtPageMapper.NewTextXml());
			xml.Border = ArtPageMapper.ToLineXml(m_border);
			xml.FillColor = ArtPageMapper.ToRgbXml(m_fillColor);
			xml.TextColor = ArtPageMapper.ToRgbXml(TextColor);
			xml.Text = Text;
			xml.TextType = (int)TextType;
			xml.Font.Name = FontName;
			xml.Font.Size = FontSize;
			xml.Font.Style = (int)FontStyleART;
			xml.Font.DisablePPM = FontDisablePPM;
			if (Pin != null)
				xml.Pin = ArtPageMapper.CreatePinXml((int)Pin.Alignment, Pin.Color);
			if (Callout != null)
				xml.Callout = ArtPageMapper.CreateCalloutWithBorder((int)Callout.Type, Callout.Point.X, Callout.Point.Y, Callout.Border);
			xml.Opacity = m_opacity;
			xml.TextOpacity = TextOpacity;
			xml.Orientation = m_textOrientation;
			xml.Alignment = m_textAlignment;
			return xml;
		}

		internal override void FillMarkData(ArtMarkData markData)
		{
			base.FillMarkData(markData);
			markData.rgbColor1 = ArtMarkData.FromColor(TextColor);
			if (FontDisablePPM)
				markData.lReserved3[9] = 1;
			markData.SetText(ArtPageWriter.ART_BLOCK_ANTEXT, new BinaryAnnotation(Text ?? String.Empty));
			// The binary format has no plain text kind; it is stored as typed text.
			if (Type == ImGearARTMarkType.TEXT)
				markData.dwType = (int)ImGearARTMarkType.TYPED_TEXT;
		}
	}

	public class ImGearARTTypedText : ImGearARTText
	{
		public ImGearARTTypedText() : base(ImGearARTMarkType.TYPED_TEXT) { }
		internal ImGearARTTypedText(ArtMarkData markData) : base(ImGearARTMarkType.TYPED_TEXT, markData) { }
	}

	public class ImGearARTTextFromFile : ImGearARTText
	{
		public ImGearARTTextFromFile() : base(ImGearARTMarkType.TEXT_FROM_FILE) { }
		internal ImGearARTTextFromFile(ArtMarkData markData) : base(ImGearARTMarkType.TEXT_FROM_FILE, markData) { }
	}

	public class ImGearARTTextStamp : ImGearARTText
	{
		public ImGearARTTextStamp() : base(ImGearARTMarkType.TEXT_STAMP) { }
		internal ImGearARTTextStamp(ArtMarkData markData) : base(ImGearARTMarkType.TEXT_STAMP, markData) { }
	}

	public class ImGearARTNote : ImGearARTText
	{
		public ImGearARTNote() : base(ImGearARTMarkType.ATTACH_A_NOTE) { m_fillColor = new ImGearRGBQuad(255, 255, 0); }
		internal ImGearARTNote(ArtMarkData markData) : base(ImGearARTMarkType.ATTACH_A_NOTE, markData) { }
	}

	public class ImGearARTPinUpText : ImGearARTText
	{
		public ImGearARTPinUpText() : base(ImGearARTMarkType.PIN_UP_TEXT) { }
		internal ImGearARTPinUpText(ArtMarkData markData) : base(ImGearARTMarkType.PIN_UP_TEXT, markData) { }
	}

	public class ImGearARTTextCallout : ImGearARTText
	{
		public ImGearARTTextCallout() : base(ImGearARTMarkType.CALLOUT) { }
		internal ImGearARTTextCallout(ArtMarkData markData) : base(ImGearARTMarkType.CALLOUT, markData) { }
	}

	public class ImGearARTImage : ImGearARTMark
	{
		public ImGearARTImage() : this(ImGearARTMarkType.IMAGE) { }
		internal ImGearARTImage(ImGearARTMarkType type) : base(type) { }
		internal ImGearARTImage(ImGearARTMarkType type, ArtMarkData markData) : base(type, markData)
		{
			StringAnnotation name = markData.GetBlock(ArtPageWriter.ART_BLOCK_FILNAM) as StringAnnotation;
			BinaryAnnotation data = markData.GetBlock(ArtPageWriter.ART_BLOCK_FILNAM) as BinaryAnnotation;
			if (name != null)
				FileName = name.Value;
			else if (data != null)
				FileName = data.Text;
			BinaryAnnotation dib = markData.GetBlock(ArtPageWriter.ART_BLOCK_DIB) as BinaryAnnotation;
			if (dib != null)
				Data = dib.RawData;
		}

		public string FileName { get; set; }
		public byte[] Data { get; set; }

		/// <summary>
		/// Colour drawn behind the image, as 0x00BBGGRR; white unless a fill colour is set.
		/// </summary>
		internal int GetViewBkColor()
		{
			if (m_fillColor == null)
				return 0x00FFFFFF;
			return m_fillColor.Red | (m_fillColor.Green << 8) | (m_fillColor.Blue << 16);
		}

		internal override ArtObjectType GetObjectType() { return ArtObjectType.IMAGE; }

		internal override object ToXml()
		{
			ImGearARTImageXML xml = ToBoxXml(ArtPageMapper.NewImageXml());
			xml.FileName = FileName;
			xml.Data = Data;
			return xml;
		}

		internal override void FillMarkData(ArtMarkData markData)
		{
			base.FillMarkData(markData);
			if (FileName != null)
				markData.SetText(ArtPageWriter.ART_BLOCK_FILNAM, new StringAnnotation(FileName));
			if (Data != null)
				markData.SetText(ArtPageWriter.ART_BLOCK_DIB, new BinaryAnnotation() { RawData = Data });
			// The binary format has no plain image kind: embedded with data, referenced without.
			if (Type == ImGearARTMarkType.IMAGE)
				markData.dwType = (int)(Data != null ? ImGearARTMarkType.IMAGE_EMBEDDED : ImGearARTMarkType.IMAGE_REFERENCE);
		}
	}

	public class ImGearARTImageEmb : ImGearARTImage
	{
		public ImGearARTImageEmb() : base(ImGearARTMarkType.IMAGE_EMBEDDED) { }
		internal ImGearARTImageEmb(ArtMarkData markData) : base(ImGearARTMarkType.IMAGE_EMBEDDED, markData) { }
	}

	public class ImGearARTImageRef : ImGearARTImage
	{
		public ImGearARTImageRef() : base(ImGearARTMarkType.IMAGE_REFERENCE) { }
		internal ImGearARTImageRef(ArtMarkData markData) : base(ImGearARTMarkType.IMAGE_REFERENCE, markData) { }
	}

	public class ImGearARTHotSpot : ImGearARTMark
	{
		public ImGearARTHotSpot() : base(ImGearARTMarkType.HOTSPOT) { }
		internal ImGearARTHotSpot(ArtMarkData markData) : base(ImGearARTMarkType.HOTSPOT, markData) { }

		internal override ArtObjectType GetObjectType() { return ArtObjectType.HOTSPOT; }

		internal override object ToXml()
		{
			ImGearARTHotSpotXML xml = ToBoxXml(ArtPageMapper.NewHotSpotXml());
			xml.FillColor = ArtPageMapper.ToRgbXml(m_fillColor);
			return xml;
		}
	}

	/// <summary>
	/// A region of the image scrambled with a password when the marks are applied to it.
	/// </summary>
	public class ImGearARTEncryption : ImGearARTMark
	{
		public ImGearARTEncryption() : base(ImGearARTMarkType.ENCRYPTION) { Password = String.Empty; }
		public ImGearARTEncryption(ImGearRectangle bounds, string password) : this()
		{
			m_bounds = new ImGearRectangle(bounds);
			Password = password;
		}
		internal ImGearARTEncryption(ArtMarkData markData) : base(ImGearARTMarkType.ENCRYPTION, markData)
		{
			EncryptionHeader header = markData.GetBlock(ArtPageWriter.ART_BLOCK_ANODAT) as EncryptionHeader;
			Password = header == null ? String.Empty : TextBytes.ByteEncoding.GetString(Array.IndexOf(header.szPassword, (byte)0) < 0 ? header.szPassword.Length : Array.IndexOf(header.szPassword, (byte)0), header.szPassword, 0);
		}

		public string Password { get; set; }

		/// <summary>
		/// Scrambles the part of the image under the mark.
		/// </summary>
		internal void Encrypt(ImGearPage image)
		{
			ImGearRectangle area = new ImGearRectangle(m_bounds);
			DisplayRendering.ImageScrambler scrambler = new DisplayRendering.ImageScrambler(image.DIB, Password, area);
			scrambler.Encrypt();
		}

		internal override ArtObjectType GetObjectType() { return ArtObjectType.ENCRYPTION; }

		internal override object ToXml()
		{
			ImGearARTEncryptionXML xml = ToBoxXml(ArtPageMapper.NewEncryptionMarkXml());
			xml.Data.Password = Password;
			return xml;
		}

		internal override void FillMarkData(ArtMarkData markData)
		{
			base.FillMarkData(markData);
			EncryptionHeader header = new EncryptionHeader();
			byte[] password = TextBytes.ByteEncoding.GetBytes(Password ?? String.Empty);
			Array.Copy(password, header.szPassword, Math.Min(password.Length, EncryptionHeader.SizePassword));
			markData.SetText(ArtPageWriter.ART_BLOCK_ANODAT, header);
		}
	}

	public class ImGearARTAudio : ImGearARTMark
	{
		public ImGearARTAudio() : base(ImGearARTMarkType.AUDIO) { }
		internal ImGearARTAudio(ArtMarkData markData) : base(ImGearARTMarkType.AUDIO, markData)
		{
			StringAnnotation name = markData.GetBlock(ArtPageWriter.ART_BLOCK_FILNAM) as StringAnnotation;
			if (name != null)
				FileName = name.Value;
		}

		public string FileName { get; set; }

		internal override ArtObjectType GetObjectType() { return ArtObjectType.AUDIO; }

		internal override object ToXml()
		{
			ImGearARTAudioXML xml = ToBoxXml(ArtPageMapper.NewAudioXml());
			xml.FileName = FileName;
			return xml;
		}
	}

	public class ImGearARTButton : ImGearARTMark
	{
		public ImGearARTButton() : base(ImGearARTMarkType.BUTTON) { m_fillColor = new ImGearRGBQuad(192, 192, 192); TextColor = new ImGearRGBQuad(0, 0, 0); }
		internal ImGearARTButton(ArtMarkData markData) : base(ImGearARTMarkType.BUTTON, markData) { Text = TextOf(markData); TextColor = m_color; }

		public string Text { get; set; }
		public IImGearRGBQuad TextColor { get; set; }

		internal override ArtObjectType GetObjectType() { return ArtObjectType.BUTTON; }

		internal override object ToXml()
		{
			ImGearARTButtonXML xml = ToBoxXml(ArtPageMapper.NewButtonXml());
			xml.FillColor = ArtPageMapper.ToRgbXml(m_fillColor);
			xml.TextColor = ArtPageMapper.ToRgbXml(TextColor);
			xml.Text = Text;
			return xml;
		}
	}

	public class ImGearARTRichText : ImGearARTMark
	{
		public ImGearARTRichText() : base(ImGearARTMarkType.RICH_TEXT) { }
		internal ImGearARTRichText(ArtMarkData markData) : base(ImGearARTMarkType.RICH_TEXT, markData) { RTF = TextOf(markData); }

		public string RTF { get; set; }

		internal override ArtObjectType GetObjectType() { return ArtObjectType.RICH_TEXT; }

		internal override object ToXml()
		{
			ImGearARTRichTextXML xml = ToBoxXml(ArtPageMapper.NewRichTextXml());
			xml.RTF = RTF;
			return xml;
		}

		internal override void FillMarkData(ArtMarkData markData)
		{
			base.FillMarkData(markData);
			if (RTF != null)
				markData.SetText(ArtPageWriter.ART_BLOCK_ANTEXT, new BinaryAnnotation(RTF));
		}
	}

	/// <summary>
	/// A mark whose drawing is left to the controller registered for its user type.
	/// </summary>
	public class ImGearARTCustomMark : ImGearARTMark
	{
		public ImGearARTCustomMark(string userType) : base(ImGearARTMarkType.CUSTOM) { UserType = userType; }

		public string UserType { get; private set; }

		internal override ArtObjectType GetObjectType() { return ArtObjectType.CUSTOM; }

		internal override object ToXml()
		{
			ImGearARTCustomMarkXML xml = ToBoxXml(ArtPageMapper.NewCustomMarkXml());
			xml.UserType = UserType;
			return xml;
		}
	}

	#endregion

	#region Point kinds

	public class ImGearARTLine : ImGearARTMark
	{
		public ImGearARTLine() : this(ImGearARTMarkType.LINE) { }

		public ImGearARTLine(ImGearPoint startPoint, ImGearPoint endPoint, IImGearRGBQuad color) : this(ImGearARTMarkType.LINE)
		{
			m_points = new ImGearPoint[] { startPoint, endPoint };
			m_color = color;
			UpdateBounds();
		}

		internal ImGearARTLine(ImGearARTMarkType type) : base(type)
		{
			m_points = new ImGearPoint[2];
			StartHead = new ImGearARTXMLhead() { Type = (int)ImGearARTLineHeadType.NONE, Angle = 30, Length = 30 };
			EndHead = new ImGearARTXMLhead() { Type = (int)ImGearARTLineHeadType.NONE, Angle = 30, Length = 30 };
			UpdateBounds();
		}

		internal ImGearARTLine(ImGearARTMarkType type, ArtMarkData markData) : base(type, markData)
		{
			StartHead = new ImGearARTXMLhead() { Type = (int)ImGearARTLineHeadType.NONE, Angle = 30, Length = 30 };
			EndHead = new ImGearARTXMLhead() { Type = (int)ImGearARTLineHeadType.NONE, Angle = 30, Length = 30 };
			ArrowAnnotation arrow = markData.GetBlock(ArtPageWriter.ART_BLOCK_ANODAT) as ArrowAnnotation;
			if (arrow != null)
			{
				m_points = new ImGearPoint[arrow.apPoints.lPoints];
				Array.Copy(arrow.apPoints.ptPoint, m_points, m_points.Length);
				if (arrow.lArrowEnd != 0)
					EndHead.Type = (int)ImGearARTLineHeadType.OPEN;
				EndHead.Angle = arrow.lArrowAngle;
				EndHead.Length = arrow.lArrowLength;
				UpdateBounds();
			}
			if (m_points == null || m_points.Length < 2)
				SetPointCount(2);
		}

		internal ImGearARTLine(ArtMarkData markData) : this(ImGearARTMarkType.LINE, markData) { }

		internal override bool UsesPoints { get { return true; } }

		internal ImGearARTXMLhead StartHead;
		internal ImGearARTXMLhead EndHead;

		public ImGearPoint StartPoint { get { return m_points[0]; } set { SetPointAt(0, value); OnPropertyChanged("StartPoint"); } }
		public ImGearPoint EndPoint { get { return m_points[m_points.Length - 1]; } set { SetPointAt(m_points.Length - 1, value); OnPropertyChanged("EndPoint"); } }
		public IImGearRGBQuad Color { get { return m_color; } set { m_color = value; OnPropertyChanged("Color"); } }
		public ImGearARTLineHeadType StartHeadType { get { return (ImGearARTLineHeadType)StartHead.Type; } set { StartHead.Type = (int)value; } }
		public ImGearARTLineHeadType EndHeadType { get { return (ImGearARTLineHeadType)EndHead.Type; } set { EndHead.Type = (int)value; } }

		internal void FromLineXml(ImGearARTLineXML xml)
		{
			FromXml(xml.Mark, xml.Bounds);
			m_points = FromPointsXml(xml.Points);
			FromLine(xml.Line);
			if (xml.StartHead != null)
				StartHead = xml.StartHead;
			if (xml.EndHead != null)
				EndHead = xml.EndHead;
			m_fillColor = ArtPageMapper.ToRgbQuad(xml.FillColor);
			m_opacity = xml.Opacity;
			UpdateBounds();
		}

		internal ImGearARTLineXML ToLineMarkXml(ImGearARTLineXML xml)
		{
			ToBoxXml(xml);
			xml.Line = ToLineXmlOfPen();
			xml.StartHead = StartHead;
			xml.EndHead = EndHead;
			xml.Points = ToPointsXml(m_points);
			xml.FillColor = ArtPageMapper.ToRgbXml(m_fillColor);
			xml.Opacity = m_opacity;
			return xml;
		}

		internal override ArtObjectType GetObjectType() { return ArtObjectType.LINE; }

		internal override object ToXml()
		{
			return ToLineMarkXml(ArtPageMapper.NewLineMarkXml());
		}

		internal override void FillMarkData(ArtMarkData markData)
		{
			base.FillMarkData(markData);
			// Lines keep their ends in an arrow block; lArrowEnd tells whether the end has a head.
			ArrowAnnotation arrow = new ArrowAnnotation();
			arrow.lArrowEnd = EndHeadType != ImGearARTLineHeadType.NONE ? 1 : 0;
			arrow.lArrowAngle = EndHead.Angle;
			arrow.lArrowLength = EndHead.Length;
			Array.Copy(m_points, arrow.apPoints.ptPoint, 2);
			markData.SetText(ArtPageWriter.ART_BLOCK_ANODAT, arrow);
		}
	}

	public class ImGearARTArrow : ImGearARTLine
	{
		public ImGearARTArrow() : base(ImGearARTMarkType.ARROW) { EndHead.Type = (int)ImGearARTLineHeadType.OPEN; }
		internal ImGearARTArrow(ArtMarkData markData) : base(ImGearARTMarkType.ARROW, markData) { EndHead.Type = (int)ImGearARTLineHeadType.OPEN; }
	}

	public class ImGearARTPolyline : ImGearARTMark
	{
		public ImGearARTPolyline() : this(ImGearARTMarkType.POLYLINE) { }
		internal ImGearARTPolyline(ImGearARTMarkType type) : base(type) { m_points = new ImGearPoint[0]; }
		internal ImGearARTPolyline(ImGearARTMarkType type, ArtMarkData markData) : base(type, markData)
		{
			if (m_points == null)
				m_points = new ImGearPoint[0];
		}
		internal ImGearARTPolyline(ArtMarkData markData) : this(ImGearARTMarkType.POLYLINE, markData) { }

		internal override bool UsesPoints { get { return true; } }

		public ImGearPoint[] Points { get { return PointList; } }
		public void AddPoint(ImGearPoint point) { AddPointAt(point); }
		public bool IsClosed { get; set; }

		internal void FromLineXml(ImGearARTPolylineXML xml)
		{
			FromXml(xml.Mark, xml.Bounds);
			m_points = FromPointsXml(xml.Points);
			FromLine(xml.Line);
			m_opacity = xml.Opacity;
			UpdateBounds();
		}

		internal override ArtObjectType GetObjectType() { return ArtObjectType.POLYLINE; }

		internal override object ToXml()
		{
			ImGearARTPolylineXML xml = ToBoxXml(ArtPageMapper.NewPolylineXml(m_points.Length));
			xml.Line = ToLineXmlOfPen();
			xml.Points = ToPointsXml(m_points);
			xml.Opacity = m_opacity;
			xml.Closed = IsClosed;
			return xml;
		}
	}

	public class ImGearARTFreeLine : ImGearARTPolyline
	{
		public ImGearARTFreeLine() : base(ImGearARTMarkType.FREEHAND_LINE) { }
		internal ImGearARTFreeLine(ArtMarkData markData) : base(ImGearARTMarkType.FREEHAND_LINE, markData) { }
	}

	public class ImGearARTPolygon : ImGearARTMark
	{
		public ImGearARTPolygon() : this(ImGearARTMarkType.POLYGON) { }
		internal ImGearARTPolygon(ImGearARTMarkType type) : base(type)
		{
			m_points = new ImGearPoint[0];
			m_border = new ImGearARTBorder(1, ImGearARTPenStyle.SOLID, new ImGearRGBQuad(0, 0, 0));
		}
		internal ImGearARTPolygon(ImGearARTMarkType type, ArtMarkData markData) : base(type, markData)
		{
			if (m_points == null)
				m_points = new ImGearPoint[0];
		}

		internal override bool UsesPoints { get { return true; } }

		public ImGearPoint[] Points { get { return PointList; } }
		public void AddPoint(ImGearPoint point) { AddPointAt(point); }
		public IImGearRGBQuad FillColor { get { return m_fillColor; } set { m_fillColor = value; OnPropertyChanged("FillColor"); } }

		internal override ArtObjectType GetObjectType() { return ArtObjectType.POLYGON; }

		internal override object ToXml()
		{
			ImGearARTPolygonXML xml = ToBoxXml(ArtPageMapper.NewPolygonXml(m_points.Length));
			xml.Border = ArtPageMapper.ToLineXml(m_border);
			xml.Points = ToPointsXml(m_points);
			xml.FillColor = ArtPageMapper.ToRgbXml(m_fillColor);
			xml.Opacity = m_opacity;
			return xml;
		}

		internal override void FillMarkData(ArtMarkData markData)
		{
			base.FillMarkData(markData);
			LegacyBoxType(markData, ImGearARTMarkType.POLYGON, ImGearARTMarkType.FILLED_POLYGON, ImGearARTMarkType.HOLLOW_POLYGON);
		}
	}

	public class ImGearARTFilledPolygon : ImGearARTPolygon
	{
		public ImGearARTFilledPolygon() : base(ImGearARTMarkType.FILLED_POLYGON) { m_border = null; m_fillColor = new ImGearRGBQuad(0, 0, 0); }
		internal ImGearARTFilledPolygon(ArtMarkData markData) : base(ImGearARTMarkType.FILLED_POLYGON, markData) { m_fillColor = m_color; }
	}

	public class ImGearARTHollowPolygon : ImGearARTPolygon
	{
		public ImGearARTHollowPolygon() : base(ImGearARTMarkType.HOLLOW_POLYGON) { }
		internal ImGearARTHollowPolygon(ArtMarkData markData) : base(ImGearARTMarkType.HOLLOW_POLYGON, markData)
		{
			m_fillColor = null;
			m_border = new ImGearARTBorder(m_width, ImGearARTPenStyle.SOLID, m_color);
		}
	}

	public class ImGearARTRuler : ImGearARTMark
	{
		public ImGearARTRuler() : this(ImGearARTMarkType.RULER) { m_points = new ImGearPoint[2]; UpdateBounds(); }
		internal ImGearARTRuler(ImGearARTMarkType type) : base(type) { FontName = "Arial"; FontSize = 10; Precision = 2; }
		internal ImGearARTRuler(ImGearARTMarkType type, ArtMarkData markData) : base(type, markData)
		{
			FontName = "Arial";
			FontSize = 10;
			LineAnnotation line = markData.GetBlock(ArtPageWriter.ART_BLOCK_ANODAT) as LineAnnotation;
			if (line != null)
			{
				m_points = (ImGearPoint[])line.ptPoint.Clone();
				Precision = line.lPrecision;
				UpdateBounds();
			}
		}
		internal ImGearARTRuler(ArtMarkData markData) : this(ImGearARTMarkType.RULER, markData)
		{
			if (m_points == null || m_points.Length < 2)
				SetPointCount(2);
		}

		internal override bool UsesPoints { get { return true; } }

		public ImGearPoint StartPoint { get { return m_points[0]; } set { SetPointAt(0, value); OnPropertyChanged("StartPoint"); } }
		public ImGearPoint EndPoint { get { return m_points[m_points.Length - 1]; } set { SetPointAt(m_points.Length - 1, value); OnPropertyChanged("EndPoint"); } }
		public int Precision { get; set; }
		public string FontName { get; set; }
		public float FontSize { get; set; }

		internal void FromRulerXml(ImGearARTRulerXML xml)
		{
			FromXml(xml.Mark, xml.Bounds);
			m_points = FromPointsXml(xml.Points);
			FromLine(xml.Line);
			m_opacity = xml.Opacity;
			Precision = xml.Precision;
			if (xml.Font != null)
			{
				FontName = xml.Font.Name;
				FontSize = (float)xml.Font.Size;
			}
			UpdateBounds();
		}

		internal T ToRulerXml<T>(T xml) where T : ImGearARTRulerXML
		{
			ToBoxXml(xml);
			xml.Line = ToLineXmlOfPen();
			xml.Points = ToPointsXml(m_points);
			xml.Opacity = m_opacity;
			xml.Precision = Precision;
			xml.Font.Name = FontName;
			xml.Font.Size = FontSize;
			return xml;
		}

		internal override ArtObjectType GetObjectType() { return ArtObjectType.RULER; }

		internal override object ToXml()
		{
			return ToRulerXml(ArtPageMapper.NewRulerXml());
		}

		internal override void FillMarkData(ArtMarkData markData)
		{
			base.FillMarkData(markData);
			if (m_points.Length == LineAnnotation.SizePoints)
			{
				LineAnnotation line = new LineAnnotation();
				line.lAspectNumeratorX = line.lAspectDenominatorX = line.lAspectNumeratorY = line.lAspectDenominatorY = 1;
				line.lPrecision = Precision;
				Array.Copy(m_points, line.ptPoint, LineAnnotation.SizePoints);
				markData.SetText(ArtPageWriter.ART_BLOCK_ANODAT, line);
			}
		}
	}

	public class ImGearARTPolyRuler : ImGearARTRuler
	{
		public ImGearARTPolyRuler() : base(ImGearARTMarkType.POLYRULER) { m_points = new ImGearPoint[0]; }
		internal ImGearARTPolyRuler(ArtMarkData markData) : base(ImGearARTMarkType.POLYRULER, markData)
		{
			if (m_points == null)
				m_points = new ImGearPoint[0];
		}

		public ImGearPoint[] Points { get { return PointList; } }

		internal override ArtObjectType GetObjectType() { return ArtObjectType.POLYRULER; }

		internal override object ToXml()
		{
			return ToRulerXml(ArtPageMapper.CreatePolyRulerXml(m_points.Length));
		}
	}

	public class ImGearARTProtractor : ImGearARTRuler
	{
		public ImGearARTProtractor() : base(ImGearARTMarkType.PROTRACTOR) { m_points = new ImGearPoint[3]; UpdateBounds(); }
		internal ImGearARTProtractor(ArtMarkData markData) : base(ImGearARTMarkType.PROTRACTOR, markData)
		{
			if (m_points == null || m_points.Length < 3)
				SetPointCount(3);
		}

		/// <summary>The vertex where the two arms meet.</summary>
		public ImGearPoint HeadPoint { get { return m_points[1]; } set { SetPointAt(1, value); OnPropertyChanged("HeadPoint"); } }

		internal override ArtObjectType GetObjectType() { return ArtObjectType.PROTRACTOR; }

		internal override object ToXml()
		{
			return ToRulerXml(ArtPageMapper.NewProtractorXml());
		}

		internal override void FillMarkData(ArtMarkData markData)
		{
			markData.rgbColor1 = ArtMarkData.FromColor(m_color);
			markData.uLineSize = m_width;
			markData.bVisible = Visible ? 1 : 0;
			PointSet points = new PointSet(m_points.Length);
			Array.Copy(m_points, points.ptPoint, m_points.Length);
			markData.SetText(ArtPageWriter.ART_BLOCK_ANODAT, points);
		}
	}

	public class ImGearARTCurve : ImGearARTMark
	{
		public ImGearARTCurve() : base(ImGearARTMarkType.CURVE) { m_points = new ImGearPoint[0]; Tension = 0.5f; }
		internal ImGearARTCurve(ArtMarkData markData) : base(ImGearARTMarkType.CURVE, markData)
		{
			if (m_points == null)
				m_points = new ImGearPoint[0];
			Tension = 0.5f;
		}

		internal override bool UsesPoints { get { return true; } }

		public ImGearPoint[] Points { get { return PointList; } }
		public float Tension { get; set; }

		internal override ArtObjectType GetObjectType() { return ArtObjectType.CURVE; }

		internal override object ToXml()
		{
			ImGearARTCurveXML xml = ToBoxXml(ArtPageMapper.CreateCurveXml(m_points.Length));
			xml.Line = ToLineXmlOfPen();
			xml.Points = ToPointsXml(m_points);
			xml.Tension = Tension;
			xml.Opacity = m_opacity;
			return xml;
		}
	}

	public class ImGearARTPoint : ImGearARTMark
	{
		public ImGearARTPoint() : base(ImGearARTMarkType.POINT) { m_points = new ImGearPoint[1]; UpdateBounds(); }
		internal ImGearARTPoint(ArtMarkData markData) : base(ImGearARTMarkType.POINT, markData)
		{
			if (m_points == null || m_points.Length < 1)
				m_points = new ImGearPoint[] { new ImGearPoint(markData.rcBounds_left, markData.rcBounds_top) };
			UpdateBounds();
		}

		internal override bool UsesPoints { get { return true; } }

		internal override ArtObjectType GetObjectType() { return ArtObjectType.POINT; }

		internal override object ToXml()
		{
			ImGearARTPointXML xml = ArtPageMapper.NewPointMarkXml();
			xml.Mark = ToMarkXml();
			xml.Point = ArtPageMapper.ToPointXml(m_points[0]);
			xml.Color = ArtPageMapper.ToRgbXml(m_color);
			xml.Width = m_width;
			xml.Opacity = m_opacity;
			return xml;
		}
	}

	#endregion
}
