/*
 * Reads text and polygon attribute records from a binary stream and builds vector text entities
 * through NativeVectorMethods. Each attribute reader first reads a 16-bit extended length when the
 * short length is 31 or more. It then stores its value in currentAttributes, or in
 * defaultAttributes while InDefaults is set. RenderText combines the stored text values with the
 * style table's text bundles, chosen by aspectSourceFlags, to pick font, color and expansion; it
 * then reads position and string and creates or extends a text entity. PendingText carries an
 * unfinished text entity from one record to later message-16576 records that add text objects to
 * it.
 */
using System;
using App.Plotting;
using App.Strings;
using Dwf;
using ImageGear.Vector;
using ToolkitModules;

namespace App.Dxf.Arcs
{
    internal partial class VectorEntityReader : ElementHandlerBase
    {
        /// <summary>
        /// Stores the text height as a scaled float; RenderText uses it as the font height and as
        /// the base of the font width.
        /// </summary>
        private void ReadTextHeight(FileHandle __Reader, int __Length, IntPtr __Block)
        {
            // A short length of 31 or more means the real length follows as a 16-bit word, which
            // must be consumed so the parameter read below starts at the right byte.
            if (__Length >= 31)
            {
                __Length = (UInt16)ReadInt16Value(__Reader);
            }

            if (!InDefaults)
            {
                currentAttributes.text.height = ReadScaledFloat(__Reader);
            }
            else
            {
                defaultAttributes.text.height = ReadScaledFloat(__Reader);
            }
        }

        /// <summary>
        /// Stores a one-based font number read at m_indexPrecision; RenderText subtracts 1 to index
        /// stringTable, so 0 or a number past stringCount falls back to a fixed font name.
        /// </summary>
        private void ReadTextFont(FileHandle __Reader, int __Length, IntPtr __Block)
        {
            if (__Length >= 31)
            {
                __Length = (UInt16)ReadInt16Value(__Reader);
            }

            if (!InDefaults)
            {
                currentAttributes.text.font = ReadVariableInt(__Reader, m_indexPrecision);
            }
            else
            {
                defaultAttributes.text.font = ReadVariableInt(__Reader, m_indexPrecision);
            }
        }

        /// <summary>
        /// Stores character spacing read at RealPrecision; RenderText passes it unchanged to
        /// TextObjSetCharSpacing.
        /// </summary>
        private void ReadTextSpacing(FileHandle __Reader, int __Length, IntPtr __Block)
        {
            if (__Length >= 31)
            {
                __Length = (UInt16)ReadInt16Value(__Reader);
            }

            if (!InDefaults)
            {
                currentAttributes.text.spacing = ReadFloatValue(__Reader, RealPrecision);
            }
            else
            {
                defaultAttributes.text.spacing = ReadFloatValue(__Reader, RealPrecision);
            }
        }

        /// <summary>
        /// Stores the horizontal expansion factor; RenderText treats values below 1e-06, including
        /// 0, as 1.
        /// </summary>
        private void ReadTextExpansion(FileHandle __Reader, int __Length, IntPtr __Block)
        {
            if (__Length >= 31)
            {
                __Length = (UInt16)ReadInt16Value(__Reader);
            }

            if (!InDefaults)
            {
                currentAttributes.text.expansion = ReadFloatValue(__Reader, RealPrecision);
            }
            else
            {
                defaultAttributes.text.expansion = ReadFloatValue(__Reader, RealPrecision);
            }
        }

        /// <summary>
        /// Stores the restriction type; for message 16544 RenderText shifts 0x200 left by this
        /// value to choose an alignment bit, so type 1 gives 0x400.
        /// </summary>
        private void ReadTextRestrictType(FileHandle __Reader, int __Length, IntPtr __Block)
        {
            if (__Length >= 31)
            {
                __Length = (UInt16)ReadInt16Value(__Reader);
            }

            if (!InDefaults)
            {
                currentAttributes.text.restricttype = ReadInt16Value(__Reader);
            }
            else
            {
                defaultAttributes.text.restricttype = ReadInt16Value(__Reader);
            }
        }

        /// <summary>
        /// Reads four values in fixed stream order: horizontal code, vertical code, then the two
        /// continuous offsets. RenderText uses alignhcont only when alignh is 4 and alignvcont only
        /// when alignv is 6.
        /// </summary>
        private void ReadTextAlignment(FileHandle __Reader, int __Length, IntPtr __Block)
        {
            if (__Length >= 31)
            {
                __Length = (UInt16)ReadInt16Value(__Reader);
            }

            if (!InDefaults)
            {
                currentAttributes.text.alignh = (UInt16)ReadInt16Value(__Reader);
                currentAttributes.text.alignv = (UInt16)ReadInt16Value(__Reader);
                currentAttributes.text.alignhcont = ReadFloatValue(__Reader, RealPrecision);
                currentAttributes.text.alignvcont = ReadFloatValue(__Reader, RealPrecision);
            }
            else
            {
                defaultAttributes.text.alignh = (UInt16)ReadInt16Value(__Reader);
                defaultAttributes.text.alignv = (UInt16)ReadInt16Value(__Reader);
                defaultAttributes.text.alignhcont = ReadFloatValue(__Reader, RealPrecision);
                defaultAttributes.text.alignvcont = ReadFloatValue(__Reader, RealPrecision);
            }
        }

        /// <summary>
        /// Stores the text path; RenderText turns 1, 2 and 3 into baseline angles of pi, pi/2 and
        /// -pi/2, and any other value into 0.
        /// </summary>
        private void ReadTextPath(FileHandle __Reader, int __Length, IntPtr __Block)
        {
            if (__Length >= 31)
            {
                __Length = (UInt16)ReadInt16Value(__Reader);
            }

            if (!InDefaults)
            {
                currentAttributes.text.path = (UInt16)ReadInt16Value(__Reader);
            }
            else
            {
                defaultAttributes.text.path = (UInt16)ReadInt16Value(__Reader);
            }
        }

        /// <summary>
        /// Reads the up vector (x, y) and then the base vector (x, y), all scaled. RenderText takes
        /// the base rotation from atan2 of the base vector and the character-up angle from the up
        /// vector.
        /// </summary>
        private void ReadTextOrientation(FileHandle __Reader, int __Length, IntPtr __Block)
        {
            if (__Length >= 31)
            {
                __Length = (UInt16)ReadInt16Value(__Reader);
            }

            if (!InDefaults)
            {
                currentAttributes.text.orientXup = ReadScaledFloat(__Reader);
                currentAttributes.text.orientYup = ReadScaledFloat(__Reader);
                currentAttributes.text.orientXbase = ReadScaledFloat(__Reader);
                currentAttributes.text.orientYbase = ReadScaledFloat(__Reader);
            }
            else
            {
                defaultAttributes.text.orientXup = ReadScaledFloat(__Reader);
                defaultAttributes.text.orientYup = ReadScaledFloat(__Reader);
                defaultAttributes.text.orientXbase = ReadScaledFloat(__Reader);
                defaultAttributes.text.orientYbase = ReadScaledFloat(__Reader);
            }
        }

        /// <summary>
        /// Messages 16512 and 16544 read alignment and position data and create a new text entity;
        /// 16544 also reads a restriction box. Message 16576 adds a text object to PendingText
        /// instead. Any other value skips the alignment block and creates an entity at the origin
        /// with no alignment bits. All messages then read a final flag and a byte-counted string.
        /// </summary>
        private void RenderText(FileHandle __Reader, int __Length, IntPtr __Block, UInt16 __Message)
        {
            float __Cos;
            float __Sin;
            ImGearVectorColorEx __RefColor;
            Int32 __CurFont;
            Boolean __HasBundle;
            float __Scale;
            float __BaseRotation;
            float __MatrixAngle;
            Int32 __Options;
            float __BaseX;
            float __BaseY;
            float __Base;
            float __UP;
            float __XUp;
            float __YUp;
            Int16 __FinalFlag;
            ImGearVectorPoint3D __Point3D = new ImGearVectorPoint3D();
            ImGearVectorPoint2D __Point2D = new ImGearVectorPoint2D();
            IntPtr __Entity;
            IntPtr __TextObj;
            IntPtr __Container;
            string __StrTmp;
            IntPtr __FontHandle;
            byte[] __Buffer;
            // The string length is a single byte, at most 255, so the terminating zero written at
            // that index always fits in 256 bytes.
            __Buffer = new byte[256];
            if (__Length >= 31)
            {
                __Length = (UInt16)ReadInt16Value(__Reader);
            }

            // A bundle exists only when bundleindex is below textcount; an index equal to or above
            // it uses the fallbacks below.
            __HasBundle = m_styleTable.textcount > currentAttributes.text.bundleindex;
            // The base vector sets the whole entity's rotation; for example, base (0, 1) gives
            // pi/2 and base (1, 0) gives 0.
            __BaseRotation = (float)Math.Atan2((double)currentAttributes.text.orientYbase, (double)currentAttributes.text.orientXbase);
            // Flag 6 at zero selects the individually set font. Otherwise the bundle's font is
            // used, then the default font when bundleindex exceeds stringCount, and otherwise
            // bundleindex itself as a font number. Every branch subtracts 1 to get a zero-based
            // stringTable index.
            if (aspectSourceFlags[6] == 0)
            {
                __CurFont = currentAttributes.text.font - 1;
            }
            else if (__HasBundle)
            {
                __CurFont = m_styleTable.text[currentAttributes.text.bundleindex].fontindex - 1;
            }
            else if (currentAttributes.text.bundleindex > stringCount)
            {
                __CurFont = defaultAttributes.text.font - 1;
            }
            else
            {
                __CurFont = currentAttributes.text.bundleindex - 1;
            }

            // Flag 10 chooses the color source the same way: individual color, then bundle color,
            // then the default color when no bundle exists.
            if (aspectSourceFlags[10] == 0)
            {
                __RefColor = ToVectorColor(ref currentAttributes.text.color);
            }
            else if (__HasBundle)
            {
                __RefColor = ToVectorColor(ref m_styleTable.text[currentAttributes.text.bundleindex].color);
            }
            else
            {
                __RefColor = ToVectorColor(ref defaultAttributes.text.color);
            }

            // The bundle's expansion applies only when flag 8 is set and the bundle exists;
            // otherwise the current expansion is used.
            if ((aspectSourceFlags[8] != 0) && __HasBundle)
            {
                __Scale = m_styleTable.text[currentAttributes.text.bundleindex].expansion;
            }
            else
            {
                __Scale = currentAttributes.text.expansion;
            }

            // Guards against a zero or tiny expansion, which would otherwise give a font width of
            // about zero.
            if (__Scale < 1e-06)
            {
                __Scale = 1f;
            }

            switch (currentAttributes.text.path)
            {
                case 1:
                    {
                        __MatrixAngle = (float)Math.PI;
                        break;
                    }

                case 2:
                    {
                        __MatrixAngle = (float)(Math.PI / 2.0);
                        break;
                    }

                case 3:
                    {
                        __MatrixAngle = -(float)(Math.PI / 2.0);
                        break;
                    }

                default:
                    {
                        __MatrixAngle = 0f;
                        break;
                    }
            }

            // These defaults mean a message without alignment data places the entity at (0, 0)
            // with no alignment bits and a zero restriction box.
            __Options = 0;
            __BaseX = 0f;
            __BaseY = 0f;
            __Base = 0f;
            __UP = 0f;
            __XUp = 0f;
            __YUp = 0f;
            if ((__Message == 16512) || (__Message == 16544))
            {
                // Horizontal code 0 picks its bit by path: path 0 gives 0x1, path 1 gives 0x4, and
                // paths 2 and 3 give 0x2. Codes 1 to 3 map straight to 0x1, 0x2 and 0x4. Code 4
                // sets 0x80 and uses alignhcont as the align point's x. Any other code adds no
                // bit.
                switch (currentAttributes.text.alignh)
                {
                    case 0:
                        switch (currentAttributes.text.path)
                        {
                            case 0:
                                __Options |= 0x00001;
                                break;

                            case 1:
                                __Options |= 0x00004;
                                break;

                            case 2:
                            case 3:
                                __Options |= 0x00002;
                                break;
                        }

                        break;

                    case 1:
                        __Options |= 0x00001;
                        break;

                    case 2:
                        __Options |= 0x00002;
                        break;

                    case 3:
                        __Options |= 0x00004;
                        break;

                    case 4:
                        __Options |= 0x00080;
                        __BaseX = currentAttributes.text.alignhcont;
                        break;
                }

                // Vertical code 0 gives 0x40 for paths 0 to 2 and 0x8 for path 3. Codes 1 and 2
                // both give 0x8, 3 gives 0x10, 4 gives 0x40 and 5 gives 0x20. Code 6 sets 0x100
                // and uses alignvcont as the align point's y.
                switch (currentAttributes.text.alignv)
                {
                    case 0:
                        switch (currentAttributes.text.path)
                        {
                            case 0:
                            case 1:
                            case 2:
                                __Options |= 0x00040;
                                break;

                            case 3:
                                __Options |= 0x00008;
                                break;
                        }

                        break;

                    case 1:
                    case 2:
                        __Options |= 0x00008;
                        break;

                    case 3:
                        __Options |= 0x00010;
                        break;

                    case 4:
                        __Options |= 0x00040;
                        break;

                    case 5:
                        __Options |= 0x00020;
                        break;

                    case 6:
                        __Options |= 0x00100;
                        __BaseY = currentAttributes.text.alignvcont;
                        break;
                }

                // Message 16544 carries the restriction width and height before the position, so
                // the stream order is base, up, x, y.
                if (__Message == 16544)
                {
                    __Base = ReadScaledFloat(__Reader);
                    __UP = ReadScaledFloat(__Reader);
                    __Options |= 0x00200 << currentAttributes.text.restricttype;
                }

                __XUp = ReadScaledFloat(__Reader);
                __YUp = ReadScaledFloat(__Reader);
            }

            // A final flag of zero means more text will follow in later 16576 records.
            __FinalFlag = ReadInt16Value(__Reader);
            byte __TextLength = __Reader.ReadByte();
            __Reader.Read(__Buffer, 0, (int)__TextLength);
            // Zero-terminates the bytes so TextObjSetText receives a terminated string.
            __Buffer[(int)__TextLength] = 0;
            __Entity = System.IntPtr.Zero;
            __TextObj = System.IntPtr.Zero;
            __Container = System.IntPtr.Zero;
            __Point3D.m_z = 0f;
            // The container is fetched before the branch, but only a newly created entity is added
            // to it; an appended text object goes into the entity that is already there.
            NativeVectorMethods.BlockGetEntityCont(__Block, ref __Container);
            if (__Message == 16576)
            {
                // With nothing pending, the record's data has already been consumed, so returning
                // creates nothing and leaves the stream aligned.
                if (PendingText == System.IntPtr.Zero)
                {
                    return;
                }

                __Entity = PendingText;
                // The new text object receives the same font, color, size and string settings
                // below as a fresh entity's first object.
                NativeVectorMethods.TextCreateTextObj(__Entity, -1, ref __TextObj);
            }
            else
            {
                // Cosine and sine of the path angle are used to rotate the restriction box into
                // the text's frame.
                __Cos = (float)Math.Cos((double)__MatrixAngle);
                __Sin = (float)Math.Sin((double)__MatrixAngle);
                NativeVectorMethods.DrwngCreateEntity(drawing, ImGearVectEntities.TEXT, LineNames.GetString(1539843567), ref __Entity);
                // Object 0 of the new entity is the one configured by the shared font and text
                // calls below.
                NativeVectorMethods.TextGetTextObj(__Entity, 0, ref __TextObj);
                NativeVectorMethods.TextSetBaseline(__Entity, __MatrixAngle);
                __Point3D.m_x = __XUp;
                __Point3D.m_y = __YUp;
                NativeVectorMethods.EntMove(__Entity, __Point3D.m_x, __Point3D.m_y, __Point3D.m_z, 0);
                NativeVectorMethods.TextSetAlignment(__Entity, __Options);
                __Point2D.m_x = __BaseX;
                __Point2D.m_y = __BaseY;
                NativeVectorMethods.TextSetAlignPoint(__Entity, ref __Point2D);
                // Rotates (base, up) by the path angle. For path 2 (pi/2, cos about 0, sin 1),
                // base 10 and up 4 become about 4 and -10.
                float __OldBase = __Base;
                __Base = __OldBase * __Cos + __UP * __Sin;
                __UP = -__OldBase * __Sin + __UP * __Cos;
                // Taking absolute values keeps the restriction sizes non-negative, so the example
                // above ends as (4, 10): width and height swap for vertical paths.
                if (__Base < 0f)
                {
                    __Base = -__Base;
                }

                if (__UP < 0f)
                {
                    __UP = -__UP;
                }

                __Point2D.m_x = __Base;
                __Point2D.m_y = __UP;
                NativeVectorMethods.TextSetRestrictPoint(__Entity, ref __Point2D);
                // A non-final record keeps its entity as PendingText so later 16576 records can
                // add to it.
                if (__FinalFlag == 0)
                {
                    PendingText = __Entity;
                }

                // Rotates about the z axis by the base rotation only when it is not near zero,
                // which saves a call for horizontal text.
                if (!IsNearZero(__BaseRotation))
                {
                    NativeVectorMethods.EntRotate(__Entity, __BaseRotation, 0f, 0f, 1f, -1);
                }

                NativeVectorMethods.EntContAddEntity(__Container, __Entity);
            }

            // An out-of-range font index falls back to a fixed name at weight 400. Otherwise the
            // upper-cased table name gets weight 700 when it contains the looked-up marker string,
            // and 400 when it does not.
            int __FontWeight = 400;
            __FontHandle = System.IntPtr.Zero;
            if ((__CurFont < 0) || (__CurFont >= stringCount))
            {
                __StrTmp = LineNames.GetString(1539843565);
            }
            else
            {
                __StrTmp = stringTable[__CurFont].ToUpper();
                if (__StrTmp.IndexOf(LineNames.GetString(1539843566)) <= -1)
                {
                    __FontWeight = 400;
                }
                else
                {
                    __FontWeight = 700;
                }
            }

            // A font is created and applied for every record, whether the text object is new or
            // appended.
            NativeVectorMethods.DrwngCreateFont(drawing, __StrTmp, __FontWeight, 0, 0, ref __FontHandle);
            NativeVectorMethods.TextObjSetFont(__TextObj, __FontHandle);
            // The character-up angle is atan2(upX, upY) plus the base rotation, so up (0, 1) adds
            // nothing and up (1, 0) adds pi/2.
            NativeVectorMethods.TextObjSetCharUp(__TextObj, (float)Math.Atan2((double)currentAttributes.text.orientXup, (double)currentAttributes.text.orientYup) + __BaseRotation);
            NativeVectorMethods.TextObjSetColor(__TextObj, __RefColor);
            NativeVectorMethods.TextObjSetFontHeight(__TextObj, currentAttributes.text.height);
            // Width is height × expansion × a per-font factor; for example, height 10 and
            // expansion 1.5 give 15 times the factor.
            NativeVectorMethods.TextObjSetFontWidth(__TextObj, currentAttributes.text.height * __Scale * GetFontWidthFactor(__StrTmp, __FontWeight));
            NativeVectorMethods.TextObjSetCharSpacing(__TextObj, currentAttributes.text.spacing);
            NativeVectorMethods.TextObjSetText(__TextObj, __Buffer);
            // A final record ends the chain, so later 16576 records are dropped until a new
            // non-final text starts one.
            if (__FinalFlag != 0)
            {
                PendingText = System.IntPtr.Zero;
            }
        }

        /// <summary>
        /// Reads only the extended length word when one is present and stores nothing.
        /// </summary>
        private void SkipIgnoredRecord(FileHandle __Reader, int __Length, IntPtr __Block)
        {
            if (__Length >= 31)
            {
                __Length = (UInt16)ReadInt16Value(__Reader);
            }
        }

        /// <summary>
        /// Stores edge visibility as an unsigned 16-bit value in the current or default polygon
        /// attributes.
        /// </summary>
        private void ReadPolygonEdgeVisibility(FileHandle __Reader, int __Length, IntPtr __Block)
        {
            if (__Length >= 31)
            {
                __Length = (UInt16)ReadInt16Value(__Reader);
            }

            if (!InDefaults)
            {
                currentAttributes.polygon.edgevisibility = (UInt16)ReadInt16Value(__Reader);
            }
            else
            {
                defaultAttributes.polygon.edgevisibility = (UInt16)ReadInt16Value(__Reader);
            }
        }

        /// <summary>
        /// Stores edge width as a scaled float, the same read used for coordinates.
        /// </summary>
        private void ReadPolygonEdgeWidth(FileHandle __Reader, int __Length, IntPtr __Block)
        {
            if (__Length >= 31)
            {
                __Length = (UInt16)ReadInt16Value(__Reader);
            }

            if (!InDefaults)
            {
                currentAttributes.polygon.edgewidth = ReadScaledFloat(__Reader);
            }
            else
            {
                defaultAttributes.polygon.edgewidth = ReadScaledFloat(__Reader);
            }
        }

        /// <summary>
        /// Stores the edge bundle index, read at m_indexPrecision.
        /// </summary>
        private void ReadPolygonEdgeBundleIndex(FileHandle __Reader, int __Length, IntPtr __Block)
        {
            if (__Length >= 31)
            {
                __Length = (UInt16)ReadInt16Value(__Reader);
            }

            if (!InDefaults)
            {
                currentAttributes.polygon.edgebundleindex = ReadVariableInt(__Reader, m_indexPrecision);
            }
            else
            {
                defaultAttributes.polygon.edgebundleindex = ReadVariableInt(__Reader, m_indexPrecision);
            }
        }

        /// <summary>
        /// Stores the edge type, read at m_indexPrecision like the other index values.
        /// </summary>
        private void ReadPolygonEdgeType(FileHandle __Reader, int __Length, IntPtr __Block)
        {
            if (__Length >= 31)
            {
                __Length = (UInt16)ReadInt16Value(__Reader);
            }

            if (!InDefaults)
            {
                currentAttributes.polygon.edgetype = ReadVariableInt(__Reader, m_indexPrecision);
            }
            else
            {
                defaultAttributes.polygon.edgetype = ReadVariableInt(__Reader, m_indexPrecision);
            }
        }

        /// <summary>
        /// ReadColor fills the edge color field in place through the ref argument, so the chosen
        /// attribute set changes directly.
        /// </summary>
        private void ReadPolygonEdgeColor(FileHandle __Reader, int __Length, IntPtr __Block)
        {
            if (__Length >= 31)
            {
                __Length = (UInt16)ReadInt16Value(__Reader);
            }

            if (!InDefaults)
            {
                ReadColor(__Reader, ref currentAttributes.polygon.edgecolor);
            }
            else
            {
                ReadColor(__Reader, ref defaultAttributes.polygon.edgecolor);
            }
        }

        /// <summary>
        /// Stores the fill bundle index, read at m_indexPrecision.
        /// </summary>
        private void ReadPolygonFillBundleIndex(FileHandle __Reader, int __Length, IntPtr __Block)
        {
            if (__Length >= 31)
            {
                __Length = (UInt16)ReadInt16Value(__Reader);
            }

            if (!InDefaults)
            {
                currentAttributes.polygon.fillbundleindex = ReadVariableInt(__Reader, m_indexPrecision);
            }
            else
            {
                defaultAttributes.polygon.fillbundleindex = ReadVariableInt(__Reader, m_indexPrecision);
            }
        }

        /// <summary>
        /// Stores the interior style as an unsigned 16-bit value.
        /// </summary>
        private void ReadPolygonInteriorStyle(FileHandle __Reader, int __Length, IntPtr __Block)
        {
            if (__Length >= 31)
            {
                __Length = (UInt16)ReadInt16Value(__Reader);
            }

            if (!InDefaults)
            {
                currentAttributes.polygon.interiorstyle = (UInt16)ReadInt16Value(__Reader);
            }
            else
            {
                defaultAttributes.polygon.interiorstyle = (UInt16)ReadInt16Value(__Reader);
            }
        }

        /// <summary>
        /// ReadColor writes the fill color in place into the current or default polygon attributes.
        /// </summary>
        private void ReadPolygonFillColor(FileHandle __Reader, int __Length, IntPtr __Block)
        {
            if (__Length >= 31)
            {
                __Length = (UInt16)ReadInt16Value(__Reader);
            }

            if (!InDefaults)
            {
                ReadColor(__Reader, ref currentAttributes.polygon.fillcolor);
            }
            else
            {
                ReadColor(__Reader, ref defaultAttributes.polygon.fillcolor);
            }
        }

        /// <summary>
        /// Stores the hatch index, read at m_indexPrecision.
        /// </summary>
        private void ReadPolygonHatchIndex(FileHandle __Reader, int __Length, IntPtr __Block)
        {
            if (__Length >= 31)
            {
                __Length = (UInt16)ReadInt16Value(__Reader);
            }

            if (!InDefaults)
            {
                currentAttributes.polygon.hatchindex = ReadVariableInt(__Reader, m_indexPrecision);
            }
            else
            {
                defaultAttributes.polygon.hatchindex = ReadVariableInt(__Reader, m_indexPrecision);
            }
        }
    }
}
