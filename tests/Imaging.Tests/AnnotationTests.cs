using System;
using System.Collections;
using System.Drawing;
using System.IO;
using FormatCodecs;
using ImageGear.ART;
using ImageGear.ART.XML;
using ImageGear.Core;
using ImageGear.Display;
using ImageGear.Formats;
using PageCoordinates;
using Utilities;
using Xunit;

namespace Imaging.Tests
{
	// Annotation marks on a page.
	public class AnnotationTests
	{
		static ImGearRasterPage GrayPage(int width, int height, byte value)
		{
			return Pages.GrayPage(width, height, (x, y) => value + x + y);
		}

		// A line from (2, 3) to (40, 3) and a red rectangle at (10, 10) of 20 by 10.
		static ImGearARTPage LineAndRectangle(out int lineId, out int rectId)
		{
			ImGearARTPage page = new ImGearARTPage();
			lineId = page.AddMark(new ImGearARTLine(new ImGearPoint(2, 3), new ImGearPoint(40, 3), new ImGearRGBQuad(0, 0, 255)), ImGearARTCoordinatesType.IMAGE_COORD);
			rectId = page.AddMark(new ImGearARTRectangle(new ImGearRectangle(10, 10, 20, 10), new ImGearRGBQuad(255, 0, 0)), ImGearARTCoordinatesType.IMAGE_COORD, "boxes");
			return page;
		}

		static int[] DrawOrder(ImGearARTPage page)
		{
			ArrayList ids = new ArrayList();
			foreach (Conversion.MarkEntry entry in page.markEntries)
				ids.Add(entry.m_nID);
			return (int[])ids.ToArray(typeof(int));
		}

		[Fact]
		public void MarksAreAddedOrderedGroupedAndRemovedWithEvents()
		{
			ImGearARTPage page = new ImGearARTPage();
			ArrayList added = new ArrayList(), removed = new ArrayList(), zOrder = new ArrayList(), selected = new ArrayList();
			page.MarkAdded += (s, e) => added.Add(e.Mark);
			page.MarkRemoved += (s, e) => removed.Add(e.Mark);
			page.MarkZOrderChanged += (s, e) => zOrder.Add(e.Mark);
			page.MarkSelectionChanged += (s, e) => selected.Add(e.Mark);
			ImGearARTLine line = new ImGearARTLine(new ImGearPoint(2, 3), new ImGearPoint(40, 3), new ImGearRGBQuad(0, 0, 255));
			int lineId = page.AddMark(line, ImGearARTCoordinatesType.IMAGE_COORD);
			int rectId = page.AddMark(new ImGearARTRectangle(new ImGearRectangle(10, 10, 20, 10), new ImGearRGBQuad(255, 0, 0)), ImGearARTCoordinatesType.IMAGE_COORD, "boxes");

			Assert.Equal(0, lineId);
			Assert.Equal(1, rectId);
			Assert.Equal(2, page.MarkCount);
			Assert.Equal(2, added.Count);
			Assert.True(page.MarksChanged);
			// The page keeps a copy: the stored mark is not the one passed in.
			ImGearARTLine stored = (ImGearARTLine)page.MarkGet(lineId);
			Assert.NotSame(line, stored);
			Assert.Equal(new ImGearPoint(40, 3), stored.EndPoint);
			Assert.Equal(2, page.Groups.Count);
			Assert.Equal("boxes", page.Groups[1].Name);

			// Drawing order: the new mark is on top; send it back.
			Assert.Equal(new[] { 0, 1 }, DrawOrder(page));
			page.MarkSendToBack(rectId);
			Assert.Equal(new[] { 1, 0 }, DrawOrder(page));
			page.MarkBringToFront(page.MarkGet(rectId));
			Assert.Equal(new[] { 0, 1 }, DrawOrder(page));
			Assert.Equal(2, zOrder.Count);

			page.MarkSelect(rectId, true);
			Assert.True(page.MarkIsSelected(rectId));
			page.SelectMarks(true);
			Assert.Equal(2, selected.Count);

			// A point moved on a stored mark is reported as a change.
			int changed = 0;
			page.MarkChanged += (s, e) => changed++;
			stored.EndPoint = new ImGearPoint(50, 3);
			Assert.True(changed > 0);

			page.MarkRemove(lineId);
			Assert.False(page.MarkIsValid(lineId));
			Assert.Same(stored, removed[0]);
			Assert.Equal(new[] { 1 }, DrawOrder(page));
			// The enumerator yields the marks, the id enumerator their ids.
			foreach (ImGearARTMark mark in page)
				Assert.Equal(ImGearARTMarkType.RECTANGLE, mark.Type);
			IEnumerator ids = ((IEnumerable)page).GetEnumerator();
			Assert.True(ids.MoveNext());
			Assert.Equal(1, ids.Current);
		}

		[Fact]
		public void IdsContinueAfterRemovalAndGroupsTakeTheirMarksAlong()
		{
			int lineId, rectId;
			ImGearARTPage page = LineAndRectangle(out lineId, out rectId);
			page.RemoveMarks();
			Assert.Equal(0, page.MarkCount);
			Assert.False(page.MarksChanged);
			// Ids are not reused after RemoveMarks: the next one continues.
			Assert.Equal(1, page.AddMark(new ImGearARTHotSpot(), ImGearARTCoordinatesType.DEVICE_COORD));

			page = LineAndRectangle(out lineId, out rectId);
			page.Groups.Remove(page.Groups[1]);
			Assert.Equal(1, page.MarkCount);
			Assert.Null(page.MarkGet(rectId));
			Assert.Equal(new[] { lineId }, DrawOrder(page));
			// A group of another page is refused.
			ImGearARTPage other = LineAndRectangle(out lineId, out rectId);
			Assert.Throws<ImGearException>(() => page.Groups.Add(other.Groups[0]));
		}

		[Fact]
		public void XmlWrittenThenReadBackGivesTheSameMarks()
		{
			int lineId, rectId;
			ImGearARTPage page = LineAndRectangle(out lineId, out rectId);
			ImGearARTPolygon polygon = new ImGearARTPolygon();
			polygon.AddPoint(new ImGearPoint(0, 0));
			polygon.AddPoint(new ImGearPoint(8, 0));
			polygon.AddPoint(new ImGearPoint(8, 6));
			polygon.FillColor = new ImGearRGBQuad(1, 2, 3);
			page.AddMark(polygon, ImGearARTCoordinatesType.DEVICE_COORD, "boxes");
			page.Orientation = new ImGearOrientation(ImGearOrientationModes.BOTTOM_LEFT);
			page.Bounds = new ImGearRectangle(0, 0, 100, 50);

			// Overwrite writes a whole document; the serializer reads it back.
			MemoryStream stream = new MemoryStream();
			new ArtPageLoader().SavePage(page, stream, ImGearSavingModes.OVERWRITE, 0);
			stream.Position = 0;
			string text = new StreamReader(stream).ReadToEnd();
			Assert.Contains("<ARTDocument", text);
			Assert.Contains("<RECTANGLE>", text);
			stream.Position = 0;
			ImGearARTDocumentXML document = (ImGearARTDocumentXML)new System.Xml.Serialization.XmlSerializer(typeof(ImGearARTDocumentXML)).Deserialize(stream);
			ImGearARTPage read = new ArtPageMapper { LoadEvents = new ImGearARTLoadEvents() }.ToPage(document.ARTPage[0]);

			Assert.Equal(3, read.MarkCount);
			ImGearARTLine line = (ImGearARTLine)read.MarkGet(lineId);
			Assert.Equal(new ImGearPoint(2, 3), line.StartPoint);
			Assert.Equal(255, line.Color.Blue);
			ImGearARTRectangle rect = (ImGearARTRectangle)read.MarkGet(rectId);
			Assert.Equal(new ImGearRectangle(10, 10, 20, 10), rect.Bounds);
			Assert.Equal(255, rect.FillColor.Red);
			ImGearARTPolygon poly = (ImGearARTPolygon)read.MarkGet(2);
			Assert.Equal(polygon.Points, poly.Points);
			Assert.Equal(ImGearOrientationModes.BOTTOM_LEFT, read.Orientation.Value);
			Assert.Equal(100, read.Bounds.Width);
			Assert.Equal("boxes", read.Groups[1].Name);
			Assert.Equal(2, read.Groups[1].Count);

			// A single mark round-trips too.
			MemoryStream one = new MemoryStream();
			new ArtPageLoader().WriteMark(polygon, one);
			one.Position = 0;
			Assert.Equal(polygon.Points, ((ImGearARTPolygon)new ArtPageLoader().ReadMark(one)).Points);

			// Saved over a longer file that is not XML (a binary page), nothing of it trails the document.
			MemoryStream old = new MemoryStream();
			new ArtPageWriter().SavePages(page, old, 0, ImGearSavingModes.OVERWRITE, false);
			old.Position = 0;
			new ArtPageLoader().SavePage(new ImGearARTPage(), old, ImGearSavingModes.APPEND, 0);
			Assert.Equal(old.Position, old.Length);
		}

		[Fact]
		public void UnknownMarksAreDroppedWithAnEventAndFilledAndHollowKindsKeepTheirType()
		{
			ImGearARTPageXML pageXml = new ImGearARTPageXML();
			ImGearARTGroupXML group = new ImGearARTGroupXML { Name = "g" };
			ImGearARTRectangleXML filled = ArtPageMapper.NewRectangleMarkXml();
			filled.Mark.Type = (int)ImGearARTMarkType.FILLED_RECTANGLE;
			filled.Bounds.Width = 4;
			filled.Bounds.Height = 4;
			group.Objects = new ImGearARTMarkObjectXML[]
			{
				new ImGearARTMarkObjectXML { ID = 7, CoordinatesType = 1, Item = filled, ItemElementName = ItemChoiceType.RECTANGLE },
				new ImGearARTMarkObjectXML { ID = 8, CoordinatesType = 1, ItemElementName = ItemChoiceType.RESERVED },
			};
			pageXml.ARTGroup = new[] { group };
			int dropped = 0;
			ImGearARTLoadEvents events = new ImGearARTLoadEvents { DroppedMark = (s, e) => dropped++ };
			ImGearARTPage page = new ArtPageMapper { LoadEvents = events }.ToPage(pageXml);
			Assert.Equal(1, page.MarkCount);
			Assert.Equal(1, dropped);
			Assert.Equal(ImGearARTMarkType.FILLED_RECTANGLE, page.MarkGet(7).Type);
		}

		[Fact]
		public void BinaryFormatRoundTrip()
		{
			int lineId, rectId;
			ImGearARTPage page = LineAndRectangle(out lineId, out rectId);
			ImGearARTPolyline polyline = new ImGearARTPolyline();
			polyline.AddPoint(new ImGearPoint(1, 1));
			polyline.AddPoint(new ImGearPoint(5, 9));
			polyline.AddPoint(new ImGearPoint(9, 1));
			int polyId = page.AddMark(polyline, ImGearARTCoordinatesType.IMAGE_COORD, "lines");
			ImGearARTRuler ruler = new ImGearARTRuler();
			ruler.StartPoint = new ImGearPoint(0, 0);
			ruler.EndPoint = new ImGearPoint(30, 40);
			ruler.Precision = 3;
			int rulerId = page.AddMark(ruler, ImGearARTCoordinatesType.IMAGE_COORD, "lines");
			int secretId = page.AddMark(new ImGearARTEncryption(new ImGearRectangle(0, 0, 4, 4), "pw"), ImGearARTCoordinatesType.IMAGE_COORD);
			page.Orientation = new ImGearOrientation(ImGearOrientationModes.TOP_RIGHT);

			MemoryStream stream = new MemoryStream();
			new ArtPageWriter().SavePages(page, stream, 0, ImGearSavingModes.OVERWRITE, true);
			stream.Position = 0;
			Assert.True(ArtPageWriter.IsArtStream(stream));
			Assert.Equal(stream.Length, ArtPageWriter.BuildPageIndex(stream).aLengths[0]);

			ImGearARTPage read = new ImGearARTPage();
			new ArtPageWriter().LoadPages(read, stream, 0);
			Assert.Equal(5, read.MarkCount);
			Assert.Equal(ImGearOrientationModes.TOP_RIGHT, read.Orientation.Value);
			Assert.Equal(new ImGearPoint(40, 3), ((ImGearARTLine)read.MarkGet(lineId)).EndPoint);
			ImGearARTFilledRectangle rect = (ImGearARTFilledRectangle)read.MarkGet(rectId);
			Assert.Equal(new ImGearRectangle(10, 10, 20, 10), rect.Bounds);
			Assert.Equal(polyline.Points, ((ImGearARTPolyline)read.MarkGet(polyId)).Points);
			ImGearARTRuler readRuler = (ImGearARTRuler)read.MarkGet(rulerId);
			Assert.Equal(new ImGearPoint(30, 40), readRuler.EndPoint);
			Assert.Equal(3, readRuler.Precision);
			Assert.Equal("pw", ((ImGearARTEncryption)read.MarkGet(secretId)).Password);
			string group = null;
			read.FindEntryByIdWithGroup(polyId, ref group);
			Assert.Equal("lines", group);
		}

		[Fact]
		public void OtherStreamsAndMissingPagesLeaveThePageEmpty()
		{
			MemoryStream junk = new MemoryStream(new byte[200]);
			Assert.False(ArtPageWriter.IsArtStream(junk));
			Assert.Null(ArtPageWriter.BuildPageIndex(junk));
			ImGearARTPage page = new ImGearARTPage();
			new ArtPageWriter().LoadPages(page, junk, 0);
			Assert.Equal(0, page.MarkCount);

			int lineId, rectId;
			MemoryStream stream = new MemoryStream();
			new ArtPageWriter().SavePages(LineAndRectangle(out lineId, out rectId), stream, 0, ImGearSavingModes.OVERWRITE, false);
			stream.Position = 0;
			new ArtPageWriter().LoadPages(page, stream, 1);
			Assert.Equal(0, page.MarkCount);
		}

		[Fact]
		public void StatisticsOfARectangleAndALineInInches()
		{
			// 300 by 150 pixels at 300 dpi: 1 by 0.5 inches.
			ImGearARTRectangle rect = new ImGearARTRectangle(new ImGearRectangle(0, 0, 300, 150), null);
			ImGearARTMarkStatistics stats = new ImGearARTMarkStatistics(rect);
			stats.Resolution = new ImGearResolution(300, 1, 300, 1, ImGearResolutionUnits.INCHES);
			stats.Unit = ImGearARTMeasurementUnit.Inch;
			Assert.Equal(0.5, stats.Area, 3);
			Assert.Equal(3.0, stats.Perimeter, 3);
			Assert.Equal(0.0, stats.Length, 3);

			ImGearARTLine line = new ImGearARTLine(new ImGearPoint(0, 0), new ImGearPoint(300, 400), new ImGearRGBQuad(0, 0, 0));
			ImGearARTMarkStatistics lineStats = new ImGearARTMarkStatistics(line);
			Assert.Equal(500.0, lineStats.Length, 3);
			lineStats.Resolution = new ImGearResolution(300, 1, 300, 1, ImGearResolutionUnits.INCHES);
			lineStats.Unit = ImGearARTMeasurementUnit.Inch;
			Assert.Equal(5.0 / 3.0, lineStats.Length, 3);

			// A straight three-point curve, 600 pixels long: 2 inches, each segment measured in inches.
			ImGearARTCurve curve = new ImGearARTCurve();
			curve.Tension = 0f;
			curve.AddPointAt(new ImGearPoint(0, 0));
			curve.AddPointAt(new ImGearPoint(300, 0));
			curve.AddPointAt(new ImGearPoint(600, 0));
			ImGearARTMarkStatistics curveStats = new ImGearARTMarkStatistics(curve);
			curveStats.Resolution = new ImGearResolution(300, 1, 300, 1, ImGearResolutionUnits.INCHES);
			curveStats.Unit = ImGearARTMeasurementUnit.Inch;
			Assert.Equal(2.0, curveStats.Length, 2);

#pragma warning disable 618
			ImGearARTShapeMarkStat shape = (ImGearARTShapeMarkStat)ImGearARTMarkStat.Create(rect);
			Assert.Equal(300.0 * 150.0, shape.Area);
			Assert.Equal(900.0, shape.Perimeter);
			Assert.Equal(500.0, ((ImGearARTLineMarkStat)ImGearARTMarkStat.Create(line)).Length, 3);
#pragma warning restore 618
		}

		[Fact]
		public void CoordinatesConvertThroughTheDisplayAndLayoutFollowsOrientation()
		{
			// A 4 by 4 page fitted into an 8 by 8 view: each image pixel is 2 device pixels.
			ImGearPageDisplay display = new ImGearPageDisplay(GrayPage(4, 4, 0));
			View view = new View(8, 8, false);
			ImGearARTPage page = new ImGearARTPage();
			ImGearPoint[] points = { new ImGearPoint(1, 2) };
			page.ConvertCoordinates(view, (IImGearPageDisplay)display, ImGearCoordConvModes.IMAGE_TO_DEVICE, points);
			Assert.Equal(new ImGearPoint(2, 4), points[0]);
			page.ConvertCoordinates(view, (IImGearPageDisplay)display, ImGearCoordConvModes.DEVICE_TO_IMAGE, points);
			Assert.Equal(new ImGearPoint(1, 2), points[0]);
			using (Bitmap bitmap = new Bitmap(8, 8))
			using (Graphics graphics = Graphics.FromImage(bitmap))
			{
				points[0] = new ImGearPoint(3, 1);
				page.ConvertCoordinates(view, display, graphics, ImGearCoordConvModes.IMAGE_TO_DEVICE, points);
				Assert.Equal(new ImGearPoint(6, 2), points[0]);

				// Marks mirrored left to right: image (1, 2) is device (6, 4) for both overloads,
				// drawing and hit testing.
				page.Orientation = new ImGearOrientation(ImGearOrientationModes.TOP_RIGHT);
				ImGearARTFilledRectangle dot = new ImGearARTFilledRectangle();
				dot.Bounds = new ImGearRectangle(1, 2, 1, 1);
				int id = page.AddMark(dot, ImGearARTCoordinatesType.IMAGE_COORD);
				points[0] = new ImGearPoint(1, 2);
				ImGearPoint[] mirrored = { points[0] };
				page.ConvertCoordinates(view, (IImGearPageDisplay)display, ImGearCoordConvModes.IMAGE_TO_DEVICE, points);
				page.ConvertCoordinates(view, display, graphics, ImGearCoordConvModes.IMAGE_TO_DEVICE, mirrored);
				Assert.Equal(new ImGearPoint(6, 4), points[0]);
				Assert.Equal(new ImGearPoint(6, 4), mirrored[0]);
				graphics.Clear(Color.White);
				page.DrawMarks(view, display, new IGGraphics(graphics, view), 0, 0, false, null, 0);
				Assert.Equal(Color.FromArgb(0, 0, 0), bitmap.GetPixel(6, 4));
				Assert.Equal(Color.FromArgb(255, 255, 255), bitmap.GetPixel(2, 4));
				Assert.Equal(id, page.HitTest(new ImGearPoint(6, 4), view, display, graphics, 0, 0));
				Assert.Equal(-1, page.HitTest(new ImGearPoint(0, 4), view, display, graphics, 0, 0));

				// Marks transposed: image (1, 2) is device (4, 2) and converts back.
				page.Orientation = new ImGearOrientation(ImGearOrientationModes.LEFT_TOP);
				points[0] = new ImGearPoint(1, 2);
				page.ConvertCoordinates(view, (IImGearPageDisplay)display, ImGearCoordConvModes.IMAGE_TO_DEVICE, points);
				Assert.Equal(new ImGearPoint(4, 2), points[0]);
				page.ConvertCoordinates(view, (IImGearPageDisplay)display, ImGearCoordConvModes.DEVICE_TO_IMAGE, points);
				Assert.Equal(new ImGearPoint(1, 2), points[0]);
			}

			ViewLayout layout = new ViewLayout();
			Assert.Equal(ImGearFitModes.ACTUAL_SIZE, layout.FitMode);
			layout.Configure(ImGearOrientationModes.RIGHT_TOP, ImGearFitModes.FIT_TO_WIDTH, ImGearAlignmentHModes.LEFT, ImGearAlignmentVModes.TOP);
			Assert.Equal(ImGearAlignmentHModes.RIGHT, layout.HAlignment);
			Assert.Equal(ImGearAlignmentVModes.TOP, layout.VAlignment);
			Assert.Equal(ImGearFitModes.FIT_TO_HEIGHT, layout.FitMode);
			layout.Configure(ImGearOrientationModes.BOTTOM_RIGHT, ImGearFitModes.FIT_TO_WIDTH, ImGearAlignmentHModes.LEFT, ImGearAlignmentVModes.CENTER);
			Assert.Equal(ImGearAlignmentHModes.RIGHT, layout.HAlignment);
			Assert.Equal(ImGearAlignmentVModes.CENTER, layout.VAlignment);
			Assert.Equal(ImGearFitModes.FIT_TO_WIDTH, layout.FitMode);
		}

		[Fact]
		public void BurnInPaintsUnderAFilledRectangleAndEncryptionScramblesTheImage()
		{
			int lineId, rectId;
			ImGearARTPage page = LineAndRectangle(out lineId, out rectId);
			ImGearRasterPage image = GrayPage(64, 64, 0);
			using (Bitmap bitmap = new Bitmap(64, 64))
			using (Graphics graphics = Graphics.FromImage(bitmap))
			{
				graphics.Clear(Color.White);
				page.BurnInMarks(image, bitmap, null, null, new IGGraphics(graphics, null), ImGearARTBurnInOptions.ALL | ImGearARTBurnInOptions.DELETE_MARKS, null);
				Assert.Equal(Color.FromArgb(255, 0, 0), bitmap.GetPixel(20, 15));
				Assert.Equal(Color.FromArgb(0, 0, 255), bitmap.GetPixel(20, 3));
				Assert.Equal(Color.FromArgb(255, 255, 255), bitmap.GetPixel(50, 50));
			}
			// DELETE_MARKS removes what was burned in.
			Assert.Equal(0, page.MarkCount);

			// Drawing through a display: the 16 by 16 page is shown at twice its size.
			page = LineAndRectangle(out lineId, out rectId);
			ImGearPageDisplay display = new ImGearPageDisplay(GrayPage(16, 16, 0));
			display.Layout.FitMode = ImGearFitModes.FIT_TO_DEVICE;
			using (Bitmap bitmap = new Bitmap(32, 32))
			using (Graphics graphics = Graphics.FromImage(bitmap))
			{
				graphics.Clear(Color.White);
				page.MarkSetCoordType(lineId, ImGearARTCoordinatesType.DEVICE_COORD);
				page.DrawMarks(new View(32, 32, false), display, new IGGraphics(graphics, null), 0, 0, false, null, 0);
				Assert.Equal(Color.FromArgb(255, 0, 0), bitmap.GetPixel(25, 25));
				Assert.Equal(Color.FromArgb(255, 255, 255), bitmap.GetPixel(15, 15));
				// The device-coordinate line is drawn where it says.
				Assert.Equal(Color.FromArgb(0, 0, 255), bitmap.GetPixel(20, 3));
			}

			ImGearRasterPage original = GrayPage(16, 16, 10);
			ImGearRasterPage target = GrayPage(16, 16, 10);
			ImGearARTPage secret = new ImGearARTPage();
			secret.AddMark(new ImGearARTEncryption(new ImGearRectangle(0, 0, 8, 8), "password"), ImGearARTCoordinatesType.IMAGE_COORD);
			secret.ApplyToImage(target);
			byte[] before = (byte[])((ColorDib)original.DIB).m_Pixels, after = (byte[])((ColorDib)target.DIB).m_Pixels;
			ColorDib dib = (ColorDib)target.DIB;
			bool inside = false, outside = false;
			for (int y = 0; y < 16; y++)
				for (int x = 0; x < 16; x++)
				{
					int at = dib.GetRowOffset(y) + x;
					if (before[at] != after[at])
					{
						if (x < 8 && y < 8) inside = true; else outside = true;
					}
				}
			Assert.True(inside);
			Assert.False(outside);
		}

		[Fact]
		public void HitTestFindsTheFrontmostVisibleMark()
		{
			int lineId, rectId;
			ImGearARTPage page = LineAndRectangle(out lineId, out rectId);
			ImGearPageDisplay display = new ImGearPageDisplay(GrayPage(64, 64, 0));
			display.Layout.FitMode = ImGearFitModes.ACTUAL_SIZE;
			View view = new View(64, 64, false);
			using (Bitmap bitmap = new Bitmap(64, 64))
			using (Graphics graphics = Graphics.FromImage(bitmap))
			{
				Assert.Equal(rectId, page.HitTest(new ImGearPoint(15, 15), view, display, graphics, 0, 0));
				Assert.Equal(lineId, page.HitTest(new ImGearPoint(20, 4), view, display, graphics, 0, 0));
				Assert.Equal(-1, page.HitTest(new ImGearPoint(50, 50), view, display, graphics, 0, 0));
				// Offsets shift the page on the surface.
				Assert.Equal(rectId, page.HitTest(new ImGearPoint(35, 35), view, display, graphics, 20, 20));

				// An ellipse over the rectangle wins while on top and visible.
				ImGearARTEllipse ellipse = new ImGearARTEllipse();
				ellipse.Bounds = new ImGearRectangle(12, 12, 10, 6);
				int ellipseId = page.AddMark(ellipse, ImGearARTCoordinatesType.IMAGE_COORD);
				Assert.Equal(ellipseId, page.HitTest(new ImGearPoint(17, 15), view, display, graphics, 0, 0));
				page.MarkGet(ellipseId).Visible = false;
				Assert.Equal(rectId, page.HitTest(new ImGearPoint(17, 15), view, display, graphics, 0, 0));
			}
		}

		[Fact]
		public void CopyAndCutCollectMarksAndPasteAppendsThemWithNewIds()
		{
			int lineId, rectId;
			ImGearARTPage page = LineAndRectangle(out lineId, out rectId);
			// What MarkCopy puts on the clipboard and PasteMarks reads back.
			ImGearARTPage copy = ImGearARTPage.CollectMarkIdsIntoPage(page, new[] { rectId }, false);
			MemoryStream clip = new MemoryStream();
			ArtPageLoader.WritePageXml(copy, clip);
			clip.Position = 0;
			ImGearARTPage pasted = ArtPageLoader.DeserializePage(clip, 0);
			Assert.Equal(2, page.MarkCount);
			ImGearARTPage.AppendMarks(page, pasted);
			Assert.Equal(3, page.MarkCount);
			ImGearARTRectangle second = (ImGearARTRectangle)page.MarkGet(2);
			Assert.Equal(new ImGearRectangle(10, 10, 20, 10), second.Bounds);
			Assert.Equal(3, page.Groups[1].Count + page.Groups[0].Count);

			// Cut removes the marks from the page; nothing found gives no page.
			ImGearARTPage cut = ImGearARTPage.CollectMarkIdsIntoPage(page, new[] { lineId }, true);
			Assert.Equal(1, cut.MarkCount);
			Assert.False(page.MarkIsValid(lineId));
			Assert.Null(ImGearARTPage.CollectMarkIdsIntoPage(page, new[] { 99 }, false));
			ImGearARTPage extracted = ImGearARTPage.ExtractGroup(page.Groups[1], true);
			Assert.Equal(2, extracted.MarkCount);
			Assert.Equal(0, page.MarkCount);
		}
	}
}
