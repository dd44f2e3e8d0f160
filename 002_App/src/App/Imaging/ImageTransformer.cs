/*
 * Rotates multi-channel pixel images, either by a right angle or by any angle in degrees.
 * RotateImage moves whole rows into columns, or for a half turn flips the image in place.
 * RotateByAngle first sizes the result, either keeping the source size or growing it to the
 * rotated bounding box. It then builds a background colour array in the channel type, turns cosine
 * and sine into the units a warp routine expects, and calls one warp. Each warp walks every
 * destination pixel, maps it back around the source centre and writes the nearest source pixel or
 * a blend of four neighbours. Pixel buffers are read as flat byte, short or int arrays chosen by
 * bits per channel.
 */
using System;
using FormatCodecs;
using ImageDataDescriptors;
using ImageGear.Core;
using ImageGear.Processing;

namespace App.Imaging
{
    /// <summary>
    /// Holds only static rotation routines; the constructor has no state to set up.
    /// </summary>
    internal class ImageTransformer
    {
		public ImageTransformer()
		{
		}

        ////////////////////////////////////////////////////////////////////////////////
        // RotateImage
        ////////////////////////////////////////////////////////////////////////////////
        public static ImGearDIB RotateImage(ImGearDIB imDib, ImGearRotationValues rotationAngle)
        {
            // A half turn needs no new buffer: flipping horizontally then vertically moves pixel
            // (x, y) to (width-1-x, height-1-y), so the input object is changed and returned as
            // is.
            if (rotationAngle == ImGearRotationValues.VALUE_180)
            {
                Flipper.FlipEx((ColorDib)imDib, ImGearFlipModes.HORIZONTAL);
                Flipper.FlipEx((ColorDib)imDib, ImGearFlipModes.VERTICAL);
                return imDib;
            }

            // Every other angle value produces a new DIB with width and height swapped, filled by
            // copying each source row into one destination column.
            ColorDib _imDib = (ColorDib)imDib;
            int width = _imDib.Width;
            int height = _imDib.Height;
            int chCount = _imDib.ChannelCount;
            // A quarter turn turns rows into columns, so a 3-wide, 2-tall source gives a result 2
            // wide and 3 tall.
            ColorDib tmpDib = new ColorDib(height, width, _imDib.ColorSpace, _imDib.ChannelDepths, true);

            // The copy runs before the pixel loops, so every element the loops assign ends up with
            // the rotated value rather than whatever the copy placed there.
            ImGearDIB.Copy(tmpDib, _imDib);

            // The destination stride is the step between vertically adjacent destination pixels;
            // the loops add or subtract it to walk down or up a column.
            int pitch = tmpDib.GetRowStride();

            // Source row index y selects destination column y, whose first channel sits at offset
            // y * chCount within a destination row.
            for (int y = 0; y < height; y++)
            {
                int srcPtr;
                int dstPtr;
                int rowSign;
                // For VALUE_90, source rows are read bottom-up and each one is written top-down
                // into column y. With height 2, y = 0 reads source row 1 into column 0, so
                // destination (row x, column y) holds source (row height-1-y, column x).
                if (rotationAngle == ImGearRotationValues.VALUE_90)
                {
                    srcPtr = _imDib.GetRowOffset(height - y - 1);
                    dstPtr = y * chCount;
                    rowSign = pitch;
                }
                else
                {
                    // Any other value reads source rows top-down and writes each into column y
                    // starting at the last destination row and moving up. Destination (row
                    // width-1-x, column y) then holds source (row y, column x).
                    srcPtr = _imDib.GetRowOffset(y);
                    dstPtr = pitch * (width - 1) + y * chCount;
                    rowSign = -pitch;
                }

                // The three branches differ only in element type. Depths other than 8, 16 and 32
                // skip the pixel copy entirely, so tmpDib keeps what the earlier copy left in it.
                if (_imDib.BitsPerChannel == 8)
                {
                    byte[] srcPixels = (byte[])_imDib.GetImage().Content;
                    byte[] destPixels = (byte[])tmpDib.GetImage().Content;
                    for (int x = 0; x < width; x++)
                    {
                        for (int i = 0; i < chCount; i++)
                        {
                            // srcPtr advances one channel at a time along the source row. dstPtr
                            // stays at the pixel start while i offsets the channels, so they keep
                            // their order.
                            destPixels[dstPtr + i] = srcPixels[srcPtr++];
                        }
                        // One step right in the source is one destination row down for VALUE_90,
                        // or one row up otherwise.
                        dstPtr += rowSign;
                    }
                }
                else
					if (_imDib.BitsPerChannel == 16)
					{
						short[] srcPixels = (short[])_imDib.GetImage().Content;
						short[] destPixels = (short[])tmpDib.GetImage().Content;
						for (int x = 0; x < width; x++)
						{
							for (int i = 0; i < chCount; i++)
							{
								destPixels[dstPtr + i] = srcPixels[srcPtr++];
							}
							dstPtr += rowSign;
						}
					}
					else
						if (_imDib.BitsPerChannel == 32)
						{
							int[] srcPixels = (int[])_imDib.GetImage().Content;
							int[] destPixels = (int[])tmpDib.GetImage().Content;
							for (int x = 0; x < width; x++)
							{
								for (int i = 0; i < chCount; i++)
								{
									destPixels[dstPtr + i] = srcPixels[srcPtr++];
								}
								dstPtr += rowSign;
							}
						}
            }

            // Unlike the half-turn path, the caller gets back a different object from the one
            // passed in.
            return tmpDib;
        }

        ////////////////////////////////////////////////////////////////////////////////
        // WarpNearestNeighbor
        ////////////////////////////////////////////////////////////////////////////////

        public static void WarpNearestNeighbor(ColorDib src, ColorDib dst,
                System.Array bgColor, int aCos, int aSin)
        {
            // Fills dst by inverse mapping. Each destination pixel, measured from the destination
            // centre, is rotated back around the source centre and takes the source pixel whose
            // cell contains that point, or the background colour when the point is outside. aCos
            // and aSin are cosine and sine scaled by 8192, that is 13 fractional bits, as
            // RotateByAngle prepares them.
            int srcWidth = src.Width;
            int srcHeight = src.Height;
            int destWidth = dst.Width;
            int destHeight = dst.Height;
            // Integer division: a width of 5 or of 4 both give a centre of 2.
            int xc = srcWidth / 2;
            int yc = srcHeight / 2;

            int chCount = src.ChannelCount;
            int bitsPerCh = src.BitsPerChannel;

            // Destination offsets run from -halfWidth to halfDestWidth and from -destHeight/2 to
            // halfDestHeight, covering exactly destWidth columns and destHeight rows. For example,
            // width 5 gives -2..2 and width 4 gives -2..1.
            int halfWidth = destWidth / 2;
            int halfDestHeight = (destHeight - 1 - destHeight / 2);
            int halfDestWidth = (destWidth - 1 - halfWidth);

            int dstPitch = dst.GetRowStride();
            int srcPitch = src.GetRowStride();

            // Only the trio matching the channel depth is filled. Any other depth leaves all of
            // them null, and the per-pixel switch below then writes nothing.
            byte[] src8 = null;
            byte[] dst8 = null;
            byte[] bg8 = null;
            short[] src16 = null;
            short[] dst16 = null;
            short[] bg16 = null;
            int[] src32 = null;
            int[] dst32 = null;
            int[] bg32 = null;

            switch (bitsPerCh)
            {
                case 8:
                    // The pixel buffer is indexed as one flat array using row stride and channel
                    // count. Its element type and the background array's must match the depth, or
                    // the cast throws.
                    src8 = (byte[])src.m_Pixels;
                    dst8 = (byte[])dst.m_Pixels;
                    bg8 = (byte[])bgColor;
                    break;

                case 16:
                    src16 = (short[])src.m_Pixels;
                    dst16 = (short[])dst.m_Pixels;
                    bg16 = (short[])bgColor;
                    break;

                case 32:
                    src32 = (int[])src.m_Pixels;
                    dst32 = (int[])dst.m_Pixels;
                    bg32 = (int[])bgColor;
                    break;
            }

            // Moves the source centre into the same 13-bit fixed-point scale as aCos and aSin,
            // where 8192 stands for one pixel, so the sums below stay in one unit.
            xc <<= 13;
            yc <<= 13;

            // iXOffs walks destination rows as an offset from the destination centre.
            int iXOffs = -destHeight / 2;
            while (iXOffs <= halfDestHeight)
            {
                // Starts one element before the row because each write pre-increments tmpX.
                // Channels of consecutive pixels are then packed back to back from the row start.
                int tmpX = (iXOffs + (destHeight / 2)) * dstPitch - 1;

                // For destination offset (j, i), the source point is (j*cos - i*sin + xc, j*sin +
                // i*cos + yc) in fixed point; this is its value at j = -halfWidth. Each step right
                // then adds (aCos, aSin).
                int xOffs = (-halfWidth * aCos - iXOffs * aSin) + xc;
                int yOffs = (-halfWidth * aSin + iXOffs * aCos) + yc;

                int index = -halfWidth - 1;
                while (++index <= halfDestWidth)
                {
                    bool pixelFound = true; // assume pixel is in range

                    // The arithmetic right shift floors instead of truncating. A position just
                    // left of zero, such as -1 in fixed point, becomes column -1 and is rejected
                    // instead of landing on column 0.
                    int tmpX2 = xOffs >> 13;

                    if (tmpX2 < 0)
                    {
                        pixelFound = false;
                    }
                    else
					if (tmpX2 >= srcWidth)
					{
						pixelFound = false;
					}

					int tmpY = yOffs >> 13;
                    if (tmpY < 0)
                    {
                        pixelFound = false;
                    }
                    else
					{
						if (tmpY >= srcHeight)
						{
							pixelFound = false;
						}
					}

                    // Starts one before the source pixel's first channel to suit the pre-increment
                    // reads; when pixelFound is false this index is never read.
                    int nTmpVal = tmpY * srcPitch + tmpX2 * chCount - 1;
                    int k;
                    switch (bitsPerCh)
                    {
                        case 8:
                            if (pixelFound)
							{
								for (k = 0; k < chCount; k++)
								{
									dst8[tmpX = tmpX + 1] = src8[nTmpVal = nTmpVal + 1];
								}
							}
							else
							{
								// Out-of-range pixels take the background channel by channel, so
								// the background array must hold at least chCount elements.
								byte[] pBgColor = bg8;
								for (k = 0; k < chCount; k++)
								{
									dst8[tmpX = tmpX + 1] = pBgColor[k];
								}
							}
                            break;

                        case 16:
                            if (pixelFound)
							{
								for (k = 0; k < chCount; k++)
								{
									dst16[tmpX = tmpX + 1] = src16[nTmpVal = nTmpVal + 1];
								}
							}
							else
							{
								short[] pBgColor = bg16;
								for (k = 0; k < chCount; k++)
								{
									dst16[tmpX = tmpX + 1] = pBgColor[k];
								}
							}
                            break;

                        case 32:
                            if (pixelFound)
							{
								for (k = 0; k < chCount; k++)
								{
									dst32[tmpX = tmpX + 1] = src32[nTmpVal = nTmpVal + 1];
								}
							}
							else
							{
								int[] pBgColor = bg32;
								for (k = 0; k < chCount; k++)
								{
									dst32[tmpX = tmpX + 1] = pBgColor[k];
								}
							}
                            break;
                    }

                    // Stepping adds the per-column change instead of recomputing both products for
                    // every pixel.
                    xOffs += aCos;
                    yOffs += aSin;
                }
                iXOffs++;
            }
        }


        ////////////////////////////////////////////////////////////////////////////////
        // WarpBilinear
        ////////////////////////////////////////////////////////////////////////////////

        public static void WarpBilinear(ColorDib src, ColorDib dst,
                System.Array bgColor, int aCos, int aSin)
        {
            // Uses the same inverse mapping and fixed-point units as WarpNearestNeighbor, but each
            // channel is a weighted blend of the 2x2 source block at the mapped point. A neighbour
            // outside the source contributes the background colour, so edge pixels blend toward
            // it.
            int srcWidth = src.Width;
            int srcHeight = src.Height;
            int destWidth = dst.Width;
            int destHeight = dst.Height;
            int xc = srcWidth / 2;
            int yc = srcHeight / 2;

            int chCount = src.ChannelCount;
            int bitsPerCh = src.BitsPerChannel;

            int halfWidth = destWidth / 2;
            int halfDestHeight = (destHeight - 1 - destHeight / 2);
            int halfDestWidth = (destWidth - 1 - halfWidth);

            int dstPitch = dst.GetRowStride();
            int srcPitch = src.GetRowStride();

            byte[] src8 = null;
            byte[] dst8 = null;
            byte[] bg8 = null;
            short[] src16 = null;
            short[] dst16 = null;
            short[] bg16 = null;
            int[] src32 = null;
            int[] dst32 = null;
            int[] bg32 = null;

            switch (bitsPerCh)
            {
                case 8:
                    src8 = (byte[])src.m_Pixels;
                    dst8 = (byte[])dst.m_Pixels;
                    bg8 = (byte[])bgColor;
                    break;

                case 16:
                    src16 = (short[])src.m_Pixels;
                    dst16 = (short[])dst.m_Pixels;
                    bg16 = (short[])bgColor;
                    break;

                case 32:
                    src32 = (int[])src.m_Pixels;
                    dst32 = (int[])dst.m_Pixels;
                    bg32 = (int[])bgColor;
                    break;
            }

            // Source position of the leftmost column at row offset 0; each row then shifts it by
            // (-aSin * iXOffs, aCos * iXOffs).
            int startX = -halfWidth * aCos + (xc << 13);
            int startY = -halfWidth * aSin + (yc << 13);

            bool bSigned = src.Signed;

            for (int iXOffs = -destHeight / 2; iXOffs <= halfDestHeight; iXOffs++)
            {
                int dstIndex = (iXOffs + (destHeight / 2)) * dstPitch;

                int nX = startX - aSin * iXOffs;
                int nY = startY + aCos * iXOffs;

                for (int j = -halfWidth; j <= halfDestWidth; j++)
                {
                    // Masking with -8192 clears the 13 fraction bits, which floors in two's
                    // complement, and the fraction is what was removed, 0..8191. For nX = 12288
                    // (1.5 pixels), iX is 8192 and then 1 after the shift, and fracX is 4096.
                    int iX = nX & -8192;
                    int iY = nY & -8192;
                    int fracX = nX - iX;
                    int fracY = nY - iY;
                    iX >>= 13;
                    iY >>= 13;

                    int iX1;
                    if (fracX >= 0)
                    {
                        iX1 = iX + 1;
                    }
                    else
                    {
                        iX1 = iX - 1;
                        fracX = -fracX;
                    }

                    int iY1;
                    if (fracY >= 0)
                    {
                        iY1 = iY + 1;
                    }
                    else
                    {
                        iY1 = iY - 1;
                        fracY = -fracY;
                    }

                    // source offsets of the four neighbours, -1 when outside the image
                    int idx00 = -1;
                    int idx01 = -1;
                    int idx10 = -1;
                    int idx11 = -1;

                    // A neighbour's index is set only when both its row and its column fall inside
                    // the source.
                    if ((iY >= 0) && (iY < srcHeight))
                    {
                        if ((iX >= 0) && (iX < srcWidth))
                        {
                            idx00 = iY * srcPitch + iX * chCount;
                        }
                        if ((iX1 >= 0) && (iX1 < srcWidth))
                        {
                            idx01 = iY * srcPitch + iX1 * chCount;
                        }
                    }

                    if ((iY1 >= 0) && (iY1 < srcHeight))
                    {
                        if ((iX >= 0) && (iX < srcWidth))
                        {
                            idx10 = iY1 * srcPitch + iX * chCount;
                        }
                        if ((iX1 >= 0) && (iX1 < srcWidth))
                        {
                            idx11 = iY1 * srcPitch + iX1 * chCount;
                        }
                    }

                    // Weights are in 13-bit fixed point and sum to about 8192. With fracX = 4096
                    // and fracY = 0, w00 and w01 are both 4096 and w10 and w11 are 0, so the
                    // result is the average of the two horizontal neighbours.
                    int w00 = (8192 - fracX) * (8192 - fracY) >> 13;
                    int w01 = fracX * (8192 - fracY) >> 13;
                    int w10 = (8192 - fracX) * fracY >> 13;
                    int w11 = fracX * fracY >> 13;

                    switch (bitsPerCh)
                    {
                        case 8:
                            {
                                // A missing neighbour is read from the background array starting
                                // at index 0, so its channels line up with k as the indices
                                // advance.
                                byte[] p00 = src8, p01 = src8, p10 = src8, p11 = src8;
                                if (idx00 < 0) { p00 = bg8; idx00 = 0; }
                                if (idx01 < 0) { p01 = bg8; idx01 = 0; }
                                if (idx10 < 0) { p10 = bg8; idx10 = 0; }
                                if (idx11 < 0) { p11 = bg8; idx11 = 0; }
                                for (int k = 0; k < chCount; k++)
                                {
                                    // Addition binds tighter than shift, so >> 13 scales the whole
                                    // weighted sum back to pixel range; the byte cast keeps the
                                    // low 8 bits.
                                    dst8[dstIndex++] = (byte)(p00[idx00++] * w00 + p01[idx01++] * w01 + p10[idx10++] * w10 + p11[idx11++] * w11 >> 13);
                                }
                            }
                            break;

                        case 16:
                            {
                                short[] p00 = src16, p01 = src16, p10 = src16, p11 = src16;
                                if (idx00 < 0) { p00 = bg16; idx00 = 0; }
                                if (idx01 < 0) { p01 = bg16; idx01 = 0; }
                                if (idx10 < 0) { p10 = bg16; idx10 = 0; }
                                if (idx11 < 0) { p11 = bg16; idx11 = 0; }
                                for (int k = 0; k < chCount; k++)
                                {
                                    // Unsigned 16-bit data lives in short elements, so values are
                                    // cast to ushort and blended as 0..65535 rather than as
                                    // negatives; the short cast stores the low 16 bits back.
                                    if (bSigned)
                                    {
                                        dst16[dstIndex++] = (short)(p00[idx00++] * w00 + p01[idx01++] * w01 + p10[idx10++] * w10 + p11[idx11++] * w11 >> 13);
                                    }
                                    else
                                    {
                                        dst16[dstIndex++] = (short)((ushort)p00[idx00++] * w00 + (ushort)p01[idx01++] * w01 + (ushort)p10[idx10++] * w10 + (ushort)p11[idx11++] * w11 >> 13);
                                    }
                                }
                            }
                            break;

                        case 32:
                            {
                                int[] p00 = src32, p01 = src32, p10 = src32, p11 = src32;
                                if (idx00 < 0) { p00 = bg32; idx00 = 0; }
                                if (idx01 < 0) { p01 = bg32; idx01 = 0; }
                                if (idx10 < 0) { p10 = bg32; idx10 = 0; }
                                if (idx11 < 0) { p11 = bg32; idx11 = 0; }
                                // For 32-bit channels the weights become fractions of one, since
                                // an int channel value times a weight up to 8192 could overflow
                                // int arithmetic.
                                double d00 = w00 / 8192d;
                                double d01 = w01 / 8192d;
                                double d10 = w10 / 8192d;
                                double d11 = w11 / 8192d;
                                for (int k = 0; k < chCount; k++)
                                {
                                    if (bSigned)
                                    {
                                        dst32[dstIndex++] = (int)(p00[idx00++] * d00 + p01[idx01++] * d01 + p10[idx10++] * d10 + p11[idx11++] * d11);
                                    }
                                    else
                                    {
                                        // Unsigned data is read as uint for the blend, and the
                                        // double result passes through uint to int so the stored
                                        // bits match the unsigned value.
                                        dst32[dstIndex++] = (int)(uint)((uint)p00[idx00++] * d00 + (uint)p01[idx01++] * d01 + (uint)p10[idx10++] * d10 + (uint)p11[idx11++] * d11);
                                    }
                                }
                            }
                            break;
                    }

                    nX += aCos;
                    nY += aSin;
                }
            }
        }

        ////////////////////////////////////////////////////////////////////////////////
        // WarpBicubic
        ////////////////////////////////////////////////////////////////////////////////

        public static void WarpBicubic(ColorDib src, ColorDib dst,
                System.Array bgColor, double dCos, double dSin)
        {
            // Uses the same mapping as the other warps but in double precision with unscaled dCos
            // and dSin. Each channel blends the same 2x2 neighbours as WarpBilinear, using the
            // cubic curve 3t² - 2t³ on each axis in place of a straight line.
            int srcWidth = src.Width;
            int srcHeight = src.Height;
            int destWidth = dst.Width;
            int destHeight = dst.Height;
            int xc = srcWidth / 2;
            int yc = srcHeight / 2;

            int chCount = src.ChannelCount;
            int bitsPerCh = src.BitsPerChannel;

            int halfWidth = destWidth / 2;
            int halfDestHeight = (destHeight - 1 - destHeight / 2);
            int halfDestWidth = (destWidth - 1 - halfWidth);

            int dstPitch = dst.GetRowStride();
            int srcPitch = src.GetRowStride();

            byte[] src8 = null;
            byte[] dst8 = null;
            byte[] bg8 = null;
            short[] src16 = null;
            short[] dst16 = null;
            short[] bg16 = null;
            int[] src32 = null;
            int[] dst32 = null;
            int[] bg32 = null;
            switch (bitsPerCh)
            {
                case 8:
                    src8 = (byte[])src.m_Pixels;
                    dst8 = (byte[])dst.m_Pixels;
                    bg8 = (byte[])bgColor;
                    break;

                case 16:
                    src16 = (short[])src.m_Pixels;
                    dst16 = (short[])dst.m_Pixels;
                    bg16 = (short[])bgColor;
                    break;

                case 32:
                    src32 = (int[])src.m_Pixels;
                    dst32 = (int[])dst.m_Pixels;
                    bg32 = (int[])bgColor;
                    break;
            }

            // Coordinates here are plain pixels with no fixed-point shift.
            double startX = -halfWidth * dCos + xc;
            double startY = -halfWidth * dSin + yc;

            bool bSigned = src.Signed;

            for (int iXOffs = -destHeight / 2; iXOffs <= halfDestHeight; iXOffs++)
            {
                int dstIndex = (iXOffs + (destHeight / 2)) * dstPitch;

                double dX = startX - dSin * iXOffs;
                double dY = startY + dCos * iXOffs;

                for (int index = -halfWidth; index <= halfDestWidth; index++)
                {
                    // The int cast truncates toward zero, so a negative position gets a negative
                    // fraction. The branches below then pick the neighbour to the left or above
                    // and flip the sign; for dX = -0.3, iX is 0, iX1 is -1 and deltaX is 0.3.
                    int iX = (int)dX;
                    int iY = (int)dY;
                    double deltaX = dX - iX;
                    double deltaY = dY - iY;

                    int iX1;
                    if (deltaX < 0)
                    {
                        iX1 = iX - 1;
                        deltaX = -deltaX;
                    }
                    else
                    {
                        iX1 = iX + 1;
                    }

                    int iY1;
                    if (deltaY < 0)
                    {
                        iY1 = iY - 1;
                        deltaY = -deltaY;
                    }
                    else
                    {
                        iY1 = iY + 1;
                    }

                    // source offsets of the four neighbours, -1 when outside the image
                    int idx00 = -1;
                    int idx01 = -1;
                    int idx10 = -1;
                    int idx11 = -1;

                    if ((iY >= 0) && (iY < srcHeight))
                    {
                        if ((iX >= 0) && (iX < srcWidth))
                        {
                            idx00 = iY * srcPitch + iX * chCount;
                        }
                        if ((iX1 >= 0) && (iX1 < srcWidth))
                        {
                            idx01 = iY * srcPitch + iX1 * chCount;
                        }
                    }

                    if ((iY1 >= 0) && (iY1 < srcHeight))
                    {
                        if ((iX >= 0) && (iX < srcWidth))
                        {
                            idx10 = iY1 * srcPitch + iX * chCount;
                        }
                        if ((iX1 >= 0) && (iX1 < srcWidth))
                        {
                            idx11 = iY1 * srcPitch + iX1 * chCount;
                        }
                    }

                    // Here pa is 3t² and pb is 2t³, so p + (q - p)(pa - pb) eases from p to q. At
                    // t = 0.25 the weight is 0.1875 - 0.03125 = 0.15625, and t = 0.5 gives exactly
                    // the midpoint.
                    double pa = deltaX * deltaX * 3.0;
                    double pb = pa * deltaX * 2.0 / 3.0;
                    double qa = deltaY * deltaY * 3.0;
                    double qb = qa * deltaY * 2.0 / 3.0;

                    switch (bitsPerCh)
                    {
                        case 8:
                            {
                                byte[] p00 = src8, p01 = src8, p10 = src8, p11 = src8;
                                if (idx00 < 0) { p00 = bg8; idx00 = 0; }
                                if (idx01 < 0) { p01 = bg8; idx01 = 0; }
                                if (idx10 < 0) { p10 = bg8; idx10 = 0; }
                                if (idx11 < 0) { p11 = bg8; idx11 = 0; }
                                for (int k = 0; k < chCount; k++)
                                {
                                    // top blends the pair on row iY and bottom the pair on row
                                    // iY1; the assignment below then blends those two with the
                                    // same curve on deltaY.
                                    double top = p00[idx00] - (p01[idx01] - p00[idx00]) * pb + (p01[idx01] - p00[idx00]) * pa;
                                    double bottom = p10[idx10] - (p11[idx11] - p10[idx10]) * pb + (p11[idx11] - p10[idx10]) * pa;
                                    dst8[dstIndex++] = (byte)(top - (bottom - top) * qb + (bottom - top) * qa);
                                    // Indices advance only after all reads, because each
                                    // expression reads the same channel position several times.
                                    idx00++;
                                    idx01++;
                                    idx10++;
                                    idx11++;
                                }
                            }
                            break;

                        case 16:
                            {
                                short[] p00 = src16, p01 = src16, p10 = src16, p11 = src16;
                                if (idx00 < 0) { p00 = bg16; idx00 = 0; }
                                if (idx01 < 0) { p01 = bg16; idx01 = 0; }
                                if (idx10 < 0) { p10 = bg16; idx10 = 0; }
                                if (idx11 < 0) { p11 = bg16; idx11 = 0; }
                                for (int k = 0; k < chCount; k++)
                                {
                                    double top;
                                    double bottom;
                                    if (bSigned)
                                    {
                                        top = p00[idx00] - (p01[idx01] - p00[idx00]) * pb + (p01[idx01] - p00[idx00]) * pa;
                                        bottom = p10[idx10] - (p11[idx11] - p10[idx10]) * pb + (p11[idx11] - p10[idx10]) * pa;
                                    }
                                    else
                                    {
                                        // Unsigned 16-bit values are reinterpreted as ushort
                                        // before blending so large values stay positive.
                                        top = (ushort)p00[idx00] - ((ushort)p01[idx01] - (ushort)p00[idx00]) * pb + ((ushort)p01[idx01] - (ushort)p00[idx00]) * pa;
                                        bottom = (ushort)p10[idx10] - ((ushort)p11[idx11] - (ushort)p10[idx10]) * pb + ((ushort)p11[idx11] - (ushort)p10[idx10]) * pa;
                                    }
                                    dst16[dstIndex++] = (short)(top - (bottom - top) * qb + (bottom - top) * qa);
                                    idx00++;
                                    idx01++;
                                    idx10++;
                                    idx11++;
                                }
                            }
                            break;

                        case 32:
                            {
                                int[] p00 = src32, p01 = src32, p10 = src32, p11 = src32;
                                if (idx00 < 0) { p00 = bg32; idx00 = 0; }
                                if (idx01 < 0) { p01 = bg32; idx01 = 0; }
                                if (idx10 < 0) { p10 = bg32; idx10 = 0; }
                                if (idx11 < 0) { p11 = bg32; idx11 = 0; }
                                for (int k = 0; k < chCount; k++)
                                {
                                    double top;
                                    double bottom;
                                    if (bSigned)
                                    {
                                        top = p00[idx00] - (p01[idx01] - p00[idx00]) * pb + (p01[idx01] - p00[idx00]) * pa;
                                        bottom = p10[idx10] - (p11[idx11] - p10[idx10]) * pb + (p11[idx11] - p10[idx10]) * pa;
                                    }
                                    else
                                    {
                                        // Unsigned 32-bit channels are widened through uint to
                                        // double, so values above int.MaxValue stay positive.
                                        double v00 = (uint)p00[idx00];
                                        double v01 = (uint)p01[idx01];
                                        double v10 = (uint)p10[idx10];
                                        double v11 = (uint)p11[idx11];
                                        top = v00 - (v01 - v00) * pb + (v01 - v00) * pa;
                                        bottom = v10 - (v11 - v10) * pb + (v11 - v10) * pa;
                                    }
                                    // For t in 0..1 the curve weight stays in 0..1, so the result
                                    // lies between the neighbour values before it is converted
                                    // back, through uint for unsigned data.
                                    dst32[dstIndex++] = bSigned ? (int)(top - (bottom - top) * qb + (bottom - top) * qa) : (int)(uint)(top - (bottom - top) * qb + (bottom - top) * qa);
                                    idx00++;
                                    idx01++;
                                    idx10++;
                                    idx11++;
                                }
                            }
                            break;
                    }

                    dX += dCos;
                    dY += dSin;
                }
            }
        }

        ////////////////////////////////////////////////////////////////////////////////
        // RotateByAngle
        ////////////////////////////////////////////////////////////////////////////////

        public static ImGearDIB RotateByAngle(ImGearDIB imDib, double angle, ImGearRotationModes rotationMode,
                ImGearPixel bgColor, ImGearInterpolations interpolation)
        {
            // Validity of the cast to ColorDib is required; the warps read its channel layout and
            // flat pixel buffer directly.
            ColorDib _imDib = (ColorDib)imDib;
            int iWidth = _imDib.Width;
            int iHeight = _imDib.Height;
            // Converts degrees to radians. The sine is negated here, and both the corner
            // calculation and every warp use it with that sign.
            angle *= 0.017453292519943295;
            double dCos = Math.Cos(angle);
            double dSin = -Math.Sin(angle);
            int xc = iWidth / 2;
            int yc = iHeight / 2;
            int chCount = _imDib.ChannelCount;
            int bitsPerCh = _imDib.BitsPerChannel;

            int iWidth1;
            int iHeight1;

            // CLIP keeps the source size, so rotated content past its edges is cut off; any other
            // mode sizes the output to the bounding box of the rotated corners.
            if (rotationMode == ImGearRotationModes.CLIP)
            {
                iWidth1 = iWidth;
                iHeight1 = iHeight;
            }
            else
            {
                int minX = iWidth;
                int minY = iHeight;
                int maxX = -iWidth;
                int maxY = -iHeight;

                Point[] points = new Point[4];

                // Corners are taken relative to the integer centre, and the last pixel sits at
                // width-1, so a 100-pixel width spans -50..49.
                points[0].X = 0 - xc;
                points[0].Y = 0 - yc;

                points[1].X = 0 - xc;
                points[1].Y = iHeight - 1 - yc;

                points[2].X = iWidth - 1 - xc;
                points[2].Y = iHeight - 1 - yc;

                points[3].X = iWidth - 1 - xc;
                points[3].Y = 0 - yc;

                for (int i = 0; i < 4; i++)
                {
                    int x = points[i].X;
                    int y = points[i].Y;

                    // Each corner is rotated with the cosine and negated sine, then rounded half
                    // away from zero by the ±0.5 adjustments below, since the int cast truncates
                    // toward zero.
                    double xTmp = dCos * x + dSin * y;
                    double yTmp = -dSin * x + dCos * y;
                    if (xTmp < 0)
                    {
                        xTmp -= 0.5;
                    }
                    else
                    {
                        xTmp += 0.5;
                    }

                    if (yTmp < 0)
                    {
                        yTmp -= 0.5;
                    }
                    else
                    {
                        yTmp += 0.5;
                    }

                    points[i].X = (int)xTmp;
                    points[i].Y = (int)yTmp;
                }

                for (int i = 0; i < 4; i++)
                {
                    if (minX > points[i].X)
                    {
                        minX = points[i].X;
                    }

                    if (maxX < points[i].X)
                    {
                        maxX = points[i].X;
                    }

                    if (minY > points[i].Y)
                    {
                        minY = points[i].Y;
                    }

                    if (maxY < points[i].Y)
                    {
                        maxY = points[i].Y;
                    }
                }

                // The +1 turns an inclusive extent into a pixel count. For a 100x50 source at 90
                // degrees the corners map to x -24..25 and y -50..49, giving a 50x100 result.
                iWidth1 = maxX - minX + 1;
                iHeight1 = maxY - minY + 1;
            }

            ColorDib rotatedDib = new ColorDib(iWidth1, iHeight1,
                _imDib.ColorSpace, _imDib.ChannelDepths, true);

            ImGearDIB.Copy(rotatedDib, _imDib);
            System.Array pBgColor = null;

            ImGearColorSpace colorSpace = _imDib.ColorSpace;
            // Only the ColorMask bits of the colour space are compared with CMYK.
            bool bIsCMYK = ((colorSpace.Value & ImGearColorSpaceIDs.ColorMask) ==
                    ImGearColorSpaceIDs.CMYK);

            // Background values are cast to the source channel type. With no bgColor the array
            // stays zero-filled, except that 8-bit CMYK sets channel 3 to 255. Depths other than
            // 8, 16 and 32 leave pBgColor null.
            if (bitsPerCh == 8)
            {
                pBgColor = new byte[chCount];

                if (bgColor != null)
                {
                    for (int i = 0; i < chCount; i++)
                    {
                        ((byte[])pBgColor)[i] = (byte)bgColor[i];
                    }
                }
                else
                {
                    if (bIsCMYK)
                        (((byte[])pBgColor)[3]) = 255;
                }
            }
            else
                if (bitsPerCh == 16)
                {
                    pBgColor = new short[chCount];
                    if (bgColor != null)
                    {
                        for (int i = 0; i < chCount; i++)
                        {
                            ((short[])pBgColor)[i] = (short)bgColor[i];
                        }
                    }
                }
                else
					if (bitsPerCh == 32)
					{
						pBgColor = new int[chCount];
						if (bgColor != null)
						{
							for (int i = 0; i < chCount; i++)
							{
								((int[])pBgColor)[i] = (int)bgColor[i];
							}
						}
					}

            // Scales to 13-bit fixed point (0x2000 is 8192) and rounds half away from zero. At 30
            // degrees the cosine 0.8660 becomes 7094 and the negated sine -0.5 becomes -4096.
            int dCos1;
            if (dCos < 0)
            {
                dCos1 = (int)(0x2000 * dCos - 0.5);
            }
            else
            {
                dCos1 = (int)(0x2000 * dCos + 0.5);
            }

            int dSin1;
            if (dSin < 0)
            {
                dSin1 = (int)(0x2000 * dSin - 0.5);
            }
            else
            {
                dSin1 = (int)(0x2000 * dSin + 0.5);
            }

            // Nearest neighbour and bilinear take the fixed-point factors, bicubic takes the
            // doubles. Any other interpolation value skips the warp and returns the DIB as set up
            // above.
            switch (interpolation)
            {
                case ImGearInterpolations.NEAREST_NEIGHBOR:
                    WarpNearestNeighbor(_imDib, rotatedDib, pBgColor, dCos1, dSin1);
                    break;

                case ImGearInterpolations.BILINEAR:
                    WarpBilinear(_imDib, rotatedDib, pBgColor, dCos1, dSin1);
                    break;

                case ImGearInterpolations.BICUBIC:
                    WarpBicubic(_imDib, rotatedDib, pBgColor, dCos, dSin);
                    break;
            }

            return rotatedDib;
        }

        /// <summary>
        /// Integer corner position relative to the source centre, overwritten in place with its
        /// rotated and rounded position during bounding-box sizing.
        /// </summary>
        private struct Point
        {
            public int X;
            public int Y;
        }
    }
}
