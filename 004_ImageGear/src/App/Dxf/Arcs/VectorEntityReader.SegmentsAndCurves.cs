/*
 * Reads vector record payloads from a binary stream into a native vector drawing: alias priority
 * records, block placements that wrap a named drawing entity in a transform, and Bezier and NURBS
 * curves. Alias records and block placements look up the shared entries table (entries,
 * entryCount), matching on alias. SelectTopPriorityEntry then walks that table in descending
 * priority and adds each entry's named entity to the block given by param. Curves go into the
 * current figure's container when currentFigure is set, otherwise into param's block, and take
 * edge style or the current line attributes accordingly. In each record handler except SkipRecord
 * and SelectTopPriorityEntry, a header of 31 or more is replaced by a following 16-bit word before
 * the payload is read.
 */
using System;
using App.Plotting;
using App.Strings;
using Dwf;
using ImageGear.Vector;
using ToolkitModules;
using FormatCapabilities;

namespace App.Dxf.Arcs
{
	internal partial class VectorEntityReader : ElementHandlerBase
	{
		#region Alias records

		/// <summary>
		/// Reads a length-prefixed name and a priority integer, then stores the priority on the
		/// first entry whose alias equals the name; with no match the priority is read and dropped.
		/// </summary>
		private void ReadAliasPriorities(FileHandle reader, int header, IntPtr param)
		{
			byte[] nameBytes = new byte[256];

			if (header >= 31)
				header = (ushort)ReadInt16Value(reader);

			// Bit 15 is cleared and an odd value is rounded up to even, e.g. 0x8005 becomes 5 and
			// then 6.
			header &= -32769;
			header += header % 2;
			// The length is one byte, so it is at most 255 and nameBytes[length] always fits in
			// the 256-byte buffer.
			int length = reader.ReadByte();
			reader.Read(nameBytes, 0, length);
			nameBytes[length] = 0;
			// One pad byte follows a name of odd length and is skipped here.
			if (length % 2 != 0)
				reader.Seek(1L, StreamPosition.CURRENT);

			int priority = ReadVariableInt(reader, m_indexPrecision);
			for (int i = 0; i < entryCount; i++)
			{
				// Returning on the first match means later entries with the same alias keep their
				// old priority.
				if (new string(ToChars(nameBytes)) == entries[i].alias)
				{
					entries[i].priority = priority;
					return;
				}
			}
		}

		/// <summary>
		/// Emits entries from highest to lowest priority, ties in index order, by remembering the
		/// last pick as (upperBound, lastIndex). Example: priorities [5, 9, 5] pick index 1, then
		/// 0, then 2.
		/// </summary>
		private void SelectTopPriorityEntry(FileHandle reader, int header, IntPtr param)
		{
			IntPtr entity = IntPtr.Zero;
			IntPtr container = IntPtr.Zero;
			int entityIndex = 0;
			int upperBound = 65535;
			int lastIndex = int.MaxValue;

			NativeVectorMethods.BlockGetEntityCont(param, ref container);
			while (true)
			{
				bool found = false;
				int best = -1;
				int bestIndex = 0;
				for (int i = 0; i < entryCount; i++)
				{
					// An entry qualifies if its priority is below the last pick, or equal to it at
					// a later index; the best candidate must exceed -1, so negative priorities are
					// never picked, and with the initial bound of 65535 only priorities 0 to 65534
					// can be picked.
					if (entries[i].priority > best && (entries[i].priority < upperBound || entries[i].priority == upperBound && i > lastIndex))
					{
						bestIndex = i;
						best = entries[i].priority;
						found = true;
					}
				}

				if (!found)
					break;

				// Reset so that only a non-zero entity from the lookup is added.
				entity = IntPtr.Zero;
				NativeVectorMethods.DrwngFindEntityIndex(drawing, entries[bestIndex].name, 0, ref entityIndex);
				NativeVectorMethods.DrwngGetEntity(drawing, entityIndex, ref entity);
				if (entity != IntPtr.Zero)
					NativeVectorMethods.EntContAddEntity(container, entity);

				upperBound = best;
				lastIndex = bestIndex;
			}

			// Both alias flags are cleared once the walk ends.
			aliasActive = false;
			aliasPending = false;
		}

		#endregion

		#region Block records

		private void AddBlockEntity(FileHandle reader, int header, IntPtr param)
		{
			IntPtr entity = IntPtr.Zero;
			IntPtr block = IntPtr.Zero;
			IntPtr container = IntPtr.Zero;
			int entityIndex = 0;
			byte[] nameBytes = new byte[256];

			if (header >= 31)
				header = (ushort)ReadInt16Value(reader);

			header &= -32769;
			header += header % 2;
			int length = reader.ReadByte();
			reader.Read(nameBytes, 0, length);
			nameBytes[length] = 0;

			// Linear search by alias; index ends at entryCount when no entry matches.
			int index = 0;
			while (index < entryCount && new string(ToChars(nameBytes)) != entries[index].alias)
				index++;

			// The pad byte is consumed whether or not a match was found.
			if (length % 2 != 0)
				reader.Seek(1L, StreamPosition.CURRENT);

			if (index >= entryCount)
				return;

			NativeVectorMethods.DrwngFindEntityIndex(drawing, entries[index].name, 0, ref entityIndex);
			NativeVectorMethods.DrwngGetEntity(drawing, entityIndex, ref entity);
			if (entity == IntPtr.Zero)
				return;

			ImGearVectorPoint3D p = default(ImGearVectorPoint3D);
			p.m_z = 0f;
			// Four reals form the 2x2 linear part, followed by two scaled coordinates for the
			// translation.
			float m00 = ReadFloatValue(reader, RealPrecision);
			float m01 = ReadFloatValue(reader, RealPrecision);
			float m10 = ReadFloatValue(reader, RealPrecision);
			float m11 = ReadFloatValue(reader, RealPrecision);

			float x = ReadScaledFloat(reader);
			float y = ReadScaledFloat(reader);
			NativeVectorMethods.DrwngCreateEntity(drawing, ImGearVectEntities.BLOCK, LineNames.GetString(1539843563), ref block);
			p.m_x = x;
			p.m_y = y;

			// mat is laid out column-major: m01 goes to index 4 (column 1, row 0) and m10 to index
			// 1; z and w keep a diagonal of 1.
			float[] mat = new float[16];
			float[] xMat = new float[16];
			Array.Clear(mat, 0, 16);
			mat[0] = m00;
			mat[4] = m01;
			mat[1] = m10;
			mat[5] = m11;
			mat[10] = mat[15] = 1;
			NativeVectorMethods.EntGetMatrix(entity, xMat);
			// The new transform is combined with the entity's existing matrix and the result is
			// written back into mat before it is set on the entity.
			ConcatenateMatrix(mat, xMat, mat);
			NativeVectorMethods.EntSetMatrix(entity, mat);
			NativeVectorMethods.EntMove(entity, p.m_x, p.m_y, p.m_z, 0);

			// container is reused: first the new block's container receives the entity, then
			// param's container receives the block.
			NativeVectorMethods.BlockGetEntityCont(block, ref container);
			NativeVectorMethods.EntContAddEntity(container, entity);
			NativeVectorMethods.BlockGetEntityCont(param, ref container);
			NativeVectorMethods.EntContAddEntity(container, block);
		}

		/// <summary>
		/// Handler that consumes nothing from the reader and builds nothing.
		/// </summary>
		private void SkipRecord(FileHandle reader, int header, IntPtr param)
		{
		}

		#endregion

		#region Curve records

		/// <summary>
		/// Reads a segment mode, then points until TryReadPoint returns false; a new curve starts
		/// whenever pointIndex is 0.
		/// </summary>
		private void AddBezierCurveEntity(FileHandle reader, int header, IntPtr param)
		{
			IntPtr figure = currentFigure;
			IntPtr curve = IntPtr.Zero;
			IntPtr container = IntPtr.Zero;
			ImGearVectorPoint3D point = default(ImGearVectorPoint3D);
			point.m_z = 0f;

			if (figure != IntPtr.Zero)
				NativeVectorMethods.FigureGetEntityCont(figure, ref container);
			else
				NativeVectorMethods.BlockGetEntityCont(param, ref container);

			if (header >= 31)
				header = (ushort)ReadInt16Value(reader);

			int pointIndex = 0;
			int segmentMode = ReadVariableInt(reader, m_indexPrecision);
			int pointFormat = GetVdcPrecision();
			// header and byteCount are passed by reference so TryReadPoint can update them across
			// successive points.
			int byteCount = m_indexPrecision >> 3;
			float x = 0f;
			float y = 0f;

			while (TryReadPoint(reader, pointFormat, ref header, ref byteCount, ref x, ref y))
			{
				if (pointIndex == 0)
				{
					NativeVectorMethods.DrwngCreateEntity(drawing, ImGearVectEntities.BEZIER_CURVE, LineNames.GetString(1539843567), ref curve);
					NativeVectorMethods.EntContAddEntity(container, curve);
					NativeVectorMethods.BezierCurveSetDegree(curve, 3);
					NativeVectorMethods.BezierCurveSetStepCount(curve, 10);
					if (figure != IntPtr.Zero)
					{
						ApplyEdgeStyle(curve);
					}
					else
					{
						ApplyLineStyle(curve, ScaleLineWidth(m_lineWidthMode, currentAttributes.line.width), currentAttributes.line.type);
						ImGearVectorColorEx color = ToVectorColor(ref currentAttributes.line.color);
						NativeVectorMethods.EntSetDrawColor(curve, ref color);
					}
				}

				point.m_x = x;
				point.m_y = y;
				NativeVectorMethods.BezierCurveAddPoint(curve, ref point);
				pointIndex++;
				// In mode 1 every four points close a cubic curve, so 8 points yield two curves;
				// any other mode puts all points into one curve.
				if (segmentMode == 1 && pointIndex == 4)
					pointIndex = 0;
			}
		}

		/// <summary>
		/// Reads order, vertex count, control points, vertexCount + order knots and two more reals,
		/// plus one weight per vertex when version is 17184. Data can span chunks: when bit 15 of
		/// the header is set, another 16-bit header follows whose low 15 bits give the next chunk's
		/// length.
		/// </summary>
		private void AddNurbsCurveEntity(FileHandle reader, int header, IntPtr param, ushort version)
		{
			IntPtr curve = IntPtr.Zero;
			IntPtr figure = currentFigure;
			IntPtr container = IntPtr.Zero;
			IntPtr vertices = IntPtr.Zero;
			IntPtr knots = IntPtr.Zero;
			ImGearVectorVertex vertex = default(ImGearVectorVertex);
			vertex.m_flags = 0u;
			vertex.m_point.m_z = 0f;
			float value;

			NativeVectorMethods.DrwngCreateEntity(drawing, ImGearVectEntities.NURBS_CURVE, LineNames.GetString(1539843564), ref curve);
			if (figure != IntPtr.Zero)
				NativeVectorMethods.FigureGetEntityCont(figure, ref container);
			else
				NativeVectorMethods.BlockGetEntityCont(param, ref container);

			NativeVectorMethods.EntContAddEntity(container, curve);
			if (header >= 31)
				header = (ushort)ReadInt16Value(reader);

			int read = 0;
			int vertexIndex = 0;
			// recordStart is taken before order and vertex count, so both are counted against the
			// first chunk's length.
			long recordStart = reader.Position;
			int order = ReadVariableInt(reader, integerPrecision);
			int vertexCount = ReadVariableInt(reader, integerPrecision);
			NativeVectorMethods.NurbsCurveSetOrder(curve, order);
			NativeVectorMethods.NurbsCurveGetVertexCont(curve, ref vertices);

			int recordLength = header & 0x7FFF;
			while (true)
			{
				while (reader.Position - recordStart < recordLength && read < vertexCount)
				{
					vertex.m_point.m_x = ReadScaledFloat(reader);
					vertex.m_point.m_y = ReadScaledFloat(reader);
					NativeVectorMethods.VertexContCreateVertexEx1(vertices, ref vertexIndex);
					NativeVectorMethods.VertexContSetVertexValue(vertices, vertexIndex, ref vertex);
					read++;
				}

				// Stops when all values are read or the chunk carries no continuation bit; in the
				// second case fewer than vertexCount vertices are created.
				if (read >= vertexCount || (header & 0x8000) == 0)
					break;

				header = (ushort)ReadInt16Value(reader);
				recordStart = reader.Position;
				recordLength = header & 0x7FFF;
			}

			// For example, order 4 with 6 vertices gives 10 knots.
			int knotCount = vertexCount + order;
			NativeVectorMethods.NurbsCurveGetKnotCont(curve, ref knots);
			read = 0;
			while (true)
			{
				while (reader.Position - recordStart < recordLength && read < knotCount)
				{
					value = ReadFloatValue(reader, RealPrecision);
					NativeVectorMethods.DblContAddValue(knots, value);
					read++;
				}

				if (read >= knotCount || (header & 0x8000) == 0)
					break;

				header = (ushort)ReadInt16Value(reader);
				recordStart = reader.Position;
				recordLength = header & 0x7FFF;
			}

			// Before each of the two single reals, a new chunk header is read if the current chunk
			// is used up and continued.
			if (reader.Position - recordStart >= recordLength && (header & 0x8000) != 0)
			{
				header = (ushort)ReadInt16Value(reader);
				recordStart = reader.Position;
				recordLength = header & 0x7FFF;
			}
			value = ReadFloatValue(reader, RealPrecision);

			if (reader.Position - recordStart >= recordLength && (header & 0x8000) != 0)
			{
				header = (ushort)ReadInt16Value(reader);
				recordStart = reader.Position;
				recordLength = header & 0x7FFF;
			}
			value = ReadFloatValue(reader, RealPrecision);

			if (version == 17184)
			{
				read = 0;
				while (true)
				{
					while (reader.Position - recordStart < recordLength && read < vertexCount)
					{
						value = ReadFloatValue(reader, RealPrecision);
						// Each weight is set on the vertex whose index equals its position in the
						// stream.
						NativeVectorMethods.VertexContSetAttribEx1(vertices, read, ImGearVectVertexData.WEIGHT, value);
						read++;
					}

					if (read >= vertexCount || (header & 0x8000) == 0)
						break;

					header = (ushort)ReadInt16Value(reader);
					recordStart = reader.Position;
					recordLength = header & 0x7FFF;
				}
			}

			// Curves inside a figure take the edge style; otherwise they take the current line
			// width, type and color.
			if (figure != IntPtr.Zero)
			{
				ApplyEdgeStyle(curve);
				return;
			}

			ApplyLineStyle(curve, ScaleLineWidth(m_lineWidthMode, currentAttributes.line.width), currentAttributes.line.type);
			ImGearVectorColorEx color = ToVectorColor(ref currentAttributes.line.color);
			NativeVectorMethods.EntSetDrawColor(curve, ref color);
		}

		#endregion
	}
}
