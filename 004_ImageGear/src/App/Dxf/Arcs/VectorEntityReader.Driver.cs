using System;
using Dwf;
using FormatCapabilities;
using ImageGear.Vector;
using ToolkitModules;

namespace App.Dxf.Arcs
{
	/// <summary>
	/// The reader's entry: one picture of a binary CGM into a view of a drawing.
	/// </summary>
	internal partial class VectorEntityReader : ElementHandlerBase
	{
		/// <summary>
		/// A reader that makes its entities in drawing, starting from the standard's defaults.
		/// </summary>
		internal VectorEntityReader(IntPtr drawing)
		{
			this.drawing = drawing;
			ResetViewportExtents();
			ResetColors();
			currentAttributes = defaultAttributes;
		}

		/// <summary>
		/// Reads the metafile descriptor and picture pictureIndex (0 is the first) from the start of
		/// the stream into a new view of the drawing: its content block holds the picture, its window
		/// is the picture's VDC extent and its background the picture's background colour. Returns
		/// the VDC extent (left, top, right, bottom as the metafile gives them).
		/// </summary>
		internal ImGearVectorMinMax ReadPicture(FileHandle reader, int pictureIndex)
		{
			IntPtr view = IntPtr.Zero;
			IntPtr block = IntPtr.Zero;
			NativeVectorMethods.DrwngCreateView(drawing, ref view);
			NativeVectorMethods.DrwngCreateEntity(drawing, ImGearVectEntities.BLOCK, App.Plotting.LineNames.GetString(1539843552), ref block);
			NativeVectorMethods.ViewSetContent(view, block);

			recordCount = pictureIndex;
			awaitingPictureBody = true;
			bitOffset = 7;
			reader.Seek(0L, StreamPosition.BEGIN);
			ParseElement(reader, block, -1);

			ImGearVectorMinMax extent = new ImGearVectorMinMax();
			extent.m_xmin = currentAttributes.vdc.extleft;
			extent.m_ymin = currentAttributes.vdc.exttop;
			extent.m_xmax = currentAttributes.vdc.extright;
			extent.m_ymax = currentAttributes.vdc.extbottom;

			ImGearVectorMinMax window = new ImGearVectorMinMax();
			window.m_xmin = Math.Min(extent.m_xmin, extent.m_xmax);
			window.m_xmax = Math.Max(extent.m_xmin, extent.m_xmax);
			window.m_ymin = Math.Min(extent.m_ymin, extent.m_ymax);
			window.m_ymax = Math.Max(extent.m_ymin, extent.m_ymax);
			NativeVectorMethods.ViewSetMinMax(view, ref window);
			NativeVectorMethods.ViewSetBkColor(view, m_nBkGnd);
			return extent;
		}

		/// <summary>
		/// Reads the next point of a point list whose coordinates have precision bits each. header
		/// is the length of the current partition (bit 15 set when another follows) and consumed the
		/// bytes of it read so far; a point that does not fit moves on to the next partition. False
		/// when the list has no more points.
		/// </summary>
		private bool TryReadPoint(FileHandle reader, int precision, ref int header, ref int consumed, ref float x, ref float y)
		{
			int size = 2 * (precision >> 3);
			if (size == 0)
				return false;
			while ((header & 0x7FFF) - consumed < size)
			{
				if ((header & 0x8000) == 0)
					return false;
				int rest = (header & 0x7FFF) - consumed;
				if (rest > 0)
					reader.Seek(rest, StreamPosition.CURRENT);
				header = (ushort)ReadInt16Value(reader);
				consumed = 0;
			}
			x = ReadScaledFloat(reader);
			y = ReadScaledFloat(reader);
			consumed += size;
			return true;
		}
	}
}
