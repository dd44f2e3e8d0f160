/*
 * Models a line shape with optional heads at each end and converts it between three forms: a
 * sorted list of command names mapped to argument lists, a stored mark record from the ImageGear
 * ART XML classes, and SVG-style text. The command-list constructor sets head defaults of angle 15
 * and length 25, applies the base attributes and parses the points, then overrides each value
 * whose key is present. The record constructor first runs the command-list constructor on an empty
 * list, so those defaults remain wherever the record holds nothing. AppendSvg writes only values
 * that differ from those defaults, while ToXmlObject always writes both heads in full, rounding
 * every number to an integer.
 */
using System;
using System.Drawing;
using System.Text;
using System.Collections;
using System.Collections.Generic;

using ImageGear.Core;
using ImageGear.ART;
using ImageGear.ART.XML;
using App.DocumentStorage;
using Drawing.Resources;

namespace App.Layout
{
    /// <summary>
    /// Keeps separate start and end head settings. A head of type None is left out of the SVG text
    /// but is still written, with its angle and length, to the stored record.
    /// </summary>
    internal sealed class ArrowLine : ShapeElement
    {
        /// <summary>
        /// End angle
        /// </summary>
        private double m_dEndAngle;

        /// <summary>
        /// End length
        /// </summary>
        private double m_dEndLength;

        /// <summary>
        /// End head type
        /// </summary>
        private ComponentFactory.HeadType m_enumEndHeadType;

        /// <summary>
        /// Fill color
        /// </summary>
        private string m_sFillColor;

        /// <summary>
        /// Start angle
        /// </summary>
        private double m_dStartAngle;

        /// <summary>
        /// Start length
        /// </summary>
        private double m_dStartLength;

        /// <summary>
        /// Start head type
        /// </summary>
        private ComponentFactory.HeadType m_enumStartHeadType;

        /// <summary>
        /// Points of the line
        /// </summary>
        private System.Drawing.PointF[] m_PointList;

        /// <summary>
        /// False means the line is not filled. The SVG form then carries an explicit false value,
        /// and the stored record gets no fill colour.
        /// </summary>
        private bool m_bIsFilled;
        
        /// <summary>
        /// Leaves two zeroed points, heads of type None, no fill colour and filled set to false.
        /// Angle and length stay 0, so AppendSvg would write them because they differ from 15 and
        /// 25.
        /// </summary>
        internal ArrowLine() :
            base(ComponentFactory.ShapeKind.Line)
        {
            this.m_PointList = new PointF[2];

            this.m_enumStartHeadType = ComponentFactory.HeadType.None;
            this.m_enumEndHeadType = ComponentFactory.HeadType.None;
        }

        internal ArrowLine(System.Collections.SortedList CommandsAndParams) :
            base(ComponentFactory.ShapeKind.Line)
        {
            System.Collections.ArrayList alParameter = null;

            // Start head
            this.m_dStartAngle = 15.0;
            this.m_dStartLength = 25.0;
            this.m_enumStartHeadType = ComponentFactory.HeadType.None;

            // End head
            this.m_dEndAngle = 15.0;
            this.m_dEndLength = 25.0;
            this.m_enumEndHeadType = ComponentFactory.HeadType.None;

            // This value also serves as the marker for no explicit colour: AppendSvg omits the
            // fill attribute while the colour still equals it.
            this.m_sFillColor = StringDecoder.DecodeString(454671014);
            m_bIsFilled = true;
            // Base attributes are applied before the line's own keys are read. The head, fill and
            // point values below replace the defaults above only when their keys are present.
            this.ApplyAttributes(CommandsAndParams);

            ParsePoints(CommandsAndParams, out this.m_PointList);


            if (CommandsAndParams.ContainsKey(StringDecoder2.GetString(454671028)))
            {
                alParameter = (System.Collections.ArrayList)CommandsAndParams[StringDecoder.DecodeString(454671024)];
                // Each argument list holds its value at index 0. Text that does not parse leaves
                // 0, not 15, because TryParse always assigns its out value.
                double.TryParse((string)alParameter[0], out this.m_dStartAngle);
            }

            if (CommandsAndParams.ContainsKey(StringDecoder2.GetString(454671050)))
            {
                alParameter = (System.Collections.ArrayList)CommandsAndParams[StringDecoder.DecodeString(454671029)];
                double.TryParse((string)alParameter[0], out this.m_dEndAngle);
            }

            if (CommandsAndParams.ContainsKey(StringDecoder2.GetString(454671030)))
            {
                alParameter = (System.Collections.ArrayList)CommandsAndParams[StringDecoder.DecodeString(454671026)];
                double.TryParse((string)alParameter[0], out this.m_dStartLength);
            }

            if (CommandsAndParams.ContainsKey(StringDecoder2.GetString(454671052)))
            {
                alParameter = (System.Collections.ArrayList)CommandsAndParams[StringDecoder.DecodeString(454671031)];
                double.TryParse((string)alParameter[0], out this.m_dEndLength);
            }

            if (CommandsAndParams.ContainsKey(StringDecoder2.GetString(454671048)))
            {
                alParameter = (System.Collections.ArrayList)CommandsAndParams[StringDecoder.DecodeString(454671027)];
                int iValue;
                // An unparseable head type leaves iValue at 0, and that value is cast to a head
                // type without a range check. Any other integer is accepted the same way.
                Int32.TryParse((string)alParameter[0], out iValue);
                this.m_enumStartHeadType = (ComponentFactory.HeadType)iValue;
            }

            if (CommandsAndParams.ContainsKey(StringDecoder2.GetString(454671054)))
            {
                alParameter = (System.Collections.ArrayList)CommandsAndParams[StringDecoder.DecodeString(454671048)];
                int iValue;
                Int32.TryParse((string)alParameter[0], out iValue);
                this.m_enumEndHeadType = (ComponentFactory.HeadType)iValue;
            }

            if (CommandsAndParams.ContainsKey(StringDecoder2.GetString(454671055)))
            {
                alParameter = (System.Collections.ArrayList)CommandsAndParams[StringDecoder.DecodeString(454671049)];
                this.m_sFillColor = (string)alParameter[0];
            }

            if (CommandsAndParams.ContainsKey(StringDecoder2.GetString(454671040)))
            {
                alParameter = (ArrayList)CommandsAndParams[StringDecoder.DecodeString(454671051)];
                string sFillMode = ((string)alParameter[0]);

                // Lower-casing with the invariant culture and trimming make the comparison ignore
                // case and surrounding spaces. Any value other than the one matched turns filling
                // off.
                sFillMode = sFillMode.ToLower(System.Globalization.CultureInfo.InvariantCulture).Trim();

                if (sFillMode == StringDecoder2.GetString(454671011))
                {
                    m_bIsFilled = true;
                }
                else
                {
                    m_bIsFilled = false;
                }
            }
        }

        /// <summary>
        /// Reads a stored line record; a head the record does not hold keeps the defaults of the
        /// command-list form.
        /// </summary>
        internal ArrowLine(ImGearARTMarkObjectXML element) :
            this(new System.Collections.SortedList())
        {
            // The cast assumes the record's item is a line mark; any other item type throws
            // InvalidCastException.
            var mark = (ImGearARTLineXML)element.Item;
            ApplyXml(element, mark.Line, mark.Opacity);

            // A missing fill colour in the record means the line is unfilled. The colour field
            // then keeps the default from the chained constructor.
            m_bIsFilled = mark.FillColor != null;
            if (m_bIsFilled)
            {
                m_sFillColor = ArtDocumentCodec.ToHexColor(mark.FillColor.Red, mark.FillColor.Green, mark.FillColor.Blue);
            }

            // Each head is copied only if the record holds it, so an absent head keeps angle 15,
            // length 25 and type None.
            if (mark.StartHead != null)
            {
                m_dStartAngle = mark.StartHead.Angle;
                m_dStartLength = mark.StartHead.Length;
                m_enumStartHeadType = (ComponentFactory.HeadType)mark.StartHead.Type;
            }

            if (mark.EndHead != null)
            {
                m_dEndAngle = mark.EndHead.Angle;
                m_dEndLength = mark.EndHead.Length;
                m_enumEndHeadType = (ComponentFactory.HeadType)mark.EndHead.Type;
            }

            // Points come from the record last and replace whatever the chained constructor parsed
            // from the empty list.
            m_PointList = FromXmlPoints(mark.Points);
        }

        internal override void AppendSvg(ref System.Text.StringBuilder sb)
        {
            base.AppendSvg(ref sb);

            // The colour attribute is written lower-cased, and only for a filled line whose colour
            // is set and differs, by ordinal comparison, from the constructor default.
            if (m_bIsFilled && m_sFillColor != null && !m_sFillColor.Equals(StringDecoder.DecodeString(454671014), StringComparison.Ordinal))
            {
                sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, StringDecoder2.GetString(454671025), m_sFillColor.ToLower(System.Globalization.CultureInfo.InvariantCulture));
            }

            // Each head value below is emitted only when it differs from the constructor default.
            // Any value left out of the text therefore equals that default.
            if (this.m_enumStartHeadType != ComponentFactory.HeadType.None)
                sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, StringDecoder2.GetString(454671026), ((int)this.m_enumStartHeadType).ToString(System.Globalization.CultureInfo.InvariantCulture));

            if (this.m_dStartAngle != 15.0)
                sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, StringDecryptor.Decrypt(454671025), this.m_dStartAngle.ToString(System.Globalization.CultureInfo.InvariantCulture));

            if (this.m_dStartLength != 25.0)
                sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, StringDecoder.DecodeString(454671035), this.m_dStartLength.ToString(System.Globalization.CultureInfo.InvariantCulture));

            if (this.m_enumEndHeadType != ComponentFactory.HeadType.None)
                sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, StringDecoder.DecodeString(454671036), ((int)this.m_enumEndHeadType).ToString(System.Globalization.CultureInfo.InvariantCulture));

            if (this.m_dEndAngle != 15.0)
                sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, StringDecoder.DecodeString(454671037), this.m_dEndAngle.ToString(System.Globalization.CultureInfo.InvariantCulture));

            if (this.m_dEndLength != 25.0)
                sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, StringDecoder2.GetString(454671027), this.m_dEndLength.ToString(System.Globalization.CultureInfo.InvariantCulture));

            // Only the unfilled state is written. bool.ToString gives "False", which is lowered
            // here to "false"; filled is the default and needs no attribute.
            if (!m_bIsFilled)
            {
                sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, StringDecryptor.Decrypt(454671026), m_bIsFilled.ToString(System.Globalization.CultureInfo.InvariantCulture).ToLower(System.Globalization.CultureInfo.InvariantCulture));
            }

            // Points go last, after the base attributes and all head and fill values.
            AppendPoints(ref sb, this.m_PointList);
        }

        internal override ImGearARTMarkObjectXML ToXmlObject()
        {
            // The base fills the shared element fields. This method then attaches the line mark as
            // the element's item and tags it LINE, which matches the cast in the record
            // constructor.
            var element = base.ToXmlObject();

            var mark = new ImGearARTLineXML();

            // The result of ParseHexColor is read as red, green and blue at indexes 0 to 2.
            if (m_bIsFilled && m_sFillColor != null)
            {
                mark.FillColor = new ImGearARTXMLrgb();
                var rgb = ArtDocumentCodec.ParseHexColor(m_sFillColor);
                mark.FillColor.Red = rgb[0];
                mark.FillColor.Green = rgb[1];
                mark.FillColor.Blue = rgb[2];
            }

            mark.Bounds = ToXmlRect();
            mark.Closed = false;

            // Both heads are always written, even when their type is None. Convert.ToInt32 rounds
            // to the nearest integer with ties to even, so an angle of 15.5 is stored as 16 and
            // 14.5 as 14.
            mark.EndHead = new ImGearARTXMLhead();
            mark.EndHead.Angle = Convert.ToInt32(m_dEndAngle);
            mark.EndHead.Length = Convert.ToInt32(m_dEndLength);
            mark.EndHead.Type = (int)m_enumEndHeadType;

            mark.StartHead = new ImGearARTXMLhead();
            mark.StartHead.Angle = Convert.ToInt32(m_dStartAngle);
            mark.StartHead.Length = Convert.ToInt32(m_dStartLength);
            mark.StartHead.Type = (int)m_enumStartHeadType;

            mark.Line = ToXmlLine();

            // One record point is created per stored point, and each coordinate is rounded the
            // same way; for example, (10.6, 3.5) becomes (11, 4).
            mark.Points = new ImGearARTXMLpoint[this.m_PointList.Length];

            for (var i = 0; i < this.m_PointList.Length; i++)
            {
                var pt = new ImGearARTXMLpoint();
                var point = m_PointList[i];
                pt.X = Convert.ToInt32(point.X);
                pt.Y = Convert.ToInt32(point.Y);
                mark.Points[i] = pt;
            }

            // Visibility comes from the base element, and the user data is set to an empty string.
            mark.Mark = new ImGearARTMarkXML();
            mark.Mark.Visible = Visible;
            mark.Mark.Type = 3;
            mark.Mark.UserData = "";

            element.ItemElementName = ItemChoiceType.LINE;
            // Opacity is rounded to an integer like the other numbers before it is stored.
            mark.Opacity = Convert.ToInt32(Opacity);
            element.Item = mark;

            return element;
        }
    }
}
