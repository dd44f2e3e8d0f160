/*
 * Walks a binary metafile element by element and routes each element code to a handler that reads
 * its parameters into the data behind handle. Each pass reads a header word that yields the code
 * and a parameter length, runs the matching handler, then repositions the stream. Handlers that
 * read their own parameters leave the stream where they stop; for all others the loop seeks past
 * the parameters from the recorded start, so a handler that reads too little or too much cannot
 * shift the next header. Byte counts gathered this way let a caller bound the walk with limit,
 * while end, picture and clip elements can end it early.
 */
using ToolkitModules;
using FormatCapabilities;

namespace App.Dxf.Arcs
{
	internal partial class VectorEntityReader : ElementHandlerBase
	{
		/// <summary>
		/// Reads metafile elements one after another and passes each to its handler.
		/// </summary>
		/// <param name="reader"> The input stream to use to read metafile records. </param>
		/// <param name="handle"> Internal data handle to store retrieved information while reading the metafile. </param>
		/// <param name="limit"> Number of bytes to read; a negative value reads until an end element. </param>
		private void ParseElement(FileHandle reader, nint handle, int limit)
		{
			// Filled by ReadMaskedUInt16 through ref on each pass; it holds the parameter length
			// of the current element only.
			ushort length = 0;
			// Running byte total compared with limit; for skipped elements it covers the header
			// word, the padded parameters and any pad byte.
			int consumed = 0;
			bool keepReading = true;
			// Set only when a clip rectangle must be left for a later call; it makes the method
			// return at once without counting that element.
			bool stopRequested = false;
			while (keepReading)
			{
				// True means the loop, not the handler, decides where the next element starts, by
				// seeking from start. The three cases that set it to false trust the stream
				// position their handler leaves.
				bool skipParameters = true;
				ushort code = ReadMaskedUInt16(reader, ref length);
				// Position just after the header, used both to measure what a self-positioning
				// handler consumed and as the base for skipping parameters.
				int start = (int) reader.Position;
				// Codes with no case fall through with skipParameters still true, so unknown
				// elements are skipped by their length and the walk goes on.
				switch ((MetafileElementCode) code)
				{
				// Both end elements stop the loop; their parameters are still skipped and counted
				// below before the method returns.
				case MetafileElementCode.END_METAFILE:
				case MetafileElementCode.END_SEGMENT:
					keepReading = false;
					break;
				case MetafileElementCode.BEGIN_PICTURE:
					// The handler's result decides whether reading continues, and because it
					// positions the stream itself its bytes are measured from start rather than
					// skipped.
					keepReading = TrySkipToPicture(reader, length, handle);
					skipParameters = false;
					break;
				case MetafileElementCode.BEGIN_PICTURE_BODY:
					// Only clears the waiting flag; the element has no parameters read here.
					awaitingPictureBody = false;
					break;
				case MetafileElementCode.END_PICTURE:
					// The top-priority entry is chosen once the picture ends, after all segment
					// priorities in it have been read.
					SelectTopPriorityEntry(reader, length, handle);
					keepReading = false;
					break;
				case MetafileElementCode.BEGIN_SEGMENT:
					// ReadSegment leaves the stream where it stopped, so its consumption is
					// measured rather than skipped.
					ReadSegment(reader, length, handle);
					skipParameters = false;
					break;
				case MetafileElementCode.BEGIN_FIGURE:
					CreateFigure(reader, length, handle);
					break;
				case MetafileElementCode.END_FIGURE:
					ClearFigure(reader, length, handle);
					break;
				case MetafileElementCode.BEGIN_TILE_ARRAY:
					ReadLayoutSettings(reader, length, handle);
					break;
				case MetafileElementCode.END_TILE_ARRAY:
					ClearArrayBlock(reader, length, handle);
					break;
				case MetafileElementCode.METAFILE_VERSION:
					ReadSingleWord(reader, length, handle);
					break;
				case MetafileElementCode.VDC_TYPE:
					ReadVdcType(reader, length, handle);
					break;
				case MetafileElementCode.INTEGER_PRECISION:
					ReadIntegerPrecision(reader, length, handle);
					break;
				case MetafileElementCode.REAL_PRECISION:
					ReadRealPrecision(reader, length, handle);
					break;
				case MetafileElementCode.INDEX_PRECISION:
					ReadIndexPrecision(reader, length, handle);
					break;
				case MetafileElementCode.COLOR_PRECISION:
					ReadColorPrecision(reader, length, handle);
					break;
				case MetafileElementCode.COLOR_INDEX_PRECISION:
					ReadColorIndexPrecision(reader, length, handle);
					break;
				case MetafileElementCode.MAXIMUM_COLOUR_INDEX:
					ReadMaximumColorIndex(reader, length, handle);
					break;
				case MetafileElementCode.METAFILE_DEFAULTS_REPLACEMENT:
					ReadFlaggedPass(reader, length, handle);
					break;
				case MetafileElementCode.FONT_LIST:
					ReadStringRecord(reader, length, handle);
					break;
				case MetafileElementCode.COLOR_MODEL:
					ReadColorModel(reader, length, handle);
					break;
				case MetafileElementCode.SCALING_MODE:
					// handle is passed by ref here and for VDC_EXTENT, so these handlers may
					// replace it, and every later element in this call then uses the new value.
					SkipRecordWord(reader, length, ref handle);
					break;
				case MetafileElementCode.COLOR_SELECTION_MODE:
					ReadColorSelectionMode(reader, length, handle);
					break;
				case MetafileElementCode.LINE_WIDTH_SPECIFICATION_MODE:
					ReadLineWidthMode(reader, length, handle);
					break;
				case MetafileElementCode.MARKER_SIZE_SPECIFICATION_MODE:
					ReadMarkerSizeMode(reader, length, handle);
					break;
				case MetafileElementCode.EDGE_WIDTH_SPECIFICATION_MODE:
					ReadEdgeWidthMode(reader, length, handle);
					break;
				case MetafileElementCode.VDC_EXTENT:
					ReadVdcExtent(reader, length, ref handle);
					break;
				case MetafileElementCode.BACKGROUND_COLOUR:
					ReadBackgroundColor(reader, length, handle);
					break;
				case MetafileElementCode.LINE_REPRESENTATION:
					ReadLineList(reader, length, handle);
					break;
				case MetafileElementCode.MARKER_REPRESENTATION:
					ReadMarkerList(reader, length, handle);
					break;
				case MetafileElementCode.TEXT_REPRESENTATION:
					ReadTextList(reader, length, handle);
					break;
				case MetafileElementCode.FILL_REPRESENTATION:
					ReadFillList(reader, length, handle);
					break;
				case MetafileElementCode.EDGE_REPRESENTATION:
					ReadEdgeList(reader, length, handle);
					break;
				case MetafileElementCode.INTERIOR_STYLE_SPECIFICATION_MODE:
					ReadIntegerValue(reader, length, handle);
					break;
				case MetafileElementCode.LINE_AND_EDGE_TYPE_DEFINITION:
					ReadLinePattern(reader, length, handle);
					break;
				case MetafileElementCode.VDC_INTEGER_PRECISION:
					ReadVdcIntegerPrecision(reader, length, handle);
					break;
				case MetafileElementCode.VDC_REAL_PRECISION:
					ReadVdcRealPrecision(reader, length, handle);
					break;
				case MetafileElementCode.CLIP_RECTANGLE:
					// The flag makes the first clip rectangle met act as a stop point rather than
					// being processed.
					if (stopAtClipRectangle)
					{
						stopAtClipRectangle = false;
						// Moves back by the size of the header word so the next read starts on
						// this same element again; the flag is already cleared, so that next read
						// goes to the else branch.
						reader.Seek(-2L, StreamPosition.CURRENT);
						stopRequested = true;
					}
					else
					{
						// A clip rectangle that is processed creates the viewport and ends this
						// walk.
						CreateViewportAndBlock(reader, length, handle);
						skipParameters = false;
						keepReading = false;
					}
					break;
				case MetafileElementCode.NEW_REGION:
					StartNewRegion(reader, length, handle);
					break;
				case MetafileElementCode.TRANSPARENT_CELL_COLOR:
					StoreColorEntry(reader, length, handle);
					break;
				case MetafileElementCode.POLYLINE:
					EmitPolyline(reader, length, handle, false);
					break;
				case MetafileElementCode.DISJOINT_POLYLINE:
					EmitPolyline(reader, length, handle, true);
					break;
				case MetafileElementCode.POLYMARKER:
					ReadPolymarker(reader, length, handle);
					break;
				case MetafileElementCode.TEXT:
				case MetafileElementCode.RESTRICTED_TEXT:
				case MetafileElementCode.APPEND_TEXT:
					// The element code is passed on so one handler can tell plain, restricted and
					// appended text apart; the arc, spline and tile cases below do the same.
					RenderText(reader, length, handle, code);
					break;
				case MetafileElementCode.POLYGON:
					ParsePolylineRecords(reader, length, handle);
					break;
				case MetafileElementCode.POLYGONSET:
					ParsePolylineExRecords(reader, length, handle);
					break;
				case MetafileElementCode.CELL_ARRAY:
					ReadRasterColors(reader, length, handle);
					break;
				case MetafileElementCode.RECTANGLE:
					ParseRectangleRecords(reader, length, handle);
					break;
				case MetafileElementCode.CIRCLE:
					ParseEllipseRecords(reader, length, handle);
					break;
				case MetafileElementCode.CIRCULAR_ARC_3_POINT:
				case MetafileElementCode.CIRCULAR_ARC_3_POINT_CLOSE:
					ReadThreePointArc(reader, length, handle, code);
					break;
				case MetafileElementCode.CIRCULAR_ARC_CENTRE:
				case MetafileElementCode.CIRCULAR_ARC_CENTRE_CLOSE:
				case MetafileElementCode.CIRCULAR_ARC_CENTRE_REVERSED:
					ReadCenterAngleArc(reader, length, handle, code);
					break;
				case MetafileElementCode.ELLIPSE:
					ReadEllipse(reader, length, handle);
					break;
				case MetafileElementCode.ELLIPTICAL_ARC:
				case MetafileElementCode.ELLIPTICAL_ARC_CLOSE:
					ReadEllipticalArc(reader, length, handle, code);
					break;
				case MetafileElementCode.CONNECTING_EDGE:
					CreateConnection(reader, length, handle);
					break;
				case MetafileElementCode.NON_UNIFORM_B_SPLINE:
				case MetafileElementCode.NON_UNIFORM_RATIONAL_B_SPLINE:
					AddNurbsCurveEntity(reader, length, handle, code);
					break;
				case MetafileElementCode.POLYBEZIER:
					AddBezierCurveEntity(reader, length, handle);
					break;
				case MetafileElementCode.BITONAL_TILE:
				case MetafileElementCode.TILE:
					RenderTileGrid(reader, length, handle, code);
					break;
				case MetafileElementCode.LINE_BUNDLE_INDEX:
					ReadLineBundleIndex(reader, length, handle);
					break;
				case MetafileElementCode.LINE_TYPE:
					ReadLineType(reader, length, handle);
					break;
				case MetafileElementCode.LINE_WIDTH:
					ReadLineWidth(reader, length, handle);
					break;
				case MetafileElementCode.LINE_COLOR:
					ReadLineColor(reader, length, handle);
					break;
				case MetafileElementCode.MARKER_BUNDLE_INDEX:
					SetMarkerBundleIndex(reader, length, handle);
					break;
				case MetafileElementCode.MARKER_TYPE:
					SetMarkerType(reader, length, handle);
					break;
				case MetafileElementCode.MARKER_SIZE:
					ReadMarkerSize(reader, length, handle);
					break;
				case MetafileElementCode.MARKER_COLOR:
					ReadMarkerColor(reader, length, handle);
					break;
				case MetafileElementCode.TEXT_BUNDLE_INDEX:
					ReadTextBundleIndex(reader, length, handle);
					break;
				case MetafileElementCode.TEXT_FONT_INDEX:
					ReadTextFont(reader, length, handle);
					break;
				case MetafileElementCode.CHARACTER_EXPANSION_FACTOR:
					ReadTextExpansion(reader, length, handle);
					break;
				case MetafileElementCode.CHARACTER_SPACING:
					ReadTextSpacing(reader, length, handle);
					break;
				case MetafileElementCode.TEXT_COLOR:
					ReadTextColor(reader, length, handle);
					break;
				case MetafileElementCode.CHARACTER_HEIGHT:
					ReadTextHeight(reader, length, handle);
					break;
				case MetafileElementCode.CHARACTER_ORIENTATION:
					ReadTextOrientation(reader, length, handle);
					break;
				case MetafileElementCode.TEXT_PATH:
					ReadTextPath(reader, length, handle);
					break;
				case MetafileElementCode.TEXT_ALIGNMENT:
					ReadTextAlignment(reader, length, handle);
					break;
				case MetafileElementCode.FILL_BUNDLE_INDEX:
					ReadPolygonFillBundleIndex(reader, length, handle);
					break;
				case MetafileElementCode.INTERIOR_STYLE:
					ReadPolygonInteriorStyle(reader, length, handle);
					break;
				case MetafileElementCode.FILL_COLOR:
					ReadPolygonFillColor(reader, length, handle);
					break;
				case MetafileElementCode.HATCH_INDEX:
					ReadPolygonHatchIndex(reader, length, handle);
					break;
				case MetafileElementCode.EDGE_BUNDLE_INDEX:
					ReadPolygonEdgeBundleIndex(reader, length, handle);
					break;
				case MetafileElementCode.EDGE_TYPE:
					ReadPolygonEdgeType(reader, length, handle);
					break;
				case MetafileElementCode.EDGE_WIDTH:
					ReadPolygonEdgeWidth(reader, length, handle);
					break;
				case MetafileElementCode.EDGE_COLOR:
					ReadPolygonEdgeColor(reader, length, handle);
					break;
				case MetafileElementCode.EDGE_VISIBILITY:
					ReadPolygonEdgeVisibility(reader, length, handle);
					break;
				case MetafileElementCode.PATTERN_TABLE:
					SkipIgnoredRecord(reader, length, handle);
					break;
				case MetafileElementCode.COLOR_TABLE:
					ReadColorMap(reader, length, handle);
					break;
				case MetafileElementCode.ASPECT_SOURCE_FLAGS:
					ReadAttributeTable(reader, length, handle);
					break;
				case MetafileElementCode.RESTRICTED_TEXT_TYPE:
					ReadTextRestrictType(reader, length, handle);
					break;
				case MetafileElementCode.COPY_SEGMENT:
					AddBlockEntity(reader, length, handle);
					break;
				case MetafileElementCode.SEGMENT_DISPLAY_PRIORITY:
					ReadAliasPriorities(reader, length, handle);
					break;
				}

				// Returns before any counting, so the rewound clip rectangle adds nothing to
				// consumed.
				if (stopRequested)
				{
					return;
				}

				if (!skipParameters)
				{
					// Counts the bytes the handler advanced past start; the header word is not
					// added here.
					consumed += (int) (reader.Position - start);
				}
				else
				{
					// The 2 bytes are the header word read by ReadMaskedUInt16.
					consumed += 2;
					// Parameters are padded to an even byte count, so an odd length gains one
					// byte: 5 becomes 6, 30 stays 30.
					length += (ushort) (length % 2);
					// Short form: the parameters follow directly, e.g. start 100 and length 6
					// seeks to 106 and adds 6. A length of 31 pads to 32, so it always takes the
					// long form.
					if (length < 31)
					{
						reader.Seek(start + length, StreamPosition.BEGIN);
						consumed += length;
					}
					else
					{
						// Long form: the parameters are split into partitions, each led by its own length word.
						int total = 0;
						// Goes back to start because the handler may already have moved past the
						// first partition header.
						reader.Seek(start, StreamPosition.BEGIN);
						ushort partitionHeader;
						do
						{
							partitionHeader = (ushort) ReadInt16Value(reader);
							// Low 15 bits give the partition's byte count; bit 15 set means
							// another partition follows. Headers 0x8010 then 0x0005 skip 16 and
							// then 5 bytes, for a total of 21.
							int partitionLength = partitionHeader & 0x7FFF;
							reader.Seek(partitionLength, StreamPosition.CURRENT);
							total += partitionLength;
						}
						while ((partitionHeader & 0x8000) != 0);

						// Only the partition bytes are added here, not the partition header words.
						consumed += total;
						// An odd total is followed by one pad byte, so 21 seeks one more and
						// counts 22.
						if ((total & 1) != 0)
						{
							reader.Seek(1L, StreamPosition.CURRENT);
							consumed++;
						}
					}
				}

				// A negative limit never stops here, so only end, picture or clip elements end the
				// walk; otherwise the method returns once the count reaches limit, even partway
				// past it.
				if (limit >= 0 && consumed >= limit)
				{
					return;
				}
			}
		}
	}
}
