/*
 * Holds the appearance shared by annotation marks (kind, id, visibility, colour, fill style, line
 * width, opacity and a bounding rectangle) and moves marks between ImageGear ART XML records, a
 * JSON-like text and a text output. LoadPage walks the groups of one XML page and hands each mark
 * record to FromMarkObject, which picks a subclass by the record's item type. ParseElements reads
 * the text form: SplitElements finds the array after a marker, ParseArray cuts it into element
 * texts, ParseObject turns each into a SortedList of ArrayLists, and CreateFromAttributes picks a
 * subclass by a numeric kind. ApplyAttributes, ParsePoints, ApplyXml and FromXmlPoints fill fields
 * from those forms, while ToXmlObject, ToXmlLine, ToXmlRect, AppendSvg and AppendPoints write them
 * back out. AppendSvg leaves out values that equal the constructor defaults, such as opacity 255
 * and line width 1.
 */
using System.Collections.Generic;
using System;
using System.Diagnostics;
using System.Linq;
using Annotations.Marks;
using App.DocumentStorage;
using Drawing.Resources;

namespace App.Layout
{
    /// <summary>
    /// Base type for the mark subclasses; FromMarkObject and CreateFromAttributes only ever return
    /// subclasses or null.
    /// </summary>
    internal class ShapeElement
    {
        private ComponentFactory.ShapeKind kind;
        private string id;
        private bool visible;
        private string color;
        private ComponentFactory.FillStyle style;
        private double lineWidth;
        /// <summary>
        /// Opacity defaults to 255, the value AppendSvg treats as not worth writing.
        /// </summary>
        private double opacity;
        private System.Drawing.RectangleF bounds;

        /// <summary>
        /// Sets the defaults that AppendSvg compares against: visible, opacity 255, line width 1,
        /// solid style and all-zero bounds, with Kind starting as Select.
        /// </summary>
        internal ShapeElement ()
        {
            this.Kind = ComponentFactory.ShapeKind.Select;
            Id = StringDecoder2.GetString (454671039);
            Visible = true;
            Opacity = 255;
            Color = StringDecoder2.GetString (454671024);
            lineWidth = 1;
            Style = ComponentFactory.FillStyle.Solid;
            // All-zero bounds are the case AppendSvg skips entirely.
            Bounds = new System.Drawing.RectangleF (0, 0, 0, 0);
        }

        /// <summary>
        /// Same defaults as the parameterless constructor except that Kind comes from the caller;
        /// Id and Color are read from different decoder entries, so the two constructors need not
        /// give the same values.
        /// </summary>
        internal ShapeElement (ComponentFactory.ShapeKind kind)
        {
            this.Kind = kind;
            this.Id = StringDecoder.DecodeString (454671034);
            this.Visible = true;
            this.Opacity = 255;
            this.Color = StringDecoder.DecodeString (454671014);
            lineWidth = 1;
            this.Style = ComponentFactory.FillStyle.Solid;
            this.Bounds = new System.Drawing.RectangleF (0, 0, 0, 0);
        }

        internal ComponentFactory.ShapeKind Kind
        {
            get { return this.kind; }
            set { this.kind = value; }
        }

        internal string Id
        {
            get { return id; }
            set { id = value; }
        }

        internal bool Visible
        {
            get { return visible; }
            set { visible = value; }
        }

        internal string Color
        {
            get { return this.color; }
            set { this.color = value; }
        }

        internal ComponentFactory.FillStyle Style
        {
            get { return style; }
            set { style = value; }
        }

        internal double LineWidth
        {
            get { return lineWidth; }
            set { lineWidth = value; }
        }

        /// <summary>
        /// Stored as a double, so ApplyAttributes can set any parsed number here and nothing clamps
        /// it.
        /// </summary>
        internal double Opacity
        {
            get { return opacity; }
            set { opacity = value; }
        }

        internal System.Drawing.RectangleF Bounds
        {
            get { return this.bounds; }
            set { this.bounds = value; }
        }

        /// <summary>
        /// Returns an empty list, never null, when the document is null, pageIndex is past the last
        /// page or the license check fails. Any exception is logged with code 100 and the shapes
        /// gathered before it are still returned; for example, pageIndex -1 passes the Length test,
        /// throws on ARTPage[-1] and yields an empty list.
        /// </summary>
        internal static System.Collections.Generic.List<ShapeElement> LoadPage (ImageGear.ART.XML.ImGearARTDocumentXML document, int pageIndex)
        {
            System.Collections.Generic.List<ShapeElement> shapes = new System.Collections.Generic.List<ShapeElement> ();
            try {
                // The null test must come before Length is read, and the license check only runs
                // once both earlier tests pass.
                if (document != null && document.ARTPage.Length > pageIndex && LicenseInitializer.VerifyLicense ()) {
                    ImageGear.ART.XML.ImGearARTPageXML page = document.ARTPage[pageIndex];
                    // A null ARTGroup throws inside the foreach, and the catch turns that into a
                    // logged error.
                    foreach (ImageGear.ART.XML.ImGearARTGroupXML group in page.ARTGroup) {
                        if (group.Objects != null) {
                            foreach (ImageGear.ART.XML.ImGearARTMarkObjectXML markObject in group.Objects) {
                                if (markObject != null) {
                                    ShapeElement shape = ShapeElement.FromMarkObject (markObject);
                                    // Record types that FromMarkObject does not handle give null
                                    // and are skipped, so the result can hold fewer shapes than
                                    // the page has marks.
                                    if (shape != null) {
                                        shapes.Add (shape);
                                    }
                                }
                            }
                        }
                    }
                }

            } catch (Exception ex) {
                // The log text is formatted with the invariant culture from a decoded format
                // string and the exception message.
                string message = 
                    string.Format (System.Globalization.CultureInfo.InvariantCulture, 
                        StringDecryptor.Decrypt (454671012), ex.Message);
                Logger logger = Logger.GetInstance ();
                logger.TraceError (100, message);
            }
            return shapes;
        }

        /// <summary>
        /// Maps the record's item element type to the subclass constructor that reads that record.
        /// Any other type, including the RESERVED placeholder written by the base ToXmlObject,
        /// gives null. A null markObject throws here, which is why LoadPage tests for null before
        /// calling.
        /// </summary>
        internal static ShapeElement FromMarkObject (ImageGear.ART.XML.ImGearARTMarkObjectXML markObject)
        {
            ShapeElement shape = null;
            switch (markObject.ItemElementName) {
                case ImageGear.ART.XML.ItemChoiceType.POLYLINE:
                    shape = new PolylineShape (markObject);
                    break;
                case ImageGear.ART.XML.ItemChoiceType.TEXT:
                    shape = new TextMarkObject (markObject);
                    break;
                case ImageGear.ART.XML.ItemChoiceType.LINE:
                    shape = new ArrowLine (markObject);
                    break;
                case ImageGear.ART.XML.ItemChoiceType.RECTANGLE:
                    shape = new RectangleMark (markObject);
                    break;
                case ImageGear.ART.XML.ItemChoiceType.POLYGON:
                    shape = new PolygonMark (markObject);
                    break;
                case ImageGear.ART.XML.ItemChoiceType.ELLIPSE:
                    shape = new EllipseMark (markObject);
                    break;
                default:
                    shape = null;
                    break;
            }
            return shape;
        }

        /// <summary>
        /// Returns null rather than an empty list when no elements are found. Unlike LoadPage, a
        /// null from CreateFromAttributes is still added, so callers can get null entries. The
        /// input is only joined into a log message when information-level tracing is enabled.
        /// </summary>
        internal static System.Collections.Generic.List<ShapeElement> ParseElements (string text)
        {
            System.Collections.Generic.List<ShapeElement> shapes = null;
            Logger logger = Logger.GetInstance ();
            if (logger.IsEnabled (System.Diagnostics.SourceLevels.Information)) {
                string message = StringDecoder2.GetString (454671008) + text;
                logger.TraceInformation (message);
            }
            System.Collections.Generic.List<string> elements = SplitElements (text);
            if (elements == null) {
                return shapes;
            }

            if (elements.Count == 0) {
                return shapes;
            }

            shapes = new System.Collections.Generic.List<ShapeElement> ();
            int position = 0;
            foreach (string element in elements) {
                // ParseObject moves position to the end of the string it scans, so position is
                // reset before each element, since each element is a separate string.
                position = 0;
                shapes.Add (CreateFromAttributes (ParseObject (element, ref position)));
            }
            return shapes;
        }

        /// <summary>
        /// Searches for the marker with ordinal comparison and, when found, parses the array that
        /// follows it with topLevel true, so the outer brackets are not part of any item.
        /// </summary>
        internal static System.Collections.Generic.List<string> SplitElements (string text)
        {
            System.Collections.Generic.List<string> elements;
            string marker;
            int index;

            elements = new System.Collections.Generic.List<string> ();
            marker = StringDecoder.DecodeString (454671023);
            index = 0;
            if (string.IsNullOrEmpty (text) == false) {
                index = text.IndexOf (marker, System.StringComparison.Ordinal);
            }

            // index <= 0 covers both "not found" (-1) and a marker at the very start of the text;
            // both return the empty list.
            if (index <= 0) {
                return elements;
            }

            index = index + marker.Length;

            elements = ParseArray (text, ref index, true);
            return elements;
        }

        /// <summary>
        /// Writes the struct field directly; changing X through the Bounds property would only
        /// change a returned copy of the RectangleF.
        /// </summary>
        internal void SetBounds (int x, int y, int width, int height)
        {
            this.bounds.X = x;
            this.bounds.Y = y;
            this.bounds.Width = width;
            this.bounds.Height = height;
        }

        /// <summary>
        /// The base version writes only the id, CoordinatesType and the RESERVED item type;
        /// subclasses override it. A non-numeric Id leaves ID at 0, because int.TryParse sets its
        /// out value to 0 on failure.
        /// </summary>
        internal virtual ImageGear.ART.XML.ImGearARTMarkObjectXML ToXmlObject ()
        {
            ImageGear.ART.XML.ImGearARTMarkObjectXML markObject = new ImageGear.ART.XML.ImGearARTMarkObjectXML ();
            markObject.CoordinatesType = 1;
            if (string.IsNullOrEmpty (Id) == false) {
                int.TryParse (Id, out markObject.ID);
            }

            markObject.ItemElementName = ImageGear.ART.XML.ItemChoiceType.RESERVED;
            return markObject;
        }

        /// <summary>
        /// Every field except Kind is first reset to its default, so keys missing from the list do
        /// not keep values from an earlier call. Each value is read as entry 0 of the ArrayList
        /// that AddValue stored under the key.
        /// </summary>
        internal void ApplyAttributes (System.Collections.SortedList attributes)
        {
            System.Collections.ArrayList values;

            this.Id = StringDecryptor.Decrypt (454671013);
            this.Visible = true;
            this.Opacity = 255;
            this.Color = StringDecryptor.Decrypt (454671014);

            this.LineWidth = 1;
            this.Style = ComponentFactory.FillStyle.Solid;
            this.Bounds = new System.Drawing.RectangleF (0, 0, 0, 0);

            if (attributes.ContainsKey (StringDecoder2.GetString (454671009))) {
                values = (System.Collections.ArrayList)attributes [StringDecoder.DecodeString (454671008)];
                this.Id = (string)values [0];
            }

            if (attributes.ContainsKey (StringDecoder2.GetString (454671010))) {
                values = (System.Collections.ArrayList)attributes [StringDecoder.DecodeString (454671010)];
                string visibleText = (string)values [0];
                // Lower-cased and trimmed before the comparison, so any other text, including an
                // empty value, makes the shape hidden.
                visibleText = visibleText.ToLower (System.Globalization.CultureInfo.InvariantCulture).Trim ();
                if (visibleText == StringDecoder2.GetString (454671011)) {
                    this.Visible = true;
                } else {
                    this.Visible = false;
                }
            }

            if (attributes.ContainsKey (StringDecryptor.Decrypt (454671032))) {
                values = (System.Collections.ArrayList)attributes [StringDecoder2.GetString (454671012)];
                double opacityValue = 0.0;
                // Text that does not parse sets Opacity to 0, not back to 255, since TryParse
                // resets its out value on failure.
                double.TryParse ((string)values [0], out opacityValue);
                this.Opacity = opacityValue;
            }

            if (attributes.ContainsKey (StringDecryptor.Decrypt (454671033))) {
                values = (System.Collections.ArrayList)attributes [StringDecoder2.GetString (454671013)];
                this.Color = (string)values [0];
            }

            if (attributes.ContainsKey (StringDecryptor.Decrypt (454671034))) {
                values = (System.Collections.ArrayList)attributes [StringDecoder2.GetString (454671014)];
                double width = 0.0;
                double.TryParse ((string)values [0], out width);
                // For example, a width of "abc" gives LineWidth 0.
                this.LineWidth = width;
            }

            if (attributes.ContainsKey (StringDecryptor.Decrypt (454671035))) {
                values = (System.Collections.ArrayList)attributes [StringDecoder2.GetString (454671015)];
                int styleValue = 0;
                int.TryParse ((string)values [0], out styleValue);
                // The integer is cast without a range check; "7" gives (FillStyle)7 whether or not
                // that value is defined.
                this.Style = (ComponentFactory.FillStyle)styleValue;
            }

            if (attributes.ContainsKey (StringDecoder2.GetString (454671032))) {
                values = (System.Collections.ArrayList)attributes [StringDecoder.DecodeString (454671013)];
                // The rectangle value is the nested object that ParseObject stored as a
                // SortedList, whose entries are again ArrayLists.
                System.Collections.SortedList rectangle = (System.Collections.SortedList)values [0];
                double x = 0;
                double y = 0;
                double width = 1;
                double height = 1;
                System.Collections.ArrayList xValues = (System.Collections.ArrayList)rectangle [StringDecryptor.Decrypt (454670995)];
                System.Collections.ArrayList yValues = (System.Collections.ArrayList)rectangle [StringDecoder2.GetString (454670996)];
                System.Collections.ArrayList widthValues = (System.Collections.ArrayList)rectangle [StringDecoder.DecodeString (454671015)];
                System.Collections.ArrayList heightValues = (System.Collections.ArrayList)rectangle [StringDecryptor.Decrypt (454671037)];
                // The starting width and height of 1 never survive: each TryParse overwrites its
                // variable, with 0 if parsing fails.
                double.TryParse ((string)xValues [0], out x);
                double.TryParse ((string)yValues [0], out y);
                double.TryParse ((string)widthValues [0], out width);
                double.TryParse ((string)heightValues [0], out height);
                this.Bounds = new System.Drawing.RectangleF ((float)x, (float)y, (float)width, (float)height);
            }
        }

        /// <summary>
        /// Gives an empty array, never null, when the key is absent. Otherwise each list entry is a
        /// SortedList parsed from an array item, and its x and y become one PointF, kept in list
        /// order; text that does not parse becomes 0.
        /// </summary>
        internal void ParsePoints (System.Collections.SortedList attributes, out System.Drawing.PointF[] points)
        {
            System.Collections.ArrayList pointValues;
            System.Drawing.PointF[] result = new System.Drawing.PointF[0];

            if (attributes.ContainsKey (StringDecoder.DecodeString (454671009))) {
                pointValues = (System.Collections.ArrayList)attributes [StringDecryptor.Decrypt (454671015)];
                result = new System.Drawing.PointF[pointValues.Count];
                for (int i = 0; i < pointValues.Count; i++) {

                    double x = 0;
                    double y = 0;
                    System.Collections.SortedList point = (System.Collections.SortedList)pointValues [i];
                    System.Collections.ArrayList xValues = (System.Collections.ArrayList)point [StringDecryptor.Decrypt (454670995)];
                    System.Collections.ArrayList yValues = (System.Collections.ArrayList)point [StringDecoder2.GetString (454670996)];
                    double.TryParse ((string)xValues [0], out x);
                    double.TryParse ((string)yValues [0], out y);
                    result [i] = new System.Drawing.PointF ((float)x, (float)y);
                }
            }
            points = result;
        }

        /// <summary>
        /// Always writes the kind as an integer and the id, then adds each other field only when it
        /// differs from its default. Numbers are formatted with the invariant culture, so a
        /// LineWidth of 2.5 is written as "2.5" under any locale. Subclasses extend this through
        /// the override.
        /// </summary>
        internal virtual void AppendSvg (ref System.Text.StringBuilder builder)
        {
            builder.AppendFormat (System.Globalization.CultureInfo.InvariantCulture, StringDecoder.DecodeString (454671011), (int)Kind);
            builder.AppendFormat (System.Globalization.CultureInfo.InvariantCulture, StringDecoder.DecodeString (454671012), Id);
            if (Visible == false) {
                // Visible is false inside this branch, so it always writes the lower-cased text of
                // false.
                builder.AppendFormat (System.Globalization.CultureInfo.InvariantCulture, StringDecoder2.GetString (454671033), Visible.ToString (System.Globalization.CultureInfo.InvariantCulture).ToLower (System.Globalization.CultureInfo.InvariantCulture));
            }

            // The comparison is ordinal and case-sensitive, while the written colour is
            // lower-cased.
            if (Color.Equals (StringDecoder.DecodeString (454671014), System.StringComparison.Ordinal) == false) {
                builder.AppendFormat (System.Globalization.CultureInfo.InvariantCulture, StringDecoder2.GetString (454671034), Color.ToLower (System.Globalization.CultureInfo.InvariantCulture));
            }

            if (((int)Style) != 0) {
                builder.AppendFormat (System.Globalization.CultureInfo.InvariantCulture, StringDecryptor.Decrypt (454671036), ((int)Style).ToString (System.Globalization.CultureInfo.InvariantCulture));
            }

            if (LineWidth != 1) {
                builder.AppendFormat (System.Globalization.CultureInfo.InvariantCulture, StringDecryptor.Decrypt (454671038), LineWidth.ToString (System.Globalization.CultureInfo.InvariantCulture));
            }

            if (Opacity != 255) {
                builder.AppendFormat (System.Globalization.CultureInfo.InvariantCulture, StringDecryptor.Decrypt (454671039), Opacity.ToString (System.Globalization.CultureInfo.InvariantCulture));
            }

            // Written when any of the four values is non-zero; for example, (0, 0, 5, 0) is
            // written.
            if (Bounds.X != 0 || Bounds.Y != 0 || Bounds.Width != 0 || Bounds.Height != 0) {
                builder.AppendFormat (System.Globalization.CultureInfo.InvariantCulture, StringDecoder2.GetString (454671035), 
                    Bounds.X.ToString (System.Globalization.CultureInfo.InvariantCulture), 
                    Bounds.Y.ToString (System.Globalization.CultureInfo.InvariantCulture), 
                    Bounds.Width.ToString (System.Globalization.CultureInfo.InvariantCulture), 
                    Bounds.Height.ToString (System.Globalization.CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// Writes two fixed opening pieces, then each point through a format string with a comma
        /// between points, then a closing piece. Three points give two commas; an empty array gives
        /// only the opening and closing pieces.
        /// </summary>
        internal void AppendPoints (ref System.Text.StringBuilder builder, System.Drawing.PointF[] points)
        {
            int count = points.Length;
            builder.Append (StringDecoder.DecodeString (454671032));
            builder.Append (StringDecryptor.Decrypt (454671024));
            for (int i = 0; i < count; i++) {
                builder.AppendFormat (System.Globalization.CultureInfo.InvariantCulture, StringDecoder2.GetString (454671036), 
                    points [i].X.ToString (System.Globalization.CultureInfo.InvariantCulture), 
                    points [i].Y.ToString (System.Globalization.CultureInfo.InvariantCulture));
                if (i < count - 1) {
                    builder.Append (',');
                }
            }
            builder.Append (StringDecoder2.GetString (454671037));
        }

        internal ImageGear.ART.XML.ImGearARTXMLline ToXmlLine ()
        {
            ImageGear.ART.XML.ImGearARTXMLline line = new ImageGear.ART.XML.ImGearARTXMLline ();
            line.Color = new ImageGear.ART.XML.ImGearARTXMLrgb ();
            // Bytes 0, 1 and 2 of the parsed colour are used as red, green and blue.
            byte[] rgb = ArtDocumentCodec.ParseHexColor (this.Color);
            line.Color.Red = rgb [0];
            line.Color.Green = rgb [1];
            line.Color.Blue = rgb [2];
            line.Style = (int)Style;
            // Convert.ToInt32 rounds halves to the even neighbour: 2.5 becomes 2 and 3.5 becomes
            // 4.
            line.Width = System.Convert.ToInt32 (this.LineWidth);
            return line;
        }

        /// <summary>
        /// Each float is rounded the same way as in ToXmlLine (10.5 gives 10, 11.5 gives 12); a
        /// value outside the int range throws OverflowException.
        /// </summary>
        internal ImageGear.ART.XML.ImGearARTXMLrect ToXmlRect ()
        {
            ImageGear.ART.XML.ImGearARTXMLrect rect = new ImageGear.ART.XML.ImGearARTXMLrect ();
            rect.X = System.Convert.ToInt32 (this.Bounds.X);
            rect.Y = System.Convert.ToInt32 (this.Bounds.Y);
            rect.Width = System.Convert.ToInt32 (this.Bounds.Width);
            rect.Height = System.Convert.ToInt32 (this.Bounds.Height);
            return rect;
        }

        /// <summary>
        /// The reverse of ToXmlLine and ToXmlRect: takes the id, visibility, bounds and opacity of
        /// a mark record and, when the record has an outline, its colour, style and width.
        /// </summary>
        internal void ApplyXml (ImageGear.ART.XML.ImGearARTMarkObjectXML markObject, ImageGear.ART.XML.ImGearARTXMLline line, int opacity)
        {
            this.Id = markObject.ID.ToString (System.Globalization.CultureInfo.InvariantCulture);
            ImageGear.ART.XML.ImGearARTMarkBaseXML item = markObject.Item as ImageGear.ART.XML.ImGearARTMarkBaseXML;
            if (item != null && item.Mark != null) {
                // Visibility and bounds keep their current values when the item is not an
                // ImGearARTMarkBaseXML or lacks those parts.
                this.Visible = item.Mark.Visible;
            }
            if (item != null && item.Bounds != null) {
                this.Bounds = new System.Drawing.RectangleF (item.Bounds.X, item.Bounds.Y, item.Bounds.Width, item.Bounds.Height);
            }
            // Opacity comes from the caller's argument, not from the record.
            this.Opacity = opacity;
            if (line != null) {
                if (line.Color != null) {
                    this.Color = ArtDocumentCodec.ToHexColor (line.Color.Red, line.Color.Green, line.Color.Blue);
                }
                // Style and width are taken whenever a line is given, even when its colour is null
                // and Color stays unchanged.
                this.Style = (ComponentFactory.FillStyle)line.Style;
                this.LineWidth = line.Width;
            }
        }

        /// <summary>
        /// The reverse of the point loops in ToXmlObject.
        /// </summary>
        internal static System.Drawing.PointF[] FromXmlPoints (ImageGear.ART.XML.ImGearARTXMLpoint[] xmlPoints)
        {
            // A null array gives an empty one, so callers can loop over the result without
            // checking.
            if (xmlPoints == null) {
                return new System.Drawing.PointF[0];
            }
            System.Drawing.PointF[] points = new System.Drawing.PointF[xmlPoints.Length];
            for (int i = 0; i < xmlPoints.Length; i++) {
                points [i] = new System.Drawing.PointF (xmlPoints [i].X, xmlPoints [i].Y);
            }
            return points;
        }

        /// <summary>
        /// Scans a JSON-like object character by character. Text between the first and second quote
        /// outside a value is the key, with spaces and tabs dropped; then the value is read as a
        /// quoted string, an unquoted run, an array of objects or a nested object. Keys are
        /// lower-cased, and AddValue collects repeated keys. Example: {"Kind":3,"X":5} gives "kind"
        /// with ["3"] and "x" with ["5"].
        /// </summary>
        private static System.Collections.SortedList ParseObject (string text, ref int position)
        {
            string key = string.Empty;
            string value = string.Empty;

            System.Collections.SortedList attributes = new System.Collections.SortedList ();
            bool inValue = false;
            bool inKey = false;
            int length = text.Length;
            while (position < length) {
                char ch = text [position];
                if (inValue == true) {
                    if (ch == '"') {
                        string quoted = ArtDocumentCodec.ReadJsonString (text, ref position);
                        ShapeElement.AddValue (attributes, key.ToLower (System.Globalization.CultureInfo.InvariantCulture), quoted);
                        inValue = false;
                        key = string.Empty;
                        value = string.Empty;
                    } else if (ch == ',' || ch == ']' || ch == '}') {
                        ShapeElement.AddValue (attributes, key.ToLower (System.Globalization.CultureInfo.InvariantCulture), value);
                        inValue = false;
                        key = string.Empty;
                        value = string.Empty;
                    } else if (ch == '[') {
                        // Each array item is parsed as its own object and becomes one SortedList
                        // in the key's ArrayList. This is the layout that ParsePoints reads back.
                        List<string> items = ParseArray (text, ref position, true);
                        key = key.ToLower (System.Globalization.CultureInfo.InvariantCulture);
                        foreach (string item in items) {
                            int itemPosition = 0;
                            ShapeElement.AddValue (attributes, key, ParseObject (item, ref itemPosition));
                        }

                        inValue = false;
                        key = string.Empty;
                        value = string.Empty;
                    } else if (ch == '{') {
                        // ReadBlock returns with position on the closing brace; this increment and
                        // the loop's own move past it and past the character after it.
                        string block = ReadBlock (text, ref position, true);
                        position++;
                        int blockPosition = 0;
                        ShapeElement.AddValue (attributes, key.ToLower (System.Globalization.CultureInfo.InvariantCulture), ParseObject (block, ref blockPosition));
                        inValue = false;
                        key = string.Empty;
                        value = string.Empty;
                    } else if (ch != ':' && ch != ' ' && ch != '\t') {
                        value += ch;
                    }
                } else if (ch == '"') {
                    if (inKey == true) {
                        inValue = true;
                        inKey = false;
                    } else {
                        inKey = true;
                    }
                } else if (inKey == true && ch != ' ' && ch != '\t') {
                    key += ch;
                }
                position++;
            }

            // Text can end while an unquoted value is still open, as in a trailing "x":5 with no
            // closing brace. That last value is still stored, with its key lower-cased like the
            // others.
            if (inValue == true) {
                ShapeElement.AddValue (attributes, key.ToLower (System.Globalization.CultureInfo.InvariantCulture), value);
            }
            return attributes;
        }

        /// <summary>
        /// Every key maps to an ArrayList, even when it holds one value, so readers always index
        /// [0]; a repeated key appends in order. The SortedList indexer returns null for a missing
        /// key, which marks the first use.
        /// </summary>
        private static void AddValue (System.Collections.SortedList attributes, string key, object value)
        {
            object existing = attributes [key];
            System.Collections.ArrayList values;
            if (existing == null) {
                values = new System.Collections.ArrayList ();
                attributes [key] = values;
            } else {
                values = (System.Collections.ArrayList)existing;
            }
            values.Add (value);
        }

        /// <summary>
        /// A missing kind, or a kind outside the six handled values, gives a parameterless
        /// EllipseMark. Kind text that does not parse becomes 0 and follows the same switch. An
        /// exception from a subclass constructor is logged with code 100, and null is returned.
        /// </summary>
        private static ShapeElement CreateFromAttributes (System.Collections.SortedList attributes)
        {
            ShapeElement shape = null;
            try {
                System.Collections.ArrayList kindValues = (System.Collections.ArrayList)attributes [StringDecoder2.GetString (454671038)];
                if (kindValues == null) {
                    return new EllipseMark ();
                }

                string kindText = (string)kindValues [0];
                int kindValue = 0;
                int.TryParse (kindText, out kindValue);
                switch ((ComponentFactory.ShapeKind)kindValue) {
                    case ComponentFactory.ShapeKind.Ellipse:
                        shape = new EllipseMark (attributes);
                        break;
                    case ComponentFactory.ShapeKind.Line:
                        shape = new ArrowLine (attributes);
                        break;
                    case ComponentFactory.ShapeKind.Polygon:
                        shape = new PolygonMark (attributes);
                        break;
                    case ComponentFactory.ShapeKind.Polyline:
                        shape = new PolylineShape (attributes);
                        break;
                    case ComponentFactory.ShapeKind.Rectangle:
                        shape = new RectangleMark (attributes);
                        break;
                    case ComponentFactory.ShapeKind.Text:
                        shape = new TextMarkObject (attributes);
                        break;
                    default:
                        return new EllipseMark ();
                }
            } catch (Exception ex) {
                string message = string.Format (System.Globalization.CultureInfo.InvariantCulture, 
                    StringDecoder.DecodeString (454671033), 
                    ex.Message);
                Logger logger = Logger.GetInstance ();
                logger.TraceError (100, message);
            }
            return shape;
        }

        /// <summary>
        /// Copies one brace-delimited block starting at position, after skipping leading spaces or
        /// tabs and one ':' or ','. Characters before the first '{' are not copied. Quoted strings
        /// are copied whole through ReadQuoted, so braces inside them do not change the depth. For
        /// {"x":1}, stripBraces false gives {"x":1} and true gives "x":1. position is left on the
        /// closing brace.
        /// </summary>
        private static string ReadBlock (string text, ref int position, bool stripBraces)
        {
            System.Text.StringBuilder block = null;
            int depth = 0;
            int index = 0;
            index = position;
            if (string.IsNullOrEmpty (text))
                return string.Empty;
            int length = text.Length;
            if (length <= index)
                return string.Empty;
            while ((text [index] == ' ' || text [index] == '\t') && index < length)
                index++;
            if (text [index] == ':' || text [index] == ',')
                index++;

            block = new System.Text.StringBuilder ();
            while (index < length) {
                char ch = text [index];
                // A quote preceded by a backslash is treated as ordinary text.
                if (ch == '"' && text [index > 0 ? index - 1 : index] != '\\') {
                    block.Append (ReadQuoted (text, ref index, false));
                } else if (ch == '{') {
                    depth++;
                    if (stripBraces == false && depth >= 1)
                        block.Append (ch);
                } else if (ch == '}') {
                    depth--;
                    if (depth == 0) {
                        if (stripBraces == false)
                            block.Append (ch);
                        break;
                    }
                    if (depth >= 1)
                        block.Append (ch);
                } else if (depth >= 1) {
                    block.Append (ch);
                }
                index++;
            }
            position = index;
            return block.ToString ();
        }

        /// <summary>
        /// Copies from the first unescaped quote at or after position through the next unescaped
        /// one, keeping the quotes unless stripQuotes is true, and leaves position on the closing
        /// quote. A quote preceded by a backslash stays inside, so "a\"b" is returned whole,
        /// backslash included. The result is trimmed.
        /// </summary>
        private static string ReadQuoted (string text, ref int position, bool stripQuotes)
        {
            System.Text.StringBuilder quoted = new System.Text.StringBuilder ();
            bool inQuotes = false;
            int index = 0;
            index = position;
            if (string.IsNullOrEmpty (text)) {
                return string.Empty;
            }
            int length = text.Length;
            if (length <= index) {
                return string.Empty;
            }
            while (index < length) {
                char ch = text [index];
                if (ch == '"' && text [index > 0 ? index - 1 : index] != '\\') {
                    if (inQuotes == true) {
                        if (stripQuotes == false)
                            quoted.Append (ch);
                        break;
                    }
                    inQuotes = true;
                    if (stripQuotes == false)
                        quoted.Append (ch);
                } else if (inQuotes == true) {
                    quoted.Append (ch);
                }
                index++;
            }

            position = index;
            return quoted.ToString ().Trim ();
        }

        /// <summary>
        /// Skips to the first '[', then cuts the array at commas, copying quoted strings and braced
        /// blocks whole so that commas inside them do not split items. topLevel true leaves the
        /// brackets out of the item text. Example: [{"x":1},{"x":2}] gives {"x":1} and {"x":2}.
        /// </summary>
        private static List<string> ParseArray (string text, ref int position, bool topLevel)
        {
            List<string> items;
            System.Text.StringBuilder current;
            char ch;
            bool inArray;
            int index;
            int length;

            current = new System.Text.StringBuilder ();
            items = new List<string> ();
            inArray = false;
            index = position;

            if (string.IsNullOrEmpty (text)) {
                return items;
            }

            length = text.Length;
            if (length <= index) {
                return items;
            }

            current = new System.Text.StringBuilder ();
            while (index < length) {
                ch = text [index];
                if (inArray == true) {
                    if (ch == '"') {
                        current.Append (ReadQuoted (text, ref index, false));
                    } else if (ch == '{') {
                        current.Append (ReadBlock (text, ref index, false));
                    } else if (ch == '[') {
                        List<string> nested = ParseArray (text, ref index, false);
                        index--;
                        if (nested.Count > 0) {
                            items.Concat (nested);
                        }
                    } else if (ch == ',') {
                        // Empty items between commas are dropped, so [a,,b] gives "a" and "b".
                        if (string.IsNullOrEmpty (current.ToString ()) == false) {
                            items.Add (current.ToString ());
                        }
                        current = new System.Text.StringBuilder ();
                    } else if (ch == ']') {
                        if (topLevel == false) {
                            current.Append (ch);
                        }

                        if (string.IsNullOrEmpty (current.ToString ()) == false) {
                            items.Add (current.ToString ());
                        }
                        // position is moved just past ']' so that the caller continues after the
                        // array.
                        index++;
                        position = index;
                        return items;
                    } else {
                        current.Append (ch);
                    }
                }

                if (ch == '[') {
                    inArray = true;
                    if (topLevel == false) {
                        current.Append (ch);
                    }
                }

                index++;
            }
            position = index;

            return items;
        }
    }
}
