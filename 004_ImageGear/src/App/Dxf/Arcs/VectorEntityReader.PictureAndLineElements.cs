/*
 * Handlers for individual binary metafile records. Each reads its parameters from the FileHandle
 * and either updates the reader's shared state or builds vector entities in the drawing. Precision
 * values, the palette, the color model and the aspect source flags are stored here so that later
 * records can decode numbers and resolve attributes. While InDefaults is set, attribute handlers
 * write to defaultAttributes instead of currentAttributes. CreateFigure sets currentFigure, and
 * until ClearFigure runs, polylines, connections and region breaks go into that figure instead of
 * the parent block.
 */
using App.Plotting;
using App.Strings;
using Dwf;
using ImageGear.Core;
using ImageGear.Vector;
using ToolkitModules;
using FormatCapabilities;
using System;

namespace App.Dxf.Arcs
{
	internal partial class VectorEntityReader : ElementHandlerBase
	{
		private void ReadColorPrecision(FileHandle reader, int length, IntPtr parent)
		{
			// A short-form length of 31 or more means the real parameter length follows as a
			// 16-bit word; reading it moves the reader onto the parameter itself.
			if (length >= 31)
			{
				length = (ushort)ReadInt16Value(reader);
			}
			// The color precision is itself encoded with the integer precision, so an
			// integer-precision record must come first for this to decode correctly.
			this.colorPrecision = ReadVariableInt(reader, integerPrecision);
		}

		private void ReadMaximumColorIndex(FileHandle reader, int length, IntPtr parent)
		{
			if (length >= 31)
			{
				length = (ushort)ReadInt16Value(reader);
			}
			int count = ReadVariableInt(reader, colorIndexPrecision);
			// The palette only grows: a count at or below the current maximum leaves it as it is.
			if (count <= maxColorIndex)
			{
				return;
			}
			ImGearRGBQuad[] palette = new ImGearRGBQuad[count + 1];
			Array.Copy(m_Palette, 0, palette, 0, maxColorIndex + 1);
			// Example: with maxColorIndex 15 and count 300, entries 16..255 are taken from the
			// built-in default table, starting at byte offset 48 with three bytes per entry.
			// maxColorIndex then becomes 255, and entries 256..300 are zeroed.
			if (maxColorIndex < 255)
			{
				int last = Math.Min(count, 255);
				int index = maxColorIndex + 1;
				int offset = (maxColorIndex + 1) * 3;
				while (index <= last)
				{
					palette[index].Red = ElementHandlerBase.defaultPalette[offset++];
					palette[index].Green = ElementHandlerBase.defaultPalette[offset++];
					palette[index].Blue = ElementHandlerBase.defaultPalette[offset++];
					index++;
				}
				maxColorIndex = last;
			}
			if (maxColorIndex < count)
			{
				System.Array.Clear(palette, maxColorIndex + 1, count - maxColorIndex);
			}
			m_Palette = palette;
			maxColorIndex = count;
		}

		private void ReadVdcType(FileHandle reader, int length, IntPtr parent)
		{
			if (length >= 31)
			{
				length = (ushort)ReadInt16Value(reader);
			}
			base.vdcType = (ushort)ReadInt16Value(reader);
			// Viewport extents are reset because they depend on the coordinate type just read.
			ResetViewportExtents();
		}

		private void ReadIntegerPrecision(FileHandle reader, int length, IntPtr parent)
		{
			if (length >= 31)
			{
				length = (ushort)ReadInt16Value(reader);
			}
			integerPrecision = ReadVariableInt(reader, integerPrecision);
		}

		private void ReadColorModel(FileHandle reader, int length, IntPtr parent)
		{
			if (length >= 31)
			{
				length = (ushort)ReadInt16Value(reader);
			}
			// ReadColorMap only acts when this flag is 1.
			stateFlag = (ushort)ReadInt16Value(reader);
			if (InDefaults)
			{
				ResetColors();
			}
		}

		private void ReadFlaggedPass(FileHandle reader, int length, IntPtr parent)
		{
			// The nested records are parsed with InDefaults set, so attribute handlers store into
			// defaultAttributes and color-model changes reset the colors.
			InDefaults = true;
			if (length >= 31)
			{
				length = (ushort)ReadInt16Value(reader);
			}
			ParseElement(reader, parent, length);
			InDefaults = false;
		}

		private bool TrySkipToPicture(FileHandle reader, int length, IntPtr parent)
		{
			// Scanning starts from the default attribute set. The reader moves back two bytes so
			// the header word of the current record is read again as the first record.
			currentAttributes = defaultAttributes;
			reader.Seek(-2L, StreamPosition.CURRENT);
			int count = 0;
			recordsScanned = true;
			while (true)
			{
				ushort size = 0;
				ushort code = ReadMaskedUInt16(reader, ref size);
				long start = reader.Position;
				if (code == 0)
				{
					return false;
				}
				// Record sizes are padded to an even byte count; for example, a size of 5 skips 6
				// bytes.
				size += (ushort)(size % 2);
				if (size >= 31)
				{
					// In long form, each partition word gives a 15-bit length, and bit 15 says
					// whether another partition follows. The summed length is padded to even
					// before the next record.
					int total = 0;
					reader.Seek(start, StreamPosition.BEGIN);
					ushort header;
					do
					{
						header = (ushort)ReadInt16Value(reader);
						int partLength = header & 32767;
						reader.Seek(partLength, StreamPosition.CURRENT);
						total += partLength;
					}
					while ((header & 32768) != 0);
					if ((total & 1) != 0)
					{
						reader.Seek(1L, StreamPosition.CURRENT);
					}
				}
				else
				{
					reader.Seek(start + size, StreamPosition.BEGIN);
				}
				// Code-96 records are counted from zero. The scan returns true just after the one
				// whose position equals recordCount; for example, recordCount 2 stops after the
				// third. A record with code 0 ends the scan with false.
				if (code == 96)
				{
					if (count == this.recordCount)
					{
						return true;
					}
					count++;
				}
			}
		}

		private void SkipRecordWord(FileHandle reader, int length, ref IntPtr parent)
		{
			if (length >= 31)
			{
				length = (ushort)ReadInt16Value(reader);
			}
			// The single 16-bit parameter is consumed and discarded.
			ReadInt16Value(reader);
		}

		/// <summary>
		/// The new figure gets the current fill and edge styles and is added to the parent block.
		/// It then becomes currentFigure, so later polylines, connections and region breaks target
		/// it.
		/// </summary>
		private void CreateFigure(FileHandle reader, int length, IntPtr parent)
		{
			IntPtr refElm = IntPtr.Zero;
			IntPtr elm = IntPtr.Zero;
			NativeVectorMethods.DrwngCreateEntity(drawing, ImGearVectEntities.FIGURE, LineNames.GetString(1539843563), ref refElm);
			ApplyFillStyle(refElm);
			ApplyEdgeStyle(refElm);
			NativeVectorMethods.BlockGetEntityCont(parent, ref elm);
			NativeVectorMethods.EntContAddEntity(elm, refElm);
			currentFigure = refElm;
		}

		private void ClearFigure(FileHandle reader, int length, IntPtr parent)
		{
			// With no current figure, later polylines go back into the parent block.
			currentFigure = IntPtr.Zero;
		}

		private void ReadColorMap(FileHandle reader, int length, IntPtr parent)
		{
			// Color table entries are only applied when the color model flag read by
			// ReadColorModel is 1.
			if (stateFlag != 1)
			{
				return;
			}
			int index = -1;
			int header;
			do
			{
				if (length >= 31)
				{
					header = (ushort)ReadInt16Value(reader);
				}
				else
				{
					// In short form the length itself serves as the header, and since it is below
					// 31 bit 15 is clear, so only one partition is read.
					header = length;
				}
				int partLength = header & 32767;
				long start = reader.Position;
				if (index == -1)
				{
					// Only the first partition carries the starting index; continuation partitions
					// keep writing from where the last one stopped.
					index = ReadVariableInt(reader, colorIndexPrecision);
				}
				while (reader.Position - start < partLength)
				{
					// An index outside 0..maxColorIndex ends the handler at once, leaving
					// paletteChanged as it was.
					if (index < 0 || index > maxColorIndex)
					{
						return;
					}
					int red = ReadVariableInt(reader, this.colorPrecision);
					int green = ReadVariableInt(reader, this.colorPrecision);
					int blue = ReadVariableInt(reader, this.colorPrecision);
					// Each component is cast to byte, which keeps its low 8 bits. Example:
					// starting index 4 followed by three triplets writes entries 4, 5 and 6.
					m_Palette[index].Red = (byte)red;
					m_Palette[index].Green = (byte)green;
					m_Palette[index].Blue = (byte)blue;
					index++;
				}
			}
			while ((header & 32768) != 0);
			if (index != -1)
			{
				paletteChanged = true;
			}
		}

		private void ReadAttributeTable(FileHandle reader, int length, IntPtr parent)
		{
			if (length >= 31)
			{
				length = (ushort)ReadInt16Value(reader);
			}
			long start = reader.Position;
			while (reader.Position - start < length)
			{
				// Parameters come as pairs of 16-bit words, four bytes each. Types 0..17 index
				// aspectSourceFlags, and pairs with other types are read and dropped.
				ushort type = (ushort)ReadInt16Value(reader);
				ushort value = (ushort)ReadInt16Value(reader);
				if (type < 18)
				{
					aspectSourceFlags[(int)type] = value;
				}
			}
		}

		private void ReadLineWidth(FileHandle reader, int length, IntPtr parent)
		{
			if (length >= 31)
			{
				length = (ushort)ReadInt16Value(reader);
			}
			if (InDefaults)
			{
				defaultAttributes.line.width = ReadScaledFloat(reader);
			}
			else
			{
				currentAttributes.line.width = ReadScaledFloat(reader);
			}
		}

		private void ReadLineBundleIndex(FileHandle reader, int length, IntPtr parent)
		{
			if (length >= 31)
			{
				length = (ushort)ReadInt16Value(reader);
			}
			if (InDefaults)
			{
				// Line bundle indexes use m_indexPrecision, whereas text bundle indexes below use
				// integerPrecision.
				defaultAttributes.line.bundleindex = ReadVariableInt(reader, m_indexPrecision);
			}
			else
			{
				currentAttributes.line.bundleindex = ReadVariableInt(reader, m_indexPrecision);
			}
		}

		private void ReadLineType(FileHandle reader, int length, IntPtr parent)
		{
			if (length >= 31)
			{
				length = (ushort)ReadInt16Value(reader);
			}
			if (InDefaults)
			{
				defaultAttributes.line.type = ReadVariableInt(reader, m_indexPrecision);
			}
			else
			{
				currentAttributes.line.type = ReadVariableInt(reader, m_indexPrecision);
			}
		}

		private void ReadLineColor(FileHandle reader, int length, IntPtr parent)
		{
			if (length >= 31)
			{
				length = (ushort)ReadInt16Value(reader);
			}
			if (InDefaults)
			{
				ReadColor(reader, ref defaultAttributes.line.color);
			}
			else
			{
				ReadColor(reader, ref currentAttributes.line.color);
			}
		}

		private void EmitPolyline(FileHandle reader, int length, IntPtr parent, bool disjoint)
		{
			IntPtr figure = currentFigure;
			IntPtr polyline = IntPtr.Zero;
			IntPtr container = IntPtr.Zero;
			IntPtr vertices = IntPtr.Zero;
			ImGearVectorVertex vertex = default(ImGearVectorVertex);
			vertex.m_flags = 0u;
			vertex.m_point.m_z = 0f;
			NativeVectorMethods.DrwngCreateEntity(drawing, ImGearVectEntities.POLYLINE, LineNames.GetString(1539843564), ref polyline);
			// Inside a figure the polyline joins the figure's entity container; otherwise it joins
			// the parent block's.
			if (figure != IntPtr.Zero)
			{
				NativeVectorMethods.FigureGetEntityCont(figure, ref container);
			}
			else
			{
				NativeVectorMethods.BlockGetEntityCont(parent, ref container);
			}
			NativeVectorMethods.EntContAddEntity(container, polyline);
			if (length >= 31)
			{
				length = (ushort)ReadInt16Value(reader);
			}
			int pointIndex = 0;
			int precision = GetVdcPrecision();
			float x = 0f;
			float y = 0f;
			NativeVectorMethods.PolylineGetVertexCont(polyline, ref vertices);
			int consumed = 0;
			int vertexIndex = 0;
			// Vertices are added until TryReadPoint reports that the record's points are used up;
			// z is always 0.
			while (TryReadPoint(reader, precision, ref length, ref consumed, ref x, ref y))
			{
				vertex.m_point.m_x = x;
				vertex.m_point.m_y = y;
				NativeVectorMethods.VertexContCreateVertexEx1(vertices, ref vertexIndex);
				NativeVectorMethods.VertexContSetVertexValue(vertices, vertexIndex, ref vertex);
				// For disjoint input, the second point of each pair (indices 1, 3, 5 and so on) is
				// flagged hidden.
				if (disjoint && (pointIndex & 1) != 0)
				{
					NativeVectorMethods.VertexContSetHiddenEx1(vertices, vertexIndex, -1);
				}
				pointIndex++;
			}
			// Each aspect is resolved on its own. A flag of 0 takes the value set individually in
			// currentAttributes; otherwise the bundle entry is used if the bundle index is within
			// m_styleTable.linecount, and defaultAttributes if not. Flags 0, 1 and 2 govern type,
			// width and color.
			bool validBundle = currentAttributes.line.bundleindex >= 0 && m_styleTable.linecount > currentAttributes.line.bundleindex;
			int lineType;
			if (aspectSourceFlags[0] == 0)
			{
				lineType = currentAttributes.line.type;
			}
			else if (validBundle)
			{
				lineType = m_styleTable.line[currentAttributes.line.bundleindex].type;
			}
			else
			{
				lineType = defaultAttributes.line.type;
			}
			ImGearVectorColorEx color;
			if (aspectSourceFlags[2] == 0)
			{
				color = ToVectorColor(ref currentAttributes.line.color);
			}
			else if (validBundle)
			{
				color = ToVectorColor(ref m_styleTable.line[currentAttributes.line.bundleindex].color);
			}
			else
			{
				color = ToVectorColor(ref defaultAttributes.line.color);
			}
			float lineWidth;
			if (aspectSourceFlags[1] == 0)
			{
				lineWidth = currentAttributes.line.width;
			}
			else if (validBundle)
			{
				lineWidth = m_styleTable.line[currentAttributes.line.bundleindex].width;
			}
			else
			{
				lineWidth = defaultAttributes.line.width;
			}
			// Inside a figure the polyline takes the figure's edge style, and the resolved type,
			// width and color are not applied.
			if (figure != IntPtr.Zero)
			{
				ApplyEdgeStyle(polyline);
				return;
			}
			ApplyLineStyle(polyline, ScaleLineWidth(m_lineWidthMode, lineWidth), lineType);
			NativeVectorMethods.EntSetDrawColor(polyline, ref color);
		}

		private void CreateConnection(FileHandle reader, int length, IntPtr parent)
		{
			IntPtr figure = currentFigure;
			IntPtr refElm = IntPtr.Zero;
			IntPtr refElm2 = IntPtr.Zero;
			// Connections are created only while a figure is open; otherwise the record has no
			// effect.
			if (figure != IntPtr.Zero)
			{
				NativeVectorMethods.DrwngCreateEntity(drawing, ImGearVectEntities.CONNECTION, LineNames.GetString(1539843564), ref refElm);
				NativeVectorMethods.FigureGetEntityCont(figure, ref refElm2);
				NativeVectorMethods.EntContAddEntity(refElm2, refElm);
				ApplyEdgeStyle(refElm);
			}
		}

		private void CreateViewportAndBlock(FileHandle reader, int length, IntPtr parent)
		{
			IntPtr viewport = IntPtr.Zero;
			IntPtr container = IntPtr.Zero;
			IntPtr block = IntPtr.Zero;
			ImGearVectorPoint3D minPoint = default(ImGearVectorPoint3D);
			ImGearVectorPoint3D maxPoint = default(ImGearVectorPoint3D);
			maxPoint.m_z = 0f;
			minPoint.m_z = 0f;
			// The viewport shows a new block, and all nested records parsed at the end are added
			// to that block.
			NativeVectorMethods.DrwngCreateEntity(drawing, ImGearVectEntities.VIEWPORT, LineNames.GetString(1539843567), ref viewport);
			NativeVectorMethods.DrwngCreateEntity(drawing, ImGearVectEntities.BLOCK, LineNames.GetString(1539843552), ref block);
			NativeVectorMethods.ViewportSetContent(viewport, block);
			NativeVectorMethods.BlockGetEntityCont(parent, ref container);
			NativeVectorMethods.EntContAddEntity(container, viewport);
			if (length >= 31)
			{
				length = (ushort)ReadInt16Value(reader);
			}
			minPoint.m_x = ReadScaledFloat(reader);
			minPoint.m_y = ReadScaledFloat(reader);
			maxPoint.m_x = ReadScaledFloat(reader);
			maxPoint.m_y = ReadScaledFloat(reader);
			// If the width or height squared is below 1e-12, meaning an extent under about 1e-6,
			// the current VDC extents are used instead, with left/top as the minimum and
			// right/bottom as the maximum.
			if ((maxPoint.m_x - minPoint.m_x) * (maxPoint.m_x - minPoint.m_x) < 1E-12 || (maxPoint.m_y - minPoint.m_y) * (maxPoint.m_y - minPoint.m_y) < 1E-12)
			{
				minPoint.m_x = currentAttributes.vdc.extleft;
				minPoint.m_y = currentAttributes.vdc.exttop;
				maxPoint.m_x = currentAttributes.vdc.extright;
				maxPoint.m_y = currentAttributes.vdc.extbottom;
			}
			// The same rectangle sets both the viewport and its view.
			NativeVectorMethods.ViewportSetVpMin(viewport, ref minPoint);
			NativeVectorMethods.ViewportSetVpMax(viewport, ref maxPoint);
			NativeVectorMethods.ViewportSetViewMin(viewport, ref minPoint);
			NativeVectorMethods.ViewportSetViewMax(viewport, ref maxPoint);
			viewportCreated = true;
			ParseElement(reader, block, -1);
		}

		private void StartNewRegion(FileHandle reader, int length, IntPtr parent)
		{
			IntPtr figure = currentFigure;
			int result = 0;
			if (figure != IntPtr.Zero)
			{
				// Using the current region count as the new region index starts a fresh region;
				// for example, two existing regions give index 2.
				NativeVectorMethods.FigureGetRegionCount(figure, ref result);
				NativeVectorMethods.FigureSetRegion(figure, result);
			}
		}

		private void ReadTextBundleIndex(FileHandle reader, int length, IntPtr parent)
		{
			if (length >= 31)
			{
				length = (ushort)ReadInt16Value(reader);
			}
			if (InDefaults)
			{
				// Text bundle and text color follow the same default/current split as the line
				// attributes.
				defaultAttributes.text.bundleindex = ReadVariableInt(reader, integerPrecision);
			}
			else
			{
				currentAttributes.text.bundleindex = ReadVariableInt(reader, integerPrecision);
			}
		}

		private void ReadTextColor(FileHandle reader, int length, IntPtr parent)
		{
			if (length >= 31)
			{
				length = (ushort)ReadInt16Value(reader);
			}
			if (InDefaults)
			{
				ReadColor(reader, ref defaultAttributes.text.color);
			}
			else
			{
				ReadColor(reader, ref currentAttributes.text.color);
			}
		}
	}
}
