/*
 * Models a polygon annotation mark with border and fill settings and a list of points. It can be
 * built empty, from a parsed attribute list, or from a stored ART XML record. The attribute and
 * XML forms both start from the same defaults, filled and bordered with a preset fill colour,
 * before overriding them. AppendSvg writes the mark as SVG after the base shape's output.
 * ToXmlObject builds an ART polygon record from the same fields.
 */
using System;
using System.Globalization;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Drawing;
using ImageGear.ART.XML;
using App.DocumentStorage;
using Drawing.Resources;


namespace App.Layout
{
    internal sealed class PolygonMark : ShapeElement
	{	
		internal PolygonMark()
			: base(ComponentFactory.ShapeKind.Polygon)
		{	
			isFilled = true;
			fillColor = StringDecryptor.Decrypt(454671050);
			hasBorder = true;
			// An empty array lets AppendSvg and ToXmlObject run with no points; the XML record
			// then holds zero points.
			points = new PointF[0];
		}

		internal PolygonMark(SortedList attributes)
			: base(ComponentFactory.ShapeKind.Polygon)
		{	
			isFilled = true;
			fillColor = StringDecoder.DecodeString(454671041);
			hasBorder = true;
			ApplyAttributes(attributes);
			ParsePoints(attributes, out points);

			// Each optional setting is the first element of an ArrayList stored under its key; a
			// missing key keeps the default set above.
			if (attributes.ContainsKey(StringDecoder2.GetString(454671065)))
			{	
				ArrayList values = (ArrayList)attributes[StringDecoder.DecodeString(454671043)];
				this.fillColor = (string)values[0];
			}

			if (attributes.ContainsKey(StringDecryptor.Decrypt(454671052)))
			{	
				ArrayList values = (ArrayList)attributes[StringDecoder2.GetString(454671040)];
				string value = (string)values[0];
				// Compared after lowercasing and trimming. Any value other than the one expected
				// text, including an empty one, turns the flag off.
				value = value.ToLower(CultureInfo.InvariantCulture).Trim();

				if (value == StringDecryptor.Decrypt(454671010))
				{	
					isFilled = true;
				}
				else
				{	
					isFilled = false;
				}	
			}

			if (attributes.ContainsKey(StringDecoder2.GetString(454671066)))
			{	
				ArrayList values = (ArrayList)attributes[StringDecoder.DecodeString(454671044)];
				string value = (string)values[0];
				value = value.ToLower(CultureInfo.InvariantCulture).Trim();
				if (value == StringDecoder2.GetString(454671011))
			    {	
				    hasBorder = true;
			    }	
			    else
			    {	
				    hasBorder = false;
			    }
			}
        }

		/// <summary>
		/// Reads a stored polygon record; the settings it does not hold keep the defaults of the
		/// attribute form.
		/// </summary>
		internal PolygonMark(ImGearARTMarkObjectXML markObject)
			: this(new SortedList())
		{	
			// The item is cast to the polygon type, so a record holding another kind of mark
			// throws InvalidCastException.
			ImGearARTPolygonXML polygon = (ImGearARTPolygonXML)markObject.Item;
			ApplyXml(markObject, polygon.Border, polygon.Opacity);
			// Presence in the record decides the flags: no Border element means no border, and no
			// FillColor means unfilled, with the colour left at its default.
			hasBorder = polygon.Border != null;
			isFilled = polygon.FillColor != null;
			if (isFilled)
			{	
				fillColor = ArtDocumentCodec.ToHexColor(polygon.FillColor.Red, polygon.FillColor.Green, polygon.FillColor.Blue);
			}
			points = FromXmlPoints(polygon.Points);
		}

		internal override void AppendSvg(ref StringBuilder builder)
		{	
			base.AppendSvg(ref builder);

			// Only non-default states are written: a false border attribute when there is no
			// border, and a false fill attribute when unfilled. A filled mark with a null colour
			// writes no fill attribute.
			if (hasBorder == false)
			{	
				builder.AppendFormat(StringDecoder.DecodeString(454671054), hasBorder.ToString(CultureInfo.InvariantCulture).ToLower(CultureInfo.InvariantCulture));
			}

			if (this.isFilled && this.fillColor != null)
			{	
				builder.AppendFormat(CultureInfo.InvariantCulture, StringDecoder.DecodeString(454671055), this.fillColor.ToLower(CultureInfo.InvariantCulture));
			}

			if (!this.isFilled)
			{	
				builder.AppendFormat(CultureInfo.InvariantCulture, StringDecoder2.GetString(454671046), this.isFilled.ToString(CultureInfo.InvariantCulture).ToLower(CultureInfo.InvariantCulture));
			}
			AppendPoints(ref builder, points);

		}

		internal override ImGearARTMarkObjectXML ToXmlObject()
		{	
			ImGearARTMarkObjectXML markObject = base.ToXmlObject();
			markObject.ItemElementName = ItemChoiceType.POLYGON;

			ImGearARTPolygonXML polygon = new ImGearARTPolygonXML();
			// With no border the record carries no Border element, which the XML constructor reads
			// back as hasBorder false.
			if (hasBorder)
			{
				polygon.Border = ToXmlLine();
			}

			if (this.isFilled && this.fillColor != null)
			{	
				polygon.FillColor = new ImGearARTXMLrgb();
				byte[] rgb = ArtDocumentCodec.ParseHexColor(this.fillColor);
				polygon.FillColor.Red = rgb[0];
				polygon.FillColor.Green = rgb[1];
				polygon.FillColor.Blue = rgb[2];
			}
			polygon.Bounds = ToXmlRect();
			polygon.Points = new ImGearARTXMLpoint[points.Length];

			for (int i = 0; i < points.Length; i++)
			{	
				ImGearARTXMLpoint xmlPoint = new ImGearARTXMLpoint();
				
				PointF point = points[i];
				// Convert.ToInt32 rounds halves to even: 2.5 gives 2 and 3.5 gives 4, so a saved
				// point can move by up to half a unit.
				xmlPoint.X = Convert.ToInt32(point.X);
				xmlPoint.Y = Convert.ToInt32(point.Y);

				polygon.Points[i] = xmlPoint;
			}

			polygon.Mark = new ImGearARTMarkXML();
			polygon.Mark.Visible = Visible;
			polygon.Mark.Type = 604;
			polygon.Mark.UserData = string.Empty;
            polygon.Opacity = Convert.ToInt32(Opacity);
			markObject.Item = polygon;
			return markObject;
		}

		bool hasBorder;
		bool isFilled;
		string fillColor;
		/// <summary>
		/// Polygon vertices, in the order they are written to SVG and XML.
		/// </summary>
		PointF[] points;
	}
}
