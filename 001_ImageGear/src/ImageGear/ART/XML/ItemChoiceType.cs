using System.Xml;
using System.Xml.Serialization;
using ImageGear.Core;
using ImageGear.Formats;

#pragma warning disable 1591

namespace ImageGear.ART.XML
{
  /// <summary>
  /// Enumerate specifying kind of mark.
  /// </summary>
  [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/ARTXMLStorage.xsd",IncludeInSchema=false)]
  public enum ItemChoiceType
  {
    /// <remarks/>
    POINT,
    /// <remarks/>
    POLYLINE,
    /// <remarks/>
    TEXT,
    /// <remarks/>
    LINE,
    /// <remarks/>
    PROTRACTOR,
    /// <remarks/>
    RECTANGLE,
    /// <remarks/>
    AUDIO,
    /// <remarks/>
    RULER,
    /// <remarks/>
    CURVE,
    /// <remarks/>
    IMAGE,
    /// <remarks/>
    POLYRULER,
    /// <remarks/>
    CUSTOM,
    /// <remarks/>
    HOTSPOT,
    /// <remarks/>
    ENCRYPTION,
    /// <remarks/>
    RESERVED,
    /// <remarks/>
    BUTTON,
    /// <remarks/>
    RICH_TEXT,
    /// <remarks/>
    POLYGON,
    /// <remarks/>
    ELLIPSE,
  }

} // namespace ImageGear.ART.XML
