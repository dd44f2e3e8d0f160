/*
 * Merges a rectangle of a source colour image into a target image in place, over a chosen range of
 * channels. MergeImages picks a merger class from the target's colour space and bits per channel.
 * It then reads the rectangle, destination offset and channel count from the merger's fields and
 * walks the rectangle pixel by pixel, calling MergeChannels with the matching source and target
 * array indices. Each merger holds typed references to both pixel arrays and applies the chosen
 * mode to each channel, mostly clamping results to that channel's maximum. The target is changed
 * directly and is returned in every case, including when nothing is merged.
 */
namespace App.Imaging.Accumulation {
    using App.Contrast;
    using FormatCodecs;
    using ImageGear.Core;
    using ImageGear.Processing;

    internal partial class ImageMerger {
        public ImageMerger() {
        }

        /// <summary>
        /// Only the target's pixels are written; the source is read only. The caller gets the same
        /// target object back, so the return value tells nothing about whether a merge took place.
        /// </summary>
        public static ImGearDIB MergeImages(ColorDib target, ColorDib source, int dstLeft, int dstTop,
                                            ImGearMergeModes mode, int startChannel, int endChannel, IImGearRectangle rect) {
            MergerBase merger;

            merger = null;
            // CMYK images are merged only at 8 bits per channel. Any other CMYK depth leaves
            // merger null, and the target is returned unchanged.
            if (target.ColorSpace.Value == ImGearColorSpaceIDs.CMYK) {
                if (target.BitsPerChannel == 8)
                    merger = new ByteMergerAlias(target, source, dstLeft, dstTop, mode, startChannel, endChannel, rect);
            }
            else {
                // Depths other than 8, 16 and 32 bits get no merger and fall through to the early
                // return below.
                switch (target.BitsPerChannel) {
                    case 8:
                        merger = new ByteMerger(target, source, dstLeft, dstTop, mode, startChannel, endChannel, rect);
                        break;
                    case 16:
                        merger = new Int16Merger(target, source, dstLeft, dstTop, mode, startChannel, endChannel, rect);
                        break;
                    case 32:
                        merger = new Int32Merger(target, source, dstLeft, dstTop, mode, startChannel, endChannel, rect);
                        break;
                }
            }

            if (merger == null)
                return target;
            // A rectangle whose left is past its right, or whose top is past its bottom, is empty
            // and merges nothing. Equal bounds are not rejected by these checks.
            if (merger.m_rectleft > merger.m_rectright)
                return target;
            if (merger.m_recttop > merger.m_rectbottom)
                return target;

            int x, y, dstIndex, srcIndex;
            int srcStride, dstStride;

            // The source is indexed by the rectangle's own position and the target by the
            // destination offset, so each image uses its own stride. The indices address the typed
            // pixel arrays directly, so both strides count array elements.
            srcStride = source.GetRowStride();
            dstStride = target.GetRowStride();
            for (y = 0; y < merger.m_rectheight; ++y) {
                // Example: with a rectangle top of 2, a left of 3, 3 active channels and a source
                // stride of 30, the first source index for y = 0 is 2 * 30 + 3 * 3 = 69.
                srcIndex = (merger.m_recttop+y) * srcStride + merger.m_rectleft * merger.m_actchannelcount;
                dstIndex = (merger.m_dsttop+y) * dstStride + merger.m_dstleft * merger.m_actchannelcount;
                for (x = 0; x < merger.m_rectwidth; ++x) {
                    // The index points at the pixel's first element; MergeChannels adds the
                    // channel number to reach each channel, and the next pixel starts
                    // m_actchannelcount elements later.
                    merger.MergeChannels(dstIndex, srcIndex);
                    srcIndex += merger.m_actchannelcount;
                    dstIndex += merger.m_actchannelcount;
                }
            }

            return target;
        }

        internal partial class MergerBase : ChannelLayout {
            /// <summary>
            /// Column and row in the target where the rectangle's top-left pixel is merged.
            /// </summary>
            public int m_dstleft;
            public int m_dsttop;

            public ImGearMergeModes m_mode;

            /// <summary>
            /// The base does nothing, so a merger that does not override this leaves the target
            /// unchanged.
            /// </summary>
            public virtual void MergeChannels(int dstIndex, int srcIndex) {}
        }

        /// <summary>
        /// Behaves exactly like ByteMerger; only the CMYK path creates it.
        /// </summary>
        internal class ByteMergerAlias : ByteMerger {
            public ByteMergerAlias(ColorDib target, ColorDib source, int dstLeft, int dstTop,
                        ImGearMergeModes mode, int startChannel, int endChannel, IImGearRectangle rect)
                : base(target, source, dstLeft, dstTop, mode, startChannel, endChannel, rect) {}
        }

        internal class ByteMerger : MergerBase {
            private byte[] sourcePixels;
            private byte[] targetPixels;

            /// <summary>
            /// Both pixel arrays must be byte arrays, or these casts throw.
            /// </summary>
            public ByteMerger(ColorDib target, ColorDib source, int dstLeft, int dstTop,
                        ImGearMergeModes mode, int startChannel, int endChannel, IImGearRectangle rect)
                : base(target, source, dstLeft, dstTop, mode, startChannel, endChannel, rect) {
                sourcePixels = (byte[])source.m_Pixels;
                targetPixels = (byte[])target.m_Pixels;
            }

            public override void MergeChannels(int dstIndex, int srcIndex) {
                int value;

                // The channel range is inclusive at both ends; for example, 0 to 2 merges three
                // channels of each pixel.
                for (int c = m_startchannel; c <= m_endchannel; c++) {
                    switch (m_mode) {
                        case ImGearMergeModes.MULT:
                            // The product of two bytes can reach 255 * 255 = 65025, so it is
                            // clamped to the channel maximum; for example, 20 * 30 = 600 is stored
                            // as the maximum.
                            value = targetPixels[dstIndex+c] * sourcePixels[srcIndex+c];
                            targetPixels[dstIndex+c] = value <= m_Int32max[c] ? (byte)value
                                                    : (byte)m_Int32max[c];
                            break;
                        case ImGearMergeModes.OR:
                            value = targetPixels[dstIndex+c] | sourcePixels[srcIndex+c];
                            targetPixels[dstIndex+c] = value <= m_Int32max[c] ? (byte)value
                                                    : (byte)m_Int32max[c];
                            break;
                        // NOT leaves the target channel as it was.
                        case ImGearMergeModes.NOT:
                            break;
                        case ImGearMergeModes.XOR:
                            targetPixels[dstIndex+c] ^= sourcePixels[srcIndex+c];
                            break;
                        case ImGearMergeModes.OVER:
                            targetPixels[dstIndex+c] = sourcePixels[srcIndex+c];
                            break;
                        case ImGearMergeModes.DIVIDE:
                            // Integer division truncates: 200 / 3 stores 66. A zero divisor stores
                            // 0 when the target is also 0 and the channel maximum otherwise.
                            value = sourcePixels[srcIndex+c];
                            if (value != 0)
                                targetPixels[dstIndex+c] = (byte)(targetPixels[dstIndex+c] / value);
                            else
                                targetPixels[dstIndex+c] = targetPixels[dstIndex+c] == 0 ? (byte)0 : (byte)m_Int32max[c];

                            break;
                        case ImGearMergeModes.ADD:
                            // Sums saturate at the channel maximum; for example, 200 + 100 = 300
                            // is stored as the maximum.
                            value = targetPixels[dstIndex+c] + sourcePixels[srcIndex+c];
                            targetPixels[dstIndex+c] = value > m_Int32max[c] ? (byte)m_Int32max[c]
                                                    : (byte)value;
                            break;
                        case ImGearMergeModes.SUB:
                            // Differences below zero are stored as 0; for example, 50 - 80 stores
                            // 0.
                            value = targetPixels[dstIndex+c] - sourcePixels[srcIndex+c];
                            if (value >= 0) {
                                targetPixels[dstIndex+c] = (byte)value;
                            }
                            else
                                targetPixels[dstIndex+c] = (byte)0;

                            break;
                        case ImGearMergeModes.ADD_SIGN_CENTERED:
                            // The source acts as a signed offset around half the channel maximum.
                            // With a maximum of 255 the half is 127, so 100 + 150 - 127 stores
                            // 123, while 10 + 20 - 127 goes below zero and stores 0.
                            value = targetPixels[dstIndex+c] + sourcePixels[srcIndex+c] - (m_Int32max[c] >> 1);
                            if (value <= m_Int32max[c])
                                targetPixels[dstIndex+c] = value >= 0 ? (byte)value : (byte)0;
                            else
                                targetPixels[dstIndex+c] = (byte)m_Int32max[c];

                            break;
                        case ImGearMergeModes.AND:
                            value = targetPixels[dstIndex+c] & sourcePixels[srcIndex+c];
                            targetPixels[dstIndex+c] = value <= m_Int32max[c] ? (byte)value
                                                    : (byte)m_Int32max[c];
                            break;
                    }
                }
            }
        }

        internal class Int16Merger : MergerBase {
            
            private short[] sourcePixels;
            private short[] targetPixels;

            
            /// <summary>
            /// Both pixel arrays must be short arrays, or these casts throw.
            /// </summary>
            public Int16Merger(ColorDib target, ColorDib source, int dstLeft, int dstTop,
                        ImGearMergeModes mode, int startChannel, int endChannel, IImGearRectangle rect)
                : base(target, source, dstLeft, dstTop, mode, startChannel, endChannel, rect) {
                sourcePixels = (short[])source.m_Pixels;
                targetPixels = (short[])target.m_Pixels;
            }
            
            public override void MergeChannels(int dstIndex, int srcIndex) {
                int value;

                for (int c = m_startchannel; c <= m_endchannel; c++) {
                    switch (m_mode) {
                        case ImGearMergeModes.MULT:
                            // The values are signed shorts, so an element holding 0x8000 reads as
                            // -32768 here and in the other arithmetic modes. The product of two
                            // shorts always fits in an int before the clamp.
                            value = targetPixels[dstIndex+c] * sourcePixels[srcIndex+c];
                            targetPixels[dstIndex+c] = value <= m_Int32max[c] ? (short)value
                                                    : (short)m_Int32max[c];
                            break;
                        case ImGearMergeModes.OR:
                            // Only OR reads both values as unsigned, so bits above 0x7FFF take
                            // part before the result is compared with the channel maximum.
                            value = (ushort)targetPixels[dstIndex+c] | (ushort)sourcePixels[srcIndex+c];
                            targetPixels[dstIndex+c] = value <= m_Int32max[c] ? (short)value
                                                    : (short)m_Int32max[c];
                            break;
                        case ImGearMergeModes.NOT:
                            break;
                        case ImGearMergeModes.XOR:
                            targetPixels[dstIndex+c] ^= sourcePixels[srcIndex+c];
                            break;
                        case ImGearMergeModes.OVER:
                            targetPixels[dstIndex+c] = sourcePixels[srcIndex+c];
                            break;
                        case ImGearMergeModes.DIVIDE:
                            // A zero divisor stores 0 for a zero target and the channel maximum
                            // otherwise; any other divisor truncates toward zero.
                            value = sourcePixels[srcIndex+c];
                            if (value != 0)
                                targetPixels[dstIndex+c] = (short)(targetPixels[dstIndex+c] / value);
                            else
                                targetPixels[dstIndex+c] = targetPixels[dstIndex+c] == 0 ? (short)0 : (short)m_Int32max[c];

                            break;
                        case ImGearMergeModes.ADD:
                            value = targetPixels[dstIndex+c] + sourcePixels[srcIndex+c];
                            targetPixels[dstIndex+c] = value > m_Int32max[c] ? (short)m_Int32max[c]
                                                    : (short)value;
                            break;
                        case ImGearMergeModes.SUB:
                            // Negative differences are stored as 0, as in the byte merger.
                            value = targetPixels[dstIndex+c] - sourcePixels[srcIndex+c];
                            if (value >= 0) {
                                targetPixels[dstIndex+c] = (short)value;
                            }
                            else
                                targetPixels[dstIndex+c] = 0;

                            break;
                        case ImGearMergeModes.ADD_SIGN_CENTERED:
                            // The sum is centred on half the channel maximum and then limited to
                            // the range from 0 to the maximum.
                            value = targetPixels[dstIndex+c] + sourcePixels[srcIndex+c] - (m_Int32max[c] >> 1);
                            if (value <= m_Int32max[c])
                                targetPixels[dstIndex+c] = value >= 0 ? (short)value : (short)0;
                            else
                                targetPixels[dstIndex+c] = (short)m_Int32max[c];

                            break;
                        case ImGearMergeModes.AND:
                            value = targetPixels[dstIndex+c] & sourcePixels[srcIndex+c];
                            targetPixels[dstIndex+c] = value <= m_Int32max[c] ? (short)value
                                                    : (short)m_Int32max[c];
                            break;
                    }
                }
            }
        }

        internal class Int32Merger : MergerBase {

            private int[] sourcePixels;
            private int[] targetPixels;

            /// <summary>
            /// Both pixel arrays must be int arrays, or these casts throw.
            /// </summary>
            public Int32Merger(ColorDib target, ColorDib source, int dstLeft, int dstTop,
                        ImGearMergeModes mode, int startChannel, int endChannel, IImGearRectangle rect)
                : base(target, source, dstLeft, dstTop, mode, startChannel, endChannel, rect) {
                sourcePixels = (int[])source.m_Pixels;
                targetPixels = (int[])target.m_Pixels;
            }

            public override void MergeChannels(int dstIndex, int srcIndex) {
                int value;

                for (int c = m_startchannel; c <= m_endchannel; c++) {
                    switch (m_mode) {
                        case ImGearMergeModes.MULT:
                            // The product is formed in 64 bits and limited by m_Int64max for the
                            // channel before it is stored as an int.
                            value = (int)System.Math.Min((long)targetPixels[dstIndex+c] * sourcePixels[srcIndex+c], m_Int64max[c]);
                            targetPixels[dstIndex+c] = value;
                            break;
                        case ImGearMergeModes.OR:
                            // OR and AND compare the result with the channel maximum, and store
                            // that maximum when the result is larger.
                            value = targetPixels[dstIndex+c] | sourcePixels[srcIndex+c];
                            targetPixels[dstIndex+c] = value <= m_Int32max[c] ? value
                                                    : m_Int32max[c];
                            break;
                        case ImGearMergeModes.NOT:
                            break;
                        case ImGearMergeModes.XOR:
                            targetPixels[dstIndex+c] ^= sourcePixels[srcIndex+c];
                            break;
                        case ImGearMergeModes.OVER:
                            targetPixels[dstIndex+c] = sourcePixels[srcIndex+c];
                            break;
                        case ImGearMergeModes.DIVIDE:
                            // Division follows the same zero-divisor rule as the narrower mergers.
                            value = sourcePixels[srcIndex+c];
                            if (value != 0)
                                targetPixels[dstIndex+c] = targetPixels[dstIndex+c] / value;
                            else
                                targetPixels[dstIndex+c] = targetPixels[dstIndex+c] == 0 ? 0 : m_Int32max[c];

                            break;
                        case ImGearMergeModes.ADD:
                            value = targetPixels[dstIndex+c] + sourcePixels[srcIndex+c];
                            targetPixels[dstIndex+c] = value > m_Int32max[c] ? m_Int32max[c]
                                                    : value;
                            break;
                        case ImGearMergeModes.SUB:
                            value = targetPixels[dstIndex+c] - sourcePixels[srcIndex+c];
                            if (value >= 0) {
                                targetPixels[dstIndex+c] = value;
                            }
                            else
                                targetPixels[dstIndex+c] = 0;

                            break;
                        case ImGearMergeModes.ADD_SIGN_CENTERED:
                            // The sum is centred on half the channel maximum, with results below
                            // zero stored as 0 and results above the maximum stored as the
                            // maximum.
                            value = targetPixels[dstIndex+c] + sourcePixels[srcIndex+c] - (m_Int32max[c] >> 1);
                            if (value <= m_Int32max[c])
                                targetPixels[dstIndex+c] = value >= 0 ? value : 0;
                            else
                                targetPixels[dstIndex+c] = m_Int32max[c];

                            break;
                        case ImGearMergeModes.AND:
                            value = targetPixels[dstIndex+c] & sourcePixels[srcIndex+c];
                            targetPixels[dstIndex+c] = value <= m_Int32max[c] ? value
                                                    : m_Int32max[c];
                            break;
                    }
                }
            }
        }
    }
}
