/*
 * Holds a text annotation's settings (text, alignment, colors, opacity, orientation, font, border,
 * fill and an optional callout) and moves them between three forms: a sorted attribute list, the
 * ART XML text record, and an appended attribute string. The attribute constructor sets defaults
 * and then overrides each setting whose key it finds in the list. The XML constructor starts from
 * those same defaults by passing an empty list, then copies the record's values over them.
 * AppendSvg writes only the settings that differ from their defaults, while ToXmlObject writes
 * every setting into a new XML record. The nested Callout class stores the callout settings behind
 * getter and setter pairs.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Text;
using App.DocumentStorage;
using App.Layout;
using Drawing.Resources;
using ImageGear.ART.XML;

namespace Annotations.Marks
{
    /// <summary>
    /// Text mark built on ShapeElement with the Text shape kind; the base class supplies the
    /// ApplyAttributes, ApplyXml, ToXmlLine, ToXmlRect, Visible and Opacity members this class
    /// builds on.
    /// </summary>
    internal sealed class TextMarkObject : ShapeElement
    {
        /// <summary>
        /// Empty by default; AppendSvg omits it when empty, and the XML reader turns a missing text
        /// into an empty string rather than null.
        /// </summary>
        private string text;
        private ComponentFactory.HorizontalAlignment horizontalAlignment;
        private ComponentFactory.VerticalAlignment verticalAlignment;
        private string textColor;
        /// <summary>
        /// Starts at 255; AppendSvg writes it only when it is neither 255 nor -1, and ToXmlObject
        /// rounds it to an integer.
        /// </summary>
        private double textOpacity;
        private ComponentFactory.TextOrientation orientation;
        /// <summary>
        /// Hex color string; it is null in the parameterless constructor, and both AppendSvg and
        /// ToXmlObject write a fill only when it is non-null and isFilled is true.
        /// </summary>
        private string fillColor;
        /// <summary>
        /// Null means the mark has no callout; one is created only when callout keys or an XML
        /// callout element are present.
        /// </summary>
        private TextMarkObject.Callout callout;
        private string fontName;
        private double fontSize;
        private ComponentFactory.FontStyle fontStyle;
        /// <summary>
        /// Defaults to true in the attribute form; AppendSvg writes it only when false, and
        /// ToXmlObject writes a border line only when true.
        /// </summary>
        private bool hasBorder;
        /// <summary>
        /// Defaults to true; when false AppendSvg writes the flag and ToXmlObject leaves the fill
        /// color out, whatever fillColor holds.
        /// </summary>
        private bool isFilled;

        /// <summary>
        /// Unlike the attribute constructor, this one leaves fontName and fillColor null, fontSize
        /// at 0 and hasBorder false, so its defaults differ from the ones AppendSvg compares
        /// against.
        /// </summary>
        internal TextMarkObject()
            : base(ComponentFactory.ShapeKind.Text)
        {
            this.text = string.Empty;
            this.horizontalAlignment = ComponentFactory.HorizontalAlignment.Left;
            this.verticalAlignment = ComponentFactory.VerticalAlignment.Top;
            this.textColor = StringDecoder.DecodeString(454671112);
            this.textOpacity = 255.0;
            this.orientation = ComponentFactory.TextOrientation.Top_Left;
            this.fillColor = (string)null;
            this.callout = (TextMarkObject.Callout)null;
            this.fontStyle = ComponentFactory.FontStyle.Regular;
            this.isFilled = true;
        }

        /// <summary>
        /// Sets every default first, so a key missing from the list keeps its default. It then
        /// reads the text-specific keys one by one, each only when present.
        /// </summary>
        internal TextMarkObject(System.Collections.SortedList attributes)
            : base(ComponentFactory.ShapeKind.Text)
        {
            this.text = string.Empty;
            this.horizontalAlignment = ComponentFactory.HorizontalAlignment.Left;
            this.verticalAlignment = ComponentFactory.VerticalAlignment.Top;
            this.textColor = StringDecoder2.GetString(454671024);
            this.textOpacity = 255.0;
            this.orientation = ComponentFactory.TextOrientation.Top_Left;
            this.isFilled = true;
            this.fillColor = StringDecoder.DecodeString(454671041);
            this.callout = (TextMarkObject.Callout)null;
            this.fontName = StringDecoder.DecodeString(454671113);
            this.fontSize = 11.5;
            this.fontStyle = ComponentFactory.FontStyle.Regular;
            this.hasBorder = true;
            // The base reads its shared attributes before any of the text-specific keys below are
            // looked at.
            this.ApplyAttributes(attributes);
            // Each attribute value is an ArrayList whose first element holds the value as a
            // string; only that element is read.
            if (attributes.ContainsKey((object)StringDecoder2.GetString(454671115)))
            {
                System.Collections.ArrayList arrayList = (System.Collections.ArrayList)attributes[(object)StringDecoder.DecodeString(454671114)];
                this.text = (string)arrayList[0];
            }
            if (attributes.ContainsKey((object)StringDecoder2.GetString(454671116)))
            {
                System.Collections.ArrayList arrayList = (System.Collections.ArrayList)attributes[(object)StringDecoder.DecodeString(454671116)];
                int num;
                // int.TryParse writes 0 when parsing fails, so an unparsable value sets the enum
                // to its 0 value instead of keeping the Left default.
                int.TryParse((string)arrayList[0], out num);
                this.horizontalAlignment = (ComponentFactory.HorizontalAlignment)num;
            }
            if (attributes.ContainsKey((object)StringDecoder2.GetString(454671118)))
            {
                System.Collections.ArrayList arrayList = (System.Collections.ArrayList)attributes[(object)StringDecoder.DecodeString(454671117)];
                int num;
                int.TryParse((string)arrayList[0], out num);
                this.verticalAlignment = (ComponentFactory.VerticalAlignment)num;
            }
            if (attributes.ContainsKey((object)StringDecoder2.GetString(454671104)))
            {
                System.Collections.ArrayList arrayList = (System.Collections.ArrayList)attributes[(object)StringDecoder.DecodeString(454671118)];
                this.textColor = (string)arrayList[0];
            }
            if (attributes.ContainsKey((object)StringDecoder2.GetString(454671105)))
            {
                System.Collections.ArrayList arrayList = (System.Collections.ArrayList)attributes[(object)StringDecoder.DecodeString(454671119)];
                // TryParse writes straight into the field; a failed parse sets opacity to 0 and
                // replaces the 255 default.
                double.TryParse((string)arrayList[0], out this.textOpacity);
            }
            if (attributes.ContainsKey((object)StringDecoder2.GetString(454671106)))
            {
                System.Collections.ArrayList arrayList = (System.Collections.ArrayList)attributes[(object)StringDecoder.DecodeString(454671104)];
                int num;
                int.TryParse((string)arrayList[0], out num);
                this.orientation = (ComponentFactory.TextOrientation)num;
            }
            if (attributes.ContainsKey((object)StringDecoder2.GetString(454671107)))
            {
                System.Collections.ArrayList arrayList = (System.Collections.ArrayList)attributes[(object)StringDecoder.DecodeString(454671105)];
                this.fontName = (string)arrayList[0];
            }
            if (attributes.ContainsKey((object)StringDecoder2.GetString(454671109)))
            {
                System.Collections.ArrayList arrayList = (System.Collections.ArrayList)attributes[(object)StringDecoder.DecodeString(454671106)];
                // A failed parse sets the font size to 0 instead of keeping 11.5.
                double.TryParse((string)arrayList[0], out this.fontSize);
            }
            if (attributes.ContainsKey((object)StringDecoder2.GetString(454671111)))
            {
                System.Collections.ArrayList arrayList = (System.Collections.ArrayList)attributes[(object)StringDecoder.DecodeString(454671107)];
                int num;
                int.TryParse((string)arrayList[0], out num);
                this.fontStyle = (ComponentFactory.FontStyle)num;
            }
            if (attributes.ContainsKey((object)StringDecoder.DecodeString(454671043)))
            {
                System.Collections.ArrayList arrayList = (System.Collections.ArrayList)attributes[(object)StringDecryptor.Decrypt(454671059)];
                this.fillColor = (string)arrayList[0];
            }
            // Either of two keys is enough to create the callout; the callout keys after this are
            // each optional and override the Callout constructor's defaults.
            if (attributes.ContainsKey((object)StringDecoder.DecodeString(454671109)) || attributes.ContainsKey((object)StringDecryptor.Decrypt(454671098)))
            {
                this.callout = new TextMarkObject.Callout();
                if (attributes.ContainsKey((object)StringDecryptor.Decrypt(454671099)))
                {
                    System.Collections.ArrayList arrayList = (System.Collections.ArrayList)attributes[(object)StringDecoder2.GetString(454671131)];
                    // Lowercasing with the invariant culture and trimming makes the match ignore
                    // case and surrounding spaces; any other value, an empty string included, sets
                    // false.
                    string lower = ((string)arrayList[0]).ToLower(System.Globalization.CultureInfo.InvariantCulture).Trim();
                    if (lower == StringDecoder2.GetString(454671011))
                        this.callout.SetShowLine(true);
                    else
                        this.callout.SetShowLine(false);
                }
                if (attributes.ContainsKey((object)StringDecoder2.GetString(454671132)))
                {
                    System.Collections.ArrayList arrayList = (System.Collections.ArrayList)attributes[(object)StringDecoder.DecodeString(454671128)];
                    string lower = ((string)arrayList[0]).ToLower(System.Globalization.CultureInfo.InvariantCulture).Trim();
                    if (lower == StringDecoder.DecodeString(454671076))
                        this.callout.SetVisible(true);
                    else
                        this.callout.SetVisible(false);
                }
                if (attributes.ContainsKey((object)StringDecoder.DecodeString(454671129)))
                {
                    System.Collections.ArrayList arrayList = (System.Collections.ArrayList)attributes[(object)StringDecryptor.Decrypt(454671102)];
                    this.callout.SetLabel((string)arrayList[0]);
                }
                if (attributes.ContainsKey((object)StringDecoder2.GetString(454671134)))
                {
                    System.Collections.ArrayList arrayList = (System.Collections.ArrayList)attributes[(object)StringDecoder.DecodeString(454671131)];
                    int num;
                    int.TryParse((string)arrayList[0], out num);
                    // The parsed number is cast straight to the enum, so a failed parse gives its
                    // 0 value.
                    this.callout.SetLineStyle((ComponentFactory.FillStyle)num);
                }
                if (attributes.ContainsKey((object)StringDecoder2.GetString(454671120)))
                {
                    System.Collections.ArrayList arrayList = (System.Collections.ArrayList)attributes[(object)StringDecoder.DecodeString(454671132)];
                    double d;
                    double.TryParse((string)arrayList[0], out d);
                    // A failed parse sets the width to 0, replacing the 1.0 default.
                    this.callout.SetWidth(d);
                }
                if (attributes.ContainsKey((object)StringDecoder2.GetString(454671121)))
                {
                    System.Collections.ArrayList arrayList = (System.Collections.ArrayList)attributes[(object)StringDecoder.DecodeString(454671133)];
                    int num;
                    int.TryParse((string)arrayList[0], out num);
                    this.callout.SetShape((ComponentFactory.CalloutShape)num);
                }
                // Reset to (0,0) so a callout whose position key is missing still has a defined
                // point.
                this.callout.SetPosition(default(System.Drawing.PointF));
                if (attributes.ContainsKey((object)StringDecoder2.GetString(454671122)))
                {
                    System.Collections.ArrayList arrayList1 = (System.Collections.ArrayList)attributes[(object)StringDecoder.DecodeString(454671134)];
                    double x = 0.0;
                    double y = 0.0;
                    // The position value is nested: its first element is another SortedList whose
                    // own keys hold ArrayLists for x and y, and a coordinate that fails to parse
                    // becomes 0.
                    System.Collections.SortedList sortedList = (System.Collections.SortedList)arrayList1[0];
                    System.Collections.ArrayList arrayList2 = (System.Collections.ArrayList)sortedList[(object)StringDecoder2.GetString(454671123)];
                    System.Collections.ArrayList arrayList3 = (System.Collections.ArrayList)sortedList[(object)StringDecoder.DecodeString(454671135)];
                    double.TryParse((string)arrayList2[0], out x);
                    double.TryParse((string)arrayList3[0], out y);
                    // The doubles are narrowed to float because PointF stores floats.
                    this.callout.SetPosition(new System.Drawing.PointF((float)x, (float)y));
                }
            }
            if (attributes.ContainsKey((object)StringDecryptor.Decrypt(454671060)))
            {
                System.Collections.ArrayList arrayList = (System.Collections.ArrayList)attributes[(object)StringDecoder2.GetString(454671066)];
                // Same boolean rule as the callout flags; when the key is missing hasBorder keeps
                // true.
                string lower = ((string)arrayList[0]).ToLower(System.Globalization.CultureInfo.InvariantCulture).Trim();
                if (lower == StringDecoder2.GetString(454671011))
                    this.hasBorder = true;
                else
                    this.hasBorder = false;
            }
            if (attributes.ContainsKey((object)StringDecryptor.Decrypt(454671052)))
            {
                System.Collections.ArrayList arrayList = (System.Collections.ArrayList)attributes[(object)StringDecoder2.GetString(454671040)];
                // When the key is missing isFilled keeps true.
                string lower = ((string)arrayList[0]).ToLower(System.Globalization.CultureInfo.InvariantCulture).Trim();
                if (lower == StringDecoder2.GetString(454671011))
                    this.isFilled = true;
                else
                    this.isFilled = false;
            }
        }

        /// <summary>
        /// Reads a stored text record; the settings it does not hold keep the defaults of the
        /// attribute form. The horizontal alignment is read from the two low bits of the OR-ed
        /// alignment and the vertical one from the bits above them.
        /// </summary>
        internal TextMarkObject(ImGearARTMarkObjectXML markObject)
            : this(new System.Collections.SortedList())
        {
            // The record's Item is cast to the text type; a mark holding another item type would
            // throw InvalidCastException here.
            ImGearARTTextXML imGearArtTextXml = (ImGearARTTextXML)markObject.Item;
            // The shared state is set from the record, the border line and the overall opacity.
            this.ApplyXml(markObject, imGearArtTextXml.Border, imGearArtTextXml.Opacity);
            // Presence of the border and fill elements decides the two flags, overriding the true
            // defaults.
            this.hasBorder = imGearArtTextXml.Border != null;
            this.isFilled = imGearArtTextXml.FillColor != null;
            if (this.isFilled)
                this.fillColor = ArtDocumentCodec.ToHexColor(imGearArtTextXml.FillColor.Red, imGearArtTextXml.FillColor.Green, imGearArtTextXml.FillColor.Blue);
            if (imGearArtTextXml.TextColor != null)
                this.textColor = ArtDocumentCodec.ToHexColor(imGearArtTextXml.TextColor.Red, imGearArtTextXml.TextColor.Green, imGearArtTextXml.TextColor.Blue);
            this.text = imGearArtTextXml.Text ?? string.Empty;
            // The record's value always replaces the 255 default, even when it is 0.
            this.textOpacity = imGearArtTextXml.TextOpacity;
            this.orientation = (ComponentFactory.TextOrientation)imGearArtTextXml.Orientation;
            // Reverses the OR in ToXmlObject: with a horizontal value of 2 and a vertical value of
            // 8 the stored 10 gives 10 & 3 = 2 and 10 & ~3 = 8.
            this.horizontalAlignment = (ComponentFactory.HorizontalAlignment)(imGearArtTextXml.Alignment & 3);
            this.verticalAlignment = (ComponentFactory.VerticalAlignment)(imGearArtTextXml.Alignment & ~3);
            // Without a font element, name, size and style keep the attribute-form defaults.
            if (imGearArtTextXml.Font != null)
            {
                this.fontName = imGearArtTextXml.Font.Name;
                this.fontSize = imGearArtTextXml.Font.Size;
                this.fontStyle = (ComponentFactory.FontStyle)imGearArtTextXml.Font.Style;
            }
            if (imGearArtTextXml.Callout != null)
            {
                // Visibility is not read from the record, so it keeps the Callout default of true.
                this.callout = new TextMarkObject.Callout();
                this.callout.SetShape((ComponentFactory.CalloutShape)imGearArtTextXml.Callout.Type);
                this.callout.SetPosition(new PointF(imGearArtTextXml.Callout.X, imGearArtTextXml.Callout.Y));
                // Showing the line follows the presence of a Line element.
                this.callout.SetShowLine(imGearArtTextXml.Callout.Line != null);
                if (imGearArtTextXml.Callout.Line != null)
                {
                    if (imGearArtTextXml.Callout.Line.Color != null)
                        this.callout.SetLabel(ArtDocumentCodec.ToHexColor(imGearArtTextXml.Callout.Line.Color.Red, imGearArtTextXml.Callout.Line.Color.Green, imGearArtTextXml.Callout.Line.Color.Blue));
                    this.callout.SetLineStyle((ComponentFactory.FillStyle)imGearArtTextXml.Callout.Line.Style);
                    this.callout.SetWidth(imGearArtTextXml.Callout.Line.Width);
                }
            }
        }

        /// <summary>
        /// Appends this mark's settings after the base's, each only when it differs from its
        /// default.
        /// </summary>
        internal override void AppendSvg(ref StringBuilder builder)
        {
            base.AppendSvg(ref builder);
            // The border flag is written only when it is false, so its text is always the
            // lowercase form of false.
            if (!this.hasBorder)
                builder.AppendFormat(StringDecoder2.GetString(454671113), (object)this.hasBorder.ToString((IFormatProvider)CultureInfo.InvariantCulture).ToLower(CultureInfo.InvariantCulture));
            if (this.isFilled && this.fillColor != null)
                builder.AppendFormat(StringDecoder2.GetString(454671114), (object)this.fillColor.ToLower(CultureInfo.InvariantCulture));
            if (!this.isFilled)
                builder.AppendFormat(StringDecryptor.Decrypt(454671026), (object)this.isFilled.ToString((IFormatProvider)CultureInfo.InvariantCulture).ToLower(CultureInfo.InvariantCulture));
            if (!string.IsNullOrEmpty(this.text))
                builder.AppendFormat(StringDecoder.DecodeString(454671115), (object)this.text.ToString((IFormatProvider)CultureInfo.InvariantCulture));
            if (this.horizontalAlignment != ComponentFactory.HorizontalAlignment.Left)
                builder.AppendFormat(StringDecoder2.GetString(454671117), (object)((int)this.horizontalAlignment).ToString((IFormatProvider)CultureInfo.InvariantCulture));
            if (this.verticalAlignment != ComponentFactory.VerticalAlignment.Top)
                builder.AppendFormat(StringDecoder2.GetString(454671119), (object)((int)this.verticalAlignment).ToString((IFormatProvider)CultureInfo.InvariantCulture));
            // Compared ordinally and case-sensitively against the default, so a color differing
            // only in letter case is still written.
            if (!this.textColor.Equals(StringDecoder2.GetString(454671024), StringComparison.Ordinal))
                builder.AppendFormat(StringDecryptor.Decrypt(454671097), (object)this.textColor.ToLower(CultureInfo.InvariantCulture));
            if (this.textOpacity != 255.0 && this.textOpacity != -1.0)
                builder.AppendFormat(StringDecoder2.GetString(454671108), (object)this.textOpacity.ToString((IFormatProvider)CultureInfo.InvariantCulture));
            if (this.orientation != ComponentFactory.TextOrientation.Top_Left)
                builder.AppendFormat(StringDecoder2.GetString(454671110), (object)((int)this.orientation).ToString((IFormatProvider)CultureInfo.InvariantCulture));
            // Label, line style, width and shape are written only when they differ from the
            // Callout defaults, while showLine and visible are written whenever true.
            if (this.callout != null)
            {
                if (!this.callout.GetLabel().Equals(StringDecoder.DecodeString(454671014), StringComparison.Ordinal))
                    builder.AppendFormat(StringDecoder2.GetString(454671128), (object)this.callout.GetLabel().ToString((IFormatProvider)CultureInfo.InvariantCulture).ToLower(CultureInfo.InvariantCulture));
                if (this.callout.GetShowLine())
                    builder.AppendFormat(StringDecoder.DecodeString(454671108), (object)this.callout.GetShowLine().ToString((IFormatProvider)CultureInfo.InvariantCulture).ToLower(CultureInfo.InvariantCulture));
                if (this.callout.GetLineStyle() != ComponentFactory.FillStyle.Solid)
                    builder.AppendFormat(StringDecoder2.GetString(454671129), (object)((int)this.callout.GetLineStyle()).ToString((IFormatProvider)CultureInfo.InvariantCulture));
                if (this.callout.GetWidth() != 1.0)
                    builder.AppendFormat(StringDecoder.DecodeString(454671110), (object)this.callout.GetWidth().ToString((IFormatProvider)CultureInfo.InvariantCulture));
                if (this.callout.GetShape() != ComponentFactory.CalloutShape.Triangle)
                    builder.AppendFormat(StringDecoder2.GetString(454671130), (object)((int)this.callout.GetShape()).ToString((IFormatProvider)CultureInfo.InvariantCulture));
                if (this.callout.GetVisible())
                    builder.AppendFormat(StringDecoder.DecodeString(454671111), (object)this.callout.GetVisible().ToString((IFormatProvider)CultureInfo.InvariantCulture).ToLower(CultureInfo.InvariantCulture));
                // The position is always written when a callout exists, even at (0,0).
                builder.AppendFormat(StringDecryptor.Decrypt(454671100), (object)this.callout.GetPosition().X.ToString((IFormatProvider)CultureInfo.InvariantCulture), (object)this.callout.GetPosition().Y.ToString((IFormatProvider)CultureInfo.InvariantCulture));
            }
            // The font name is compared ignoring case, so a name differing from the default only
            // in case is not written.
            if (!this.fontName.Equals(StringDecoder2.GetString(454671133), StringComparison.OrdinalIgnoreCase))
                builder.AppendFormat(StringDecryptor.Decrypt(454671101), (object)this.fontName.ToString((IFormatProvider)CultureInfo.InvariantCulture));
            if (this.fontSize != 11.5)
                builder.AppendFormat(StringDecoder.DecodeString(454671130), (object)this.fontSize.ToString((IFormatProvider)CultureInfo.InvariantCulture));
            if (this.fontStyle != ComponentFactory.FontStyle.Regular)
                builder.AppendFormat(StringDecoder2.GetString(454671135), (object)((int)this.fontStyle).ToString((IFormatProvider)CultureInfo.InvariantCulture));
            // 44 is the comma character; a trailing comma is removed so the list does not end with
            // a separator.
            if ((int)builder[builder.Length - 1] != 44)
                return;
            builder.Remove(builder.Length - 1, 1);
        }

        /// <summary>
        /// Builds a full XML text record, writing every setting rather than only the non-default
        /// ones.
        /// </summary>
        internal override ImGearARTMarkObjectXML ToXmlObject()
        {
            // The base builds the shared mark, and ItemElementName tags its Item as a text record.
            ImGearARTMarkObjectXML imGearArtMarkObjectXml = base.ToXmlObject();
            imGearArtMarkObjectXml.ItemElementName = ItemChoiceType.TEXT;
            ImGearARTTextXML imGearArtTextXml = new ImGearARTTextXML();
            if (this.hasBorder)
                imGearArtTextXml.Border = this.ToXmlLine();
            if (this.isFilled && this.fillColor != null)
            {
                imGearArtTextXml.FillColor = new ImGearARTXMLrgb();
                // ParseHexColor returns the bytes with red, green and blue at indexes 0, 1 and 2.
                byte[] numArray = ArtDocumentCodec.ParseHexColor(this.fillColor);
                imGearArtTextXml.FillColor.Red = numArray[0];
                imGearArtTextXml.FillColor.Green = numArray[1];
                imGearArtTextXml.FillColor.Blue = numArray[2];
            }
            imGearArtTextXml.Bounds = this.ToXmlRect();
            // A callout that is neither visible nor shows a line is dropped here, so reading the
            // record back gives no callout.
            if (this.callout != null && (this.callout.GetVisible() || this.callout.GetShowLine()))
            {
                imGearArtTextXml.Callout = new ImGearARTXMLcallout();
                if (this.callout.GetShowLine())
                {
                    imGearArtTextXml.Callout.Line = new ImGearARTXMLline();
                    // The label holds the line color and is parsed as hex here.
                    if (this.callout.GetLabel() != null)
                    {
                        imGearArtTextXml.Callout.Line.Color = new ImGearARTXMLrgb();
                        byte[] numArray = ArtDocumentCodec.ParseHexColor(this.callout.GetLabel());
                        imGearArtTextXml.Callout.Line.Color.Red = numArray[0];
                        imGearArtTextXml.Callout.Line.Color.Green = numArray[1];
                        imGearArtTextXml.Callout.Line.Color.Blue = numArray[2];
                    }
                    imGearArtTextXml.Callout.Line.Style = (int)this.callout.GetLineStyle();
                    // Convert.ToInt32 rounds halves to even: a width of 1.5 becomes 2 and 2.5 also
                    // becomes 2.
                    imGearArtTextXml.Callout.Line.Width = Convert.ToInt32(this.callout.GetWidth());
                }
                imGearArtTextXml.Callout.Type = (int)this.callout.GetShape();
                // Coordinates are rounded the same way, so an X of 10.5 is stored as 10 and a
                // fractional position is lost on the round trip.
                imGearArtTextXml.Callout.X = Convert.ToInt32(this.callout.GetPosition().X);
                imGearArtTextXml.Callout.Y = Convert.ToInt32(this.callout.GetPosition().Y);
            }
            // A font element is always written, even when fontName is null.
            imGearArtTextXml.Font = new ImGearARTXMLfont();
            imGearArtTextXml.Font.DisablePPM = false;
            imGearArtTextXml.Font.Name = this.fontName;
            imGearArtTextXml.Font.Size = (float)this.fontSize;
            imGearArtTextXml.Font.Style = (int)this.fontStyle;
            imGearArtTextXml.Orientation = (int)this.orientation;
            // The two alignments share one integer; the reading constructor splits them again with
            // the masks 3 and ~3.
            imGearArtTextXml.Alignment = (int)this.horizontalAlignment | (int)this.verticalAlignment;
            imGearArtTextXml.Pin = (ImGearARTXMLpin)null;
            imGearArtTextXml.Text = this.text;
            if (this.textColor != null)
            {
                imGearArtTextXml.TextColor = new ImGearARTXMLrgb();
                byte[] numArray = ArtDocumentCodec.ParseHexColor(this.textColor);
                imGearArtTextXml.TextColor.Red = numArray[0];
                imGearArtTextXml.TextColor.Green = numArray[1];
                imGearArtTextXml.TextColor.Blue = numArray[2];
            }
            // Rounded half to even like the other integer fields.
            imGearArtTextXml.TextOpacity = Convert.ToInt32(this.textOpacity);
            imGearArtTextXml.TextType = 0;
            imGearArtTextXml.Mark = new ImGearARTMarkXML();
            imGearArtTextXml.Mark.Visible = this.Visible;
            // The mark type is the fixed value 605 for this kind, and user data is always written
            // empty.
            imGearArtTextXml.Mark.Type = 605;
            imGearArtTextXml.Mark.UserData = string.Empty;
            // The overall opacity comes from the base class and is rounded to an integer.
            imGearArtTextXml.Opacity = Convert.ToInt32(this.Opacity);
            imGearArtMarkObjectXml.Item = imGearArtTextXml;
            return imGearArtMarkObjectXml;
        }

        /// <summary>
        /// Plain holder for the callout settings; each field has a matching Get and Set method with
        /// no checks.
        /// </summary>
        internal class Callout
        {
            /// <summary>
            /// Defaults to the same fixed string AppendSvg compares against; the XML reader and
            /// writer treat it as a hex line color.
            /// </summary>
            private string label;
            private bool showLine;
            private ComponentFactory.FillStyle lineStyle;
            /// <summary>
            /// PointF is a struct, so it starts at (0,0) and callers get and set copies.
            /// </summary>
            private PointF position;
            private ComponentFactory.CalloutShape shape;
            private bool visible;
            /// <summary>
            /// The 1.0 default matches the value AppendSvg and the attribute reader treat as unset.
            /// </summary>
            private double width;

            /// <summary>
            /// Defaults for line style, width, shape and label are the values AppendSvg omits;
            /// visible starts true and showLine false.
            /// </summary>
            internal Callout()
            {
                this.visible = true;
                this.width = 1.0;
                this.shape = ComponentFactory.CalloutShape.Triangle;
                this.label = StringDecoder.DecodeString(454671014);
                this.showLine = false;
                this.lineStyle = ComponentFactory.FillStyle.Solid;
            }

            internal string GetLabel()
            {
                return this.label;
            }

            internal void SetLabel(string value)
            {
                this.label = value;
            }

            internal bool GetShowLine()
            {
                return this.showLine;
            }

            internal void SetShowLine(bool value)
            {
                this.showLine = value;
            }

            internal ComponentFactory.FillStyle GetLineStyle()
            {
                return this.lineStyle;
            }

            internal void SetLineStyle(ComponentFactory.FillStyle value)
            {
                this.lineStyle = value;
            }

            /// <summary>
            /// Returns a copy of the struct, so changing the returned point does not move the
            /// callout; use SetPosition.
            /// </summary>
            internal PointF GetPosition()
            {
                return this.position;
            }

            internal void SetPosition(PointF value)
            {
                this.position = value;
            }

            internal ComponentFactory.CalloutShape GetShape()
            {
                return this.shape;
            }

            internal void SetShape(ComponentFactory.CalloutShape value)
            {
                this.shape = value;
            }

            internal bool GetVisible()
            {
                return this.visible;
            }

            internal void SetVisible(bool value)
            {
                this.visible = value;
            }

            internal double GetWidth()
            {
                return this.width;
            }

            /// <summary>
            /// Any value is stored, including 0 or a negative width; ToXmlObject later rounds it to
            /// an integer.
            /// </summary>
            internal void SetWidth(double value)
            {
                this.width = value;
            }
        }
    }
}
