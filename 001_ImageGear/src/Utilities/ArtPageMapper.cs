#region Using directives

using System;
using System.Drawing;
using System.IO;
using System.Xml.Serialization;

using Conversion;
using Headers;
using ImageGear.ART;
using ImageGear.ART.XML;
using ImageGear.Core;

#endregion

namespace Utilities
{
	/// <summary>
	/// Holds only the load-event callbacks. A single instance can be reused for several pages, and
	/// each page it builds will report to whatever LoadEvents holds when it is built.
	/// </summary>
	internal class ArtPageMapper
	{
		/// <summary>
		/// May be null until assigned. ToPage reads LoadEvents.DroppedMark when a mark fails to
		/// load, and ParseMarkObject copies the reference into every mark's context.
		/// </summary>
		private ImageGear.ART.ImGearARTLoadEvents loadEvents;


		public ArtPageMapper():base()
		{
		}

		public ImageGear.ART.ImGearARTLoadEvents LoadEvents
		{
			get
			{
				return loadEvents;
			}
			set
			{
				loadEvents = value;
			}
		}

		/// <summary>
		/// Builds a page group by group, then applies the stacking order, orientation and bounds.
		/// The groups are added to the page before their marks so that AddEntryToGroup can find
		/// each group by name.
		/// </summary>
		public ImGearARTPage ToPage(ImGearARTPageXML pageXml)
		{
			ImGearARTPage page = new ImGearARTPage();
			// When there is no group array, the page gets no groups or marks, but orientation and
			// bounds are still set below.
			if (pageXml.ARTGroup != null)
			{
				ImGearARTGroupXML[] groupsXml = pageXml.ARTGroup;
				for (int groupIndex = 0; groupIndex < groupsXml.Length; groupIndex++)
				{
					ImGearARTGroupXML groupXml = groupsXml[groupIndex];
					// The group is added even when it has no objects, so empty groups survive a
					// load.
					ImGearARTGroup group = new ImGearARTGroup(groupXml.Name, groupXml.Description);
					page.Groups.Add(group);
					if (groupXml.Objects == null)
					{
						continue;
					}
					ImGearARTMarkObjectXML[] marksXml = groupXml.Objects;
					for (int markIndex = 0; markIndex < marksXml.Length; markIndex++)
					{
						ImGearARTMarkObjectXML markXml = marksXml[markIndex];
						// Null slots in the object array are skipped without raising DroppedMark.
						if (markXml == null)
						{
							continue;
						}
						// ParseMarkObject returns null for RESERVED items and for any tag its
						// switch does not handle. The entry check also guards against an entry
						// that holds no mark.
						MarkEntry entry = ParseMarkObject(markXml);
						if (entry != null && entry.m_mark != null)
						{
							page.AddEntryToGroup(entry, group.Name);
						}
						else if (LoadEvents.DroppedMark != null)
						{
							// The rejected XML node is serialized again with XmlSerializer, using
							// its runtime type. The handler therefore receives the original markup
							// as text, together with the page and group it belonged to. The event
							// is raised with a null sender.
							TextWriter tw = new StringWriter();
							XmlSerializer serializer = new XmlSerializer(markXml.GetType());
							serializer.Serialize(tw, markXml);
							LoadEvents.DroppedMark(null, new ImageGear.ART.ImGearARTDroppedMarkEventArgs(page, group, tw.ToString()));
						}
					}
				}
			}
			// Z-order runs after all groups are filled, because it reorders entries that must
			// already be in page.markEntries.
			if (pageXml.ZOrder != null)
			{
				page.markEntries.ApplyZOrder(pageXml.ZOrder);
			}
			// The stored integer is cast directly to the orientation enum. No range check is made,
			// so an unknown value passes through unchanged.
			page.Orientation = new ImGearOrientation((ImGearOrientationModes)pageXml.Orientation);
			if (pageXml.Bounds != null)
			{
				page.Bounds = ToRectangle(pageXml.Bounds);
			}
			return page;
		}

		/// <summary>
		/// Copies X, Y, Width and Height in that order. The XML rectangle stores its origin and
		/// size, not its right and bottom edges.
		/// </summary>
		public static ImageGear.Core.ImGearRectangle ToRectangle(ImageGear.ART.XML.ImGearARTXMLrect rectXml)
		{
			ImageGear.Core.ImGearRectangle rectangle = new ImGearRectangle(rectXml.X, rectXml.Y, rectXml.Width, rectXml.Height);
			return rectangle;
		}

		/// <summary>
		/// Returns null for a missing color, so optional colors stay unset instead of becoming
		/// black. Each channel, including Reserved, is widened to int.
		/// </summary>
		public static IImGearRGBQuad ToRgbQuad(ImGearARTXMLrgb rgbXml)
		{
			if (rgbXml == null)
			{
				return null;
			}
			return new ImGearRGBQuad((int)rgbXml.Red, (int)rgbXml.Green, (int)rgbXml.Blue, (int)rgbXml.Reserved);
		}

		public static ImageGear.Core.ImGearPoint CreatePoint(int x, int y)
		{
			ImageGear.Core.ImGearPoint point = new ImGearPoint(x, y);
			return point;
		}

		/// <summary>
		/// Dereferences pointXml without a null check, unlike the border, pin and callout
		/// converters below.
		/// </summary>
		public static ImageGear.Core.ImGearPoint ToPoint(ImageGear.ART.XML.ImGearARTXMLpoint pointXml)
		{
			ImageGear.Core.ImGearPoint point = new ImGearPoint();
			point.X = pointXml.X;
			point.Y = pointXml.Y;
			return point;
		}

		/// <summary>
		/// These three converters return null for absent XML. Otherwise they pass the XML node
		/// straight to the target type's constructor, which reads its own fields.
		/// </summary>
		public static ImageGear.ART.ImGearARTBorder ToBorder(ImageGear.ART.XML.ImGearARTXMLline lineXml)
		{
			if (lineXml == null)
			{
				return null;
			}
			return new ImGearARTBorder(lineXml);
		}

		public static ImageGear.ART.ImGearARTPin ToPin(ImageGear.ART.XML.ImGearARTXMLpin pinXml)
		{
			if (pinXml == null)
			{
				return null;
			}
			return new ImGearARTPin(pinXml);
		}

		public static ImageGear.ART.ImGearARTCallout ToCallout(ImageGear.ART.XML.ImGearARTXMLcallout calloutXml)
		{
			if (calloutXml == null)
			{
				return null;
			}
			return new ImGearARTCallout(calloutXml);
		}

		/// <summary>
		/// Maps one XML object to a mark by its ItemElementName tag. Item is cast to the XML class
		/// that matches that tag, so an Item of a different class throws InvalidCastException
		/// instead of returning null.
		/// </summary>
		public MarkEntry ParseMarkObject(ImGearARTMarkObjectXML markXml)
		{
			ImageGear.ART.ImGearARTMark mark = null;
			switch (markXml.ItemElementName)
			{
				case ItemChoiceType.POINT:
					mark = ImGearARTMark.FromXml((ImGearARTPointXML)markXml.Item);
					break;
				case ItemChoiceType.POLYLINE:
					mark = ImGearARTMark.FromXml((ImGearARTPolylineXML)markXml.Item);
					break;
				case ItemChoiceType.TEXT:
					mark = ImGearARTMark.FromXml((ImGearARTTextXML)markXml.Item);
					break;
				case ItemChoiceType.LINE:
					mark = ImGearARTMark.FromXml((ImGearARTLineXML)markXml.Item);
					break;
				case ItemChoiceType.PROTRACTOR:
					mark = ImGearARTMark.FromXml((ImGearARTProtractorXML)markXml.Item);
					break;
				case ItemChoiceType.RECTANGLE:
					mark = ImGearARTMark.FromXml((ImGearARTRectangleXML)markXml.Item);
					break;
				case ItemChoiceType.AUDIO:
					mark = ImGearARTMark.FromXml((ImGearARTAudioXML)markXml.Item);
					break;
				case ItemChoiceType.RULER:
					mark = ImGearARTMark.FromXml((ImGearARTRulerXML)markXml.Item);
					break;
				case ItemChoiceType.CURVE:
					mark = ImGearARTMark.FromXml((ImGearARTCurveXML)markXml.Item);
					break;
				case ItemChoiceType.IMAGE:
					mark = ImGearARTMark.FromXml((ImGearARTImageXML)markXml.Item);
					break;
				case ItemChoiceType.POLYRULER:
					mark = ImGearARTMark.FromXml((ImGearARTPolyRulerXML)markXml.Item);
					break;
				case ItemChoiceType.CUSTOM:
					mark = ImGearARTMark.FromXml((ImGearARTCustomMarkXML)markXml.Item);
					break;
				case ItemChoiceType.HOTSPOT:
					mark = ImGearARTMark.FromXml((ImGearARTHotSpotXML)markXml.Item);
					break;
				case ItemChoiceType.ENCRYPTION:
					mark = ImGearARTMark.FromXml((ImGearARTEncryptionXML)markXml.Item);
					break;
				// RESERVED deliberately leaves mark null. ToItemChoiceType uses RESERVED as its
				// fallback, so a mark written with that tag is dropped when it is loaded again.
				case ItemChoiceType.RESERVED:
					break;
				case ItemChoiceType.BUTTON:
					mark = ImGearARTMark.FromXml((ImGearARTButtonXML)markXml.Item);
					break;
				case ItemChoiceType.RICH_TEXT:
					mark = ImGearARTMark.FromXml((ImGearARTRichTextXML)markXml.Item);
					break;
				case ItemChoiceType.POLYGON:
					mark = ImGearARTMark.FromXml((ImGearARTPolygonXML)markXml.Item);
					break;
				case ItemChoiceType.ELLIPSE:
					mark = ImGearARTMark.FromXml((ImGearARTEllipseXML)markXml.Item);
					break;
			}
			if (mark == null)
			{
				return null;
			}
			// Every mark that loads gets a new context that carries the mapper's current
			// LoadEvents. Later changes to the LoadEvents property do not reach marks that were
			// already parsed.
			MarkContext context = new MarkContext();
			context.LoadEvents = LoadEvents;
			mark.SetContext(context);
			// CoordinatesType is stored as a number and cast to the coordinates enum. The ID from
			// the file is kept, so ApplyZOrder and BuildMarkColorTable can refer to it.
			return new MarkEntry(mark, (ImGearARTCoordinatesType)markXml.CoordinatesType, markXml.ID);
		}

		public static ImageGear.ART.XML.ImGearARTXMLrect NewRectangleXml()
		{
			ImageGear.ART.XML.ImGearARTXMLrect rectXml = new ImGearARTXMLrect();
			return rectXml;
		}

		/// <summary>
		/// Reads Left and Top as the origin. This is the inverse of ToRectangle, which builds the
		/// rectangle from X and Y.
		/// </summary>
		public static ImageGear.ART.XML.ImGearARTXMLrect ToRectangleXml(IImGearRectangle rectangle)
		{
			ImageGear.ART.XML.ImGearARTXMLrect rectXml = new ImGearARTXMLrect();
			rectXml.X = rectangle.Left;
			rectXml.Y = rectangle.Top;
			rectXml.Width = rectangle.Width;
			rectXml.Height = rectangle.Height;
			return rectXml;
		}

		/// <summary>
		/// The origin is the smaller coordinate on each axis. Width and height come from the signed
		/// difference plus one, then Abs. For example, first (10,20) and second (4,30) give X=4,
		/// Y=20, Width=|4-10+1|=5 and Height=|30-20+1|=11.
		/// </summary>
		public static ImageGear.ART.XML.ImGearARTXMLrect RectangleFromPoints(IImGearPoint first, IImGearPoint second)
		{
			ImageGear.ART.XML.ImGearARTXMLrect rectXml = new ImGearARTXMLrect();
			rectXml.X = Math.Min(first.X, second.X);
			rectXml.Y = Math.Min(first.Y, second.Y);
			rectXml.Width = Math.Abs(second.X - first.X + 1);
			rectXml.Height = Math.Abs(second.Y - first.Y + 1);
			return rectXml;
		}

		public static ImageGear.ART.XML.ImGearARTXMLrgb NewRgbXml()
		{
			ImageGear.ART.XML.ImGearARTXMLrgb rgbXml = new ImGearARTXMLrgb();
			return rgbXml;
		}

		/// <summary>
		/// Null in gives null out. The New*Xml factories rely on this by calling ToRgbXml(null) to
		/// leave color fields unset.
		/// </summary>
		public static ImageGear.ART.XML.ImGearARTXMLrgb ToRgbXml(IImGearRGBQuad color)
		{
			if (color == null)
			{
				return null;
			}
			ImageGear.ART.XML.ImGearARTXMLrgb rgbXml = new ImGearARTXMLrgb();
			rgbXml.Red = color.Red;
			rgbXml.Green = color.Green;
			rgbXml.Blue = color.Blue;
			rgbXml.Reserved = color.Reserved;
			return rgbXml;
		}

		/// <summary>
		/// Reserved is always set to zero here. ToRgbXml instead copies the Reserved value of the
		/// source color.
		/// </summary>
		public static ImageGear.ART.XML.ImGearARTXMLrgb CreateRgbXml(byte red, byte green, byte blue)
		{
			ImageGear.ART.XML.ImGearARTXMLrgb rgbXml = new ImGearARTXMLrgb();
			rgbXml.Red = red;
			rgbXml.Green = green;
			rgbXml.Blue = blue;
			rgbXml.Reserved = 0;
			return rgbXml;
		}

		public static ImageGear.ART.XML.ImGearARTXMLfont NewFontXml()
		{
			ImageGear.ART.XML.ImGearARTXMLfont fontXml = new ImGearARTXMLfont();
			return fontXml;
		}

		/// <summary>
		/// Reads the stored font through System.Drawing, so the XML receives the face name, size in
		/// points and style flags as an int. Element 9 of lReserved3 holds the flag that is
		/// mirrored as DisablePPM.
		/// </summary>
		public static ImageGear.ART.XML.ImGearARTXMLfont FromLogFont(ArtMarkData markData)
		{
			ImageGear.ART.XML.ImGearARTXMLfont fontXml = new ImGearARTXMLfont();
			Font font = Font.FromLogFont(markData.lfFont);
			fontXml.Name = font.Name;
			fontXml.Size = font.SizeInPoints;
			fontXml.Style = (int)font.Style;
			if (markData.lReserved3[9] == 1)
			{
				fontXml.DisablePPM = true;
			}
			return fontXml;
		}

		/// <summary>
		/// This is the reverse of FromLogFont, and it writes into markData.lfFont. When DisablePPM
		/// is false, element 9 of lReserved3 is not written, so any earlier value stays.
		/// </summary>
		public static void WriteLogFont(ImageGear.ART.XML.ImGearARTXMLfont fontXml, ArtMarkData markData)
		{
			Font font = new Font(fontXml.Name, (float)fontXml.Size, (FontStyle)fontXml.Style);
			font.ToLogFont(markData.lfFont);
			if (fontXml.DisablePPM)
			{
				markData.lReserved3[9] = 1;
			}
		}

		public static ImageGear.ART.XML.ImGearARTXMLpoint NewPointXml()
		{
			ImageGear.ART.XML.ImGearARTXMLpoint pointXml = new ImGearARTXMLpoint();
			return pointXml;
		}

		public static ImageGear.ART.XML.ImGearARTXMLpoint ToPointXml(IImGearPoint point)
		{
			ImageGear.ART.XML.ImGearARTXMLpoint pointXml = new ImGearARTXMLpoint();
			pointXml.X = point.X;
			pointXml.Y = point.Y;
			return pointXml;
		}

		/// <summary>
		/// Unlike CreateLineXml, this gives the line a non-null default color object instead of
		/// null.
		/// </summary>
		public static ImageGear.ART.XML.ImGearARTXMLline NewLineXml()
		{
			ImageGear.ART.XML.ImGearARTXMLline lineXml = new ImGearARTXMLline();
			lineXml.Color = NewRgbXml();
			return lineXml;
		}

		public static ImageGear.ART.XML.ImGearARTXMLline CreateLineXml(int width, int style, IImGearRGBQuad color)
		{
			ImageGear.ART.XML.ImGearARTXMLline lineXml = new ImGearARTXMLline();
			lineXml.Width = width;
			lineXml.Style = style;
			lineXml.Color = ToRgbXml(color);
			return lineXml;
		}

		public static ImageGear.ART.XML.ImGearARTXMLline ToLineXml(ImGearARTBorder border)
		{
			ImageGear.ART.XML.ImGearARTXMLline lineXml = null;
			if (border != null)
			{
				lineXml = new ImGearARTXMLline();
				lineXml.Width = border.Width;
				lineXml.Style = (int)border.Style;
				lineXml.Color = ToRgbXml(border.Color);
			}
			return lineXml;
		}

		public static ImageGear.ART.XML.ImGearARTXMLpin NewPinXml()
		{
			ImageGear.ART.XML.ImGearARTXMLpin pinXml = new ImGearARTXMLpin();
			pinXml.Color = NewRgbXml();
			return pinXml;
		}

		public static ImageGear.ART.XML.ImGearARTXMLpin CreatePinXml(int alignment, IImGearRGBQuad color)
		{
			ImageGear.ART.XML.ImGearARTXMLpin pinXml = new ImGearARTXMLpin();
			pinXml.Alignment = alignment;
			pinXml.Color = ToRgbXml(color);
			return pinXml;
		}

		public static ImageGear.ART.XML.ImGearARTXMLcallout CreateCalloutXml(int type, int x, int y)
		{
			ImageGear.ART.XML.ImGearARTXMLcallout calloutXml = new ImGearARTXMLcallout();
			calloutXml.Type = type;
			calloutXml.X = x;
			calloutXml.Y = y;
			return calloutXml;
		}

		/// <summary>
		/// The callout's line is null when border is null, because ToLineXml returns null for a
		/// missing border.
		/// </summary>
		public static ImageGear.ART.XML.ImGearARTXMLcallout CreateCalloutWithBorder(int type, int x, int y, ImGearARTBorder border)
		{
			ImageGear.ART.XML.ImGearARTXMLcallout calloutXml = new ImGearARTXMLcallout();
			calloutXml.Type = type;
			calloutXml.X = x;
			calloutXml.Y = y;
			calloutXml.Line = ToLineXml(border);
			return calloutXml;
		}

		public static ImageGear.ART.XML.ImGearARTXMLhead NewHeadXml()
		{
			ImageGear.ART.XML.ImGearARTXMLhead headXml = new ImGearARTXMLhead();
			return headXml;
		}

		public static ImageGear.ART.XML.ImGearARTXMLencryption NewEncryptionXml()
		{
			ImageGear.ART.XML.ImGearARTXMLencryption encryptionXml = new ImGearARTXMLencryption();
			return encryptionXml;
		}

		/// <summary>
		/// Wraps the single page as the only element of ARTPage. The check leaves ARTPage unset if
		/// no page XML is produced.
		/// </summary>
		public static ImageGear.ART.XML.ImGearARTDocumentXML ToDocumentXml(ImGearARTPage page)
		{
			ImageGear.ART.XML.ImGearARTDocumentXML documentXml = new ImGearARTDocumentXML();
			ImGearARTPageXML pageXml = ToPageXml(page);
			if (pageXml != null)
			{
				documentXml.ARTPage = new ImGearARTPageXML[1];
				documentXml.ARTPage[0] = pageXml;
			}
			return documentXml;
		}

		/// <summary>
		/// Builds one row per mark: column 0 holds the mark ID, and column 1 holds the view
		/// background color for image marks only. Rows for other marks keep 0 in column 1. The row
		/// count comes from MarkCount, so it must match the number of entries that markEntries
		/// enumerates.
		/// </summary>
		public static int[,] BuildMarkColorTable(ImGearARTPage page)
		{
			int[,] table = new int[page.MarkCount, 2];
			int index = 0;
			foreach (MarkEntry entry in page.markEntries)
			{
				table[index, 0] = entry.m_nID;
				if (entry.m_mark is ImGearARTImage)
				{
					ImGearARTImage image = entry.m_mark as ImGearARTImage;
					table[index, 1] = image.GetViewBkColor();
				}
				index++;
			}
			return table;
		}

		/// <summary>
		/// This is the inverse of ToPage. It writes bounds, orientation, z-order and groups, and it
		/// does not raise events.
		/// </summary>
		public static ImageGear.ART.XML.ImGearARTPageXML ToPageXml(ImGearARTPage page)
		{
			ImageGear.ART.XML.ImGearARTPageXML pageXml = new ImGearARTPageXML();
			if (page.Bounds != null)
			{
				pageXml.Bounds = ToRectangleXml(page.Bounds);
			}
			// Orientation is saved as its numeric value, which ToPage casts back to the enum.
			pageXml.Orientation = (int)page.Orientation.Value;
			foreach (MarkEntry entry in page.markEntries)
			{
				// ZOrder is rebuilt on each pass from its previous value and the current entry's
				// ID, using a format string resolved at run time. The result therefore follows the
				// enumeration order of markEntries. With no entries, ZOrder stays null, and ToPage
				// then skips ApplyZOrder.
				pageXml.ZOrder = string.Format(TextResolver.DecodeString(305715144), pageXml.ZOrder, entry.m_nID);
			}
			// The array has exactly one slot per group, and it is filled in enumeration order.
			pageXml.ARTGroup = new ImGearARTGroupXML[page.Groups.Count];
			int groupIndex = 0;
			foreach (ImGearARTGroup group in page.Groups)
			{
				ImageGear.ART.XML.ImGearARTGroupXML groupXml = ToGroupXml(group);
				pageXml.ARTGroup[groupIndex] = groupXml;
				groupIndex++;
			}
			return pageXml;
		}

		public static ImageGear.ART.XML.ImGearARTGroupXML ToGroupXml(ImGearARTGroup group)
		{
			ImageGear.ART.XML.ImGearARTGroupXML groupXml = new ImGearARTGroupXML();
			groupXml.Description = group.Description;
			groupXml.Name = group.Name;
			// Marks are fetched by index within the group, so group membership and order within
			// the group are written as they stand. A group with no marks gets a zero-length array,
			// not null.
			groupXml.Objects = new ImGearARTMarkObjectXML[group.Count];
			for (int index = 0; index < group.Count; index++)
			{
				MarkEntry entry = group.m_fGetMarkByIndex(index);
				groupXml.Objects[index] = ToMarkObjectXml(entry);
			}
			return groupXml;
		}

		/// <summary>
		/// UpdateBeforeWrite must run before ToXml so the mark can refresh whatever state it
		/// serializes. ItemElementName has to match the runtime class of Item, or ParseMarkObject
		/// will fail its cast when the file is read.
		/// </summary>
		public static ImageGear.ART.XML.ImGearARTMarkObjectXML ToMarkObjectXml(MarkEntry entry)
		{
			ImageGear.ART.XML.ImGearARTMarkObjectXML markXml = new ImGearARTMarkObjectXML();
			markXml.CoordinatesType = (byte)entry.m_Type;
			entry.m_mark.UpdateBeforeWrite();
			markXml.Item = entry.m_mark.ToXml();
			markXml.ID = entry.m_nID;
			markXml.ItemElementName = ToItemChoiceType(entry.m_mark);
			return markXml;
		}

		/// <summary>
		/// Serializes a mark that has no page entry. CoordinatesType is fixed at 1 and ID at -1,
		/// and otherwise the steps are the same as ToMarkObjectXml.
		/// </summary>
		public static ImageGear.ART.XML.ImGearARTMarkObjectXML ToMarkObjectXmlWithoutId(ImGearARTMark mark)
		{
			ImageGear.ART.XML.ImGearARTMarkObjectXML markXml = new ImGearARTMarkObjectXML();
			markXml.CoordinatesType = 1;
			mark.UpdateBeforeWrite();
			markXml.Item = mark.ToXml();
			markXml.ID = -1;
			markXml.ItemElementName = ToItemChoiceType(mark);
			return markXml;
		}

		public static ImageGear.ART.XML.ImGearARTMarkXML NewMarkXml()
		{
			ImageGear.ART.XML.ImGearARTMarkXML markXml = new ImGearARTMarkXML();
			return markXml;
		}

		/// <summary>
		/// Each New*Xml factory gives the mark kind a blank mark header and zero bounds. Nested
		/// line, font and head objects are created, while optional borders, pins and colors are
		/// left null.
		/// </summary>
		public static ImageGear.ART.XML.ImGearARTAudioXML NewAudioXml()
		{
			ImageGear.ART.XML.ImGearARTAudioXML xml = new ImGearARTAudioXML();
			xml.Mark = NewMarkXml();
			xml.Bounds = NewRectangleXml();
			return xml;
		}

		public static ImageGear.ART.XML.ImGearARTCustomMarkXML NewCustomMarkXml()
		{
			ImageGear.ART.XML.ImGearARTCustomMarkXML xml = new ImGearARTCustomMarkXML();
			xml.Mark = NewMarkXml();
			xml.Bounds = NewRectangleXml();
			return xml;
		}

		public static ImageGear.ART.XML.ImGearARTButtonXML NewButtonXml()
		{
			ImageGear.ART.XML.ImGearARTButtonXML xml = new ImGearARTButtonXML();
			xml.Mark = NewMarkXml();
			xml.Bounds = NewRectangleXml();
			xml.FillColor = ToRgbXml(null);
			xml.TextColor = ToRgbXml(null);
			xml.Font = NewFontXml();
			return xml;
		}

		public static ImageGear.ART.XML.ImGearARTRectangleXML NewRectangleMarkXml()
		{
			ImageGear.ART.XML.ImGearARTRectangleXML xml = new ImGearARTRectangleXML();
			xml.Mark = NewMarkXml();
			xml.Bounds = NewRectangleXml();
			xml.Border = null;
			xml.FillColor = ToRgbXml(null);
			return xml;
		}

		public static ImageGear.ART.XML.ImGearARTTextXML NewTextXml()
		{
			ImageGear.ART.XML.ImGearARTTextXML xml = new ImGearARTTextXML();
			xml.Mark = NewMarkXml();
			xml.Bounds = NewRectangleXml();
			xml.Border = null;
			xml.FillColor = ToRgbXml(null);
			xml.TextColor = ToRgbXml(null);
			// Building a string from a null char array gives an empty string, so Text starts empty
			// instead of null.
			xml.Text = new string((char[])null);
			xml.Font = NewFontXml();
			xml.Pin = null;
			return xml;
		}

		public static ImageGear.ART.XML.ImGearARTRichTextXML NewRichTextXml()
		{
			ImageGear.ART.XML.ImGearARTRichTextXML xml = new ImGearARTRichTextXML();
			xml.Mark = NewMarkXml();
			xml.Bounds = NewRectangleXml();
			xml.RTF = null;
			return xml;
		}

		public static ImageGear.ART.XML.ImGearARTImageXML NewImageXml()
		{
			ImageGear.ART.XML.ImGearARTImageXML xml = new ImGearARTImageXML();
			xml.Mark = NewMarkXml();
			xml.Bounds = NewRectangleXml();
			xml.FileName = null;
			xml.Data = null;
			return xml;
		}

		public static ImageGear.ART.XML.ImGearARTEllipseXML NewEllipseXml()
		{
			ImageGear.ART.XML.ImGearARTEllipseXML xml = new ImGearARTEllipseXML();
			xml.Mark = NewMarkXml();
			xml.Bounds = NewRectangleXml();
			xml.Border = null;
			xml.FillColor = ToRgbXml(null);
			return xml;
		}

		public static ImageGear.ART.XML.ImGearARTLineXML NewLineMarkXml()
		{
			ImageGear.ART.XML.ImGearARTLineXML xml = new ImGearARTLineXML();
			xml.Mark = NewMarkXml();
			xml.Bounds = NewRectangleXml();
			xml.Line = NewLineXml();
			xml.StartHead = NewHeadXml();
			xml.EndHead = NewHeadXml();
			// The array has two null slots, for the start and end points. Callers must fill them,
			// because the slots do not hold point objects.
			xml.Points = new ImGearARTXMLpoint[2];
			xml.FillColor = ToRgbXml(null);
			return xml;
		}

		/// <summary>
		/// pointCount sets the length of the Points array. Its elements start as null.
		/// </summary>
		public static ImageGear.ART.XML.ImGearARTPolylineXML NewPolylineXml(int pointCount)
		{
			ImageGear.ART.XML.ImGearARTPolylineXML xml = new ImGearARTPolylineXML();
			xml.Mark = NewMarkXml();
			xml.Bounds = NewRectangleXml();
			xml.Line = NewLineXml();
			xml.StartHead = NewHeadXml();
			xml.EndHead = NewHeadXml();
			xml.Points = new ImGearARTXMLpoint[pointCount];
			xml.FillColor = ToRgbXml(null);
			return xml;
		}

		/// <summary>
		/// The default polyline has two points, the fewest that describe a segment. Polygon,
		/// poly-ruler and curve defaults use two points as well.
		/// </summary>
		public static ImageGear.ART.XML.ImGearARTPolylineXML NewDefaultPolylineXml()
		{
			return NewPolylineXml(2);
		}

		public static ImageGear.ART.XML.ImGearARTPolygonXML NewPolygonXml(int pointCount)
		{
			ImageGear.ART.XML.ImGearARTPolygonXML xml = new ImGearARTPolygonXML();
			xml.Mark = NewMarkXml();
			xml.Bounds = NewRectangleXml();
			xml.Border = null;
			xml.Points = new ImGearARTXMLpoint[pointCount];
			xml.FillColor = ToRgbXml(null);
			return xml;
		}

		public static ImageGear.ART.XML.ImGearARTPolygonXML NewDefaultPolygonXml()
		{
			return NewPolygonXml(2);
		}

		public static ImageGear.ART.XML.ImGearARTEncryptionXML NewEncryptionMarkXml()
		{
			ImageGear.ART.XML.ImGearARTEncryptionXML xml = new ImGearARTEncryptionXML();
			xml.Mark = NewMarkXml();
			xml.Bounds = NewRectangleXml();
			xml.Data = NewEncryptionXml();
			return xml;
		}

		public static ImageGear.ART.XML.ImGearARTRulerXML NewRulerXml()
		{
			ImageGear.ART.XML.ImGearARTRulerXML xml = new ImGearARTRulerXML();
			xml.Mark = NewMarkXml();
			xml.Bounds = NewRectangleXml();
			xml.Line = NewLineXml();
			xml.Points = new ImGearARTXMLpoint[2];
			xml.Font = NewFontXml();
			return xml;
		}

		public static ImageGear.ART.XML.ImGearARTPolyRulerXML NewDefaultPolyRulerXml()
		{
			return CreatePolyRulerXml(2);
		}

		public static ImageGear.ART.XML.ImGearARTPolyRulerXML CreatePolyRulerXml(int pointCount)
		{
			ImageGear.ART.XML.ImGearARTPolyRulerXML xml = new ImGearARTPolyRulerXML();
			xml.Mark = NewMarkXml();
			xml.Bounds = NewRectangleXml();
			xml.Line = NewLineXml();
			xml.Points = new ImGearARTXMLpoint[pointCount];
			xml.Font = NewFontXml();
			return xml;
		}

		public static ImageGear.ART.XML.ImGearARTProtractorXML NewProtractorXml()
		{
			ImageGear.ART.XML.ImGearARTProtractorXML xml = new ImGearARTProtractorXML();
			xml.Mark = NewMarkXml();
			xml.Bounds = NewRectangleXml();
			xml.Line = NewLineXml();
			// The protractor gets three point slots, one more than the line and ruler.
			xml.Points = new ImGearARTXMLpoint[3];
			xml.Font = NewFontXml();
			return xml;
		}

		public static ImageGear.ART.XML.ImGearARTHotSpotXML NewHotSpotXml()
		{
			ImageGear.ART.XML.ImGearARTHotSpotXML xml = new ImGearARTHotSpotXML();
			xml.Mark = NewMarkXml();
			xml.Bounds = NewRectangleXml();
			xml.FillColor = ToRgbXml(null);
			return xml;
		}

		public static ImageGear.ART.XML.ImGearARTPointXML NewPointMarkXml()
		{
			ImageGear.ART.XML.ImGearARTPointXML xml = new ImGearARTPointXML();
			xml.Mark = NewMarkXml();
			xml.Point = NewPointXml();
			xml.Color = ToRgbXml(null);
			return xml;
		}

		public static ImageGear.ART.XML.ImGearARTCurveXML CreateCurveXml(int pointCount)
		{
			ImageGear.ART.XML.ImGearARTCurveXML xml = new ImGearARTCurveXML();
			xml.Mark = NewMarkXml();
			xml.Bounds = NewRectangleXml();
			xml.Line = NewLineXml();
			xml.Points = new ImGearARTXMLpoint[pointCount];
			return xml;
		}

		public static ImageGear.ART.XML.ImGearARTCurveXML NewDefaultCurveXml()
		{
			return CreateCurveXml(2);
		}

		/// <summary>
		/// Maps a mark's object type to the XML element tag that ParseMarkObject switches on when
		/// loading. Any type not listed falls back to RESERVED, and marks written with that tag are
		/// dropped on reload.
		/// </summary>
		public static ItemChoiceType ToItemChoiceType(ImGearARTMark mark)
		{
			ItemChoiceType choice = ItemChoiceType.RESERVED;
			ArtObjectType objectType = mark.GetObjectType();
			switch (objectType)
			{
				case ArtObjectType.LINE:
					choice = ItemChoiceType.LINE;
					break;
				case ArtObjectType.RULER:
					choice = ItemChoiceType.RULER;
					break;
				case ArtObjectType.IMAGE:
					choice = ItemChoiceType.IMAGE;
					break;
				case ArtObjectType.RICH_TEXT:
					choice = ItemChoiceType.RICH_TEXT;
					break;
				case ArtObjectType.POLYGON:
					choice = ItemChoiceType.POLYGON;
					break;
				case ArtObjectType.PROTRACTOR:
					choice = ItemChoiceType.PROTRACTOR;
					break;
				case ArtObjectType.HOTSPOT:
					choice = ItemChoiceType.HOTSPOT;
					break;
				case ArtObjectType.ENCRYPTION:
					choice = ItemChoiceType.ENCRYPTION;
					break;
				case ArtObjectType.ELLIPSE:
					choice = ItemChoiceType.ELLIPSE;
					break;
				case ArtObjectType.AUDIO:
					choice = ItemChoiceType.AUDIO;
					break;
				case ArtObjectType.BUTTON:
					choice = ItemChoiceType.BUTTON;
					break;
				case ArtObjectType.POLYLINE:
					choice = ItemChoiceType.POLYLINE;
					break;
				case ArtObjectType.TEXT:
					choice = ItemChoiceType.TEXT;
					break;
				case ArtObjectType.RECTANGLE:
					choice = ItemChoiceType.RECTANGLE;
					break;
				case ArtObjectType.POINT:
					choice = ItemChoiceType.POINT;
					break;
				case ArtObjectType.CURVE:
					choice = ItemChoiceType.CURVE;
					break;
				case ArtObjectType.POLYRULER:
					choice = ItemChoiceType.POLYRULER;
					break;
				case ArtObjectType.CUSTOM:
					choice = ItemChoiceType.CUSTOM;
					break;
			}
			return choice;
		}
	}
}
