/*
 * Turns marker attributes, polymarkers, cell arrays, tiled images and named segments from a binary
 * element stream into entities of the vector drawing. Each handler gets the reader, the element's
 * short length and the handle of the parent block. When that length is 31 or more, a 16-bit length
 * word follows; in such a word the low 15 bits give the part size and bit 0x8000 says another part
 * follows. ReadLayoutSettings stores tile-array state that each later RenderTileGrid call reads
 * and advances, and ReadSegment appends to the shared entries table before parsing the segment's
 * nested elements into a new block.
 */
using System;
using System.IO;
using ImageGear.Core;

namespace App.Dxf.Arcs
{
	internal partial class VectorEntityReader : ElementHandlerBase
	{
		#region !--- Marker Attributes ---!
		private void ReadMarkerSize(ToolkitModules.FileHandle reader, int length, IntPtr handle)
		{
			// A short length of 31 or more means the real length follows as a 16-bit word; the
			// value is read to keep the stream in step even where it is not used later.
			if (length >= 31)
				length = (ushort)ReadInt16Value(reader);

			// While defaults are being read, only the default size changes and no range check is
			// made.
			if (InDefaults) {
				defaultAttributes.marker.size = ReadScaledFloat(reader);
				return;
			}

			currentAttributes.marker.size = ReadScaledFloat(reader);
			// Sizes wider than the VDC extent plus one fall back to the default; with extleft 0
			// and extright 100, any size above 101 is replaced.
			if (currentAttributes.marker.size > currentAttributes.vdc.extright - currentAttributes.vdc.extleft + 1f)
				currentAttributes.marker.size = defaultAttributes.marker.size;
		}

		private void ReadMarkerColor(ToolkitModules.FileHandle reader, int length, IntPtr handle)
		{
			if (length >= 31)
				length = (ushort)ReadInt16Value(reader);

			// The colour goes into the default or the current marker attributes, whichever
			// InDefaults selects.
			if (InDefaults)
				ReadColor(reader, ref defaultAttributes.marker.color);
			else ReadColor(reader, ref currentAttributes.marker.color);
		}
		#endregion

		#region !--- Marker Blocks ---!
		private void ReadPolymarker(ToolkitModules.FileHandle reader, int length, IntPtr handle)
		{
			// One marker entity is created and the same handle is added to the block made for each
			// point, so every point shares it.
			IntPtr marker = CreateMarkerEntity();
			IntPtr insert = IntPtr.Zero;
			IntPtr container = IntPtr.Zero;
			IntPtr blockContainer = IntPtr.Zero;
			ImageGear.Vector.ImGearVectorPoint3D point;
			point.m_z = 0.0F;

			Dwf.NativeVectorMethods.BlockGetEntityCont(handle, ref container);

			if (length >= 31)
				length = (ushort)ReadInt16Value(reader);

			while (true) {
				long l = reader.Position;
				int n = length & 0x7FFF;
				// Coordinate pairs are read until the current part's byte count is used up; a
				// 15-bit count of 16 gives two pairs when each scaled float takes 4 bytes.
				while (reader.Position - l < n) {
					// Each point gets its own block holding the shared marker, moved to the point
					// and added to the parent container.
					Dwf.NativeVectorMethods.DrwngCreateEntity(drawing, ImageGear.Vector.ImGearVectEntities.BLOCK, App.Plotting.LineNames.GetString(1539843552), ref insert);
					Dwf.NativeVectorMethods.BlockGetEntityCont(insert, ref blockContainer);
					Dwf.NativeVectorMethods.EntContAddEntity(blockContainer, marker);
					point.m_x = ReadScaledFloat(reader);
					point.m_y = ReadScaledFloat(reader);
					Dwf.NativeVectorMethods.EntMove(insert, point.m_x, point.m_y, point.m_z, 0);
					Dwf.NativeVectorMethods.EntContAddEntity(container, insert);
				}
				// Without the continuation bit the point list ends; otherwise the next part's
				// length word is read and the loop continues.
				if ((length & 0x8000) == 0)
					break;
				length = (ushort)ReadInt16Value(reader);
			}
		}
		#endregion

		#region !--- Cell Array ---!
		private void ReadRasterColors(ToolkitModules.FileHandle reader, int length, IntPtr handle)
		{
			IntPtr raster = IntPtr.Zero;
			IntPtr container = IntPtr.Zero;
			ImageGear.Vector.ImGearVectorPoint3D ffdd = default(ImageGear.Vector.ImGearVectorPoint3D);
			ffdd.m_z = 0.0F;
			Dwf.NativeVectorMethods.BlockGetEntityCont(handle, ref container);
			Dwf.NativeVectorMethods.DrwngCreateEntity(drawing, ImageGear.Vector.ImGearVectEntities.RASTER, App.Plotting.LineNames.GetString(1539843567), ref raster);
			Dwf.NativeVectorMethods.EntContAddEntity(container, raster);
			bool hasTransparency = false;

			if (length >= 31)
				length = (ushort)ReadInt16Value(reader);

			long dataPosition = reader.Position;
			float xPage1 = ReadScaledFloat(reader);
			float yPage1 = ReadScaledFloat(reader);
			float xPage2 = ReadScaledFloat(reader);
			float yPage2 = ReadScaledFloat(reader);
			float xPage3 = ReadScaledFloat(reader);
			float yPage3 = ReadScaledFloat(reader);
			// The fourth corner completes a parallelogram: P4 = P2 - (P3 - P1), so P1 (0,10), P2
			// (20,0), P3 (20,10) give P4 (0,0).
			float xPage4 = xPage2 - (xPage3 - xPage1);
			float yPage4 = yPage2 - (yPage3 - yPage1);
			int toltalWidth = ReadVariableInt(reader, integerPrecision);
			int toltalHeight = ReadVariableInt(reader, integerPrecision);
			// Negative sizes or a cell count above int.MaxValue stop the read before the colour
			// array is allocated.
			if (toltalWidth < 0 || toltalHeight < 0 || (long)toltalWidth * toltalHeight > int.MaxValue)
				throw new InvalidDataException();
			ImageGear.Vector.ImGearVectorColor[] imageData = new ImageGear.Vector.ImGearVectorColor[toltalWidth * toltalHeight];
			Dwf.NativeVectorMethods.RasterInit(raster, toltalWidth, toltalHeight);

			// P1 is used as top-left, P3 as top-right, P2 as bottom-right and the derived P4 as
			// bottom-left.
			ffdd.m_x = xPage1; // TL
			ffdd.m_y = yPage1;
			Dwf.NativeVectorMethods.RasterSetLeftTopValueAlt(raster, ref ffdd);
			ffdd.m_x = xPage3; // TR
			ffdd.m_y = yPage3;
			Dwf.NativeVectorMethods.RasterSetRightTopValueAlt(raster, ref ffdd);
			ffdd.m_x = xPage2; // BR
			ffdd.m_y = yPage2;
			Dwf.NativeVectorMethods.RasterSetRightBottomValueAlt(raster, ref ffdd);
			ffdd.m_x = xPage4; // BL
			ffdd.m_y = yPage4;
			Dwf.NativeVectorMethods.RasterSetLeftBottomValueAlt(raster, ref ffdd);

			int pointsOnLine = toltalWidth * toltalHeight;

			int localPrecision = ReadVariableInt(reader, integerPrecision);
			int bitsPerPixel1 = this.colorPrecision;
			int bitsPerPixel2 = this.colorIndexPrecision;
			// A nonzero local precision replaces the direct-colour or the indexed precision,
			// chosen by colorSelectionMode, only for this element; both saved values are put back
			// after the pixels are stored.
			if (0 != localPrecision) {
				if (colorSelectionMode != 0)
					this.colorPrecision = localPrecision;
				else this.colorIndexPrecision = localPrecision;
			}

			int representation = (ushort)ReadInt16Value(reader);
			int partLength = length & 0x7FFF;
			// Sub-byte precisions still count as one byte per colour for the boundary checks
			// below.
			int bytesPerColor = (colorSelectionMode != 0 ? this.colorPrecision : this.colorIndexPrecision) / 8;
			if (bytesPerColor < 1)
				bytesPerColor = 1;
			// Representation 0 means run-length data, where each colour comes after a 16-bit
			// repeat count; any other value stores one colour per cell with an implied count of 1.
			int runHeaderSize = representation != 0 ? 0 : 2;
			int runUnit = 0;
			ElementHandlerBase.ColorRef colorRef = default(ElementHandlerBase.ColorRef);
			int column = 0;
			int colorIndex = 0;

			while (colorIndex < pointsOnLine) {
				int consumed = (int)(reader.Position - dataPosition);
				if (runHeaderSize == 0)
					runUnit = 1;
				else {
					// If too few bytes are left in this part for a run header, the reader skips to
					// the part's end and loads the next part, or stops when no continuation bit is
					// set.
					if (consumed > partLength - runHeaderSize) {
						reader.Seek(dataPosition + partLength, FormatCapabilities.StreamPosition.BEGIN);
						if ((length & 0x8000) == 0)
							break;
						length = (ushort)ReadInt16Value(reader);
						dataPosition = reader.Position;
						consumed = 0;
						partLength = length & 0x7FFF;
					}
					runUnit = (ushort)ReadInt16Value(reader);
					consumed = (int)(reader.Position - dataPosition);
				}

				// The same move to the next part happens when the remaining bytes cannot hold a
				// colour; here the new part size is rounded up to even.
				if (consumed > partLength - bytesPerColor) {
					if ((length & 0x8000) == 0)
						break;
					length = (ushort)ReadInt16Value(reader);
					dataPosition = reader.Position;
					partLength = length & 0x7FFF;
					partLength += partLength % 2;
				}

				ReadColor(reader, ref colorRef);
				// A non-negative result from FindColorIndex marks the colour as transparent, so
				// its alpha is cleared and the raster later gets a transparent fill.
				int transparentIndex = FindColorIndex(colorSelectionMode, ref colorRef);
				ImageGear.Vector.ImGearVectorColor clr = ToVectorColor(ref colorRef).m_color;
				if (transparentIndex >= 0) {
					hasTransparency = true;
					clr.m_a = 0;
				}

				// A run never writes beyond the cell count, so an oversized final run is cut off.
				for (int run = 0; run < runUnit && colorIndex < pointsOnLine; run++) {
					imageData[colorIndex] = clr;
					++colorIndex;
				}

				column += runUnit;
				// At the end of each row the reader skips one byte when the offset from the part
				// start is odd, so each row ends on an even byte boundary.
				if (column >= toltalWidth) {
					column = 0;
					consumed = (int)(reader.Position - dataPosition);
					if ((consumed & 1) != 0)
						reader.Seek(1L, FormatCapabilities.StreamPosition.CURRENT);
				}
			}

			Dwf.NativeVectorMethods.RasterSetDataValue(raster, imageData);
			this.colorPrecision = bitsPerPixel1;
			this.colorIndexPrecision = bitsPerPixel2;
			if (hasTransparency) {
				ImageGear.Vector.ImGearVectorColorEx fillColor = default(ImageGear.Vector.ImGearVectorColorEx);
				fillColor.m_color.m_a = 0;
				Dwf.NativeVectorMethods.EntSetFillColor(raster, ref fillColor);
			}
		}
		#endregion

		#region !--- Tile Array ---!
		private void ReadLayoutSettings(ToolkitModules.FileHandle reader, int length, IntPtr handle)
		{
			IntPtr block = IntPtr.Zero;
			IntPtr insert = IntPtr.Zero;
			IntPtr container = IntPtr.Zero;
			// The block collects the tile rasters; the insertion places it in the parent, and the
			// block handle is kept in tileArray for RenderTileGrid.
			Dwf.NativeVectorMethods.DrwngCreateEntity(drawing, ImageGear.Vector.ImGearVectEntities.BLOCK, App.Plotting.LineNames.GetString(1539843564), ref block);
			Dwf.NativeVectorMethods.DrwngCreateEntity(drawing, ImageGear.Vector.ImGearVectEntities.INSERTION, App.Plotting.LineNames.GetString(1539843557), ref insert);
			Dwf.NativeVectorMethods.InsertionSetBlockRef(insert, block);
			Dwf.NativeVectorMethods.BlockGetEntityCont(handle, ref container);
			Dwf.NativeVectorMethods.EntContAddEntity(container, insert);
			tileArray.arrayBlock = block;

			if (length >= 31)
				length = (ushort)ReadInt16Value(reader);

			int vdcType = GetVdcPrecision();
			int pointCount = 0;
			float positionX = 0, positionY = 0;
			TryReadPoint(reader, vdcType, ref length, ref pointCount, ref positionX, ref positionY);
			Dwf.NativeVectorMethods.EntMove(insert, positionX, positionY, 0, 0);

			ushort cellPath = (ushort)ReadInt16Value(reader);
			float rotation;
			// Cell path 0, 1 and 2 rotate the insertion by 0, a quarter turn and a half turn; any
			// other value gives three quarter turns.
			switch (cellPath) {
			case 0:
				rotation = 0;
				break;
			case 1:
				rotation = 1.5707964F;
				break;
			case 2:
				rotation = 3.1415927F;
				break;
			default:
				rotation = 4.712389F;
				break;
			}
			Dwf.NativeVectorMethods.EntRotate(insert, rotation, 0, 0, 1, -1);

			tileArray.lineDir = (ushort)ReadInt16Value(reader);
			// A line direction of 1 mirrors the insertion by scaling y by -1.
			if (tileArray.lineDir == 1)
				Dwf.NativeVectorMethods.EntScale(insert, 1, -1, 1, -1);

			tileArray.tilesNumPth = ReadVariableInt(reader, integerPrecision);
			tileArray.tilesNumLine = ReadVariableInt(reader, integerPrecision);
			tileArray.cellsNumPth = ReadVariableInt(reader, integerPrecision);
			tileArray.cellsNumLine = ReadVariableInt(reader, integerPrecision);
			tileArray.cellSizePth = ReadFloatValue(reader, RealPrecision);
			tileArray.cellSizeLine = ReadFloatValue(reader, RealPrecision);
			tileArray.imageOffsetPth = ReadVariableInt(reader, integerPrecision);
			tileArray.imageOffsetLine = ReadVariableInt(reader, integerPrecision);
			tileArray.imageNumPth = ReadVariableInt(reader, integerPrecision);
			tileArray.imageNumLine = ReadVariableInt(reader, integerPrecision);
			// Tile numbering restarts at zero, and each RenderTileGrid call handles the next tile
			// in row order.
			tileArray.curTile = 0;
		}

		private void RenderTileGrid(ToolkitModules.FileHandle reader, int length, IntPtr handle, ushort elementId)
		{
			if (length >= 31)
				length = (ushort)ReadInt16Value(reader);

			// Only the first value is used; the value after it is read and dropped, and the next
			// fields (two colours, or one integer) are also read and dropped.
			int compression = ReadVariableInt(reader, integerPrecision);
			ReadVariableInt(reader, integerPrecision);
			if (elementId == 17280) {
				ElementHandlerBase.ColorRef background = default(ElementHandlerBase.ColorRef);
				ElementHandlerBase.ColorRef foreground = default(ElementHandlerBase.ColorRef);
				ReadColor(reader, ref background);
				ReadColor(reader, ref foreground);
			} else ReadVariableInt(reader, integerPrecision);

			int width = tileArray.cellsNumPth;
			int height = tileArray.cellsNumLine;
			int offsetPath = 0;
			int offsetLine = 0;
			// With 3 tiles per path, tile 4 is in column 1, row 1.
			int tileColumn = tileArray.curTile % tileArray.tilesNumPth;
			int tileRow = tileArray.curTile / tileArray.tilesNumPth;
			int totalPath = tileArray.cellsNumPth * tileArray.tilesNumPth;
			int totalLine = tileArray.cellsNumLine * tileArray.tilesNumLine;

			// The first column is narrowed by the image offset and the last by the overhang past
			// the image; with 64 cells per tile, 3 tiles, offset 10 and 150 image cells, widths
			// are 54, 64 and 32, which add up to 150.
			if (tileColumn == 0) {
				offsetPath = tileArray.imageOffsetPth;
				width -= offsetPath;
			}
			if (tileColumn == tileArray.tilesNumPth - 1)
				width -= totalPath - tileArray.imageNumPth - tileArray.imageOffsetPth;
			if (tileRow == 0) {
				offsetLine = tileArray.imageOffsetLine;
				height -= offsetLine;
			}
			// The row test uses >= so any row past the last one is also trimmed as a last row.
			if (tileRow >= tileArray.tilesNumLine - 1)
				height -= totalLine - tileArray.imageNumLine - tileArray.imageOffsetLine;

			ImGearPage page = null;
			switch (compression) {
			case 2:
			case 3:
			// Compressions 2, 3 and 4 decode one leading byte and then bilevel CCITT data into a
			// 1-bit page with a black and white palette, using Group 4, Group 3 or modified-read
			// decoding in that order.
			case 4: {
					reader.ReadByte();
					Ccitt.BitPackEncoder decoder = new Ccitt.BitPackEncoder(false, false);
					page = new ImGearRasterPage(width, height, new ImGearColorSpace(ImGearColorSpaceIDs.I), new int[] { 1 }, true);
					page.DIB.Palette = new ImGearRGBQuad[2];
					page.DIB.Palette[0].Red = page.DIB.Palette[0].Green = page.DIB.Palette[0].Blue = 0;
					page.DIB.Palette[1].Red = page.DIB.Palette[1].Green = page.DIB.Palette[1].Blue = 255;
					if (compression == 2)
						decoder.DecodeGroup4(reader, 0, page.DIB, height, 0);
					else if (compression == 3)
						decoder.DecodeGroup3(reader, 0, page.DIB, height, 0, true, true, false);
					else decoder.DecodeModifiedRead(reader, 0, page.DIB, height, 0);
					break;
				}
			// Compression 6 reads one more integer and, like any other value, leaves the page
			// null, so the raster is only given a size.
			case 6:
				ReadVariableInt(reader, integerPrecision);
				break;
			}

			IntPtr raster = IntPtr.Zero;
			IntPtr container = IntPtr.Zero;
			Dwf.NativeVectorMethods.DrwngCreateEntity(drawing, ImageGear.Vector.ImGearVectEntities.RASTER, App.Plotting.LineNames.GetString(1539843563), ref raster);
			Dwf.NativeVectorMethods.BlockGetEntityCont(tileArray.arrayBlock, ref container);
			Dwf.NativeVectorMethods.EntContAddEntity(container, raster);
			if (page == null)
				Dwf.NativeVectorMethods.RasterInit(raster, width, height);
			else ImageGear.Vector.ImGearVectorData.AttachPage(raster, page);

			ImageGear.Vector.ImGearVectorPoint3D leftTop = default(ImageGear.Vector.ImGearVectorPoint3D);
			ImageGear.Vector.ImGearVectorPoint3D rightTop = default(ImageGear.Vector.ImGearVectorPoint3D);
			ImageGear.Vector.ImGearVectorPoint3D rightBottom = default(ImageGear.Vector.ImGearVectorPoint3D);
			ImageGear.Vector.ImGearVectorPoint3D leftBottom = default(ImageGear.Vector.ImGearVectorPoint3D);
			// Corners are cell positions divided by the cell size, so the cell size acts as cells
			// per drawing unit.
			leftTop.m_x = (tileColumn * tileArray.cellsNumPth + offsetPath) / tileArray.cellSizePth;
			leftTop.m_y = (tileRow * tileArray.cellsNumLine + offsetLine) / tileArray.cellSizeLine;
			rightTop.m_x = leftTop.m_x + width / tileArray.cellSizePth;
			rightTop.m_y = leftTop.m_y;
			leftBottom.m_x = leftTop.m_x;
			leftBottom.m_y = leftTop.m_y + height / tileArray.cellSizeLine;
			rightBottom.m_x = rightTop.m_x;
			rightBottom.m_y = leftBottom.m_y;
			Dwf.NativeVectorMethods.RasterSetLeftTopValue(raster, ref leftTop);
			Dwf.NativeVectorMethods.RasterSetRightTopValue(raster, ref rightTop);
			Dwf.NativeVectorMethods.RasterSetRightBottomValue(raster, ref rightBottom);
			Dwf.NativeVectorMethods.RasterSetLeftBottomValue(raster, ref leftBottom);
			// Advancing the counter makes the next call place the next tile.
			tileArray.curTile++;
		}

		private void ClearArrayBlock(ToolkitModules.FileHandle reader, int length, IntPtr handle)
		{
			// Drops the tile block handle stored by ReadLayoutSettings, ending the current tile
			// array.
			tileArray.arrayBlock = IntPtr.Zero;
		}
		#endregion

		#region !--- Named Blocks ---!
		private void ReadSegment(ToolkitModules.FileHandle reader, int length, IntPtr handle)
		{
			IntPtr block = IntPtr.Zero;
			IntPtr container = IntPtr.Zero;
			Dwf.NativeVectorMethods.DrwngCreateEntity(drawing, ImageGear.Vector.ImGearVectEntities.BLOCK, App.Plotting.LineNames.GetString(1539843557), ref block);
			byte[] nameBytes = new byte[256];

			if (length >= 31)
				length = (ushort)ReadInt16Value(reader);

			// The continuation bit is cleared and the length rounded up to even, so the later seek
			// lands just past the padded segment header.
			length &= ~0x8000;
			length += length % 2;
			long l = reader.Position;
			// The name is a count byte followed by that many bytes and then a zero terminator; a
			// count of at most 255 fits the 256-byte buffer.
			int count = reader.ReadByte();
			reader.Read(nameBytes, 0, count);
			nameBytes[count] = 0x0;

			int n = this.entryCount;
			// The table grows 16 entries at a time whenever the count is a multiple of 16; at 16
			// entries a 32-slot array is made and the 16 are copied.
			if (0 == (n & 0x000F)) {
				ElementHandlerBase.EntryRecord[] grown = new ElementHandlerBase.EntryRecord[n + 0x10];
				if (n != 0)
					Array.Copy(entries, 0, grown, 0, n);
				entries = grown;
			}

			entries[n].alias = new string(ElementHandlerBase.ToChars(nameBytes));
			// An empty name gets a generated name formatted from the entry count, while the alias
			// keeps the raw bytes.
			if (nameBytes[0] != 0)
				entries[n].name = new string(ElementHandlerBase.ToChars(nameBytes));
			else entries[n].name = String.Format(App.Plotting.LineNames.GetString(1539843567), this.entryCount);

			Dwf.NativeVectorMethods.EntSetId(block, entries[n].name);
			// Priority starts at -1 and stays there unless the nested parsing below changes it.
			entries[n].priority = -1;
			this.entryCount++;

			reader.Seek(l + length, FormatCapabilities.StreamPosition.BEGIN);
			// Nested elements are parsed into the new block before it is added to the parent, and
			// only if attachEntries is set and the priority is still -1.
			ParseElement(reader, block, -1);
			if (!attachEntries)
				return;
			if (entries[n].priority != -1)
				return;

			Dwf.NativeVectorMethods.BlockGetEntityCont(handle, ref container);
			Dwf.NativeVectorMethods.EntContAddEntity(container, block);
		}
		#endregion
	}
}
