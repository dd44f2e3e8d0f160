using System;
using System.Globalization;
using Dwf;
using FormatCapabilities;
using ImageGear.Core;
using ImageGear.Formats;
using ImageGear.Vector;
using ToolkitModules;

namespace App.Dxf.Arcs
{
	/// <summary>
	/// The DGN design file filter: recognises a file, counts its one page and reads a 2D V7 design
	/// file into a vector page: the design file header, then lines, line strings, shapes, ellipses,
	/// arcs and texts, each with its level and colour index, in the file's master units. 3D and V8
	/// files are not read (NOT_IMPLEMENTED_YET). Saving is not supported.
	/// </summary>
	internal class DgnFormat : FormatPlugins.FormatFilter
	{
		/// <summary>
		/// The format id; no other format uses it.
		/// </summary>
		private const ImGearFormats FormatId = (ImGearFormats)63;

		/// <summary>
		/// The signature of an OLE compound file, the container of a V8 design file.
		/// </summary>
		private static readonly byte[] CompoundFileSignature = { 0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1 };

		internal DgnFormat()
		{
			m_ID = FormatId;
			m_Name = App.Plotting.LineNames.GetString(1539843559);
			m_FullName = App.Plotting.LineNames.GetString(1539843561);
			m_DefaultExtension = App.Plotting.LineNames.GetString(1539843559);
		}

		/// <summary>
		/// The filter has no options.
		/// </summary>
		public override CodecModel.LoadOptions CreateDefaultOptions()
		{
			return null;
		}

		/// <summary>
		/// True for a V7 design file, whose first element is the type 9 design file header on
		/// level 8 (its first byte 0x08 in a 2D file, 0xC8 in a 3D one) with 766 words to follow, and for a
		/// V8 design file, an OLE compound file: its inner layout is not public, so any compound
		/// file passes. The stream is left where it was.
		/// </summary>
		public override bool IsSignatureValid(FileHandle stream)
		{
			long start = stream.Position;
			byte[] head = new byte[CompoundFileSignature.Length];
			int count;
			try
			{
				count = stream.Read(head, 0, head.Length);
			}
			finally
			{
				stream.Seek(start, StreamPosition.BEGIN);
			}
			if (count < 4)
				return false;
			// Element header: level (low 6 bits) and flags, type (low 7 bits) and the deleted bit,
			// then the words to follow, little-endian.
			if ((head[0] == 0x08 || head[0] == 0xC8) && head[1] == 0x09 && head[2] == 0xFE && head[3] == 0x02)
				return true;
			if (count < CompoundFileSignature.Length)
				return false;
			for (int i = 0; i < CompoundFileSignature.Length; i++)
			{
				if (head[i] != CompoundFileSignature[i])
					return false;
			}
			return true;
		}

		/// <summary>
		/// A design file is one page.
		/// </summary>
		public override int GetPageCount(FileHandle stream, CodecModel.LoadOptions options)
		{
			return 1;
		}

		public override ImGearPage LoadPage(FileHandle stream, int pageNumber, PageLoading.PageParameters parameters, CodecModel.LoadOptions options)
		{
			if (pageNumber != 0)
				ImGearException.ThrowError(ImGearErrorCodes.PAGE_NOT_PRESENT, null, pageNumber, 1);
			return CgmFormat.LoadDrawing(drawing => ReadDesign(stream, drawing), options);
		}

		public override ImGearDocument LoadDocument(FileHandle stream, int firstPage, int pageCount, PageLoading.PageParameters parameters, CodecModel.LoadOptions options)
		{
			ImGearDocument document = new ImGearDocument();
			int start, count;
			ResolvePageRange(stream, document, parameters, options, firstPage, pageCount, out start, out count);
			// The one page, unless none is asked for.
			if (count > 0)
				document.Pages.Add(LoadPage(stream, start, parameters, options));
			return document;
		}

		public override bool CanSavePage(ImGearPage page, ImGearCompressions compression, ImGearSaveOptions options)
		{
			return false;
		}

		/// <summary>
		/// Saving is not supported.
		/// </summary>
		public override void SavePage(ImGearPage page, FileHandle stream, int pageNumber, ImGearCompressions compression, ImGearSavingModes savingMode, ImGearSaveOptions saveOptions, CodecModel.LoadOptions options)
		{
			ImGearException.ThrowError(ImGearErrorCodes.NOT_IMPLEMENTED_YET);
		}

		/// <summary>
		/// Saving is not supported.
		/// </summary>
		public override void SaveDocument(ImGearDocument document, FileHandle stream, int pageNumber, ImGearCompressions compression, ImGearSavingModes savingMode, ImGearSaveOptions saveOptions, CodecModel.LoadOptions options)
		{
			ImGearException.ThrowError(ImGearErrorCodes.NOT_IMPLEMENTED_YET);
		}

		/// <summary>
		/// Reads the elements from the start of the stream to the end-of-design word (0xFFFF) into a
		/// new view of the drawing, whose window is the union of the graphic elements' ranges, and
		/// returns that window. Each element is a header word (level in the low 6 bits, then the type
		/// in the low 7 bits of the next byte, whose top bit marks a deleted element, passed over), the
		/// words to follow, the range block (six 32-bit values, offset by 2^31), then from byte 34 the
		/// symbology (colour index in byte 35) and from byte 36 the element's data. 32-bit values are middle-endian
		/// (high word first, each word little-endian), doubles VAX D-float, angles 1/360000 degree.
		/// Coordinates are in units of resolution (UOR); the type 9 header (TCB) gives the UORs per
		/// sub-unit, the sub-units per master unit and the global origin. Colour indexes go through
		/// the colour table (type 5 on level 1) when there is one: white on black otherwise. Each
		/// entity's id is its level.
		/// </summary>
		private static ImGearVectorMinMax ReadDesign(FileHandle stream, IntPtr drawing)
		{
			IntPtr view = IntPtr.Zero, block = IntPtr.Zero, container = IntPtr.Zero;
			NativeVectorMethods.DrwngCreateView(drawing, ref view);
			NativeVectorMethods.DrwngCreateEntity(drawing, ImGearVectEntities.BLOCK, String.Empty, ref block);
			NativeVectorMethods.ViewSetContent(view, block);
			NativeVectorMethods.BlockGetEntityCont(block, ref container);

			double scale = 1.0, originX = 0.0, originY = 0.0;
			byte[] colours = null;
			ImGearVectorMinMax window = new ImGearVectorMinMax();
			bool empty = true;
			byte[] head = new byte[4];
			stream.Seek(0L, StreamPosition.BEGIN);
			for (bool first = true; stream.Read(head, 0, 4) == 4 && (head[0] != 0xFF || head[1] != 0xFF); first = false)
			{
				if (first && head[0] != 0x08)
					ImGearException.ThrowError(ImGearErrorCodes.NOT_IMPLEMENTED_YET);
				byte[] e = new byte[4 + 2 * (head[2] | head[3] << 8)];
				Array.Copy(head, e, 4);
				if (stream.Read(e, 4, e.Length - 4) < e.Length - 4)
					break;
				int type = e[1];
				if (type == 9 && first && e.Length >= 1264)
				{
					double units = (double)Int32(e, 1112) * Int32(e, 1116);
					if (units != 0.0)
						scale = 1.0 / units;
					originX = VaxDouble(e, 1240) * scale;
					originY = VaxDouble(e, 1248) * scale;
				}
				else if (type == 5 && (e[0] & 0x3F) == 1 && e.Length >= 806)
				{
					colours = new byte[768];
					Array.Copy(e, 38, colours, 0, 768);
				}
				// Graphic elements long enough for their data.
				int size = type == 3 ? 52 : type == 4 || type == 6 ? 38 : type == 15 ? 72 : type == 16 ? 80 : type == 17 ? 60 : 0;
				if (size == 0 || e.Length < size)
					continue;

				float left = (float)((Int32(e, 4) ^ int.MinValue) * scale - originX), bottom = (float)((Int32(e, 8) ^ int.MinValue) * scale - originY);
				float right = (float)((Int32(e, 16) ^ int.MinValue) * scale - originX), top = (float)((Int32(e, 20) ^ int.MinValue) * scale - originY);
				window.m_xmin = empty ? left : Math.Min(window.m_xmin, left);
				window.m_ymin = empty ? bottom : Math.Min(window.m_ymin, bottom);
				window.m_xmax = empty ? right : Math.Max(window.m_xmax, right);
				window.m_ymax = empty ? top : Math.Max(window.m_ymax, top);
				empty = false;

				IntPtr entity = IntPtr.Zero;
				ImGearVectEntities kind = type == 3 ? ImGearVectEntities.EASYLINE : type == 15 ? ImGearVectEntities.ELLIPSE :
					type == 16 ? ImGearVectEntities.ARC : type == 17 ? ImGearVectEntities.TEXT : ImGearVectEntities.POLYLINE;
				NativeVectorMethods.DrwngCreateEntity(drawing, kind, (e[0] & 0x3F).ToString(CultureInfo.InvariantCulture), ref entity);
				NativeVectorMethods.EntContAddEntity(container, entity);
				ImGearVectorColorEx colour = new ImGearVectorColorEx();
				colour.m_color = Colour(colours, e[35]);
				colour.m_color.m_a = 255;
				NativeVectorMethods.EntSetDrawColor(entity, ref colour);

				ImGearVectorPoint3D at;
				switch (type)
				{
					case 3:
						at = ToMaster(Int32(e, 36), Int32(e, 40));
						NativeVectorMethods.EasyLineSetStartPoint(entity, ref at);
						at = ToMaster(Int32(e, 44), Int32(e, 48));
						NativeVectorMethods.EasyLineSetEndPoint(entity, ref at);
						break;

					case 4:
					case 6:
						IntPtr vertices = IntPtr.Zero;
						NativeVectorMethods.PolylineGetVertexCont(entity, ref vertices);
						int count = e[36] | e[37] << 8;
						for (int i = 0; i < count && 46 + 8 * i <= e.Length; i++)
						{
							ImGearVectorVertex vertex = new ImGearVectorVertex();
							vertex.m_point = ToMaster(Int32(e, 38 + 8 * i), Int32(e, 42 + 8 * i));
							int index = 0;
							NativeVectorMethods.VertexContCreateVertexEx1(vertices, ref index);
							NativeVectorMethods.VertexContSetVertexValue(vertices, index, ref vertex);
						}
						break;

					case 15:
					case 16:
						// Ellipse: the axes, the rotation, the centre; an arc starts with its start
						// and sweep angles (the sweep's sign bit apart, 0 for a whole turn).
						int offset = type == 16 ? 44 : 36;
						float primary = (float)(VaxDouble(e, offset) * scale), secondary = (float)(VaxDouble(e, offset + 8) * scale);
						NativeVectorMethods.EntRotate(entity, (float)Angle(Int32(e, offset + 16)), 0f, 0f, 1f, 0);
						at = ToMaster(VaxDouble(e, offset + 20), VaxDouble(e, offset + 28));
						NativeVectorMethods.EntMove(entity, at.m_x, at.m_y, 0f, 0);
						if (type == 15)
						{
							NativeVectorMethods.EllipseSetRadiusX(entity, primary);
							NativeVectorMethods.EllipseSetRadiusY(entity, secondary);
							break;
						}
						double start = Angle(Int32(e, 36));
						double sweep = Angle(Int32(e, 40) & int.MaxValue);
						if (sweep == 0.0)
							sweep = 2.0 * Math.PI;
						if ((e[41] & 0x80) != 0)
						{
							sweep = -sweep;
							NativeVectorMethods.ArcSetClockwise(entity, -1);
						}
						NativeVectorMethods.ArcSetRadiusX(entity, primary);
						NativeVectorMethods.ArcSetRadiusY(entity, secondary);
						NativeVectorMethods.ArcSetStartAngle(entity, (float)start);
						NativeVectorMethods.ArcSetEndAngle(entity, (float)(start + sweep));
						break;

					default:
						// Text: font, justification, length and height multipliers (UORs times
						// 1000/6), the rotation, the origin, the character count, then the characters.
						at = ToMaster(Int32(e, 50), Int32(e, 54));
						NativeVectorMethods.EntMove(entity, at.m_x, at.m_y, 0f, 0);
						NativeVectorMethods.TextSetBaseline(entity, (float)Angle(Int32(e, 46)));
						IntPtr text = IntPtr.Zero;
						NativeVectorMethods.TextGetTextObj(entity, 0, ref text);
						NativeVectorMethods.TextObjSetFontHeight(text, (float)(Int32(e, 42) * scale * 6.0 / 1000.0));
						NativeVectorMethods.TextObjSetColor(text, colour);
						byte[] characters = new byte[Math.Min(e[58], e.Length - 60) + 1];
						Array.Copy(e, 60, characters, 0, characters.Length - 1);
						NativeVectorMethods.TextObjSetText(text, characters);
						break;
				}
			}

			NativeVectorMethods.ViewSetMinMax(view, ref window);
			NativeVectorMethods.ViewSetBkColor(view, colours != null ? Colour(colours, 255) : new ImGearVectorColor());
			return window;

			// A point in master units: UORs scaled, less the origin.
			ImGearVectorPoint3D ToMaster(double x, double y)
			{
				ImGearVectorPoint3D p = new ImGearVectorPoint3D();
				p.m_x = (float)(x * scale - originX);
				p.m_y = (float)(y * scale - originY);
				return p;
			}
		}

		/// <summary>
		/// Colour index as RGB: from the colour table's entries (the first is the background,
		/// index 255, then indexes 0 to 254), white without a table.
		/// </summary>
		private static ImGearVectorColor Colour(byte[] colours, int index)
		{
			ImGearVectorColor colour = new ImGearVectorColor();
			colour.m_r = colour.m_g = colour.m_b = 255;
			if (colours != null)
			{
				int at = index == 255 ? 0 : 3 + 3 * index;
				colour.m_r = colours[at];
				colour.m_g = colours[at + 1];
				colour.m_b = colours[at + 2];
			}
			return colour;
		}

		/// <summary>
		/// An angle in 1/360000 degree as radians.
		/// </summary>
		private static double Angle(int value)
		{
			return value / 360000.0 * Math.PI / 180.0;
		}

		/// <summary>
		/// The middle-endian 32-bit value at offset: high word first, each word little-endian.
		/// </summary>
		private static int Int32(byte[] data, int offset)
		{
			return data[offset + 2] | data[offset + 3] << 8 | data[offset] << 16 | data[offset + 1] << 24;
		}

		/// <summary>
		/// The VAX D-float at offset as a double: four little-endian words, the first holding the
		/// sign, an 8-bit exponent (bias 128, fraction 0.1f) and the fraction's top bits.
		/// </summary>
		private static double VaxDouble(byte[] data, int offset)
		{
			ulong bits = 0;
			for (int i = 0; i < 8; i += 2)
				bits = bits << 16 | (uint)(data[offset + i] | data[offset + i + 1] << 8);
			int exponent = (int)(bits >> 55) & 0xFF;
			if (exponent == 0)
				return 0.0;
			// The same value with IEEE's bias (1023, fraction 1.f) and 52 fraction bits.
			return BitConverter.Int64BitsToDouble((long)((bits & 0x8000000000000000UL) | (ulong)(exponent + 1023 - 129) << 52 | (bits & 0x7FFFFFFFFFFFFFUL) >> 3));
		}
	}
}
