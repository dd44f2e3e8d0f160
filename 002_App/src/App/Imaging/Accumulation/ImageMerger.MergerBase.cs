namespace App.Imaging.Accumulation {
    using App.Contrast;
    using FormatCodecs;
    using ImageGear.Core;
    using ImageGear.Processing;

    internal partial class ImageMerger {
        internal partial class MergerBase {
            /// <summary>
            /// The region and channel ranges are taken from source, since rect is read there.
            /// endChannel is the last channel, inclusive; a negative one means through the last
            /// channel. The region is then cut so that it fits in target at dstLeft, dstTop; a
            /// negative destination origin drops the leading source columns or rows.
            /// </summary>
            public MergerBase(ColorDib target, ColorDib source, int dstLeft, int dstTop,
                        ImGearMergeModes mode, int startChannel, int endChannel, IImGearRectangle rect)
                : base(source, startChannel, (endChannel < 0) ? -1 : endChannel - startChannel + 1, rect) {
                m_mode = mode;
                m_dstleft = dstLeft;
                m_dsttop = dstTop;

                if (m_dstleft < 0) {
                    m_rectleft -= m_dstleft;
                    m_rectwidth += m_dstleft;
                    m_dstleft = 0;
                }
                if (m_dsttop < 0) {
                    m_recttop -= m_dsttop;
                    m_rectheight += m_dsttop;
                    m_dsttop = 0;
                }
                if (m_dstleft + m_rectwidth > target.Width)
                    m_rectwidth = target.Width - m_dstleft;
                if (m_dsttop + m_rectheight > target.Height)
                    m_rectheight = target.Height - m_dsttop;

                // The target must hold the channels that are merged.
                if (m_endchannel >= target.ChannelCount)
                    m_endchannel = target.ChannelCount - 1;

                // right and bottom stay inclusive, as ImageRegion sets them.
                m_rectright = m_rectleft + m_rectwidth - 1;
                m_rectbottom = m_recttop + m_rectheight - 1;
            }
        }
    }
}
