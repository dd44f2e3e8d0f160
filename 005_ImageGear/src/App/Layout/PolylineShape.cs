using System;
using System.Collections;
using System.Drawing;
using System.Text;

using ImageGear.ART.XML;

namespace App.Layout
{
    /// <summary>
    /// Open line through several points: its outline comes from the shared attributes, its points
    /// from the point list; written back as markup and as an XML polyline record.
    /// </summary>
    internal sealed class PolylineShape : ShapeElement
    {
        /// <summary>
        /// Points of the line
        /// </summary>
        private PointF[] m_PointList;

        internal PolylineShape(SortedList attributes) :
            base(ComponentFactory.ShapeKind.Polyline)
        {
            ApplyAttributes(attributes);
            ParsePoints(attributes, out this.m_PointList);
        }

        internal PolylineShape(ImGearARTMarkObjectXML element) :
            this(new SortedList())
        {
            var mark = (ImGearARTPolylineXML)element.Item;
            ApplyXml(element, mark.Line, mark.Opacity);
            m_PointList = FromXmlPoints(mark.Points);
        }

        internal override void AppendSvg(ref StringBuilder sb)
        {
            base.AppendSvg(ref sb);
            AppendPoints(ref sb, this.m_PointList);
        }

        internal override ImGearARTMarkObjectXML ToXmlObject()
        {
            var element = base.ToXmlObject();
            var mark = new ImGearARTPolylineXML();

            mark.Bounds = ToXmlRect();
            mark.Closed = false;
            mark.Line = ToXmlLine();

            mark.Points = new ImGearARTXMLpoint[this.m_PointList.Length];
            for (var i = 0; i < this.m_PointList.Length; i++)
            {
                var pt = new ImGearARTXMLpoint();
                pt.X = Convert.ToInt32(m_PointList[i].X);
                pt.Y = Convert.ToInt32(m_PointList[i].Y);
                mark.Points[i] = pt;
            }

            mark.Mark = new ImGearARTMarkXML();
            mark.Mark.Visible = Visible;
            // Toolkit mark type code for a polyline; the line uses 3.
            mark.Mark.Type = 502;
            mark.Mark.UserData = "";

            element.ItemElementName = ItemChoiceType.POLYLINE;
            mark.Opacity = Convert.ToInt32(Opacity);
            element.Item = mark;

            return element;
        }
    }
}
