/*
 * Holds the plain data types used during layout and storage: a set of four margins, a fixed
 * rendering context and a named tag. It also defines two filled-shape marks, ellipse and
 * rectangle, built on ShapeElement. Each mark can be made three ways: from defaults, from a sorted
 * attribute list, or from a stored ImGear ART XML record. Each one appends its non-default
 * settings as formatted text after the base class output, and builds an ART XML record again. A
 * border or fill read as absent from a record comes back as absent when the mark is written out.
 */
#pragma warning disable 1591

namespace App.Layout
{
    using System;
    using System.Collections;
    using System.ComponentModel;
    using ImageGear.ART.XML;
    using ImageGear.Core;
    
    
    /// <summary>
    /// Four decimal edges with plain get/set and no validation, so negative or mixed values are
    /// kept as given; a new instance has all edges at zero, the decimal default.
    /// </summary>
    [EditorBrowsableAttribute(EditorBrowsableState.Never)]
    internal sealed class Margins
    {
        
        private decimal left;
        
        private decimal top;
        
        private decimal right;
        
        private decimal bottom;
        
        public Margins()
        {
        }
        
        public decimal Left
        {
            get { return this.left; }
            set { this.left = value; }
        }
        
        public decimal Top
        {
            get { return this.top; }
            set { this.top = value; }
        }
        
        public decimal Right
        {
            get { return this.right; }
            set { this.right = value; }
        }
        
        public decimal Bottom
        {
            get { return this.bottom; }
            set { this.bottom = value; }
        }
    }
}

namespace App.DocumentStorage
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Globalization;
    using System.Runtime.CompilerServices;
    using System.Text;
    using ImageGear.ART.XML;
    using ImageGear.Core;
    using App.Layout;
    using Drawing.Resources;
    using ComponentFactory;
    
    
    /// <summary>
    /// Bundles a mark source, a rectangle and an orientation; all three are set only by the
    /// constructor and exposed through accessor methods with no setters.
    /// </summary>
    internal sealed class RenderContext
    {
        
        private MarkSource mark;
        
        private ImGearRectangle bounds;
        
        private ImGearOrientationModes orientation;
        
        public RenderContext(MarkSource mark, ImGearRectangle bounds, ImGearOrientationModes orientation)
        {
            this.mark = mark;
            this.bounds = bounds;
            this.orientation = orientation;
        }
        
        [System.Runtime.CompilerServices.SpecialName()]
        public MarkSource Mark()
        {
            return this.mark;
        }
        
        [System.Runtime.CompilerServices.SpecialName()]
        public ImGearRectangle Bounds()
        {
            return this.bounds;
        }
        
        [System.Runtime.CompilerServices.SpecialName()]
        public ImGearOrientationModes Orientation()
        {
            return this.orientation;
        }
    }
    
    /// <summary>
    /// Named entry with an id and a flag; of the three, only the flag can change after
    /// construction.
    /// </summary>
    internal sealed class Tag
    {
        
        private string name;
        
        private int id;
        
        private bool flag;
        
        internal Tag(int id, string name)
        {
            this.name = name;
            this.id = id;
        }
        
        /// <summary>
        /// Builds the name as prefix, then a fixed decoded string, then suffix; id stays 0 and the
        /// flag false, and a null prefix or suffix is concatenated as empty text.
        /// </summary>
        internal Tag(string prefix, string suffix)
        {
            this.name = ((string)(prefix + StringDecryptor.Decrypt(454671041) + suffix));
        }
        
        [System.Runtime.CompilerServices.SpecialName()]
        internal bool Flag()
        {
            return this.flag;
        }
        
        [System.Runtime.CompilerServices.SpecialName()]
        internal void Flag(bool value)
        {
            this.flag = value;
        }
        
        [System.Runtime.CompilerServices.SpecialName()]
        internal string Name()
        {
            return this.name;
        }
    }
    
    /// <summary>
    /// Ellipse shape that adds fill colour, fill on/off and border on/off to the settings kept by
    /// ShapeElement.
    /// </summary>
    internal sealed class EllipseMark : ShapeElement
    {
        
        /// <summary>
        /// Colour text that is read back into red, green and blue bytes by
        /// ArtDocumentCodec.ParseHexColor when a record is written.
        /// </summary>
        private string fillColor;
        
        private bool hasBorder;
        
        private bool isFilled;
        
        /// <summary>
        /// Defaults are filled and bordered, with a fill colour taken from a decoded constant.
        /// </summary>
        internal EllipseMark() : 
                base(ShapeKind.Ellipse)
        {
            this.isFilled = true;
            this.fillColor = StringDecryptor.Decrypt(454671050);
            this.hasBorder = true;
        }
        
        /// <summary>
        /// Sets defaults, lets the base apply its shared attributes, then overrides per key. Each
        /// value is an ArrayList of which only the first element is read, so a present key with an
        /// empty list throws and a non-string element fails the cast.
        /// </summary>
        internal EllipseMark(SortedList attributes) : 
                base(ShapeKind.Ellipse)
        {
            this.isFilled = true;
            this.fillColor = StringDecoder.DecodeString(454671041);
            this.hasBorder = true;
            this.ApplyAttributes(attributes);
            if (attributes.ContainsKey(StringDecryptor.Decrypt(454671059)))
            {
                ArrayList list = ((ArrayList)(attributes[StringDecoder2.GetString(454671065)]));
                this.fillColor = ((string)(list[0]));
            }
            if (attributes.ContainsKey(StringDecryptor.Decrypt(454671052)))
            {
                ArrayList list = ((ArrayList)(attributes[StringDecoder2.GetString(454671040)]));
                string value = ((string)(list[0]));
                // Lowercasing and trimming with the invariant culture means case and surrounding
                // spaces do not matter; any value other than the matching constant turns fill off.
                value = value.ToLower(CultureInfo.InvariantCulture).Trim();
                if ((value == StringDecryptor.Decrypt(454671010)))
                {
                    this.isFilled = true;
                }
                else
                {
                    this.isFilled = false;
                }
            }
            if (attributes.ContainsKey(StringDecoder.DecodeString(454671044)))
            {
                ArrayList list = ((ArrayList)(attributes[StringDecryptor.Decrypt(454671060)]));
                string value = ((string)(list[0]));
                // Same comparison as for fill, but for the border; any non-matching value turns
                // the border off.
                value = value.ToLower(CultureInfo.InvariantCulture).Trim();
                if ((value == StringDecoder.DecodeString(454671076)))
                {
                    this.hasBorder = true;
                }
                else
                {
                    this.hasBorder = false;
                }
            }
        }
        
        /// <summary>
        /// Reads a stored ellipse record; the settings it does not hold keep the defaults of the
        /// attribute form.
        /// </summary>
        internal EllipseMark(ImGearARTMarkObjectXML markObject) : 
                this(new SortedList())
        {
            // The cast throws if the record's item is not an ellipse record, so callers must pick
            // this constructor by the record's kind.
            ImGearARTEllipseXML ellipse = ((ImGearARTEllipseXML)(markObject.Item));
            this.ApplyXml(markObject, ellipse.Border, ellipse.Opacity);
            // A null Border or FillColor means off. When fill is off, fillColor keeps the default
            // from the attribute constructor, but it is not written back because output checks
            // isFilled first.
            this.hasBorder = (ellipse.Border != null);
            this.isFilled = (ellipse.FillColor != null);
            if (this.isFilled)
            {
                this.fillColor = ArtDocumentCodec.ToHexColor(ellipse.FillColor.Red, ellipse.FillColor.Green, ellipse.FillColor.Blue);
            }
        }
        
        /// <summary>
        /// Base output goes first, then only settings that differ from the defaults. The off cases
        /// write bool.ToString lowercased, so false becomes "false".
        /// </summary>
        internal override void AppendSvg(ref StringBuilder sb)
        {
            base.AppendSvg(ref sb);
            if (!this.hasBorder)
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, StringDecoder.DecodeString(454671054), this.hasBorder.ToString(CultureInfo.InvariantCulture).ToLower(CultureInfo.InvariantCulture));
            }
            if (this.isFilled && (this.fillColor != null))
            {
                // Colour text is lowercased before formatting, so differently cased colours
                // produce the same output.
                sb.AppendFormat(CultureInfo.InvariantCulture, StringDecoder.DecodeString(454671055), this.fillColor.ToLower(CultureInfo.InvariantCulture));
            }
            if (!this.isFilled)
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, StringDecoder2.GetString(454671074), this.isFilled.ToString(CultureInfo.InvariantCulture).ToLower(CultureInfo.InvariantCulture));
            }
            // Formatted entries may leave a trailing comma; dropping the last one keeps the list
            // well formed. The builder must hold at least one character here, or indexing at
            // Length - 1 throws.
            if (sb[(sb.Length - 1)] == ',')
            {
                sb.Remove((sb.Length - 1), 1);
            }
        }
        
        /// <summary>
        /// Starts from the base wrapper record and sets ItemElementName to ELLIPSE so the choice
        /// name matches the ellipse item stored in Item.
        /// </summary>
        internal override ImGearARTMarkObjectXML ToXmlObject()
        {
            ImGearARTMarkObjectXML markObject = base.ToXmlObject();
            markObject.ItemElementName = ItemChoiceType.ELLIPSE;
            ImGearARTEllipseXML ellipse = new ImGearARTEllipseXML();
            if (this.isFilled)
            {
                // Fill is written only when it is on and a colour exists; the parsed bytes are
                // taken as red, green, blue in that order.
                if ((this.fillColor != null))
                {
                    ellipse.FillColor = new ImGearARTXMLrgb();
                    byte[] rgb = ArtDocumentCodec.ParseHexColor(this.fillColor);
                    ellipse.FillColor.Red = rgb[0];
                    ellipse.FillColor.Green = rgb[1];
                    ellipse.FillColor.Blue = rgb[2];
                }
            }
            // Border is written only when it is on, matching the reader, which treats a missing
            // Border as no border.
            if (this.hasBorder)
            {
                ellipse.Border = this.ToXmlLine();
            }
            ellipse.Bounds = this.ToXmlRect();
            ellipse.Mark = new ImGearARTMarkXML();
            ellipse.Mark.Visible = this.Visible;
            // The ellipse record carries this fixed type code; the rectangle uses its own.
            ellipse.Mark.Type = 601;
            ellipse.Mark.UserData = string.Empty;
            // Opacity is converted to the record's integer field with Convert.ToInt32.
            ellipse.Opacity = System.Convert.ToInt32(this.Opacity);
            markObject.Item = ellipse;
            return markObject;
        }
    }
    
    /// <summary>
    /// Rectangle shape with the same fill and border settings and round trip as the ellipse. Its
    /// text output, however, skips one specific fill colour.
    /// </summary>
    internal sealed class RectangleMark : ShapeElement
    {
        
        private string fillColor;
        
        private bool hasBorder;
        
        private bool isFilled;
        
        internal RectangleMark() : 
                base(ShapeKind.Rectangle)
        {
            this.isFilled = true;
            this.fillColor = StringDecryptor.Decrypt(454671050);
            this.hasBorder = true;
        }
        
        /// <summary>
        /// Same layout as the ellipse attribute constructor, except that the first on/off key here
        /// controls the border and the second controls fill. Each still reads only the first list
        /// element and switches off on any non-matching value.
        /// </summary>
        internal RectangleMark(SortedList attributes) : 
                base(ShapeKind.Rectangle)
        {
            this.isFilled = true;
            this.fillColor = StringDecoder.DecodeString(454671041);
            this.hasBorder = true;
            this.ApplyAttributes(attributes);
            if (attributes.ContainsKey(StringDecryptor.Decrypt(454671059)))
            {
                ArrayList list = ((ArrayList)(attributes[StringDecoder2.GetString(454671065)]));
                this.fillColor = ((string)(list[0]));
            }
            if (attributes.ContainsKey(StringDecryptor.Decrypt(454671060)))
            {
                ArrayList list = ((ArrayList)(attributes[StringDecoder2.GetString(454671066)]));
                string value = ((string)(list[0]));
                value = value.ToLower(CultureInfo.InvariantCulture).Trim();
                if ((value == StringDecryptor.Decrypt(454671010)))
                {
                    this.hasBorder = true;
                }
                else
                {
                    this.hasBorder = false;
                }
            }
            if (attributes.ContainsKey(StringDecoder.DecodeString(454671051)))
            {
                ArrayList list = ((ArrayList)(attributes[StringDecryptor.Decrypt(454671052)]));
                string value = ((string)(list[0]));
                value = value.ToLower(CultureInfo.InvariantCulture).Trim();
                if ((value == StringDecoder.DecodeString(454671076)))
                {
                    this.isFilled = true;
                }
                else
                {
                    this.isFilled = false;
                }
            }
        }
        
        /// <summary>
        /// Reads a stored rectangle record; the settings it does not hold keep the defaults of the
        /// attribute form.
        /// </summary>
        internal RectangleMark(ImGearARTMarkObjectXML markObject) : 
                this(new SortedList())
        {
            // The cast throws unless the record's item is a rectangle record.
            ImGearARTRectangleXML rectangle = ((ImGearARTRectangleXML)(markObject.Item));
            this.ApplyXml(markObject, rectangle.Border, rectangle.Opacity);
            // Border and fill are on exactly when the record holds them; other settings come from
            // ApplyXml and the attribute defaults.
            this.hasBorder = (rectangle.Border != null);
            this.isFilled = (rectangle.FillColor != null);
            if (this.isFilled)
            {
                this.fillColor = ArtDocumentCodec.ToHexColor(rectangle.FillColor.Red, rectangle.FillColor.Green, rectangle.FillColor.Blue);
            }
        }
        
        internal override void AppendSvg(ref StringBuilder sb)
        {
            base.AppendSvg(ref sb);
            if (!this.hasBorder)
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, StringDecoder.DecodeString(454671054), this.hasBorder.ToString(CultureInfo.InvariantCulture).ToLower(CultureInfo.InvariantCulture));
            }
            // A fill colour equal to the decoded constant is left out. The ordinal comparison runs
            // before lowercasing, so only an exact-case match is skipped.
            if (this.isFilled && (this.fillColor != null) && !this.fillColor.Equals(StringDecoder2.GetString(454671096), StringComparison.Ordinal))
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, StringDecryptor.Decrypt(454671062), this.fillColor.ToLower(CultureInfo.InvariantCulture));
            }
            if (!this.isFilled)
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, StringDecoder.DecodeString(454671078), this.isFilled.ToString(CultureInfo.InvariantCulture).ToLower(CultureInfo.InvariantCulture));
            }
            // Removes one trailing comma left by the formatted entries; this requires a non-empty
            // builder.
            if (sb[(sb.Length - 1)] == ',')
            {
                sb.Remove((sb.Length - 1), 1);
            }
        }
        
        internal override ImGearARTMarkObjectXML ToXmlObject()
        {
            ImGearARTMarkObjectXML markObject = base.ToXmlObject();
            // Marks the choice as RECTANGLE so the item type and its element name agree.
            markObject.ItemElementName = ItemChoiceType.RECTANGLE;
            ImGearARTRectangleXML rectangle = new ImGearARTRectangleXML();
            if (this.isFilled)
            {
                if ((this.fillColor != null))
                {
                    rectangle.FillColor = new ImGearARTXMLrgb();
                    // ParseHexColor's result is read as red, green, blue at indexes 0 to 2.
                    byte[] rgb = ArtDocumentCodec.ParseHexColor(this.fillColor);
                    rectangle.FillColor.Red = rgb[0];
                    rectangle.FillColor.Green = rgb[1];
                    rectangle.FillColor.Blue = rgb[2];
                }
            }
            if (this.hasBorder)
            {
                // Written only when the border is on, so a rectangle read without a border is
                // written back without one.
                rectangle.Border = this.ToXmlLine();
            }
            rectangle.Bounds = this.ToXmlRect();
            rectangle.Mark = new ImGearARTMarkXML();
            rectangle.Mark.Visible = this.Visible;
            // Fixed type code for rectangle records, distinct from the ellipse's.
            rectangle.Mark.Type = 600;
            rectangle.Mark.UserData = string.Empty;
            rectangle.Opacity = System.Convert.ToInt32(this.Opacity);
            markObject.Item = rectangle;
            return markObject;
        }
    }
}

#pragma warning restore 1591
