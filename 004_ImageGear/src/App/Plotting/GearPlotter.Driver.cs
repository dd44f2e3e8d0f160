using System;
using ImageGear.Core;
using ImageGear.Vector;
using Dwf;
using ToolkitModules;
using FormatCapabilities;

namespace App.Plotting
{
	/// <summary>
	/// Reads HP-GL and HP-GL/2 plotter commands into a vector drawing, one page at a time, or, with
	/// no drawing, only counts the pages.
	/// </summary>
	internal partial class GearPlotter
	{
		/// <summary>
		/// The two-letter mnemonics, in the order of <see cref="HpglInstruction"/>: a command's index
		/// here is the value ReadPage dispatches on. The escape entry never matches two letters;
		/// LookupCommand maps ESC to it directly.
		/// </summary>
		private static readonly string[] mnemonics = new string[(int)HpglInstruction.HPGL_INST_LAST]
		{
			"AA", "AF", "AR", "AT", "BP", "BR", "BZ", "CA", "CI", "CP",
			"CS", "DC", "DP", "DF", "DI", "DR", "DT", "EA", "EP", "ER",
			"EW", "FP", "FT", "IM", "IN", "IP", "IW", "LB", "LT", "OA",
			"OC", "OD", "OE", "OF", "OH", "OI", "OO", "OP", "OS", "PA",
			"PC", "PD", "PE", "PM", "PR", "PS", "PT", "PU", "PW", "RA",
			"RO", "RR", "SA", "SC", "SD", "SI", "SL", "SM", "SP", "SR",
			"SS", "TL", "UC", "UL", "VS", "WG", "WU", "XT", "YT", "\x1B\x1B",
			"PG", "CO"
		};

		/// <summary>
		/// What follows "ESC %" in the universal exit of a PCL job; after it a line starting with
		/// '@' (a job-language command) is skipped.
		/// </summary>
		private readonly string commandName = "-12345X";

		private const char Semicolon = ';';
		private const byte EscapeChar = 27;

		/// <summary>
		/// How many bytes IsHPGLCode looks at.
		/// </summary>
		private const int DetectLength = 512;

		/// <summary>
		/// The drawing the entities go into; zero when the pages are only counted.
		/// </summary>
		private IntPtr DrawingHandle;
		/// <summary>
		/// The selected pen: an index into the palette and the pen thicknesses.
		/// </summary>
		private int PenIndex;

		private IntPtr m_hContent;
		private IntPtr m_hCurBlock;
		private IntPtr m_hCurpolygon;
		private int m_nPolygonMode;
		private float m_nPolygonXPos;
		private float m_nPolygonYPos;

		private float m_fXPos;
		private float m_fYPos;
		private float m_fTextXPos;
		private float m_fTextYPos;
		private float m_fTextPrevXPos;
		private float m_fTextPrevYPos;
		private bool m_bPenDown;
		private bool m_bAbsolute;
		private bool m_bIgnore;
		private bool m_bHPGLMode;
		private bool pageBreak;

		internal int m_nCurrentPage;
		private int m_nPageToRead;

		/// <summary>
		/// The hard-clip window (P1, P2) and the user-unit window (SC) in plotter units.
		/// </summary>
		internal float m_nXMin;
		internal float m_nYMin;
		internal float m_nXMax;
		internal float m_nYMax;
		internal float m_nXMinScale;
		internal float m_nYMinScale;
		internal float m_nXMaxScale;
		internal float m_nYMaxScale;

		internal float[] m_fPenThickness;
		private int m_nWidthType;
		private float m_fPenSpace;
		private int m_nLineStyle;
		private int m_nPrevLineStyle;
		private float m_fLinePatternLen;
		private float m_fPrevLinePatternLen;
		private int m_nFillPattern;
		private float m_fFillSpacing;
		private float m_fFillAngle;
		private float m_fTicklen;
		private float m_fTicklenneg;
		private byte m_Term;

		internal FontInfo m_CurFont;
		private FontInfo m_DesFont;
		private char[] CommandBuffer = new char[1025];

		/// <summary>
		/// The pens' colours; pen 0 is the background.
		/// </summary>
		internal ImGearRGBQuad[] m_Palette;
		/// <summary>
		/// Nonzero for a white background, zero for black.
		/// </summary>
		private int m_nBkColor;

		/// <summary>
		/// The page made from the drawing: its colour space and size in pixels.
		/// </summary>
		internal ImGearColorSpaceIDs m_ColorSpaceID = ImGearColorSpaceIDs.RGB;
		internal int m_nWidth;
		internal int m_nHeight;

		/// <summary>
		/// A reader that puts entities into drawing (zero to count pages only), for a page width
		/// pixels wide.
		/// </summary>
		internal GearPlotter(IntPtr drawing, int width)
		{
			DrawingHandle = drawing;
			m_nWidth = width;
			m_Palette = new ImGearRGBQuad[256];
			m_fPenThickness = new float[m_Palette.Length];
			m_CurFont.szName = new char[0];
			m_DesFont.szName = new char[0];
			m_nLineStyle = 100;
			m_nPrevLineStyle = 100;
			ResetPlotter(null);
			ResetDefaults();
			for (int pen = 0; pen < m_fPenThickness.Length; pen++)
				m_fPenThickness[pen] = 0.35f;
		}

		/// <summary>
		/// Reads the stream from its start up to the end of page pageNumber (0 is the first page;
		/// 65535 reads every page), drawing only that page. Afterwards m_nCurrentPage is the index
		/// of the last page read, and the page size and palette are set. A page past the last one
		/// throws PAGE_NOT_PRESENT.
		/// </summary>
		internal void ProcessDataStream(FileHandle stream, int pageNumber, PlotterOptions options)
		{
			m_nPageToRead = pageNumber;
			m_nCurrentPage = 0;
			m_nBkColor = options.m_BkColor;
			if (options.m_Width > 0)
				m_nWidth = options.m_Width;
			m_bIgnore = DrawingHandle == IntPtr.Zero;
			SetDefaultPalette();

			stream.Seek(0, StreamPosition.BEGIN);
			ReadPage(stream);

			if (pageNumber != 65535 && pageNumber > m_nCurrentPage)
				ImGearException.ThrowError(ImGearErrorCodes.PAGE_NOT_PRESENT, null, pageNumber, m_nCurrentPage + 1);

			// The page shows the plot window, its height following the window's proportions.
			float xRange = Math.Abs(m_nXMax - m_nXMin);
			float yRange = Math.Abs(m_nYMax - m_nYMin);
			if (m_nWidth <= 0)
				m_nWidth = 512;
			m_nHeight = xRange > 0f ? Math.Max(1, (int)Math.Round(m_nWidth * yRange / xRange)) : m_nWidth;

			if (DrawingHandle != IntPtr.Zero)
			{
				IntPtr view = IntPtr.Zero;
				NativeVectorMethods.DrwngGetView(DrawingHandle, 0, ref view);
				if (view != IntPtr.Zero)
				{
					ImGearVectorMinMax window = new ImGearVectorMinMax();
					window.m_xmin = Math.Min(m_nXMin, m_nXMax);
					window.m_xmax = Math.Max(m_nXMin, m_nXMax);
					window.m_ymin = Math.Min(m_nYMin, m_nYMax);
					window.m_ymax = Math.Max(m_nYMin, m_nYMax);
					NativeVectorMethods.ViewSetMinMax(view, ref window);
					ImGearVectorColor background = new ImGearVectorColor();
					background.m_r = m_Palette[0].Red;
					background.m_g = m_Palette[0].Green;
					background.m_b = m_Palette[0].Blue;
					background.m_a = 0xFF;
					NativeVectorMethods.ViewSetBkColor(view, background);
				}
			}
		}

		/// <summary>
		/// True when the stream starts as plotter commands: after blanks, separators and a job
		/// prologue (PCL escapes, job-language lines), two known mnemonics in a row, each followed
		/// only by parameter text. The stream is left where it was.
		/// </summary>
		internal static bool IsHPGLCode(FileHandle stream)
		{
			long start = stream.Position;
			byte[] data = new byte[DetectLength];
			int count;
			try
			{
				count = stream.Read(data, 0, data.Length);
			}
			finally
			{
				stream.Seek(start, StreamPosition.BEGIN);
			}

			int pos = 0;
			int found = 0;
			while (pos < count && found < 2)
			{
				byte b = data[pos];
				if (b == EscapeChar)
				{
					// A PCL escape: ESC E, ESC %-12345X, ESC %1B and the like end at a letter.
					pos++;
					while (pos < count && !(data[pos] >= 'A' && data[pos] <= 'Z') && !(data[pos] >= 'a' && data[pos] <= 'z'))
						pos++;
					pos++;
					continue;
				}
				if (b == '@' && found == 0)
				{
					// A job-language line.
					while (pos < count && data[pos] != '\n')
						pos++;
					continue;
				}
				if (b == ' ' || b == '\t' || b == '\r' || b == '\n' || b == ';' || b == ',')
				{
					pos++;
					continue;
				}
				if (pos + 1 >= count)
					break;

				byte[] pair = new byte[] { data[pos], data[pos + 1] };
				if (!IsLetter(pair[0]) || !IsLetter(pair[1]) || LookupCommand(pair) < 0)
					return false;
				found++;
				pos += 2;

				// A label or a comment holds free text; the rest take numbers, or PE its own
				// encoded bytes, which end the check with what was found so far.
				int index = LookupCommand(pair);
				if (index == (int)HpglInstruction.HPGL_INST_LB || index == (int)HpglInstruction.HPGL_INSTR_CO ||
					index == (int)HpglInstruction.HPGL_INST_PE || index == (int)HpglInstruction.HPGL_INST_DT ||
					index == (int)HpglInstruction.HPGL_INST_BP || index == (int)HpglInstruction.HPGL_INST_SM)
					return true;
				while (pos < count && !IsLetter(data[pos]) && data[pos] != EscapeChar)
				{
					byte p = data[pos];
					if (!(p >= '0' && p <= '9') && p != '-' && p != '+' && p != '.' && p != ',' && p != ' ' &&
						p != ';' && p != '\r' && p != '\n' && p != '\t')
						return false;
					pos++;
				}
			}
			return found >= 2 || (found == 1 && pos >= count);
		}

		private static bool IsLetter(byte value)
		{
			return (value >= 'A' && value <= 'Z') || (value >= 'a' && value <= 'z');
		}

		/// <summary>
		/// Starts a page: plotter commands are read at once, unless the data opens with an escape
		/// (a PCL job), which must switch to HP-GL mode with ESC %...B first.
		/// </summary>
		private void BeginPage(FileHandle stream)
		{
			long start = stream.Position;
			byte first = 0;
			try
			{
				first = stream.ReadByte();
			}
			catch (System.IO.EndOfStreamException)
			{
			}
			stream.Seek(start, StreamPosition.BEGIN);
			m_bHPGLMode = first != EscapeChar;
			m_bPenDown = false;
			m_bAbsolute = true;
			pageBreak = true;
		}

		/// <summary>
		/// The defaults DF sets: solid lines and fills, no polygon, the label terminator ETX, the
		/// tick lengths and an upright font.
		/// </summary>
		private void ResetDefaults()
		{
			m_nLineStyle = 100;
			m_nPrevLineStyle = 100;
			m_fLinePatternLen = 0.04f * (float)Math.Sqrt((m_nXMaxScale - m_nXMinScale) * (m_nXMaxScale - m_nXMinScale) +
				(m_nYMaxScale - m_nYMinScale) * (m_nYMaxScale - m_nYMinScale));
			m_fPrevLinePatternLen = m_fLinePatternLen;
			m_nFillPattern = 1;
			m_fFillSpacing = 0f;
			m_fFillAngle = 0f;
			m_nPolygonMode = 0;
			m_hCurpolygon = IntPtr.Zero;
			m_Term = 3;
			m_fTicklen = 0.5f;
			m_fTicklenneg = 0.5f;
			m_bAbsolute = true;
			m_CurFont.angle = 0f;
			m_CurFont.slant = 0f;
			ApplyCurrentFont();
		}

		/// <summary>
		/// The designated font takes the current font's size and direction.
		/// </summary>
		private void ApplyCurrentFont()
		{
			m_DesFont.height = m_CurFont.height;
			m_DesFont.width = m_CurFont.width;
			m_DesFont.angle = m_CurFont.angle;
			m_DesFont.slant = m_CurFont.slant;
		}

		/// <summary>
		/// Pen 0 is the background (white when m_nBkColor is nonzero, black otherwise); pens 1 to 7
		/// are black, red, green, yellow, blue, magenta and cyan, repeated for the higher pens. A
		/// black pen on a black background is drawn white.
		/// </summary>
		private void SetDefaultPalette()
		{
			byte level = (byte)(m_nBkColor != 0 ? 255 : 0);
			m_Palette[0] = new ImGearRGBQuad(level, level, level);
			int[,] pens = { { 0, 0, 0 }, { 255, 0, 0 }, { 0, 255, 0 }, { 255, 255, 0 }, { 0, 0, 255 }, { 255, 0, 255 }, { 0, 255, 255 } };
			for (int pen = 1; pen < m_Palette.Length; pen++)
			{
				int k = (pen - 1) % 7;
				m_Palette[pen] = new ImGearRGBQuad(pens[k, 0], pens[k, 1], pens[k, 2]);
				if (k == 0 && m_nBkColor == 0)
					m_Palette[pen] = new ImGearRGBQuad(255, 255, 255);
			}
		}

		private static bool IsNearZero(float value)
		{
			return Math.Abs(value) < 1e-6f;
		}

		private static bool IsEqual(float first, float second)
		{
			return IsNearZero(first - second);
		}
	}
}
