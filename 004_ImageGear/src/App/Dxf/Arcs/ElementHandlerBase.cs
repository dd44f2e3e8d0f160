using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Dwf;
using ImageGear.Core;
using ImageGear.Vector;

namespace App.Dxf.Arcs
{
	/// <summary>
	/// The state a binary CGM (ISO/IEC 8632-3) reader keeps between elements: the precisions of the
	/// metafile descriptor, the picture descriptor modes, the default and current attributes, the
	/// bundle tables, the colour table, and the helpers that turn that state into the vector
	/// engine's entity settings. A new object starts from the standard's defaults.
	/// </summary>
	internal class ElementHandlerBase
	{
		#region Nested types

		/// <summary>
		/// A colour as the metafile gives it: an index into the colour table in indexed colour
		/// selection mode, or the components themselves in direct mode.
		/// </summary>
		internal struct ColorRef
		{
			internal ImGearVectorColor direct;
			internal int index;
		}

		/// <summary>
		/// A 32-bit word and its four bytes (ch0 least significant).
		/// </summary>
		[StructLayout(LayoutKind.Explicit)]
		internal struct Int32Bytes
		{
			[FieldOffset(0)] internal uint dw;
			[FieldOffset(0)] internal byte ch0;
			[FieldOffset(1)] internal byte ch1;
			[FieldOffset(2)] internal byte ch2;
			[FieldOffset(3)] internal byte ch3;
		}

		/// <summary>
		/// A 16-bit word and its two bytes (ch0 least significant).
		/// </summary>
		[StructLayout(LayoutKind.Explicit)]
		internal struct Int16Bytes
		{
			[FieldOffset(0)] internal ushort w;
			[FieldOffset(0)] internal byte ch0;
			[FieldOffset(1)] internal byte ch1;
		}

		/// <summary>
		/// The bits of an IEEE single.
		/// </summary>
		[StructLayout(LayoutKind.Explicit)]
		internal struct SingleBits
		{
			[FieldOffset(0)] internal float f;
			[FieldOffset(0)] internal uint dw;
		}

		/// <summary>
		/// The two words of an IEEE double: dw0 is the high word, the one the metafile stores
		/// first.
		/// </summary>
		[StructLayout(LayoutKind.Explicit)]
		internal struct DoubleWords
		{
			[FieldOffset(0)] internal double f;
			[FieldOffset(4)] internal uint dw0;
			[FieldOffset(0)] internal uint dw1;
		}

		/// <summary>
		/// A LINE REPRESENTATION bundle.
		/// </summary>
		internal struct LineStyle
		{
			internal int type;
			internal float width;
			internal ColorRef color;
		}

		/// <summary>
		/// A MARKER REPRESENTATION bundle.
		/// </summary>
		internal struct MarkerStyle
		{
			internal int type;
			internal float size;
			internal ColorRef color;
		}

		/// <summary>
		/// A TEXT REPRESENTATION bundle.
		/// </summary>
		internal struct TextStyle
		{
			internal int fontindex;
			internal short precision;
			internal float spacing;
			internal float expansion;
			internal ColorRef color;
		}

		/// <summary>
		/// A FILL REPRESENTATION bundle.
		/// </summary>
		internal struct FillStyle
		{
			internal short interiorstyle;
			internal ColorRef color;
			internal int hatchindex;
			internal int patternindex;
		}

		/// <summary>
		/// An EDGE REPRESENTATION bundle.
		/// </summary>
		internal struct EdgeStyle
		{
			internal int type;
			internal float width;
			internal ColorRef color;
		}

		/// <summary>
		/// The bundle tables, indexed by bundle index; each count is one past the highest index
		/// defined.
		/// </summary>
		internal struct StyleTable
		{
			internal LineStyle[] line;
			internal int linecount;
			internal MarkerStyle[] marker;
			internal int markercount;
			internal TextStyle[] text;
			internal int textcount;
			internal FillStyle[] fill;
			internal int fillcount;
			internal EdgeStyle[] edge;
			internal int edgecount;
		}

		/// <summary>
		/// A segment: the identifier the metafile names it by (alias), the id of its block in the
		/// drawing (name), and its display priority (-1 for none).
		/// </summary>
		internal struct EntryRecord
		{
			internal string alias;
			internal string name;
			internal int priority;
		}

		/// <summary>
		/// The individual attributes of every primitive class and the VDC extent; one set holds the
		/// defaults, another the current values.
		/// </summary>
		internal struct AttributeSet
		{
			internal LineAttributes line;
			internal MarkerAttributes marker;
			internal TextAttributes text;
			internal PolygonAttributes polygon;
			internal VdcExtent vdc;
		}

		internal struct LineAttributes
		{
			internal int bundleindex;
			internal int type;
			internal float width;
			internal ColorRef color;
		}

		internal struct MarkerAttributes
		{
			internal int bundleindex;
			internal int type;
			internal float size;
			internal ColorRef color;
		}

		internal struct TextAttributes
		{
			internal int bundleindex;
			internal int font;
			internal float spacing;
			internal float expansion;
			internal ColorRef color;
			internal float height;
			internal short restricttype;
			internal ushort alignh;
			internal ushort alignv;
			internal float alignhcont;
			internal float alignvcont;
			internal ushort path;
			internal float orientXup;
			internal float orientYup;
			internal float orientXbase;
			internal float orientYbase;
		}

		internal struct PolygonAttributes
		{
			internal int fillbundleindex;
			internal ushort interiorstyle;
			internal ColorRef fillcolor;
			internal int hatchindex;
			internal int edgebundleindex;
			internal int edgetype;
			internal float edgewidth;
			internal ColorRef edgecolor;
			internal ushort edgevisibility;
		}

		internal struct VdcExtent
		{
			internal float extleft;
			internal float exttop;
			internal float extright;
			internal float extbottom;
		}

		/// <summary>
		/// The tile array being read (BEGIN TILE ARRAY): the block its tiles go into, its layout in
		/// tiles and cells along the path and line directions, and the next tile's number.
		/// </summary>
		internal struct TileArrayState
		{
			internal IntPtr arrayBlock;
			internal ushort lineDir;
			internal int tilesNumPth;
			internal int tilesNumLine;
			internal int cellsNumPth;
			internal int cellsNumLine;
			internal float cellSizePth;
			internal float cellSizeLine;
			internal int imageOffsetPth;
			internal int imageOffsetLine;
			internal int imageNumPth;
			internal int imageNumLine;
			internal int curTile;
		}

		/// <summary>
		/// A user line type (LINE AND EDGE TYPE DEFINITION): a 16-bit dash pattern, most
		/// significant bit first, repeating every size VDC units.
		/// </summary>
		private struct LinePattern
		{
			internal ushort pattern;
			internal float size;
		}

		#endregion

		#region State

		/// <summary>
		/// The drawing the entities are made in.
		/// </summary>
		protected IntPtr drawing;

		/// <summary>
		/// The figure (BEGIN FIGURE) that closed shapes go into, zero outside one.
		/// </summary>
		protected IntPtr currentFigure;

		/// <summary>
		/// The text entity that APPEND TEXT extends, zero when the last text was final.
		/// </summary>
		protected IntPtr PendingText;

		protected AttributeSet currentAttributes;
		protected AttributeSet defaultAttributes;

		/// <summary>
		/// True while the elements of METAFILE DEFAULTS REPLACEMENT are read: attributes then
		/// change the defaults.
		/// </summary>
		protected bool InDefaults;

		protected StyleTable m_styleTable;

		/// <summary>
		/// ASPECT SOURCE FLAGS by attribute number (0 line type ... 17 edge colour); nonzero takes
		/// the attribute from the bundle.
		/// </summary>
		protected ushort[] aspectSourceFlags = new ushort[18];

		// Precisions in bits, and the real precisions as ReadFloatValue numbers them (0 single,
		// 1 double, 2 fixed 16.16, 3 fixed 32.32).
		protected int integerPrecision = 16;
		protected int m_indexPrecision = 16;
		protected int colorPrecision = 8;
		protected int colorIndexPrecision = 8;
		protected int RealPrecision = 2;
		protected int m_vdcRealPrecision = 2;
		protected int vdcIntegerPrecision = 16;

		/// <summary>
		/// VDC TYPE: 0 integer, 1 real.
		/// </summary>
		protected int vdcType;

		/// <summary>
		/// METAFILE VERSION.
		/// </summary>
		protected ushort m_singleWord;

		/// <summary>
		/// COLOUR MODEL (1 RGB); colour tables are read only for RGB.
		/// </summary>
		protected int stateFlag = 1;

		/// <summary>
		/// COLOUR SELECTION MODE: 0 indexed, 1 direct.
		/// </summary>
		protected int colorSelectionMode;

		// LINE WIDTH, MARKER SIZE and EDGE WIDTH SPECIFICATION MODE: 0 absolute, 1 scaled,
		// 2 fractional, 3 millimetres.
		protected int m_lineWidthMode = 1;
		protected int markerSizeMode = 1;
		protected int edgeWidthMode = 1;

		/// <summary>
		/// INTERIOR STYLE SPECIFICATION MODE.
		/// </summary>
		protected ushort m_integerValue = 1;

		/// <summary>
		/// The colour table and its highest index (MAXIMUM COLOUR INDEX).
		/// </summary>
		protected ImGearRGBQuad[] m_Palette;
		protected int maxColorIndex = 63;
		protected bool paletteChanged;

		/// <summary>
		/// The colour that direct colours start from.
		/// </summary>
		protected ImGearVectorColorEx defaultColor;

		/// <summary>
		/// BACKGROUND COLOUR; m_hasBackground once the picture gave one. With m_useBackgroundFlag
		/// set, the picture's colour is taken only when m_backgroundVisible.
		/// </summary>
		protected ImGearVectorColor m_nBkGnd;
		protected bool m_hasBackground;
		protected bool m_useBackgroundFlag;
		protected bool m_backgroundVisible;

		/// <summary>
		/// The colours made transparent by TRANSPARENT CELL COLOUR.
		/// </summary>
		protected List<ColorRef> m_ColorCont = new List<ColorRef>();

		/// <summary>
		/// FONT LIST.
		/// </summary>
		protected string[] stringTable;
		protected int stringCount;

		/// <summary>
		/// The bytes being read and the next bit in the current byte (7 = most significant).
		/// </summary>
		protected byte[] bitBuffer = new byte[12];
		protected int bitOffset = 7;

		protected TileArrayState tileArray;

		/// <summary>
		/// The segments of the picture. attachEntries draws a segment where it is defined unless it
		/// has a display priority; aliasActive and aliasPending are cleared at END PICTURE.
		/// </summary>
		protected EntryRecord[] entries;
		protected int entryCount;
		protected bool attachEntries = true;
		protected bool aliasActive;
		protected bool aliasPending;

		/// <summary>
		/// The picture to read (0 is the first); recordsScanned once the reader has looked for it.
		/// </summary>
		protected int recordCount;
		protected bool recordsScanned;
		protected bool awaitingPictureBody;
		protected bool viewportCreated;

		/// <summary>
		/// Set to stop reading before the next CLIP RECTANGLE, which is left unread.
		/// </summary>
		protected bool stopAtClipRectangle;

		private readonly Dictionary<int, LinePattern> linePatterns = new Dictionary<int, LinePattern>();

		#endregion

		/// <summary>
		/// 256 RGB triples: white, black, red, green, blue, yellow, cyan, magenta, a 6 x 6 x 6
		/// colour cube and 32 greys. Colour indices that no COLOUR TABLE sets take these.
		/// </summary>
		internal static readonly byte[] defaultPalette = CreateDefaultPalette();

		/// <summary>
		/// A state with the standard's defaults: 16-bit integers and indices, 8-bit colours,
		/// fixed-point reals, integer VDC, indexed colour with 64 entries, scaled widths and sizes,
		/// solid lines, hollow interiors, invisible edges and individual attributes throughout.
		/// </summary>
		protected ElementHandlerBase()
		{
			m_Palette = new ImGearRGBQuad[maxColorIndex + 1];
			for (int i = 0; i <= maxColorIndex; i++)
			{
				m_Palette[i].Red = defaultPalette[i * 3];
				m_Palette[i].Green = defaultPalette[i * 3 + 1];
				m_Palette[i].Blue = defaultPalette[i * 3 + 2];
			}
			defaultColor.m_color.m_a = 255;

			ColorRef foreground = new ColorRef();
			foreground.index = 1;
			foreground.direct.m_a = 255;
			defaultAttributes.line.bundleindex = 1;
			defaultAttributes.line.type = 1;
			defaultAttributes.line.color = foreground;
			defaultAttributes.marker.bundleindex = 1;
			defaultAttributes.marker.type = 3;
			defaultAttributes.marker.color = foreground;
			defaultAttributes.text.bundleindex = 1;
			defaultAttributes.text.font = 1;
			defaultAttributes.text.expansion = 1f;
			defaultAttributes.text.color = foreground;
			defaultAttributes.text.orientYup = 1f;
			defaultAttributes.text.orientXbase = 1f;
			defaultAttributes.polygon.fillbundleindex = 1;
			defaultAttributes.polygon.hatchindex = 1;
			defaultAttributes.polygon.fillcolor = foreground;
			defaultAttributes.polygon.edgebundleindex = 1;
			defaultAttributes.polygon.edgetype = 1;
			defaultAttributes.polygon.edgecolor = foreground;
			defaultAttributes.vdc.extright = 32767f;
			defaultAttributes.vdc.extbottom = 32767f;
			currentAttributes = defaultAttributes;
			m_nBkGnd.m_r = m_nBkGnd.m_g = m_nBkGnd.m_b = m_nBkGnd.m_a = 255;
		}

		private static byte[] CreateDefaultPalette()
		{
			byte[] table = new byte[256 * 3];
			byte[] basic = { 255, 255, 255, 0, 0, 0, 255, 0, 0, 0, 255, 0, 0, 0, 255, 255, 255, 0, 0, 255, 255, 255, 0, 255 };
			Array.Copy(basic, table, basic.Length);
			int offset = basic.Length;
			for (int r = 0; r < 6; r++)
				for (int g = 0; g < 6; g++)
					for (int b = 0; b < 6; b++)
					{
						table[offset++] = (byte)(r * 51);
						table[offset++] = (byte)(g * 51);
						table[offset++] = (byte)(b * 51);
					}
			for (int i = 0; offset < table.Length; i++)
			{
				byte level = (byte)(i * 255 / 31);
				table[offset++] = level;
				table[offset++] = level;
				table[offset++] = level;
			}
			return table;
		}

		#region Helpers

		/// <summary>
		/// The characters of a NUL-terminated byte string, one a byte (Latin-1).
		/// </summary>
		internal static char[] ToChars(byte[] data)
		{
			int length = 0;
			while (length < data.Length && data[length] != 0)
				length++;
			char[] chars = new char[length];
			for (int i = 0; i < length; i++)
				chars[i] = (char)data[i];
			return chars;
		}

		/// <summary>
		/// The direction of (x, y) in radians, from 0 up to 2 pi.
		/// </summary>
		internal static double AngleOf(double y, double x)
		{
			double angle = Math.Atan2(y, x);
			if (angle < 0)
				angle += 2.0 * Math.PI;
			return angle;
		}

		protected static bool IsNearZero(float value)
		{
			return Math.Abs(value) < 1e-6f;
		}

		protected static bool AreNearlyEqual(float a, float b)
		{
			return Math.Abs(a - b) <= 1e-6f * Math.Max(1f, Math.Max(Math.Abs(a), Math.Abs(b)));
		}

		/// <summary>
		/// result = a x b for row-major 4 x 4 matrices with row vectors (a applied first); result
		/// may be a or b.
		/// </summary>
		protected static void ConcatenateMatrix(float[] a, float[] b, float[] result)
		{
			Array.Copy(VectorRasterizer.Multiply(a, b), result, 16);
		}

		/// <summary>
		/// The width of a character cell as a share of its height, for a font name and weight.
		/// </summary>
		protected static float GetFontWidthFactor(string fontName, int weight)
		{
			return weight >= 700 ? 0.55f : 0.5f;
		}

		/// <summary>
		/// Stores a user line type for ApplyLineStyle.
		/// </summary>
		protected void SetLinePattern(int index, float size, ushort pattern)
		{
			LinePattern definition;
			definition.pattern = pattern;
			definition.size = size;
			linePatterns[index] = definition;
		}

		/// <summary>
		/// The engine colour of a metafile colour: the components in direct mode, the colour table
		/// entry in indexed mode (black past the table), always opaque.
		/// </summary>
		protected ImGearVectorColorEx ToVectorColor(ref ColorRef color)
		{
			ImGearVectorColorEx result = new ImGearVectorColorEx();
			if (colorSelectionMode != 0)
			{
				result.m_color = color.direct;
			}
			else if (color.index >= 0 && color.index <= maxColorIndex && color.index < m_Palette.Length)
			{
				result.m_color.m_r = m_Palette[color.index].Red;
				result.m_color.m_g = m_Palette[color.index].Green;
				result.m_color.m_b = m_Palette[color.index].Blue;
			}
			result.m_color.m_a = 255;
			return result;
		}

		/// <summary>
		/// The position of a colour in the transparent colours (by index in indexed mode, by
		/// components in direct mode), -1 if it is not there.
		/// </summary>
		protected int FindColorIndex(int mode, ref ColorRef color)
		{
			for (int i = 0; i < m_ColorCont.Count; i++)
			{
				ColorRef entry = m_ColorCont[i];
				if (mode == 0 ? entry.index == color.index :
					entry.direct.m_r == color.direct.m_r && entry.direct.m_g == color.direct.m_g && entry.direct.m_b == color.direct.m_b)
					return i;
			}
			return -1;
		}

		/// <summary>
		/// The bits of one VDC coordinate: the VDC integer precision, or 32 or 64 for real VDC.
		/// </summary>
		protected int GetVdcPrecision()
		{
			if (vdcType == 0)
				return vdcIntegerPrecision;
			return m_vdcRealPrecision == 1 || m_vdcRealPrecision == 3 ? 64 : 32;
		}

		/// <summary>
		/// The larger side of the current VDC extent.
		/// </summary>
		private float GetExtentSize()
		{
			float width = Math.Abs(currentAttributes.vdc.extright - currentAttributes.vdc.extleft);
			float height = Math.Abs(currentAttributes.vdc.extbottom - currentAttributes.vdc.exttop);
			return Math.Max(width, height);
		}

		/// <summary>
		/// A width or size in VDC units. Absolute and scaled values are taken as they are (the
		/// defaults are already VDC lengths); a fractional value is a share of the VDC extent; a
		/// millimetre value counts the nominal 0.35 mm as a thousandth of the extent.
		/// </summary>
		protected float ScaleLineWidth(int mode, float width)
		{
			switch (mode)
			{
				case 2:
					return width * GetExtentSize();
				case 3:
					return width * GetExtentSize() * 0.001f / 0.35f;
				default:
					return width;
			}
		}

		/// <summary>
		/// Sets an entity's line thickness and line type. Types 1 to 5 are solid, dash, dot,
		/// dash-dot and dash-dot-dot, repeating every fiftieth of the VDC extent; other types are
		/// those of LINE AND EDGE TYPE DEFINITION, and unknown ones are solid.
		/// </summary>
		protected void ApplyLineStyle(IntPtr entity, float width, int lineType)
		{
			int pattern = 0;
			float length = GetExtentSize() / 50f;
			switch (lineType)
			{
				case 2:
					pattern = 0xFF00;
					break;
				case 3:
					pattern = 0xCCCC;
					break;
				case 4:
					pattern = 0xFE38;
					break;
				case 5:
					pattern = 0xF998;
					break;
				default:
					LinePattern definition;
					if (lineType != 1 && linePatterns.TryGetValue(lineType, out definition))
					{
						pattern = definition.pattern;
						if (definition.size > 0f)
							length = definition.size;
					}
					break;
			}
			int lineTypeIndex = 0;
			NativeVectorMethods.DrwngGetLineTypeIndex(drawing, pattern, length, ref lineTypeIndex);
			NativeVectorMethods.EntSetLineTypeIndex(entity, lineTypeIndex);
			NativeVectorMethods.EntSetLineThickness(entity, width);
		}

		/// <summary>
		/// A marker of the current marker attributes (through the bundle where the aspect source
		/// flags say so), centred on the origin: a dot or circle is an ellipse, a plus, asterisk
		/// or cross a polyline whose strokes are joined by hidden legs. It is not put into any
		/// container.
		/// </summary>
		protected IntPtr CreateMarkerEntity()
		{
			int bundle = currentAttributes.marker.bundleindex;
			bool hasBundle = bundle >= 0 && m_styleTable.markercount > bundle;
			int type = currentAttributes.marker.type;
			float size = currentAttributes.marker.size;
			ColorRef color = currentAttributes.marker.color;
			if (aspectSourceFlags[3] != 0)
				type = hasBundle ? m_styleTable.marker[bundle].type : defaultAttributes.marker.type;
			if (aspectSourceFlags[4] != 0)
				size = hasBundle ? m_styleTable.marker[bundle].size : defaultAttributes.marker.size;
			if (aspectSourceFlags[5] != 0)
				color = hasBundle ? m_styleTable.marker[bundle].color : defaultAttributes.marker.color;
			float half = ScaleLineWidth(markerSizeMode, size) / 2f;
			ImGearVectorColorEx drawColor = ToVectorColor(ref color);

			IntPtr marker = IntPtr.Zero;
			if (type == 1 || type == 4)
			{
				NativeVectorMethods.DrwngCreateEntity(drawing, ImGearVectEntities.ELLIPSE, App.Plotting.LineNames.GetString(1539843567), ref marker);
				float radius = type == 1 ? half / 4f : half;
				NativeVectorMethods.EllipseSetRadiusX(marker, radius);
				NativeVectorMethods.EllipseSetRadiusY(marker, radius);
				if (type == 1)
				{
					int fillTypeIndex = 0;
					NativeVectorMethods.DrwngGetFillTypeIndex(drawing, ImGearVectFillPattern.SOLID, 0, ref fillTypeIndex);
					NativeVectorMethods.EntSetFillTypeIndex(marker, fillTypeIndex);
					NativeVectorMethods.EntSetFillColor(marker, ref drawColor);
				}
			}
			else
			{
				float diagonal = half * 0.7071f;
				List<float> strokes = new List<float>();
				if (type != 5)
					strokes.AddRange(new float[] { -half, 0f, half, 0f, 0f, -half, 0f, half });
				if (type != 2)
					strokes.AddRange(new float[] { -diagonal, -diagonal, diagonal, diagonal, -diagonal, diagonal, diagonal, -diagonal });
				NativeVectorMethods.DrwngCreateEntity(drawing, ImGearVectEntities.POLYLINE, App.Plotting.LineNames.GetString(1539843567), ref marker);
				IntPtr vertices = IntPtr.Zero;
				NativeVectorMethods.PolylineGetVertexCont(marker, ref vertices);
				ImGearVectorVertex vertex = new ImGearVectorVertex();
				int vertexIndex = 0;
				for (int i = 0; i < strokes.Count; i += 2)
				{
					vertex.m_point.m_x = strokes[i];
					vertex.m_point.m_y = strokes[i + 1];
					NativeVectorMethods.VertexContCreateVertexEx1(vertices, ref vertexIndex);
					NativeVectorMethods.VertexContSetVertexValue(vertices, vertexIndex, ref vertex);
					// Each stroke is two vertices; the leg to the next stroke is not drawn.
					if ((i & 2) != 0)
						NativeVectorMethods.VertexContSetHiddenEx1(vertices, vertexIndex, -1);
				}
			}
			NativeVectorMethods.EntSetDrawColor(marker, ref drawColor);
			return marker;
		}

		#endregion
	}
}
