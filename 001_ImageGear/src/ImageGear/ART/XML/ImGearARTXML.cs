using System.Xml.Serialization;

#pragma warning disable 1591

namespace ImageGear.ART.XML
{
	/// <summary>
	/// A document of annotation pages, the root of the stored XML.
	/// </summary>
	[XmlType(Namespace="http://tempuri.org/ARTXMLStorage.xsd")]
	[XmlRoot("ARTDocument", Namespace="http://tempuri.org/ARTXMLStorage.xsd", IsNullable=false)]
	public class ImGearARTDocumentXML
	{
		[XmlElement("ARTPage")]
		public ImGearARTPageXML[] ARTPage;
	}

	/// <summary>
	/// One annotation page: its bounds, orientation, drawing order and groups.
	/// </summary>
	[XmlType(Namespace="http://tempuri.org/ARTXMLStorage.xsd")]
	[XmlRoot("ARTPage", Namespace="http://tempuri.org/ARTXMLStorage.xsd", IsNullable=false)]
	public class ImGearARTPageXML
	{
		public ImGearARTXMLrect Bounds;
		public int Orientation;
		/// <summary>Mark ids in drawing order, back to front.</summary>
		public string ZOrder;
		[XmlElement("ARTGroup")]
		public ImGearARTGroupXML[] ARTGroup;
	}

	[XmlType(Namespace="http://tempuri.org/ARTXMLStorage.xsd")]
	public class ImGearARTGroupXML
	{
		public string Name;
		public string Description;
		[XmlArrayItem("Object", IsNullable=false)]
		public ImGearARTMarkObjectXML[] Objects;
	}

	/// <summary>
	/// One mark with its id and coordinate system; the element name of Item tells its kind.
	/// </summary>
	[XmlType(Namespace="http://tempuri.org/ARTXMLStorage.xsd")]
	[XmlRoot("Object", Namespace="http://tempuri.org/ARTXMLStorage.xsd", IsNullable=false)]
	public class ImGearARTMarkObjectXML
	{
		public int ID;
		public byte CoordinatesType;
		[XmlElement("POINT", typeof(ImGearARTPointXML))]
		[XmlElement("POLYLINE", typeof(ImGearARTPolylineXML))]
		[XmlElement("TEXT", typeof(ImGearARTTextXML))]
		[XmlElement("LINE", typeof(ImGearARTLineXML))]
		[XmlElement("PROTRACTOR", typeof(ImGearARTProtractorXML))]
		[XmlElement("RECTANGLE", typeof(ImGearARTRectangleXML))]
		[XmlElement("AUDIO", typeof(ImGearARTAudioXML))]
		[XmlElement("RULER", typeof(ImGearARTRulerXML))]
		[XmlElement("CURVE", typeof(ImGearARTCurveXML))]
		[XmlElement("IMAGE", typeof(ImGearARTImageXML))]
		[XmlElement("POLYRULER", typeof(ImGearARTPolyRulerXML))]
		[XmlElement("CUSTOM", typeof(ImGearARTCustomMarkXML))]
		[XmlElement("HOTSPOT", typeof(ImGearARTHotSpotXML))]
		[XmlElement("ENCRYPTION", typeof(ImGearARTEncryptionXML))]
		[XmlElement("RESERVED", typeof(object))]
		[XmlElement("BUTTON", typeof(ImGearARTButtonXML))]
		[XmlElement("RICH_TEXT", typeof(ImGearARTRichTextXML))]
		[XmlElement("POLYGON", typeof(ImGearARTPolygonXML))]
		[XmlElement("ELLIPSE", typeof(ImGearARTEllipseXML))]
		[XmlChoiceIdentifier("ItemElementName")]
		public object Item;
		[XmlIgnore]
		public ItemChoiceType ItemElementName;
	}

	[XmlType(Namespace="http://tempuri.org/ARTXMLStorage.xsd")]
	public class ImGearARTMarkXML
	{
		public int Type;
		public bool Visible;
		public string UserData;
	}

	[XmlType(Namespace="http://tempuri.org/ARTXMLStorage.xsd")]
	public class ImGearARTXMLrect
	{
		public int X;
		public int Y;
		public int Width;
		public int Height;
	}

	[XmlType(Namespace="http://tempuri.org/ARTXMLStorage.xsd")]
	public class ImGearARTXMLrgb
	{
		public byte Red;
		public byte Green;
		public byte Blue;
		public byte Reserved;
	}

	[XmlType(Namespace="http://tempuri.org/ARTXMLStorage.xsd")]
	public class ImGearARTXMLpoint
	{
		public int X;
		public int Y;
	}

	[XmlType(Namespace="http://tempuri.org/ARTXMLStorage.xsd")]
	public class ImGearARTXMLline
	{
		public int Width;
		public int Style;
		public ImGearARTXMLrgb Color;
	}

	[XmlType(Namespace="http://tempuri.org/ARTXMLStorage.xsd")]
	public class ImGearARTXMLfont
	{
		public string Name;
		public double Size;
		public int Style;
		public bool DisablePPM;
	}

	[XmlType(Namespace="http://tempuri.org/ARTXMLStorage.xsd")]
	public class ImGearARTXMLpin
	{
		public int Alignment;
		public ImGearARTXMLrgb Color;
	}

	[XmlType(Namespace="http://tempuri.org/ARTXMLStorage.xsd")]
	public class ImGearARTXMLcallout
	{
		public int Type;
		public int X;
		public int Y;
		public ImGearARTXMLline Line;
	}

	[XmlType(Namespace="http://tempuri.org/ARTXMLStorage.xsd")]
	public class ImGearARTXMLhead
	{
		public int Type;
		public int Angle;
		public int Length;
	}

	[XmlType(Namespace="http://tempuri.org/ARTXMLStorage.xsd")]
	public class ImGearARTXMLencryption
	{
		public int Method;
		public string Password;
	}

	/// <summary>Parts every mark object has: the common mark record and the bounds.</summary>
	[XmlType(Namespace="http://tempuri.org/ARTXMLStorage.xsd")]
	public class ImGearARTMarkBaseXML
	{
		public ImGearARTMarkXML Mark;
		public ImGearARTXMLrect Bounds;
	}

	[XmlType(Namespace="http://tempuri.org/ARTXMLStorage.xsd")]
	public class ImGearARTRectangleXML : ImGearARTMarkBaseXML
	{
		public ImGearARTXMLline Border;
		public ImGearARTXMLrgb FillColor;
		public int Opacity;
	}

	[XmlType(Namespace="http://tempuri.org/ARTXMLStorage.xsd")]
	public class ImGearARTEllipseXML : ImGearARTMarkBaseXML
	{
		public ImGearARTXMLline Border;
		public ImGearARTXMLrgb FillColor;
		public int Opacity;
	}

	[XmlType(Namespace="http://tempuri.org/ARTXMLStorage.xsd")]
	public class ImGearARTTextXML : ImGearARTMarkBaseXML
	{
		public ImGearARTXMLline Border;
		public ImGearARTXMLrgb FillColor;
		public ImGearARTXMLrgb TextColor;
		public string Text;
		public int TextType;
		public ImGearARTXMLfont Font;
		public ImGearARTXMLpin Pin;
		public ImGearARTXMLcallout Callout;
		public int Opacity;
		public int TextOpacity;
		/// <summary>Orientation of the text inside its bounds.</summary>
		public int Orientation;
		/// <summary>Horizontal and vertical alignment of the text, OR-ed.</summary>
		public int Alignment;
	}

	[XmlType(Namespace="http://tempuri.org/ARTXMLStorage.xsd")]
	public class ImGearARTRichTextXML : ImGearARTMarkBaseXML
	{
		public string RTF;
	}

	[XmlType(Namespace="http://tempuri.org/ARTXMLStorage.xsd")]
	public class ImGearARTImageXML : ImGearARTMarkBaseXML
	{
		public string FileName;
		[XmlElement(DataType="base64Binary")]
		public byte[] Data;
	}

	[XmlType(Namespace="http://tempuri.org/ARTXMLStorage.xsd")]
	public class ImGearARTLineXML : ImGearARTMarkBaseXML
	{
		public ImGearARTXMLline Line;
		public ImGearARTXMLhead StartHead;
		public ImGearARTXMLhead EndHead;
		[XmlArrayItem("Point")]
		public ImGearARTXMLpoint[] Points;
		public ImGearARTXMLrgb FillColor;
		public int Opacity;
		public bool Closed;
	}

	[XmlType(Namespace="http://tempuri.org/ARTXMLStorage.xsd")]
	public class ImGearARTPolylineXML : ImGearARTLineXML
	{
	}

	[XmlType(Namespace="http://tempuri.org/ARTXMLStorage.xsd")]
	public class ImGearARTPolygonXML : ImGearARTMarkBaseXML
	{
		public ImGearARTXMLline Border;
		[XmlArrayItem("Point")]
		public ImGearARTXMLpoint[] Points;
		public ImGearARTXMLrgb FillColor;
		public int Opacity;
	}

	[XmlType(Namespace="http://tempuri.org/ARTXMLStorage.xsd")]
	public class ImGearARTRulerXML : ImGearARTMarkBaseXML
	{
		public ImGearARTXMLline Line;
		[XmlArrayItem("Point")]
		public ImGearARTXMLpoint[] Points;
		public ImGearARTXMLfont Font;
		public int Opacity;
		public int Precision;
	}

	[XmlType(Namespace="http://tempuri.org/ARTXMLStorage.xsd")]
	public class ImGearARTPolyRulerXML : ImGearARTRulerXML
	{
	}

	[XmlType(Namespace="http://tempuri.org/ARTXMLStorage.xsd")]
	public class ImGearARTProtractorXML : ImGearARTRulerXML
	{
	}

	[XmlType(Namespace="http://tempuri.org/ARTXMLStorage.xsd")]
	public class ImGearARTCurveXML : ImGearARTMarkBaseXML
	{
		public ImGearARTXMLline Line;
		[XmlArrayItem("Point")]
		public ImGearARTXMLpoint[] Points;
		public float Tension;
		public int Opacity;
	}

	[XmlType(Namespace="http://tempuri.org/ARTXMLStorage.xsd")]
	public class ImGearARTPointXML
	{
		public ImGearARTMarkXML Mark;
		public ImGearARTXMLpoint Point;
		public ImGearARTXMLrgb Color;
		public int Width;
		public int Opacity;
	}

	[XmlType(Namespace="http://tempuri.org/ARTXMLStorage.xsd")]
	public class ImGearARTHotSpotXML : ImGearARTMarkBaseXML
	{
		public ImGearARTXMLrgb FillColor;
	}

	[XmlType(Namespace="http://tempuri.org/ARTXMLStorage.xsd")]
	public class ImGearARTEncryptionXML : ImGearARTMarkBaseXML
	{
		public ImGearARTXMLencryption Data;
	}

	[XmlType(Namespace="http://tempuri.org/ARTXMLStorage.xsd")]
	public class ImGearARTAudioXML : ImGearARTMarkBaseXML
	{
		public string FileName;
	}

	[XmlType(Namespace="http://tempuri.org/ARTXMLStorage.xsd")]
	public class ImGearARTButtonXML : ImGearARTMarkBaseXML
	{
		public ImGearARTXMLrgb FillColor;
		public ImGearARTXMLrgb TextColor;
		public ImGearARTXMLfont Font;
		public string Text;
	}

	[XmlType(Namespace="http://tempuri.org/ARTXMLStorage.xsd")]
	public class ImGearARTCustomMarkXML : ImGearARTMarkBaseXML
	{
		public string UserType;
	}
} // namespace ImageGear.ART.XML
