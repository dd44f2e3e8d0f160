/*
 * Decodes values from a bit-packed binary picture stream and turns the current attribute state
 * into styles on ImageGear vector entities. Every numeric read goes through ReadBits, which
 * consumes bits from the most significant end and keeps its place mid-byte in the shared bitOffset
 * field and bitBuffer array. Reads must therefore happen in stream order. Integer, real, colour
 * and coordinate readers pick their bit widths from the precision and mode fields. The edge and
 * fill appliers choose each style aspect either from a bundle table or from the individual
 * attributes, as the aspect source flags say. The reset helpers rewrite the default and current
 * attribute sets, and sizes must be rederived after the default extent changes.
 */
namespace App.Dxf.Arcs {
    internal partial class VectorEntityReader : ElementHandlerBase {
        /// <summary>
        /// Builds a polygon's edge look from three separately sourced aspects: line type (flag 15),
        /// colour (flag 17) and width (flag 16). A nonzero flag selects the bundle entry at
        /// edgebundleindex when the table has one there; a zero flag uses the current individual
        /// attribute. Returns without touching the entity when edges are invisible.
        /// </summary>
        void ApplyEdgeStyle(System.IntPtr entity)
        {
            int lineType = 0;
            bool hasBundle = false;
            var color = new ImageGear.Vector.ImGearVectorColorEx();
            float width = 0;
            if ( currentAttributes.polygon.edgevisibility == 0 )
            {
                return;
            }
            // True only when edgebundleindex is below edgecount; with 3 bundles, index 3 takes the
            // fallback branches instead of indexing the table.
            hasBundle = m_styleTable.edgecount > currentAttributes.polygon.edgebundleindex;
            if ( aspectSourceFlags[ 15 ] != 0 )
            {
                if ( hasBundle )
                {
                    lineType = m_styleTable.edge[currentAttributes.polygon.edgebundleindex].type;
                }
                else
                {
                    // With no matching bundle, the bundle index itself is used as the line type,
                    // whereas colour and width below fall back to the default attributes.
                    lineType = currentAttributes.polygon.edgebundleindex;
                }
            }
            else
            {
                lineType = currentAttributes.polygon.edgetype;
            }
            if ( aspectSourceFlags[ 17 ] != 0 )
            {
                if ( hasBundle )
                {
                    color = ToVectorColor(ref m_styleTable.edge[currentAttributes.polygon.edgebundleindex].color);
                }
                else
                {
                    color = ToVectorColor(ref defaultAttributes.polygon.edgecolor);
                }
            }
            else
            {
                color = ToVectorColor(ref currentAttributes.polygon.edgecolor);
            }
            if ( aspectSourceFlags[ 16 ] != 0 )
            {
                if ( hasBundle )
                {
                    width = m_styleTable.edge[currentAttributes.polygon.edgebundleindex].width;
                }
                else
                {
                    width = defaultAttributes.polygon.edgewidth;
                }
            }
            else
            {
                width = currentAttributes.polygon.edgewidth;
            }
            // The width goes through ScaleLineWidth with edgeWidthMode, the same mode
            // ApplySizeScaling uses to derive the default edge width.
            ApplyLineStyle(entity, ScaleLineWidth(edgeWidthMode, width), lineType );
            Dwf.NativeVectorMethods.EntSetDrawColor(entity, ref color );
        }
        /// <summary>
        /// Picks interior style (flag 11), hatch index (flag 13) and fill colour (flag 12) from the
        /// fill bundle or the individual attributes. It maps them to an ImageGear fill pattern and
        /// sets the fill type and colour on the entity. Interior styles other than 1, 2 and 3
        /// return early and leave the entity's fill untouched.
        /// </summary>
        void ApplyFillStyle( System.IntPtr entity )
        {
            short interiorStyle = 0;
            var filled = false;
            var color = new ImageGear.Vector.ImGearVectorColorEx();
            int hatchIndex = 0;
            ImageGear.Vector.ImGearVectFillPattern pattern = ImageGear.Vector.ImGearVectFillPattern.SOLID;
            var hasBundle = m_styleTable.fillcount > currentAttributes.polygon.fillbundleindex;
            if ( aspectSourceFlags[ 11 ] != 0 )
            {
                if ( hasBundle )
                {
                    interiorStyle = m_styleTable.fill[currentAttributes.polygon.fillbundleindex].interiorstyle;
                }
                else
                {
                    // Without a bundle the style falls back to 3, hatch. Combined with the
                    // hatch-index fallback below, a bundle index of 4 with no bundle yields
                    // HATCH_FDIAGONAL.
                    interiorStyle = 3;
                }
            }
            else
            {
                interiorStyle = (short) currentAttributes.polygon.interiorstyle;
            }
            if ( aspectSourceFlags[ 13 ] != 0 )
            {
                if ( hasBundle )
                {
                    hatchIndex = m_styleTable.fill[currentAttributes.polygon.fillbundleindex].hatchindex;
                }
                else
                {
                    hatchIndex = currentAttributes.polygon.fillbundleindex;
                }
            }
            else
            {
                hatchIndex = currentAttributes.polygon.hatchindex;
            }
            if ( aspectSourceFlags[ 12 ] != 0 )
            {
                if ( hasBundle )
                {
                    color = ToVectorColor(ref m_styleTable.fill[currentAttributes.polygon.fillbundleindex].color);
                }
                else
                {
                    color = ToVectorColor(ref defaultAttributes.polygon.fillcolor);
                }
            }
            else
            {
                color = ToVectorColor(ref currentAttributes.polygon.fillcolor);
            }
            switch ( interiorStyle )
            {
                case 1: // SOLID
                    filled = true;
                    break;
                // Pattern fills count as filled but keep the SOLID pattern, since only the hatch
                // case changes it.
                case 2: // PATTERN
                    filled = true;
                    break;
                case 3: // HATCH
                    filled = true;
                    // Index 0 is treated like 1 (horizontal); indices above 6 leave the pattern
                    // SOLID, so an unknown hatch fills solidly.
                    switch ( hatchIndex )
                    {
                        case 0:
                        case 1: // euc__HATCH_HORIZONTAL
                            pattern = ImageGear.Vector.ImGearVectFillPattern.HATCH_HORIZONTAL;
                            break;
                        case 2: // euc__HATCH_VERTICAL
                            pattern = ImageGear.Vector.ImGearVectFillPattern.HATCH_VERTICAL;
                            break;
                        case 3: // euc__HATCH_POSITIVE
                            pattern = ImageGear.Vector.ImGearVectFillPattern.HATCH_BDIAGONAL;
                            break;
                        case 4: // euc__HATCH_NEGATIVE
                            pattern = ImageGear.Vector.ImGearVectFillPattern.HATCH_FDIAGONAL;
                            break;
                        case 5: // euc__HATCH_HORVERT
                            pattern = ImageGear.Vector.ImGearVectFillPattern.HATCH_CROSS;
                            break;
                        case 6: // euc__HATCH_RADCROSS
                            pattern = ImageGear.Vector.ImGearVectFillPattern.HATCH_DIAGCROSS;
                            break;
                    }
                    break;
            } // switch
            if ( !filled )
            {
                return;
            }
            var fillTypeIndex = 0;
            // The drawing turns the pattern into a fill type index, which the entity then
            // references.
            Dwf.NativeVectorMethods.DrwngGetFillTypeIndex(drawing, pattern, 0, ref fillTypeIndex );
            Dwf.NativeVectorMethods.EntSetFillTypeIndex(entity, fillTypeIndex );
            Dwf.NativeVectorMethods.EntSetFillColor(entity, ref color );
        }
        /// <summary>
        /// Reads a colour in the active selection mode. Direct mode reads red, green and blue at
        /// colorPrecision and stores them fully opaque. Index mode reads one palette index at
        /// colorIndexPrecision. Only the field for the active mode is written; the other keeps its
        /// old content.
        /// </summary>
        void ReadColor( ToolkitModules.FileHandle reader, ref ElementHandlerBase.ColorRef color )
        {
            if ( colorSelectionMode != 0 )
            {
                int red = ReadVariableInt(reader, this.colorPrecision);
                int green = ReadVariableInt(reader, this.colorPrecision);
                int blue = ReadVariableInt(reader, this.colorPrecision);
                // The byte casts keep only the low eight bits, so a component of 300 read at
                // 16-bit precision becomes 44.
                color.direct.m_r = ( byte ) red;
                color.direct.m_g = ( byte ) green;
                color.direct.m_b = ( byte ) blue;
                color.direct.m_a = 255;
            }
            else
            {
                color.index = ReadVariableInt(reader, colorIndexPrecision);
            }
        }
        /// <summary>
        /// Appends a decoded string, growing stringTable in blocks of 16. When the count is 0, 16,
        /// 32 and so on, a new array of count + 16 slots is made and the existing entries are
        /// copied; the 17th entry triggers a 32-slot array.
        /// </summary>
        void AddStringEntry( byte [ ] data )
        {
            if ( ( stringCount & 15 ) == 0 )
            {
                var grown = new string [ stringCount + 16 ];
                if ( stringTable != null )
                {
                    System.Array.Copy( ( System.Array ) ( stringTable ), 0, ( System.Array ) ( grown ), 0, stringCount );
                }
                stringTable = grown;
            }
            stringTable [ stringCount++ ] = new string( ElementHandlerBase.ToChars( data ) );
        }
        void ResetColors()
        {
            // Index mode points every default and current colour at index 1. Direct mode copies
            // defaultColor only when stateFlag is 1; otherwise direct colours are left as they
            // are.
            if ( colorSelectionMode == 0 )
            {
                currentAttributes.line.color.index = defaultAttributes.line.color.index = 1;
                currentAttributes.polygon.edgecolor.index = defaultAttributes.polygon.edgecolor.index = 1;
                currentAttributes.polygon.fillcolor.index = defaultAttributes.polygon.fillcolor.index = 1;
                currentAttributes.text.color.index = defaultAttributes.text.color.index = 1;
                currentAttributes.marker.color.index = defaultAttributes.marker.color.index = 1;
            }
            else if ( stateFlag == 1 )
            {
                currentAttributes.line.color.direct = defaultColor.m_color;
                defaultAttributes.line.color.direct = defaultColor.m_color;
                currentAttributes.polygon.edgecolor.direct = defaultColor.m_color;
                defaultAttributes.polygon.edgecolor.direct = defaultColor.m_color;
                currentAttributes.polygon.fillcolor.direct = defaultColor.m_color;
                defaultAttributes.polygon.fillcolor.direct = defaultColor.m_color;
                currentAttributes.text.color.direct = defaultColor.m_color;
                defaultAttributes.text.color.direct = defaultColor.m_color;
                currentAttributes.marker.color.direct = defaultColor.m_color;
                defaultAttributes.marker.color.direct = defaultColor.m_color;
            }
            // background to white by default always
            m_nBkGnd.m_r = m_nBkGnd.m_g = m_nBkGnd.m_b = m_nBkGnd.m_a = 255;
        }
        /// <summary>
        /// Sets the default VDC extent to the unit square 0..1 for real VDC (nonzero vdcType), or
        /// to 0..32767 for integer VDC. It then rederives default and current sizes from it. The
        /// extent must be stored first because ApplySizeScaling reads it.
        /// </summary>
        void ResetViewportExtents()
        {
            if ( base.vdcType != 0 )
            {
                defaultAttributes.vdc.extleft =
                    defaultAttributes.vdc.exttop = 0;
                defaultAttributes.vdc.extright =
                    defaultAttributes.vdc.extbottom = 1;
            }
            else
            {
                defaultAttributes.vdc.extleft =
                    defaultAttributes.vdc.exttop = 0;
                defaultAttributes.vdc.extright =
                    defaultAttributes.vdc.extbottom = 32767f;
            }
            ApplySizeScaling(true);
        }
        /// <summary>
        /// Derives default line width, edge width, marker size and text height from the extent
        /// height and copies each into the current attributes. The height comes from the default
        /// extent, or from the current one when useDefaults is false. Modes 0 and 1 scale with the
        /// height; mode 2 uses a fixed fraction and mode 3 a fixed 0.35. An unknown mode keeps the
        /// old default, which is still copied to current.
        /// </summary>
        void ApplySizeScaling( bool useDefaults )
        {
            float
                extentWidth = defaultAttributes.vdc.extright - defaultAttributes.vdc.extleft,
                extentHeight = defaultAttributes.vdc.extbottom - defaultAttributes.vdc.exttop;
            if ( !useDefaults )
            {
                extentWidth = currentAttributes.vdc.extright - currentAttributes.vdc.extleft;
                extentHeight = currentAttributes.vdc.extbottom - currentAttributes.vdc.exttop;
            }
            if ( extentWidth < extentHeight )
            {
                extentWidth = extentHeight;
            }
            switch ( m_lineWidthMode )
            {
                case 0:
                    // With the integer default extent of 32767 this gives about 32.77; with the
                    // unit square it gives 0.001.
                    defaultAttributes.line.width = ( float ) ( extentHeight * 0.001 );
                    break;
                case 1:
                    defaultAttributes.line.width = ( float ) ( extentHeight * 0.001 );
                    break;
                case 2:
                    defaultAttributes.line.width = 1f / 1000f;
                    break;
                case 3:
                    defaultAttributes.line.width = 0.35f;
                    break;
            }
            currentAttributes.line.width = defaultAttributes.line.width;
            switch ( edgeWidthMode )
            {
                case 0:
                    defaultAttributes.polygon.edgewidth = ( float ) ( extentHeight * 0.001 );
                    break;
                case 1:
                    defaultAttributes.polygon.edgewidth = ( float ) ( extentHeight * 0.001 );
                    break;
                case 2:
                    defaultAttributes.polygon.edgewidth = 1f / 1000f;
                    break;
                case 3:
                    defaultAttributes.polygon.edgewidth = 0.35f;
                    break;
            }
            currentAttributes.polygon.edgewidth = defaultAttributes.polygon.edgewidth;
            switch ( markerSizeMode )
            {
                case 0:
                    // Marker mode 0 uses 1 per cent of the height, ten times the line and edge
                    // factor, so 327.67 for the integer default extent.
                    defaultAttributes.marker.size = ( float ) ( extentHeight * 0.01 );
                    break;
                case 1:
                    defaultAttributes.marker.size = ( float ) ( extentHeight * 0.001 );
                    break;
                case 2:
                    defaultAttributes.marker.size = 1f / 100f;
                    break;
                case 3:
                    defaultAttributes.marker.size = 0.35f;
                    break;
            }
            ref var currentText = ref currentAttributes.text;
            // Text height is always 1 per cent of the extent height, whatever the modes, and is
            // written to both default and current.
            defaultAttributes.text.height = currentText.height = ( float ) ( 0.01 * extentHeight );
            currentAttributes.marker.size = defaultAttributes.marker.size;
        }
        /// <summary>
        /// Reads a signed integer of the given bit precision. 16 and 32 go through the word readers
        /// and keep their sign. 0, 1, 2, 4 and 8 return the right-aligned bits as an unsigned byte,
        /// and 24 is assembled and sign-extended. Any other precision returns 0 without consuming
        /// input.
        /// </summary>
        int ReadVariableInt(ToolkitModules.FileHandle reader, int precision)
        {
            var buffer = new byte [ 4 ];
            int value = 0;
            int bits = precision;
            if ( bits <= 16 )
            {
                if ( bits == 16 )
                {
                    value = ReadInt16Value(reader);
                }
                else if ( bits == 0 || bits == 1 || bits == 2 || bits == 4 || bits == 8 )
                {
                    ReadBits(reader, precision, buffer );
                    value = buffer [ 0 ];
                }
            }
            else if ( bits == 24 )
            {
                ElementHandlerBase.Int32Bytes packed;
                packed.dw = 0;
                // ReadBits right-aligns the 24 bits, so the earliest-read byte sits in buffer[0]
                // and buffer[3] stays 0.
                ReadBits(reader, precision, buffer );
                packed.ch2 = buffer [ 0 ];
                packed.ch1 = buffer [ 1 ];
                packed.ch0 = buffer [ 2 ];
                packed.ch3 = buffer [ 3 ];
                value = ( int ) ( packed.dw );
                // Sign-extends 24-bit values with the high bit set, as two's complement: 0xFFFFFF
                // gives -1 and 0x800000 gives -8388608.
                if ( value >= 8388608 )
                {
                    value = -( 0x01000000 - ( value ) );
                }
            }
            else if ( bits == 32 )
            {
                value = ReadInt32Value(reader);
            }
            return value;
        }
        /// <summary>
        /// Decodes a real in one of four encodings. 0 writes one 32-bit word into the dw field and
        /// reads f back. 1 writes two words into the double overlay and narrows the result to
        /// float. 2 is 16.16 fixed point and 3 is 32.32 fixed point. Other precisions return 0
        /// without reading.
        /// </summary>
        float ReadFloatValue(ToolkitModules.FileHandle reader, int precision)
        {
            float result = 0.0f;
            switch ( precision )
            {
                case 0:
                    ElementHandlerBase.SingleBits single;
                    single.f = 0f;
                    single.dw = ( uint ) ( ReadInt32Value(reader ) );
                    result = single.f;
                    break;
                case 1:
                    ElementHandlerBase.DoubleWords doubleValue;
                    doubleValue.f = 0.0;
                    doubleValue.dw0 = ( uint ) ( ReadInt32Value(reader ) );
                    doubleValue.dw1 = ( uint ) ( ReadInt32Value(reader ) );
                    result = ( float ) ( doubleValue.f );
                    break;
                case 2:
                    ushort wholePart = ( ushort ) ( ReadInt16Value(reader ) );
                    ushort fractionPart = ( ushort ) ( ReadInt16Value(reader ) );
                    // The whole part is taken as signed 16-bit and the fraction as an unsigned
                    // count of 1/65536: whole 0xFFFF with fraction 0x8000 gives -1 + 0.5 = -0.5.
                    result = ( float ) ( ( short ) ( wholePart ) + fractionPart / 65536.0f );
                    break;
                case 3:
                    uint wholeWord = ( uint ) ( ReadInt32Value(reader ) );
                    uint fractionWord = ( uint ) ( ReadInt32Value(reader ) );
                    // The fraction is divided by uint.MaxValue, so 0xFFFFFFFF adds exactly 1 and
                    // 0x80000000 adds just over 0.5.
                    result = ( float ) ( ( int ) ( wholeWord ) + ( float ) ( fractionWord ) / uint.MaxValue );
                    break;
            }

            return result;
        }
        /// <summary>
        /// Reads one VDC coordinate. Real VDC (nonzero vdcType) uses ReadFloatValue at
        /// m_vdcRealPrecision; integer VDC reads an integer at vdcIntegerPrecision and converts it
        /// to float.
        /// </summary>
        float ReadScaledFloat(ToolkitModules.FileHandle reader)
        {
            float result = 0f;
            if ( base.vdcType != 0 )
            {
                result = ReadFloatValue(reader, m_vdcRealPrecision);
            }
            else
            {
                result = ReadVariableInt(reader, this.vdcIntegerPrecision);
            }

            return result;
        }
        /// <summary>
        /// Reads bitCount bits, most significant first, starting at the bit named by bitOffset (7
        /// is the top bit of the byte at the stream position). It writes them right-aligned into
        /// target, earliest bits first, and returns how many bytes it wrote. Source bytes are read
        /// into bitBuffer so that they end at index 11. The stream is then left on the byte holding
        /// the next unread bit, so consecutive calls continue mid-byte.
        /// </summary>
        int ReadBits( ToolkitModules.FileHandle reader, int bitCount, byte [ ] target )
        {
            int offset = bitOffset;
            // Counts bits from the top of the current byte: at bitOffset 7 a 4-bit read spans 4
            // bits in 1 byte, while at bitOffset 3 an 8-bit read spans 12 bits in 2 bytes.
            int totalBits = 7 - offset + bitCount;
            int byteCount = totalBits >> 3;
            if ( ( totalBits % 8 ) != 0 )
            {
                byteCount++;
            }
            int start = ( int ) ( reader.Position );
            reader.Read(bitBuffer, 12 - byteCount, byteCount );
            // offset is now the number of unread low bits left in the last byte read; 0 means the
            // read ended on a byte boundary.
            offset = ( byteCount << 3 ) - totalBits;
            int copied = byteCount;
            if ( offset == 0 )
            {
                if ( bitCount % 8 != 0 )
                {
                    // Aligned case: only the leading partial byte needs masking, keeping its low
                    // bitCount % 8 bits. The second 4-bit read of a byte keeps the low nibble this
                    // way.
                    bitBuffer[ 12 - byteCount ] = ( byte ) ( bitBuffer[ 12 - byteCount ] & 255 >> 8 - bitCount % 8 );
                }
            }
            else
            {
                // Unaligned case: each byte is shifted right by offset and takes the low bits of
                // the byte before it into its top. The mask drops bits that belong to earlier
                // reads. When the shift packs the bits into one byte fewer, copied drops by one;
                // an 8-bit read at bitOffset 3 reads 2 bytes but yields 1.
                byte mask = ( byte ) ( 255 >> ( 8 - offset <= bitCount ? offset : 8 - bitCount ) );
                int index = 11;
                while ( true )
                {
                    bitBuffer[ index ] >>= offset;
                    bitBuffer[ index ] &= mask;
                    if ( index <= 12 - byteCount )
                    {
                        break;
                    }
                    bitBuffer[ index ] |= ( byte ) ( bitBuffer[ index - 1 ] << ( 8 - offset ) );
                    if ( index - 1 <= 12 - byteCount )
                    {
                        copied--;
                        break;
                    }
                    index--;
                }
            }
            System.Array.Copy( ( System.Array ) ( bitBuffer ), 12 - copied, ( System.Array ) ( target ), 0, copied );
            // The new bitOffset is one less than the count of unread bits. If any bits remain, the
            // stream steps back one byte so the next call rereads the partly used byte. Otherwise
            // bitOffset returns to 7 and the stream moves past every byte read. After a 4-bit read
            // at bitOffset 7, bitOffset becomes 3 and the position is unchanged.
            offset--;
            if ( offset >= 0 )
            {
                byteCount--;
            }
            else
            {
                offset = 7;
            }
            reader.Seek( ( long ) ( start + byteCount ), FormatCapabilities.StreamPosition.BEGIN );
            bitOffset = offset;
            return copied;
        }
        /// <summary>
        /// Reads 16 bits through ReadBits, so it works mid-byte. The earlier-read byte fills ch1
        /// and the later one ch0 before the word is returned as a signed short.
        /// </summary>
        short ReadInt16Value(ToolkitModules.FileHandle reader)
        {
            ElementHandlerBase.Int16Bytes value;
            value.w = 0;
            var bytes = new byte [2];
            ReadBits(reader, 16, bytes );
            value.ch1 = bytes [ 0 ];
            value.ch0 = bytes [ 1 ];
            return ( short ) ( value.w );
        }
        /// <summary>
        /// Reads 32 bits the same way, filling ch3 down to ch0 in stream order, and returns the
        /// word as a signed int, so four 0xFF bytes read as -1.
        /// </summary>
        int ReadInt32Value(ToolkitModules.FileHandle reader)
        {
            ElementHandlerBase.Int32Bytes value;
            value.dw = 0;
            var bytes = new byte [ 4 ];
            ReadBits(reader, 32, bytes );
            value.ch3 = bytes [ 0 ];
            value.ch2 = bytes [ 1 ];
            value.ch1 = bytes [ 2 ];
            value.ch0 = bytes [ 3 ];
            return ( int ) ( value.dw );
        }
        /// <summary>
        /// Splits a 16-bit value: the low five bits go to lowBits, and the return value keeps the
        /// upper eleven with the low five cleared. 0x1234 gives lowBits 20 and returns 0x1220.
        /// </summary>
        ushort ReadMaskedUInt16(ToolkitModules.FileHandle reader, ref ushort lowBits )
        {
            ushort value = ( ushort ) ( ReadInt16Value(reader ) );
            lowBits = ( ushort ) ( value & 31 );
            return ( ushort ) ( value & 65504 );
        }
    }
}
