/*
 * Parses plotter commands that draw arcs, circles and coordinate strings, and builds matching
 * vector entities in the drawing held by GearPlotter. Each arc reader takes its numeric parameters
 * through ReadFloatParam and gets its geometry from the pen position (m_fXPos, m_fYPos). It then
 * either creates an ARC or ELLIPSE entity in the current block's entity container or, when polygon
 * mode is active, works on the shared m_hCurpolygon. Drawing happens only while m_bPenDown is set
 * and m_bIgnore is clear. The arc methods also advance the pen through MoveTo to the arc's end,
 * whether or not anything was drawn. ParsePlotCommands reads a byte-coded point stream up to ';'
 * into polylines.
 */
using System;
using ImageGear.Vector;
using ToolkitModules;

using FileHandle = ToolkitModules.FileHandle;

namespace App.Plotting
{
	internal partial class GearPlotter
	{
		/// <summary>
		/// Draws an arc around the absolute centre (y1, y2) that starts at the current pen
		/// position, so the radius is the distance from that centre to the pen.
		/// </summary>
		void DrawArcSegment(FileHandle reader)
		{
			float y1 = 0, y2 = 0, deg = 0;
			nint newEnt = IntPtr.Zero;
			nint viewBlock = IntPtr.Zero;

			ImGearVectorColorEx lColor = new ImGearVectorColorEx();
			ImGearVectorPoint3D lStart = new ImGearVectorPoint3D();

			int intType = 0;

			/*
				ARC ±aa,bb;ccc[,dd]<term>
				aa, bb - coordinates
				ccc - sweep angle
				[dd] - chord angle (optional)
			*/

			ReadFloatParam(reader, ref y1);
			ReadFloatParam(reader, ref y2);
			// The value returned by ReadFloatParam for the sweep angle decides below whether an
			// optional chord angle is still to be read; deg itself is in degrees, and its sign
			// gives the direction.
			intType = (int)ReadFloatParam(reader, ref deg);

			// calculate relative origins
			var relX = m_fXPos - y1;
			// Vector from the centre to the pen; e.g. pen (10,0), centre (0,0) gives relX 10, relY
			// 0, len 10, alpha 0, and deg 90 gives beta = pi/2.
			var relY = m_fYPos - y2;

			// length of line
			var len = (float)Math.Sqrt(relX * relX + relY * relY);

			// invalid height or width -> exit
			if (IsNearZero(len))
			{
				return;
			}

			// no sweep angle -> exit
			if (IsNearZero(deg))
			{
				return;
			}

			// start angle
			var alpha = (float)Math.Atan2(relY, relX);

			// end angle
			var beta = alpha + (float)(deg / 180f * Math.PI);

			// Skipped drawing still falls through to the pen move at the end, so the pen advances
			// even when the pen is up or the page is ignored.
			if (m_bPenDown)
			{
				if (!m_bIgnore)
				{
					Dwf.NativeVectorMethods.BlockGetEntityCont(m_hCurBlock, ref viewBlock);

					// In polygon mode the arc becomes one vertex appended to the open polygon's
					// vertex container instead of a separate entity.
					if (m_hCurpolygon != IntPtr.Zero && m_nPolygonMode != 0)
					{
						//since arc is just part of circle
						//if the drawing mode is polygon, we draw the pie on the temporary polygon
						var angle = 0.0f;
						nint tempPolygon = IntPtr.Zero;
						ImGearVectorVertex lPointInfo = new ImGearVectorVertex();
						lPointInfo.m_point.m_z = 0.0f;
						lPointInfo.m_flags = 0;
						newEnt = m_hCurpolygon;
						Dwf.NativeVectorMethods.PolylineExGetVertexCont(newEnt, ref tempPolygon);

						// When the returned value is nonzero, no chord angle follows and the fixed
						// 5.0 is kept as is; otherwise the chord angle is read and converted from
						// degrees to radians.
						if (intType != 0)
						{
							angle = 5.0f;
						}
						else
						{
							ReadFloatParam(reader, ref angle);
							angle = (float)(angle * Math.PI / 180);
						}

						var numPoints = 0;
						// VertexContCreateVertexEx1 appends a vertex and reports its index in
						// numPoints, which the following set call fills in.
						Dwf.NativeVectorMethods.VertexContCreateVertexEx1(tempPolygon, ref numPoints);  //get num of points

						ComputeDirectionOffsets(len, len, alpha, beta, ref lPointInfo.m_point.m_x, ref lPointInfo.m_point.m_y, ref lPointInfo.m_point.m_z);
						// The vertex is the arc's end point: the pen position plus the offset.
						lPointInfo.m_point.m_x += m_fXPos;
						lPointInfo.m_point.m_y += m_fYPos;
						Dwf.NativeVectorMethods.VertexContSetVertexValue(tempPolygon, numPoints, ref lPointInfo);
					}
					else
					{
						//create a new arc object in vector block
						Dwf.NativeVectorMethods.DrwngCreateEntity(DrawingHandle, ImGearVectEntities.ARC, App.Plotting.LineNames.GetString(1539843567), ref newEnt);
						// The new ARC is positioned at the centre (y1, y2), with both radii equal
						// to len, which makes it circular.
						Dwf.NativeVectorMethods.EntContAddEntity(viewBlock, newEnt);

						lStart.m_x = (float)y1;
						lStart.m_y = (float)y2;
						lStart.m_z = 0;
						Dwf.NativeVectorMethods.EntMove(newEnt, lStart.m_x, lStart.m_y, lStart.m_z, 0);

						Dwf.NativeVectorMethods.ArcSetRadiusX(newEnt, (float)len);
						Dwf.NativeVectorMethods.ArcSetRadiusY(newEnt, (float)len);

						// A negative sweep flags the arc clockwise; with a positive sweep the flag
						// is left unset.
						if (deg < 0.0)
						{
							Dwf.NativeVectorMethods.ArcSetClockwise(newEnt, (-1));
						}
						Dwf.NativeVectorMethods.ArcSetStartAngle(newEnt, (float)alpha);
						Dwf.NativeVectorMethods.ArcSetEndAngle(newEnt, (float)beta);
						Dwf.NativeVectorMethods.EntSetLineTypeIndex(newEnt, GetLinePattern());
						Dwf.NativeVectorMethods.EntSetLineThickness(newEnt, m_fPenThickness[PenIndex]);
						lColor = CurrentColor();
						Dwf.NativeVectorMethods.EntSetDrawColor(newEnt, ref lColor);
					}
				}
			}

			{
				// The end point is the pen position plus the offsets from ComputeDirectionOffsets
				// for this radius and these angles.
				float x = 0, y = 0, z = 0;
				ComputeDirectionOffsets(len, len, alpha, beta, ref x, ref y, ref z);
				MoveTo(m_fXPos + x, m_fYPos + y);
			}
		}

		/// <summary>
		/// Like DrawArcSegment, but (y1, y2) is the centre's offset from the pen rather than an
		/// absolute point.
		/// </summary>
		void DrawCircularArc(FileHandle reader)
		{
			float y1 = 0, y2 = 0, deg = 0;
			nint newEnt = IntPtr.Zero;
			nint viewBlock = IntPtr.Zero;

			ImGearVectorColorEx lColor = new ImGearVectorColorEx();
			ImGearVectorPoint3D lStart = new ImGearVectorPoint3D();

			int intType = 0;

			/*
				ARC ±xx,yy;iii[,dd]<term>
				xx, yy - center relative to the current position
				iii - sweep angle
				[dd] - chord angle (optional)
			*/

			ReadFloatParam(reader, ref y1);
			ReadFloatParam(reader, ref y2);
			intType = (int)ReadFloatParam(reader, ref deg);

			// The start angle points from the centre back to the pen, which is atan2 of (y2, y1)
			// turned by pi; e.g. offset (10,0) puts the centre 10 to the right, so len is 10 and
			// alpha is pi.
			var len = (float)Math.Sqrt(y1 * y1 + y2 * y2);

			// invalid height or width -> exit
			if (IsNearZero(len))
			{
				return;
			}

			// no sweep angle -> exit
			if (IsNearZero(deg))
			{
				return;
			}

			// start angle
			var alpha = (float)(Math.Atan2(y2, y1) + Math.PI);

			// end angle
			var beta = alpha + (float)(deg / 180f * Math.PI);

			if (m_bPenDown)
			{
				if (!m_bIgnore)
				{
					Dwf.NativeVectorMethods.BlockGetEntityCont(m_hCurBlock, ref viewBlock);

					// In polygon mode this method consumes the optional chord angle and adds no
					// vertex and no entity.
					if (m_hCurpolygon != IntPtr.Zero && m_nPolygonMode != 0)
					{
						//since arc is just part of circle
						//if the drawing mode is polygon, we draw the pie on the temporary polygon
						var angle = 0.0f;
						newEnt = m_hCurpolygon;

						if (intType != 0)
						{
							angle = 5.0f;
						}
						else
						{
							ReadFloatParam(reader, ref angle);
							angle = (float)(angle * Math.PI / 180);
						}
					}
					else
					{
						//create a new arc object in vector block
						Dwf.NativeVectorMethods.DrwngCreateEntity(DrawingHandle, ImGearVectEntities.ARC, App.Plotting.LineNames.GetString(1539843563), ref newEnt);
						Dwf.NativeVectorMethods.EntContAddEntity(viewBlock, newEnt);

						// The centre is the pen position plus the offset read from the command.
						lStart.m_x = (float)(m_fXPos + y1);
						lStart.m_y = (float)(m_fYPos + y2);
						lStart.m_z = 0;
						Dwf.NativeVectorMethods.EntMove(newEnt, lStart.m_x, lStart.m_y, lStart.m_z, 0);

						Dwf.NativeVectorMethods.ArcSetRadiusX(newEnt, (float)len);
						Dwf.NativeVectorMethods.ArcSetRadiusY(newEnt, (float)len);

						if (deg < 0.0)
						{
							Dwf.NativeVectorMethods.ArcSetClockwise(newEnt, (-1));
						}

						Dwf.NativeVectorMethods.ArcSetStartAngle(newEnt, (float)alpha);
						Dwf.NativeVectorMethods.ArcSetEndAngle(newEnt, (float)beta);
						Dwf.NativeVectorMethods.EntSetLineTypeIndex(newEnt, GetLinePattern());
						Dwf.NativeVectorMethods.EntSetLineThickness(newEnt, m_fPenThickness[PenIndex]);
						lColor = CurrentColor();
						Dwf.NativeVectorMethods.EntSetDrawColor(newEnt, ref lColor);
					}
				}
			}

			{
				float x = 0, y = 0, z = 0;
				ComputeDirectionOffsets(len, len, alpha, beta, ref x, ref y, ref z);
				MoveTo(m_fXPos + x, m_fYPos + y);
			}
		}

		/// <summary>
		/// Creates a POLYLINE in the current block's entity container with the current pen's line
		/// pattern, thickness and colour, and returns its handle; callers fetch its vertex
		/// container themselves.
		/// </summary>
		nint BeginPolyline(bool filled)
		{
			nint newEnt = IntPtr.Zero;
			nint viewBlock = IntPtr.Zero;

			ImGearVectorColorEx lColor = CurrentColor();
			Dwf.NativeVectorMethods.BlockGetEntityCont(m_hCurBlock, ref viewBlock);

			Dwf.NativeVectorMethods.DrwngCreateEntity(DrawingHandle, ImGearVectEntities.POLYLINE, App.Plotting.LineNames.GetString(1539843563), ref newEnt);
			Dwf.NativeVectorMethods.EntContAddEntity(viewBlock, newEnt);

			// Filled polylines get fill type index 0 and the same colour as the outline.
			if (filled)
			{
				Dwf.NativeVectorMethods.EntSetFillTypeIndex(newEnt, 0);
				Dwf.NativeVectorMethods.EntSetFillColor(newEnt, ref lColor);
			}

			Dwf.NativeVectorMethods.EntSetLineTypeIndex(newEnt, GetLinePattern());
			Dwf.NativeVectorMethods.EntSetLineThickness(newEnt, m_fPenThickness[PenIndex]);
			Dwf.NativeVectorMethods.EntSetDrawColor(newEnt, ref lColor);

			return newEnt;
		}

		/// <summary>
		/// Reads coordinate pairs until ';'. Plain points extend one polyline, or the open polygon
		/// in polygon mode. In fill mode each pair of points becomes a filled rectangle.
		/// </summary>
		void ParsePlotCommands(FileHandle reader)
		{
			byte tempValue;
			bool headDown = false;
			int valueScale = 0;
			int parameterValue;
			float x = 0.0f, y = 0.0f;
			bool bOldPenDown = m_bPenDown; //to save pen down flag
			nint newEnt = IntPtr.Zero;
			nint viewBlock = IntPtr.Zero;
			ImGearVectorVertex lPointInfo;
			lPointInfo = new ImGearVectorVertex();
			int vectorID = -1;
			int vertexCount = 0;
			int numPoints = 0;
			// The ignore state is taken once on entry, so a page change inside the stream does not
			// affect this call.
			bool ignore = m_bIgnore;
			bool firstPoint = true; //first point started after moving

			lPointInfo.m_point.m_z = 0;
			lPointInfo.m_flags = 0;

			var used = new PlotCommandState();

			// In polygon mode the points go straight into the open polygon's vertex container, so
			// no new polyline is created for them.
			if (m_nPolygonMode != 0)
			{
				if (m_hCurpolygon != IntPtr.Zero)
				{
					newEnt = m_hCurpolygon;
					Dwf.NativeVectorMethods.PolylineExGetVertexCont(newEnt, ref viewBlock);
				}
			}

			// Points are drawn unless a pen-up code (60) or an out-of-range byte comes before
			// them; the caller's flag is restored at the end.
			m_bPenDown = true;

			bool fill = false;
			bool checkFill = false;
			try
			{
				while (true)
				{
					tempValue = reader.ReadByte();
					if (tempValue == ';')
					{
						// finish the drawing
						break;
					}

					// Command codes are compared with the high bit cleared, while the range test
					// in the default branch uses the raw byte.
					switch (tempValue & 127)
					{
						case 57:
							// turn fill on
							fill = true;
							checkFill = true;
							break;
						case 55:
							used.SetCodeParameters(7);
							break;
						case 58:
							//select pen
							tempValue = reader.ReadByte();
							parameterValue = used.DecodeValue(reader, tempValue);
							// In polygon mode the pen number is consumed but not applied.
							if (m_nPolygonMode != 0)
							{
								continue;
							}
							PenIndex = (parameterValue < 0) ? 0 : parameterValue;
							break;
						case 60:
							// head up and move
							m_bPenDown = false;
							firstPoint = false;
							fill = false;
							break;
						case 62:
							//scale factor flag
							tempValue = reader.ReadByte();
							// The raw next byte is kept as a scale exponent for all later
							// coordinates.
							valueScale = tempValue;
							break;
						case 61:
							//absolute move
							headDown = true;
							break;
						default:
							// Bytes outside 63 to GetHighLimit() are not coordinates; they lift
							// the pen for the next point, which is then reached by a hidden move.
							if (tempValue > used.GetHighLimit() || tempValue < 63)
							{
								m_bPenDown = false;
								firstPoint = false;
								break;
							}

							parameterValue = used.DecodeValue(reader, tempValue);
							if (valueScale == 0)
							{
								x = (float)parameterValue;
							}
							else
							{
								// Scaled values are divided by 2 raised to valueScale * 3.33; e.g.
								// valueScale 3 divides by 2^9.99, about 1017.
								x = (float)((float)parameterValue / Math.Pow(2.0, (float)(valueScale * 3.33)));
							}

							// The y value needs its own lead byte; an invalid one lifts the pen
							// and drops the x value just read.
							tempValue = reader.ReadByte();
							if (tempValue > used.GetHighLimit() || tempValue < 63)
							{
								m_bPenDown = false;
								break;
							}

							parameterValue = used.DecodeValue(reader, tempValue);
							if (valueScale == 0)
							{
								y = (float)parameterValue;
							}
							else
							{
								y = (float)((float)parameterValue / Math.Pow(2.0, (float)(valueScale * 3.33)));
							}

							// Coordinates are relative to the pen unless code 61 came directly
							// before this pair.
							if (!headDown)
							{
								x += m_fXPos;
								y += m_fYPos;
							}

							// On an ignored page neither vertices nor the pen position change.
							if (!ignore)
							{
								if (fill)
								{
									//in case we are using fill we need to create two polygons, so that we are
									//able to empty one and test from one point to another, instead of all the
									//points

									if (checkFill)
									{
										// The first point of a fill pair opens a new filled
										// polyline with that point as its first corner.
										newEnt = BeginPolyline(true);
										Dwf.NativeVectorMethods.PolylineGetVertexCont(newEnt, ref viewBlock);

										Dwf.NativeVectorMethods.VertexContCreateVertexEx1(viewBlock, ref numPoints);  //get num of points
										lPointInfo.m_point.m_x = x;
										lPointInfo.m_point.m_y = y;
										Dwf.NativeVectorMethods.VertexContSetVertexValue(viewBlock, numPoints, ref lPointInfo);
										checkFill = false;
									}
									else
									{
										// The second point closes a rectangle with the first
										// corner, which is the current pen position: first (0,0)
										// then (4,2) gives vertices (0,0), (0,2), (4,2), (4,0).
										Dwf.NativeVectorMethods.VertexContCreateVertexEx1(viewBlock, ref numPoints);  //get num of points
										lPointInfo.m_point.m_x = m_fXPos;
										lPointInfo.m_point.m_y = y;
										Dwf.NativeVectorMethods.VertexContSetVertexValue(viewBlock, numPoints, ref lPointInfo);

										Dwf.NativeVectorMethods.VertexContCreateVertexEx1(viewBlock, ref numPoints);  //get num of points
										lPointInfo.m_point.m_x = x;
										lPointInfo.m_point.m_y = y;
										Dwf.NativeVectorMethods.VertexContSetVertexValue(viewBlock, numPoints, ref lPointInfo);

										Dwf.NativeVectorMethods.VertexContCreateVertexEx1(viewBlock, ref numPoints);  //get num of points
										lPointInfo.m_point.m_x = x;
										lPointInfo.m_point.m_y = m_fYPos;
										Dwf.NativeVectorMethods.VertexContSetVertexValue(viewBlock, numPoints, ref lPointInfo);

										checkFill = true;

										// The pen stays at the first corner, and the next plain
										// point starts a fresh polyline.
										x = m_fXPos;
										y = m_fYPos;

										firstPoint = true;
										newEnt = IntPtr.Zero;
										vectorID = -1;
									}
								}
								else
								{
									// A new polyline is opened lazily at the first plain point,
									// and again after each fill rectangle.
									if (newEnt == IntPtr.Zero)
									{
										newEnt = BeginPolyline(false);
										Dwf.NativeVectorMethods.PolylineGetVertexCont(newEnt, ref viewBlock);
									}

									// if we create a new vector entity, we have to move to the first 
									// location, very important for hiding lines
									Dwf.NativeVectorMethods.VertexContGetCount(viewBlock, ref vertexCount);
									// An empty container first receives the pen position, so that
									// the first segment starts where the pen is.
									if (vertexCount == 0)
									{
										if (firstPoint)
										{
											Dwf.NativeVectorMethods.VertexContCreateVertexEx1(viewBlock, ref vectorID);
											lPointInfo.m_point.m_x = m_fXPos;
											lPointInfo.m_point.m_y = m_fYPos;
											Dwf.NativeVectorMethods.VertexContSetVertexValue(viewBlock, vectorID, ref lPointInfo);
										}
									}

									// After a pen lift, the last vertex added is flagged hidden
									// with -1, so the move to the next point is not drawn.
									if (!m_bPenDown && vectorID >= 0) //lift the pen
									{
										Dwf.NativeVectorMethods.VertexContSetHiddenEx1(viewBlock, vectorID, -1);
									}

									Dwf.NativeVectorMethods.VertexContCreateVertexEx1(viewBlock, ref vectorID);
									lPointInfo.m_point.m_x = (float)x;
									lPointInfo.m_point.m_y = (float)y;
									Dwf.NativeVectorMethods.VertexContSetVertexValue(viewBlock, vectorID, ref lPointInfo);
								}

								// The pen follows every accepted point, so relative coordinates
								// chain from point to point.
								MoveTo(x, y);
							}

							// Pen-down and absolute mode last for one point only.
							m_bPenDown = true;
							headDown = false;
							break;
					}
				}
			}
			catch
			{
			}
			// Any exception while reading ends parsing like ';', and the pen flag returns to its
			// value on entry.
			m_bPenDown = bOldPenDown;
		}

		void HandlePageCommand(FileHandle reader)
		{
			m_fXPos = 0.0f;
			m_fYPos = 0.0f;
			m_nCurrentPage++;
			m_bPenDown = false;

			// The value 65535 selects every page; any other value draws only the page with that
			// number. Pages are counted from 1, because the counter is raised before the test.
			// Without a drawing (page counting) nothing is drawn.
			if (DrawingHandle != IntPtr.Zero && (m_nPageToRead == 65535 || m_nPageToRead == m_nCurrentPage))
			{
				//we need to read from this page
				m_bIgnore = false;
			}
			else
			{
				//ignore this page
				m_bIgnore = true;
			}

			MoveTo(0.0f, 0.0f);
		}

		void ResetPlotState(FileHandle reader)
		{
			ResetDefaults();
		}

		/// <summary>
		/// Skips bytes up to the next letter or EscapeChar and steps back one byte so that byte is
		/// read again as the next command; quoted text is skipped whole, so letters inside quotes
		/// don't end the scan.
		/// </summary>
		void SkipBeginPlot(FileHandle reader)
		{
			byte tempValue;
			while (true)
			{
				tempValue = reader.ReadByte();
				tempValue = (byte)char.ToUpper((char)tempValue);
				if ((tempValue >= 'A' && tempValue <= 'Z') || tempValue == EscapeChar)
				{
					break;
				}

				if (tempValue == '\"')
				{
					// find the end quote
					while (reader.ReadByte() != '\"')
					{
					}
				}
			}

			// step back so that the next command starts at this character
			reader.Seek(-1L, FormatCapabilities.StreamPosition.CURRENT);

			return;
		}

		/// <summary>
		/// Draws a circular arc from the pen through the intermediate point (x2, y2) to the end
		/// point (x3, y3), both absolute, with the centre taken as the crossing of the two chords'
		/// perpendicular bisectors.
		/// </summary>
		void DrawThreePointArc(FileHandle reader)
		{
			float fRealStartX = m_fXPos;
			float fRealStartY = m_fYPos;

			float x1 = 0, y1 = 0;
			float x2 = 0, y2 = 0;
			float x3 = 0, y3 = 0;

			float xDiff1 = 0, xDiff2 = 0;
			float yDiff1 = 0, yDiff2 = 0;
			float xMid1 = 0, xMid2 = 0;
			float yMid1 = 0, yMid2 = 0;

			float xCenter = 0, yCenter = 0;
			float Radius = 0;
			float StartAngle = 0, EndAngle = 0;

			nint viewBlock = IntPtr.Zero;
			nint arcEnt = IntPtr.Zero;

			ImGearVectorColorEx lColor = new ImGearVectorColorEx();
			ImGearVectorPoint3D lStart = new ImGearVectorPoint3D();

			/*
			±mmm,±nnn,±mmm,±nnn<term>
			first pair - intermediate point on the arc
			second pair - end point of the arc
			the arc starts at the current position
			*/

			x1 = fRealStartX;
			y1 = fRealStartY;

			ReadFloatParam(reader, ref x2);
			ReadFloatParam(reader, ref y2);
			ReadFloatParam(reader, ref x3);
			ReadFloatParam(reader, ref y3);

			xDiff1 = x2 - x1;
			xDiff2 = x3 - x2;
			yDiff1 = y2 - y1;
			yDiff2 = y3 - y2;

			xMid1 = (x1 + x2) / 2.0f;
			yMid1 = (y1 + y2) / 2.0f;
			xMid2 = (x2 + x3) / 2.0f;
			yMid2 = (y2 + y3) / 2.0f;

			// A squared difference below 1e-32 counts as zero; points that all share x or all
			// share y give no circle.
			if (xDiff1 * xDiff1 < 1.0E-32 && xDiff2 * xDiff2 < 1.0E-32)
			{
				// Three points on y
				return;
			}

			if (yDiff1 * yDiff1 < 1.0E-32 && yDiff2 * yDiff2 < 1.0E-32)
			{
				// Three points on x
				return;
			}

			// don't divide by zero!
			if (xDiff1 * xDiff1 < 1.0E-32)
			{
				// When the first chord is vertical, its bisector is horizontal, so yCenter is the
				// first midpoint's y, and the second bisector gives x.
				var yDiff2Div1Fn = yDiff2 / xDiff2;
				var ypsilonNew = yMid1 + xMid1 - x1;
				xCenter = yDiff2Div1Fn * (yMid2 + xMid2 - ypsilonNew) + y2 - yDiff2Div1Fn * x2 + xMid2 - yMid2;

				yCenter = ypsilonNew;
			}
			else if (xDiff2 * xDiff2 < 1.0E-32)
			{
				var yDiff1Div2Fn = yDiff1 / xDiff1;
				var ypsilonNew = yMid2 + xMid2 - x2;
				xCenter = yDiff1Div2Fn * (yMid1 + xMid1 - ypsilonNew) + y1 - yDiff1Div2Fn * x1 + xMid1 - yMid1;
				yCenter = ypsilonNew;
			}
			else
			{
				// Each bisector is written as x = -m*y + b, with m the chord's slope. E.g. (1,0),
				// (0,1), (-1,0) give m1 -1, m2 1, b1 = b2 = 0, so the centre is (0,0).
				var tempValue1 = yDiff1 / xDiff1;
				var tempValue2 = yDiff2 / xDiff2;
				var ypsilonOld1 = tempValue1 * (yMid1 + xMid1) + y1 - tempValue1 * x1 + xMid1 - yMid1;
				var ypsilonOld2 = tempValue2 * (yMid2 + xMid2) + y2 - tempValue2 * x2 + xMid2 - yMid2;
				yCenter = (ypsilonOld2 - ypsilonOld1) / (tempValue2 - tempValue1);    //new y
				xCenter = -tempValue1 * yCenter + ypsilonOld1;                      //calculate new x
			}

			// The radius is measured from the start point, which lies on the circle; in the
			// example it is 1.
			Radius = (float)Math.Sqrt((x1 - xCenter) * (x1 - xCenter) + (y1 - yCenter) * (y1 - yCenter));

			if (IsNearZero(Radius))
			{
				// invalid radius
				return;
			}

			StartAngle = (float)Math.Atan2(y1 - yCenter, x1 - xCenter);

			EndAngle = (float)Math.Atan2(y3 - yCenter, x3 - xCenter);
			// Equal start and end angles, for example when the end point is the start point,
			// produce no arc and no pen move.
			if (IsEqual(StartAngle, EndAngle))
			{
				// no arc if start angle == end angle
				return;
			}

			if (m_bPenDown)
			{
				if (!m_bIgnore)
				{
					Dwf.NativeVectorMethods.BlockGetEntityCont(m_hCurBlock, ref viewBlock);

					Dwf.NativeVectorMethods.DrwngCreateEntity(DrawingHandle, ImGearVectEntities.ARC, App.Plotting.LineNames.GetString(1539843567), ref arcEnt);
					Dwf.NativeVectorMethods.EntContAddEntity(viewBlock, arcEnt);

					lStart.m_x = (float)xCenter;
					lStart.m_y = (float)yCenter;
					lStart.m_z = 0;
					Dwf.NativeVectorMethods.EntMove(arcEnt, lStart.m_x, lStart.m_y, lStart.m_z, 0);

					Dwf.NativeVectorMethods.ArcSetRadiusX(arcEnt, (float)Radius);
					Dwf.NativeVectorMethods.ArcSetRadiusY(arcEnt, (float)Radius);

					Dwf.NativeVectorMethods.ArcSetStartAngle(arcEnt, (float)StartAngle);
					Dwf.NativeVectorMethods.ArcSetEndAngle(arcEnt, (float)EndAngle);

					Dwf.NativeVectorMethods.EntSetLineTypeIndex(arcEnt, GetLinePattern());
					Dwf.NativeVectorMethods.EntSetLineThickness(arcEnt, m_fPenThickness[PenIndex]);
					lColor = CurrentColor();
					Dwf.NativeVectorMethods.EntSetDrawColor(arcEnt, ref lColor);

					//clockwise or counter-clockwise
					if (x2 * y3 - xCenter * (y3 - y2) - yCenter * (x2 - x3) - x3 * y2 < 0.0f)
					{
						// The test is the cross product of the vectors from the centre to the
						// intermediate and end points; in the example it is 1, so the arc stays
						// counter-clockwise.
						Dwf.NativeVectorMethods.ArcSetClockwise(arcEnt, (-1));
					}
				}
			}

			{
				// The pen ends at the arc's end as given by ComputeDirectionOffsets, also when
				// nothing was drawn.
				float x = 0, y = 0, z = 0;
				ComputeDirectionOffsets(Radius, Radius, StartAngle, EndAngle, ref x, ref y, ref z);
				MoveTo(m_fXPos + x, m_fYPos + y);
			}
		}

		/// <summary>
		/// Draws a circle of the given radius (its sign is dropped) centred on the pen; the pen
		/// does not move, and m_bPenDown is not checked.
		/// </summary>
		void DrawEllipse(FileHandle reader)
		{
			int type;
			float real = 0;

			nint polyCircleEnt = IntPtr.Zero;
			nint viewBlock = IntPtr.Zero;

			type = (int)ReadFloatParam(reader, ref real);

			if (real < 0)
			{
				real = -real;
			}

			// On an ignored page the method returns before any optional chord angle is read.
			if (m_bIgnore)
			{
				return;
			}

			Dwf.NativeVectorMethods.BlockGetEntityCont(m_hCurBlock, ref viewBlock);

			// In polygon mode only the chord angle is consumed, and no entity is created.
			if (m_hCurpolygon != IntPtr.Zero && m_nPolygonMode != 0)
			{
				float angle = 0;
				polyCircleEnt = m_hCurpolygon;

				if (type != 0)
				{
					angle = 5.0f;
				}
				else
				{
					//exists the sweep angle
					ReadFloatParam(reader, ref angle);
					angle = (float)(angle * Math.PI / 180);
				}

				return;
			}

			//create a new circle object in vector block
			{
				// The ELLIPSE gets the same value for both radii below, so it is a circle.
				Dwf.NativeVectorMethods.DrwngCreateEntity(DrawingHandle, ImGearVectEntities.ELLIPSE, App.Plotting.LineNames.GetString(1539843552), ref polyCircleEnt);
				Dwf.NativeVectorMethods.EntContAddEntity(viewBlock, polyCircleEnt);

				ImGearVectorPoint3D lStart = new ImGearVectorPoint3D();
				lStart.m_x = (float)m_fXPos;
				lStart.m_y = (float)m_fYPos;
				lStart.m_z = 0;
				Dwf.NativeVectorMethods.EntMove(polyCircleEnt, lStart.m_x, lStart.m_y, lStart.m_z, 0);
				Dwf.NativeVectorMethods.EllipseSetRadiusX(polyCircleEnt, (float)real);
			}

			Dwf.NativeVectorMethods.EllipseSetRadiusY(polyCircleEnt, (float)real);
			Dwf.NativeVectorMethods.EntSetLineTypeIndex(polyCircleEnt, GetLinePattern());
			Dwf.NativeVectorMethods.EntSetLineThickness(polyCircleEnt, m_fPenThickness[PenIndex]);

			ImGearVectorColorEx lColor = CurrentColor();
			Dwf.NativeVectorMethods.EntSetDrawColor(polyCircleEnt, ref lColor);
		}
	}
}
