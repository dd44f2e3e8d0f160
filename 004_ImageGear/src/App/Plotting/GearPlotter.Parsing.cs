/*
 * Reads one page of an HPGL plot stream byte by byte and sends each two-letter command to a
 * handler that either draws into the native vector drawing or changes plotter state. ReadPage
 * first sets up a model-space block. It then loops: it reads a mnemonic, turns it into an
 * instruction index through LookupCommand, and calls the matching handler, until a page command
 * finishes the requested page or an exception stops the loop. ProcessEscapeSequence switches HPGL
 * mode on or off from escape sequences, and ReadFloatParam reads one numeric parameter from the
 * stream. CurrentColor, GetLinePattern and GetFillStyle convert the current pen, line-style and
 * fill state into values the drawing uses.
 */
using System;
using System.Globalization;
using ImageGear.Vector;
using Dwf;

namespace App.Plotting
{
	internal partial class GearPlotter
	{
		/// <summary>
		/// The empty catch at the end means any exception thrown by a read or by a handler ends the
		/// loop quietly, the same as a normal exit.
		/// </summary>
		private void ReadPage(ToolkitModules.FileHandle gcObjIn)
		{
			// Holds the two mnemonic letters; for an escape character only element 0 is used.
			byte[] hpgl = new byte[2];
			int retVal = 0;
			bool fContinue = true;
			// Counts commands that give the page content. IN, escape and unknown commands undo
			// their increment, so a page made only of those ends at 0 and the page counter is
			// stepped back.
			int iProcessed = 0;

			BeginPage(gcObjIn);

			// The view and the model-space block are created only while m_bIgnore is false. When a
			// specific page is requested, the flag is then set so later calls do not create
			// another view.
			if(!m_bIgnore)
			{
				IntPtr hValueBlock = IntPtr.Zero;
				NativeVectorMethods.DrwngCreateView(DrawingHandle, ref hValueBlock);

				NativeVectorMethods.DrwngCreateEntity(DrawingHandle, ImGearVectEntities.BLOCK, "*Model_Space", ref m_hContent);
				NativeVectorMethods.ViewSetContent(hValueBlock, m_hContent);
				
				// New entities go into the current block, which starts as model space.
				m_hCurBlock = m_hContent;

				if(m_nPageToRead != 0)
				{
					m_bIgnore = true;
				}
			}
			
			try
			{
				do
				{
					hpgl[0] = gcObjIn.ReadByte();
					// Upper-casing lets lowercase mnemonics match the table.
					hpgl[0] = (byte)(char.ToUpper((char)hpgl[0]));

					if(hpgl[0] != EscapeChar)
					{
						// A line starting with '@' is skipped up to and including its newline.
						if(hpgl[0] == '@')
						{
							do
							{
								hpgl[0] = gcObjIn.ReadByte();
							}
							while(hpgl[0] != '\n');
						}
						else 
						{
							// Outside HPGL mode, and for any byte that is not a letter, the byte
							// is dropped. Inside a do-while, continue still checks fContinue,
							// which is true here, so reading goes on.
							if(m_bHPGLMode == false ||
								hpgl[0] < 'A' || hpgl[0] > 'Z')
							{
								continue;
							}
							else
							{
								hpgl[1] = gcObjIn.ReadByte();
							}
						}
					}

					// For an escape byte, hpgl[1] still holds the previous command's letter;
					// LookupCommand does not read it in that case.
					retVal = LookupCommand(hpgl);
					iProcessed++;

					switch(retVal)
					{
						case (int)HpglInstruction.HPGL_INST_BP:
							SkipBeginPlot(gcObjIn);
							break;

						// Each drawing command clears pageBreak, so the next PG is taken as a real
						// page end.
						case (int)HpglInstruction.HPGL_INST_BR:
							DrawSplineCurve(gcObjIn);
							pageBreak = false;
							break;

						case (int)HpglInstruction.HPGL_INST_BZ:
							pageBreak = false;
							DrawBezierCurve(gcObjIn);
							break;

						case (int)HpglInstruction.HPGL_INST_DF:
							ResetPlotState(gcObjIn);
							break;

						case (int)HpglInstruction.HPGL_INST_DI:
							ReadFontAngle(gcObjIn);
							break;

						case (int)HpglInstruction.HPGL_INST_DR:
							SetFontAngleFromScale(gcObjIn);
							break;

						case (int)HpglInstruction.HPGL_INST_DT:
							m_Term = gcObjIn.ReadByte();
							break;

						case (int)HpglInstruction.HPGL_INST_EA:
							DrawPolylineBoxAbsolute(gcObjIn);
							pageBreak = false;
							break;

						case (int)HpglInstruction.HPGL_INST_EP:
							EdgePolygon(gcObjIn);
							break;

						case (int)HpglInstruction.HPGL_INST_ER:
							DrawPolylineBox(gcObjIn);
							pageBreak = false;
							break;

						case (int)HpglInstruction.HPGL_INST_FT:
							ReadFillPattern(gcObjIn);
							break;

						case (int)HpglInstruction.HPGL_INST_FP:
							FillPolygon(gcObjIn);
							break;

						case (int)HpglInstruction.HPGL_INST_IN:
							ResetPlotter(gcObjIn);
							iProcessed--;
							break;
					
						case (int)HpglInstruction.HPGL_INST_IP:
							ReadPlotWindow(gcObjIn);
							break;

						case (int)HpglInstruction.HPGL_INST_SC:
							ReadScale(gcObjIn);
							break;

						case (int)HpglInstruction.HPGL_INST_SD:
							ParseFontCommand(gcObjIn);
							break;

						case (int)HpglInstruction.HPGL_INST_SI:
							ReadCharacterSize(gcObjIn);
							break;

						case (int)HpglInstruction.HPGL_INST_SR:
							ReadCharacterSizePercent(gcObjIn);
							break;

						case (int)HpglInstruction.HPGL_INST_SL:
							ReadFontSlant(gcObjIn);
							break;

						case (int)HpglInstruction.HPGL_INST_LB:
							DrawText(gcObjIn);
							pageBreak = false;
							break;

						case (int)HpglInstruction.HPGL_INST_ESC:
							ProcessEscapeSequence(gcObjIn);
							iProcessed--;
							break;

						case (int)HpglInstruction.HPGL_INST_PA:
							PlotAbsolute(gcObjIn);
							pageBreak = false;
							break;

						case (int)HpglInstruction.HPGL_INST_PC:
							SetPaletteEntry(gcObjIn);
							break;

						case (int)HpglInstruction.HPGL_INST_PR:
							ParseMoveDrawCommand(gcObjIn);
							pageBreak = false;
							break;

						case (int)HpglInstruction.HPGL_INST_PS:
							SkipField(gcObjIn);
							break;

						case (int)HpglInstruction.HPGL_INST_RA:
							DrawFilledRectangleAbsolute(gcObjIn);
							pageBreak = false;
							break;

						case (int)HpglInstruction.HPGL_INST_RR:
							DrawFilledRectangle(gcObjIn);
							pageBreak = false;
							break;

						case (int)HpglInstruction.HPGL_INST_AA:
							DrawArcSegment(gcObjIn);
							pageBreak = false;
							break;

						case (int)HpglInstruction.HPGL_INST_PG:
							// A PG with nothing drawn since the last page break is ignored, so PG
							// commands in a row count as one page end.
							if(!pageBreak)
							{
								HandlePageCommand(gcObjIn);

								// If the requested page is now below the current page number, the
								// counter is stepped back and reading stops. For example, with
								// page 2 requested and the counter at 3, it drops to 2 and the
								// loop ends. Otherwise the content count restarts for the next
								// page.
								if(m_nPageToRead < m_nCurrentPage)
								{
									m_nCurrentPage--;
									fContinue = false;
								}
								else
								{
									iProcessed = 0;
								}

								pageBreak = true;
							}
							break;

						case (int)HpglInstruction.HPGL_INST_AF:
							// Unlike PG, AF is handled even right after another page break.
							HandlePageCommand(gcObjIn);

							if(m_nPageToRead < m_nCurrentPage)
							{
								m_nCurrentPage--;
								fContinue = false;
							}
							else
							{
								iProcessed = 0;
							}

							pageBreak = true;
							break;

						case (int)HpglInstruction.HPGL_INST_AR:
							DrawCircularArc(gcObjIn);
							pageBreak = false;
							break;

						case (int)HpglInstruction.HPGL_INST_AT:
							DrawThreePointArc(gcObjIn);
							pageBreak = false;
							break;

						case (int)HpglInstruction.HPGL_INST_CI:
							DrawEllipse(gcObjIn);
							pageBreak = false;
							break;

						case (int)HpglInstruction.HPGL_INST_CP:
							AdvanceText(gcObjIn);
							break;

						case (int)HpglInstruction.HPGL_INST_EW:
							DrawWedge(gcObjIn);
							pageBreak = false;
							break;

						case (int)HpglInstruction.HPGL_INST_LT:
							SetLineStyle(gcObjIn);
							break;

						case (int)HpglInstruction.HPGL_INST_PD:
							PenDown(gcObjIn);
							pageBreak = false;
							break;

						case (int)HpglInstruction.HPGL_INST_PE:
							ParsePlotCommands(gcObjIn);
							pageBreak = false;
							break;

						case (int)HpglInstruction.HPGL_INST_PM:
							BeginPolygon(gcObjIn);
							break;

						case (int)HpglInstruction.HPGL_INST_PT:
							ReadPenSpacing(gcObjIn);
							break;

						case (int)HpglInstruction.HPGL_INST_PU:
							PenUp(gcObjIn);
							break;

						case (int)HpglInstruction.HPGL_INST_PW:
							ComputePenThickness(gcObjIn);
							break;
						
						case (int)HpglInstruction.HPGL_INST_RO:
							BeginRotatedBlock(gcObjIn);
							break;

						case (int)HpglInstruction.HPGL_INST_SP:
							SetPenNumber(gcObjIn);
							break;

						case (int)HpglInstruction.HPGL_INST_TL:
							ReadTickLength(gcObjIn);
							break;

						case (int)HpglInstruction.HPGL_INST_UL:
							ReadPenPattern(gcObjIn);
							break;

						case (int)HpglInstruction.HPGL_INST_WG:
							DrawFilledWedge(gcObjIn);
							pageBreak = false;
							break;

						case (int)HpglInstruction.HPGL_INST_WU:
							ReadWidthType(gcObjIn);
							break;

						case (int)HpglInstruction.HPGL_INST_XT:
							DrawHorizontalTicks(gcObjIn);
							pageBreak = false;
							break;

						case (int)HpglInstruction.HPGL_INST_YT:
							DrawVerticalTicks(gcObjIn);
							pageBreak = false;
							break;

						case (int)HpglInstruction.HPGL_INSTR_CO:
							SkipComment(gcObjIn);
							break;

						default:
							iProcessed--;
							break;
					}
				}
				while(fContinue);
			}
			catch{}

			// A page that produced no counted commands is not counted as a page.
			if(iProcessed == 0)
			{
				m_nCurrentPage--;
			}
		}

		/// <summary>
		/// Returns the characters before the first '\0', or the whole array if there is none. For
		/// example, {'1','.','5','\0','9'} gives "1.5".
		/// </summary>
		private static string ToNullTerminatedString(char[] str)
		{
			int strLen = str.Length;
			int i = 0;
			
			for(; i < str.Length; i++)
			{
				if(str[i] == '\0')
				{
					strLen = i;
					break;
				}
			}

			string result = new string(str, 0, strLen);

			return result;
		}

		/// <summary>
		/// Returns the index of the entry in mnemonics whose two letters match, so the
		/// HpglInstruction values must follow the order of that table. An escape character maps to
		/// ESC, and no match gives -1, which ReadPage treats as an unknown command.
		/// </summary>
		private static int LookupCommand(byte[] buf)
		{
			byte first;
			byte second;

			first = (byte)(char.ToUpper((char)buf[0]));

			if(first == EscapeChar)
			{
				return (int)HpglInstruction.HPGL_INST_ESC;
			}

			second = (byte)(char.ToUpper((char)buf[1]));

			for(int i = 0; i < (int)HpglInstruction.HPGL_INST_LAST; i++)
			{
				if(first == (byte)mnemonics[i][0] && second == (byte)mnemonics[i][1])
				{
					return i;
				}
			}

			return -1;
		}
		
		/// <summary>
		/// Builds a fully opaque colour from the palette entry of the current pen and sets every
		/// flag bit.
		/// </summary>
		private ImGearVectorColorEx CurrentColor()
		{
			ImGearVectorColorEx pen_color = new ImGearVectorColorEx();

			pen_color.m_color.m_r = m_Palette[PenIndex].Red;
			pen_color.m_color.m_g = m_Palette[PenIndex].Green;
			pen_color.m_color.m_b = m_Palette[PenIndex].Blue;
			pen_color.m_color.m_a = 0xFF;
			pen_color.m_flags	= unchecked((int)~((uint)0));

			return pen_color;
		}

		/// <summary>
		/// Maps the absolute value of m_nLineStyle to a 16-bit pattern, so -3 and 3 give the same
		/// pattern. Styles above 8 get pattern 0. The drawing then returns a line type index for
		/// that pattern and m_fLinePatternLen.
		/// </summary>
		private int GetLinePattern()
		{
			int lt_pattern = 0x0000;

			int index = m_nLineStyle;

			int new_lt = 0;

			if(index < 0) 
				index = -index;

			switch(index)
			{
				case 0x00:
				case 0x01:
					lt_pattern = 0x8000;
					break;

				case 0x02: 
					lt_pattern = 0xFFF0;
					break;

				case 0x03:
					lt_pattern = 0xFFFC;
					break;

				case 0x04:
					lt_pattern = 0xFF88;
					break;

				case 0x05:
					lt_pattern = 0xFF18;
					break;

				case 0x06:
					lt_pattern = 0xFFB6;
					break;

				case 0x07:
					lt_pattern = 0xFF24;
					break;

				case 0x08:
					lt_pattern = 0xFF5A;
					break;

				default:
					lt_pattern = 0x0000;
					break;
			}

			NativeVectorMethods.DrwngGetLineTypeIndex(DrawingHandle, lt_pattern, m_fLinePatternLen, ref new_lt);

			return new_lt;
		}

		/// <summary>
		/// Fill types 1 and 2 use pattern 0. Types 3 and 4 pick a pattern from the fill angle in
		/// bands around 0, 45, 90 and 135 degrees; for example, type 3 at 45 degrees gives pattern
		/// 1. Type 10 shifts the truncated spacing left by 4, so a spacing of 5.7 gives 5 &lt;&lt;
		/// 4 = 80.
		/// </summary>
		private int GetFillStyle()
		{
			int pattern = 0;
			int new_fill_type = 0;

			switch (m_nFillPattern)
			{
				case 1: 
				case 2: 
					break;
				
				case 3: 
					if(m_fFillAngle < 22.0f || m_fFillAngle > 338.0f)
						pattern = 6;
					else if(m_fFillAngle < 67.0f)
						pattern = 1;
					else if(m_fFillAngle < 112.0f)
						pattern = 7;
					else
						pattern = 4;
					break;
				
				case 4: 
					if(m_fFillAngle < 22.0f || m_fFillAngle > 338.0f)
						pattern = 2;
					else if(m_fFillAngle <= 67.0f)
						pattern = 3;
					else if(m_fFillAngle < 112.0f)
						pattern = 2;
					else
						pattern = 3;
					break;

				case 10:
					pattern = (int)m_fFillSpacing << 4;
					break;
			}

			NativeVectorMethods.DrwngGetFillTypeIndex(DrawingHandle, (ImGearVectFillPattern)pattern, 0, ref new_fill_type);

			return new_fill_type;
		}

		// gets one parameter
		private GetParamResult ReadFloatParam(ToolkitModules.FileHandle gcObjIn, ref float pFloatParam)
		{
			// Skips whitespace and commas, steps back one byte, and then collects characters into
			// CommandBuffer until a terminator. It returns NOT_READ when nothing was collected or
			// parsing failed, READ_AND_CONTINUE when it stopped on a comma or space, and
			// READ_AND_FINISH otherwise. For example, "12.5,3" yields 12.5 with CONTINUE and
			// leaves the stream at '3'.
			char symb = '\0';
			GetParamResult gprRes = GetParamResult.GETPARAM_NOT_READ;
			int len ;
			
			for(;;)
			{
				symb = (char)gcObjIn.ReadByte();
				if(symb == '\t' || symb == '\n' || symb == '\r' || symb == ' ' || symb == ',')
					continue;

				break;
			}

			gcObjIn.Seek(-1, FormatCapabilities.StreamPosition.CURRENT);
			
			for ( len = 0 ; len < 1024 ; len++)
			{
				symb = (char)gcObjIn.ReadByte();
				symb = char.ToUpper(symb);
				if(symb ==' ' && len == 0)
				{
					len--;
					continue;
				}

				if(symb == ';' || symb == ',' || symb == ' ' || symb == '\n' || symb == '\r')
					break;
				
				// Seems we hit the next command ...
				if(symb >= 'A' && symb <= 'Z' )
				{
					// The letter is pushed back so the caller reads it as the start of the next
					// mnemonic.
					gcObjIn.Seek(-1, FormatCapabilities.StreamPosition.CURRENT);
					break;
				}
					
				CommandBuffer[len] = symb;
			}

			if ( len > 0 )
			{
				CommandBuffer[len] = '\0';
				
				try
				{
					// The invariant culture makes '.' the decimal separator on any locale. If
					// parsing fails, pFloatParam keeps its old value and the result stays
					// NOT_READ.
					pFloatParam = (float)Convert.ToDouble(
															ToNullTerminatedString(CommandBuffer),
															CultureInfo.InvariantCulture
															);

					// symb holds the character that ended the scan, which decides whether more
					// parameters follow.
					if(symb == ',' || symb == ' ')
						gprRes = GetParamResult.GETPARAM_READ_AND_CONTINUE;
					else
						gprRes = GetParamResult.GETPARAM_READ_AND_FINISH;
				}
				catch{}
			}

			return gprRes;
		}

		/// <summary>
		/// Moves the text position along with the pen position.
		/// </summary>
		private void MoveTo(float x, float y)
		{
			m_fXPos = x;
			m_fYPos = y;
			m_fTextXPos = x;
			m_fTextYPos = y;
		}

		/// <summary>
		/// Brings both angles into the range [0, 2π), finds the point on an ellipse with semi-axes
		/// xc and yc in each direction, and returns the chord from the start point to the end point
		/// in sx and sy. dS is always set to 0.
		/// </summary>
		private void ComputeDirectionOffsets(float xc, float yc , float sa , float ea, ref float sx, ref float sy, ref float dS)
		{
			float _a;
			float _xs, _ys, _xe, _ye;
			int s_oct, e_oct;

			while(sa < 0)
				sa += 6.2831855f;

			while(ea < 0)
				ea += 6.2831855f;

			sa = sa % 6.2831855f;
			ea = ea % 6.2831855f;

			// start point on the ellipse
			_a = (float)Math.Tan(sa);
			if(_a < 0)
				_a = -_a;

			if(sa >= 0 && sa < 1.5707963267948966)
				s_oct = 1;
			else if(sa >= 1.5707963267948966 && sa < 3.141592653589793)
				s_oct = 2;
			else if(sa >= 3.141592653589793 && sa < 4.71238898038469)
				s_oct = 3;
			else
				s_oct = 4;

			// Negating the tangent in quadrants 2 and 4 gives y = x·a the sign that quadrant
			// needs, because x is negated in quadrants 2 and 3.
			if(s_oct == 2 || s_oct == 4)
				_a = -_a;

			// Close to a vertical direction the tangent blows up, so the point is placed on the y
			// axis at +yc or -yc instead.
			if(_a * _a > 1e16f)
			{
				_xs = 0;
				_ys = (s_oct == 1 || s_oct == 2) ? yc : -yc;
			}
			else
			{
				// This is the x coordinate where a ray with slope a meets the ellipse. For xc = yc
				// = 1 and sa = 0, a = 0 and x = 1, y = 0.
				_xs = xc * yc / (float)Math.Sqrt(xc * xc * _a * _a + yc * yc);

				if(s_oct == 2 || s_oct == 3)
					_xs = -_xs;

				_ys = _xs * _a;
			}

			// end point on the ellipse
			_a = (float)Math.Tan(ea);
			if(_a < 0)
				_a = -_a;

			if(ea >= 0 && ea < 1.5707963267948966)
				e_oct = 1;
			else if(ea >= 1.5707963267948966 && ea < 3.141592653589793)
				e_oct = 2;
			else if(ea >= 3.141592653589793 && ea < 4.71238898038469)
				e_oct = 3;
			else
				e_oct = 4;

			if(e_oct == 2 || e_oct == 4)
				_a = -_a;

			if(_a * _a > 1e16f)
			{
				_xe = 0;
				_ye = (e_oct == 1 || e_oct == 2) ? yc : -yc;
			}
			else
			{
				_xe = xc * yc / (float)Math.Sqrt(xc * xc * _a * _a + yc * yc);

				if(e_oct == 2 || e_oct == 3)
					_xe = -_xe;

				_ye = _xe * _a;
			}

			sx = _xe - _xs;
			sy = _ye - _ys;
			dS = 0f;
		}

		/// <summary>
		/// Consumes the characters that follow an escape byte. A second escape byte is pushed back
		/// for the main loop, and 'E' or ':' ends the sequence. After '%', text that does not match
		/// commandName is read as an optional '-', a '0' or '1', and then 'A' (leave HPGL mode) or
		/// 'B' (enter it); for example, "%1B" turns HPGL mode on. Any other character is consumed
		/// and the scan goes on.
		/// </summary>
		private void ProcessEscapeSequence(ToolkitModules.FileHandle gcObjIn)
		{
			char c = '\0';
			int pos = 0;
			int len = this.commandName.Length;
			int i = 0;

			for(; ; )
			{
				c = (char)gcObjIn.ReadByte();
				c = char.ToUpper(c);

				if( c == 0x1B )
				{
					gcObjIn.Seek( -1, FormatCapabilities.StreamPosition.CURRENT );
					return;
				}

				if( c == 'E' )
					return;

				if( c == '%' )
				{
					// The position right after '%' is saved so a failed name match can rewind
					// there.
					pos = (int)gcObjIn.Position;

					for( i = 0; i < len; i++ )
					{
						c = (char)gcObjIn.ReadByte();
						c = char.ToUpper(c);
						if( c != this.commandName[i] )
							break;
					}

					if( i < len )
					{
						gcObjIn.Seek( pos, FormatCapabilities.StreamPosition.BEGIN );

						c = (char)gcObjIn.ReadByte();
						c = char.ToUpper(c);
						if( c == '-' )
						{
							c = (char)gcObjIn.ReadByte();
							c = char.ToUpper(c);
						}

						if( c == '1' || c == '0' )
						{
							c = (char)gcObjIn.ReadByte();
							c = char.ToUpper(c);
							if( c == 'A' )
							{
								m_bHPGLMode = false;
								return;
							}
							if( c == 'B' )
							{
								m_bHPGLMode = true;
								return;
							}
						}
					}
					else
					{
						// After a full commandName match, a following '@' skips the rest of the
						// line.
						c = (char)gcObjIn.ReadByte();
						c = char.ToUpper(c);
						if( c == '@' )
						{
							do
							{
								c = (char)gcObjIn.ReadByte();
							}
							while( c != '\n' );
						}
						return;
					}
				}

				if( c == ':' )
					return;
			}
		}
	}
}
