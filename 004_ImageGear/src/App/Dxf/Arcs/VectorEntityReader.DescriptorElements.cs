/*
 * Decodes individual descriptor and attribute records from a binary codestream into the reader's
 * state: the string table, precision settings, color mode, background color, VDC extent, line
 * patterns, indexed style tables and a color list. Every handler starts the same way: a short-form
 * length of 31 or more means the real length follows as a 16-bit word. The precision handlers set
 * fields that later reads pass to ReadVariableInt or ReadFloatValue, so a record is decoded with
 * whatever precision was in force when it was read. While InDefaults is set, some handlers write
 * default state instead of current state.
 */
using System;
using ImageGear.Vector;

namespace App.Dxf.Arcs
{
	/// <summary>
	/// An internal class for reading the elements from the codestream.
	/// </summary>
	internal partial class VectorEntityReader : ElementHandlerBase
	{
        // ------------------------------------------------------------------
		/// <summary>
		/// Read the strings of the segment into the string table.
		/// </summary>
		/// <param name="reader">Codestream</param>
		/// <param name="length">Length of the segment</param>
		/// <param name="userData">User defined user data</param>
		private void ReadStringRecord(ToolkitModules.FileHandle reader, int length, IntPtr userData)
		{
			{
				// A short length of 31 or more marks the long form, where the true length is the
				// next 16-bit word, taken as unsigned (0 to 65535).
				if (length >= 31)
					length = (ushort) ReadInt16Value(reader);
			}
			// Each entry's count is one byte (at most 255), so 256 bytes hold the longest entry
			// plus the terminator written at buffer[count].
			byte[] buffer = new byte[256];
			// A new string record replaces any earlier table rather than adding to it.
			if (stringTable != null)
			{
				stringTable = null;
				stringCount = 0;
			}
			long start = reader.Position;
			int count;
			// The length is measured from the position after the prologue, so the loop consumes
			// exactly the segment's string bytes.
			while (reader.Position - start < length)
			{
				count = reader.ReadByte();
				// A zero count consumes only its count byte and adds no entry.
				if (count != 0)
				{
					reader.Read(buffer, 0, count);
					buffer[count] = 0;			// ensure null terminated
					AddStringEntry(buffer);
				}
			}
		}

        private void ReadSingleWord(ToolkitModules.FileHandle reader, int length, IntPtr userData)
		{
			{
				if (length >= 31)
					length = (ushort) ReadInt16Value(reader);
			}
			// Only one unsigned 16-bit value is read; the record length is not used beyond the
			// prologue.
			m_singleWord = (ushort) ReadInt16Value(reader);
		}

        private void ReadColorSelectionMode(ToolkitModules.FileHandle reader, int length, IntPtr userData)
		{
			{
				if (length >= 31)
					length = (ushort) ReadInt16Value(reader);
			}
			colorSelectionMode = (ushort) ReadInt16Value(reader);
			// When the mode is set inside the defaults, the colors are reset through ResetColors.
			if (InDefaults == true)
			{
				ResetColors();
			}
		}

        private void ReadBackgroundColor(ToolkitModules.FileHandle reader, int length, IntPtr userData)
		{
			{
				if (length >= 31)
					length = (ushort) ReadInt16Value(reader);
			}
			int red, green, blue;
			// Each component is read at colorPrecision width and later cast to byte, which keeps
			// the low 8 bits; for example 300 becomes 44.
			red = ReadVariableInt(reader, this.colorPrecision);
			green = ReadVariableInt(reader, this.colorPrecision);
			blue = ReadVariableInt(reader, this.colorPrecision);
			// The color is stored only when the background flag is not in use or the background is
			// visible, but m_hasBackground is set in every case.
			if (m_useBackgroundFlag == false || m_backgroundVisible == true)
			{
				m_nBkGnd.m_r = (byte) red;
				m_nBkGnd.m_g = (byte) green;
				m_nBkGnd.m_b = (byte) blue;
				m_nBkGnd.m_a = 255;
			}
			m_hasBackground = true;
		}

        /// <summary>
        /// userData is passed by ref because an inverted extent replaces it with a new block, so
        /// later entities go into that block.
        /// </summary>
        private void ReadVdcExtent(ToolkitModules.FileHandle reader, int length, ref IntPtr userData)
		{
			IntPtr block, container;
			{
				if (length >= 31)
					length = (ushort) ReadInt16Value(reader);
			}
			// In the defaults the extent goes only to the default attributes and no mirror block
			// is created.
			if (InDefaults)
			{
                defaultAttributes.vdc.extleft = ReadScaledFloat(reader);
                defaultAttributes.vdc.exttop = ReadScaledFloat(reader);
				defaultAttributes.vdc.extright = ReadScaledFloat(reader);
				defaultAttributes.vdc.extbottom = ReadScaledFloat(reader);
				ApplySizeScaling(true);
				return;
			}
			currentAttributes.vdc.extleft = ReadScaledFloat(reader);
			currentAttributes.vdc.exttop = ReadScaledFloat(reader);
			currentAttributes.vdc.extright = ReadScaledFloat(reader);
			currentAttributes.vdc.extbottom = ReadScaledFloat(reader);
			// An inverted extent, for example left 100 and right 0, is handled by a block mirrored
			// on that axis; if both axes are inverted, both scale calls are applied to the same
			// block.
			if (currentAttributes.vdc.extleft > currentAttributes.vdc.extright || currentAttributes.vdc.exttop > currentAttributes.vdc.extbottom)
			{
				block = IntPtr.Zero;
				container = IntPtr.Zero;
				Dwf.NativeVectorMethods.DrwngCreateEntity(drawing, ImGearVectEntities.BLOCK, App.Plotting.LineNames.GetString(1539843567), ref block);
				if (currentAttributes.vdc.extleft > currentAttributes.vdc.extright)
				{
					Dwf.NativeVectorMethods.EntScale(block, -1.0F, 1.0F, 1.0F, 0);
				}
				if (currentAttributes.vdc.exttop > currentAttributes.vdc.extbottom)
				{
					Dwf.NativeVectorMethods.EntScale(block, 1.0F, -1.0F, 1.0F, 0);
				}
				// The mirror block is added to the container of the incoming parent block before
				// userData is replaced.
				Dwf.NativeVectorMethods.BlockGetEntityCont(userData, ref container);
				Dwf.NativeVectorMethods.EntContAddEntity(container, block);
				userData = block;
			}
			ApplySizeScaling(false);
		}

        private void ReadIntegerValue(ToolkitModules.FileHandle reader, int length, IntPtr userData)
		{
			{
				if (length >= 31)
					length = (ushort) ReadInt16Value(reader);
			}
			m_integerValue = (ushort) ReadInt16Value(reader);
		}

        private void ReadLinePattern(ToolkitModules.FileHandle reader, int length, IntPtr userData)
		{
			long start;
			int index;
			float size;
			int[] dashes;
			int count, total, value, bits;
			float scale;
			ushort pattern, bit;
			{
				if (length >= 31)
					length = (ushort) ReadInt16Value(reader);
			}
			// Bit 15 is cleared, so a length of 0x8010 is treated as 0x0010.
			length &= ~0x8000;
			start = reader.Position;
			index = ReadVariableInt(reader, m_indexPrecision);
			size = ReadScaledFloat(reader);
			dashes = new int[16];
			count = 0;
			total = 0;
			// At most 16 dash values are read, one per bit of the 16-bit pattern.
			while (reader.Position - start < length && count < 16)
			{
				value = ReadVariableInt(reader, integerPrecision);
				// A zero dash counts as 1, so every entry takes part and total is nonzero once any
				// entry is read; with no entries, scale is infinite but unused and the pattern
				// stays 0.
				if (value == 0)
					value = 1;
				total += value;
				dashes[count] = value;
				count++;
			}
			// The scale stretches the dash total onto 16 bits. For example dashes 3 and 1 give
			// total 4 and scale 4, so 12 bits are on and 4 off, giving 0xFFF0.
			scale = 16F / total;
			pattern = 0;
			bit = 32768;
			for (int i = 0; i < count; i++)
			{
				// Truncation can give 0, so each entry gets at least one bit; bits past the
				// sixteenth shift the marker to 0 and have no effect.
				bits = (int) (dashes[i] * scale);
				if (bits == 0)
					bits = 1;
				for (int j = 0; j < bits; j++)
				{
					// Even-numbered entries are dashes and set their bits; odd-numbered entries
					// are gaps and leave them clear.
					if ((i & 1) == 0)
						pattern |= bit;
					bit >>= 1;
				}
			}
			base.SetLinePattern(index, size, pattern);
		}

        private void ReadEdgeWidthMode(ToolkitModules.FileHandle reader, int length, IntPtr userData)
		{
			{
				if (length >= 31)
					length = (ushort) ReadInt16Value(reader);
			}
			edgeWidthMode = (ushort) ReadInt16Value(reader);
		}

        private void ReadLineWidthMode(ToolkitModules.FileHandle reader, int length, IntPtr userData)
		{
			{
				if (length >= 31)
					length = (ushort) ReadInt16Value(reader);
			}
			m_lineWidthMode = (ushort) ReadInt16Value(reader);
		}

        private void ReadMarkerSizeMode(ToolkitModules.FileHandle reader, int length, IntPtr userData)
		{
			{
				if (length >= 31)
					length = (ushort) ReadInt16Value(reader);
			}
			markerSizeMode = (ushort) ReadInt16Value(reader);
		}

		private void ReadLineList(ToolkitModules.FileHandle reader, int length, IntPtr userData)
		{
			int index;
			ElementHandlerBase.LineStyle[] styles;
			{
				if (length >= 31)
					length = (ushort) ReadInt16Value(reader);
			}
			index = ReadVariableInt(reader, m_indexPrecision);
			// A negative index or int.MaxValue is ignored, which also keeps index + 1 from
			// overflowing.
			if (index < 0 || index == int.MaxValue)
				return;
			// The table grows to index + 1 and keeps the old entries; for example a count of 2 and
			// an index of 5 give six slots, with slots 2 to 4 left at their defaults and a count
			// of 6.
			if (m_styleTable.linecount <= index)
			{
				styles = new ElementHandlerBase.LineStyle[index + 1];
				if (m_styleTable.line != null)
					Array.Copy(m_styleTable.line, 0, styles, 0, m_styleTable.linecount);
                m_styleTable.line = styles;
			}
            m_styleTable.line[index].type = ReadVariableInt(reader, m_indexPrecision);
            m_styleTable.line[index].width = ReadScaledFloat(reader);
            ReadColor(reader, ref m_styleTable.line[index].color);
			// Math.Max keeps the count from shrinking when a lower index is redefined.
			m_styleTable.linecount = Math.Max(m_styleTable.linecount, index + 1); 
		}

		private void ReadMarkerList(ToolkitModules.FileHandle reader, int length, IntPtr userData)
		{
			int index;
			ElementHandlerBase.MarkerStyle[] styles;
			{
				if (length >= 31)
					length = (ushort) ReadInt16Value(reader);
			}
			index = ReadVariableInt(reader, m_indexPrecision);
			// Same growth rules as the line list; the fields are read as type, scaled size, then
			// color.
			if (index < 0 || index == int.MaxValue)
				return;
			if (m_styleTable.markercount <= index)
			{
				styles = new ElementHandlerBase.MarkerStyle[index + 1];
				if (m_styleTable.marker != null)
					Array.Copy(m_styleTable.marker, 0, styles, 0, m_styleTable.markercount);
                m_styleTable.marker = styles;
			}
            m_styleTable.marker[index].type = ReadVariableInt(reader, m_indexPrecision);
            m_styleTable.marker[index].size = ReadScaledFloat(reader);
            ReadColor(reader, ref m_styleTable.marker[index].color);
			m_styleTable.markercount = Math.Max(m_styleTable.markercount, index + 1);
		}

		private void ReadTextList(ToolkitModules.FileHandle reader, int length, IntPtr userData)
		{
			int index;
			ElementHandlerBase.TextStyle[] styles;
			{
				if (length >= 31)
					length = (ushort) ReadInt16Value(reader);
			}
			index = ReadVariableInt(reader, m_indexPrecision);
			// Same growth rules; the fields are font index, a plain 16-bit precision, then spacing
			// and expansion at RealPrecision, then color.
			if (index < 0 || index == int.MaxValue)
				return;
			if (m_styleTable.textcount <= index)
			{
				styles = new ElementHandlerBase.TextStyle[index + 1];
				if (m_styleTable.text != null)
					Array.Copy(m_styleTable.text, 0, styles, 0, m_styleTable.textcount);
                m_styleTable.text = styles;
			}
            m_styleTable.text[index].fontindex = ReadVariableInt(reader, m_indexPrecision);
            m_styleTable.text[index].precision = ReadInt16Value(reader);
            m_styleTable.text[index].spacing = ReadFloatValue(reader, RealPrecision);
            m_styleTable.text[index].expansion = ReadFloatValue(reader, RealPrecision);
            ReadColor(reader, ref m_styleTable.text[index].color);
			m_styleTable.textcount = Math.Max(m_styleTable.textcount, index + 1);
		}

		private void ReadFillList(ToolkitModules.FileHandle reader, int length, IntPtr userData)
		{
			int index;
			ElementHandlerBase.FillStyle[] styles;
			{
				if (length >= 31)
					length = (ushort) ReadInt16Value(reader);
			}
			index = ReadVariableInt(reader, m_indexPrecision);
			// Same growth rules; the fields are interior style as a 16-bit value first, then
			// color, then the hatch and pattern indices.
			if (index < 0 || index == int.MaxValue)
				return;
			if (m_styleTable.fillcount <= index)
			{
				styles = new ElementHandlerBase.FillStyle[index + 1];
				if (m_styleTable.fill != null)
					Array.Copy(m_styleTable.fill, 0, styles, 0, m_styleTable.fillcount);
                m_styleTable.fill = styles;
			}
            m_styleTable.fill[index].interiorstyle = ReadInt16Value(reader);
            ReadColor(reader, ref m_styleTable.fill[index].color);
            m_styleTable.fill[index].hatchindex = ReadVariableInt(reader, m_indexPrecision);
            m_styleTable.fill[index].patternindex = ReadVariableInt(reader, m_indexPrecision);
			m_styleTable.fillcount = Math.Max(m_styleTable.fillcount, index + 1);
		}

		private void ReadEdgeList(ToolkitModules.FileHandle reader, int length, IntPtr userData)
		{
			int index;
			ElementHandlerBase.EdgeStyle[] styles;
			{
				if (length >= 31)
					length = (ushort) ReadInt16Value(reader);
			}
			index = ReadVariableInt(reader, m_indexPrecision);
			// Same growth rules as the line list; the fields are read as type, scaled width, then
			// color.
			if (index < 0 || index == int.MaxValue)
				return;
			if (m_styleTable.edgecount <= index)
			{
				styles = new ElementHandlerBase.EdgeStyle[index + 1];
				if (m_styleTable.edge != null)
					Array.Copy(m_styleTable.edge, 0, styles, 0, m_styleTable.edgecount);
                m_styleTable.edge = styles;
			}
            m_styleTable.edge[index].type = ReadVariableInt(reader, m_indexPrecision);
            m_styleTable.edge[index].width = ReadScaledFloat(reader);
            ReadColor(reader, ref m_styleTable.edge[index].color);
			m_styleTable.edgecount = Math.Max(m_styleTable.edgecount, index + 1);
		}

		private void ReadRealPrecision(ToolkitModules.FileHandle reader, int length, IntPtr userData)
		{
			int form, exponent, mantissa;
			{
				if (length >= 31)
					length = (ushort) ReadInt16Value(reader);
			}
			form = (ushort) ReadInt16Value(reader);
			exponent = (ushort) ReadInt16Value(reader);
			mantissa = (ushort) ReadInt16Value(reader);
			// The (form, exponent, mantissa) triple maps to a code: form 0 with 9/23 gives 0 and
			// 12/52 gives 1, while a nonzero form with 16/16 gives 2 and 32/32 gives 3. Any other
			// triple leaves RealPrecision unchanged.
			if (form == 0 && exponent == 12 && mantissa == 52)
				RealPrecision = 1;
			else
				if (form != 0 && exponent == 16 && mantissa == 16)
					RealPrecision = 2;
				else
					if (form != 0 && exponent == 32 && mantissa == 32)
						RealPrecision = 3;
					else
						if (form == 0 && exponent == 9 && mantissa == 23)
							RealPrecision = 0;
		}

		private void ReadColorIndexPrecision(ToolkitModules.FileHandle reader, int length, IntPtr userData)
		{
			{
				if (length >= 31)
					length = (ushort) ReadInt16Value(reader);
			}
			// This is read at integerPrecision, so the integer precision in force at that point
			// decides how this value is decoded.
			colorIndexPrecision = ReadVariableInt(reader, integerPrecision);
		}

		private void ReadIndexPrecision(ToolkitModules.FileHandle reader, int length, IntPtr userData)
		{
			{
				if (length >= 31)
					length = (ushort) ReadInt16Value(reader);
			}
			m_indexPrecision = ReadVariableInt(reader, integerPrecision);
		}

		private void ReadVdcIntegerPrecision(ToolkitModules.FileHandle reader, int length, IntPtr userData)
		{
			{
				if (length >= 31)
					length = (ushort) ReadInt16Value(reader);
			}
			this.vdcIntegerPrecision = ReadVariableInt(reader, integerPrecision);
		}

		private void ReadVdcRealPrecision(ToolkitModules.FileHandle reader, int length, IntPtr userData)
		{
			int form = 0, exponent = 0, mantissa = 0;
			{
				if (length >= 31)
					length = (ushort) ReadInt16Value(reader);
			}
			form = (ushort) ReadInt16Value(reader);
			exponent = (ushort) ReadInt16Value(reader);
			mantissa = (ushort) ReadInt16Value(reader);
			// Same triple-to-code mapping as ReadRealPrecision but stored in m_vdcRealPrecision;
			// an unmatched triple leaves it unchanged.
			if (form == 0)
			{
				if (exponent == 9 && mantissa == 23)
					m_vdcRealPrecision = 0;
				else
					if (exponent == 12 && mantissa == 52)
						m_vdcRealPrecision = 1;
			}
			else
			{
				if (exponent == 16 && mantissa == 16)
					m_vdcRealPrecision = 2;
				else
					if (exponent == 32 && mantissa == 32)
						m_vdcRealPrecision = 3;
			}
		}

		private void StoreColorEntry(ToolkitModules.FileHandle reader, int length, IntPtr userData)
		{
			ElementHandlerBase.ColorRef entry = new ElementHandlerBase.ColorRef();
			int index;
			ushort flag;
			{
				if (length >= 31)
					length = (ushort) ReadInt16Value(reader);
			}
			// A flag of 0 removes the color and any other value adds it.
			flag = (ushort) ReadInt16Value(reader);
			ReadColor(reader, ref entry);
			// The lookup uses the current colorSelectionMode, so the same bytes can match
			// differently after a mode change.
			index = FindColorIndex(colorSelectionMode, ref entry);
			if (flag == 0)
			{
				if (index >= 0)
				{
					m_ColorCont.RemoveAt(index);
				}
			}
			else
			{
				// A color is added only if no match exists, so repeated add records do not create
				// duplicates.
				if (index < 0)
				{
					m_ColorCont.Add(entry);
				}
			}
		}
	}
}
