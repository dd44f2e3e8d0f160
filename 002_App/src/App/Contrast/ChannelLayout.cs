/*
 * Extends the clamped rectangle of ImageRegion with a channel range clamped to the image, a signed
 * flag, a flag for greyscale deeper than 16 bits, and per-channel value limits cached as int and
 * long arrays; the constructor fills all of them.
 */
namespace App.Contrast {
	using global::ImageGear.Core;
	using global::System;
	/// <summary>
	/// Describes the image region and channel range of an ImGearDIB.
	/// </summary>
	internal class ChannelLayout : ImageRegion {
		// Source image data
		public int m_srcwidth;
		public int m_srcheight;
		public int m_actchannelcount;
		public int m_startchannel;
		public int m_endchannel;
		public int[] m_Int32max;
		public int[] m_Int32min;
		public long[] m_Int64max;
		public long[] m_Int64min;
		public bool m_bSigned;
		protected bool m_bHiBitGy;
		public ChannelLayout(ImGearDIB pSrcDIB, int startChannel, int channelCount, IImGearRectangle rect)
			: base(pSrcDIB, rect) {

			// Only a ColorDib supplies signedness; any other image leaves m_bSigned false.
			if (pSrcDIB is global::FormatCodecs.ColorDib) {
				m_bSigned = pSrcDIB.Signed;
			} else {
				m_bSigned = false;
			}

			m_srcwidth = pSrcDIB.Width;
			m_srcheight = pSrcDIB.Height;
			
			// Clamps the start into 0..ChannelCount-1, e.g. start 5 on a 3-channel image becomes
			// 2.
			if (startChannel < 0)
				m_startchannel = 0;
			else if (startChannel < pSrcDIB.ChannelCount)
				m_startchannel = startChannel;
			else
				m_startchannel = pSrcDIB.ChannelCount - 1;

			// A negative count runs to the last channel; start 1 with count 2 gives end 2, and an
			// end past the last channel is cut back below.
			m_endchannel = (channelCount < 0)
				? pSrcDIB.ChannelCount - 1
				: m_startchannel + channelCount - 1;

			if (m_endchannel >= pSrcDIB.ChannelCount)
				m_endchannel = pSrcDIB.ChannelCount - 1;

			// Cache channel ranges
			m_actchannelcount = pSrcDIB.ChannelCount;

			switch (pSrcDIB.ColorSpace.Value & ImGearColorSpaceIDs.ColorMask) {
				case ImGearColorSpaceIDs.Gy:
					if (pSrcDIB.BitDepth > 16)
						m_bHiBitGy = true;
					else
						m_bHiBitGy = false;
					break;
				default:
					m_bHiBitGy = false;
					break;
			}
			
			m_Int32max = new int[pSrcDIB.ChannelCount];
			m_Int32min = new int[pSrcDIB.ChannelCount];
			m_Int64max = new long[pSrcDIB.ChannelCount];
			m_Int64min = new long[pSrcDIB.ChannelCount];

			for (int channel = 0; channel < pSrcDIB.ChannelCount; channel++)
			{
				if (pSrcDIB.Signed) {
					// Signed limits for depth d: max is (2^d-1)/2 and min is -max-1, so d=8 gives
					// 127 and -128.
					m_Int32max[channel] = (int)(((1L << pSrcDIB.ChannelDepths[channel]) - 1L) / 2L);
					m_Int32min[channel] = -m_Int32max[channel] - 1;
					m_Int64max[channel] = ((1L << pSrcDIB.ChannelDepths[channel]) - 1L) / 2L;
					m_Int64min[channel] = -m_Int64max[channel] - 1L;
				} else {
					// Unsigned max is 2^d-1; the int copy is capped at int.MaxValue, so d=32 gives
					// int.MaxValue here but 4294967295 in the long array.
					m_Int32max[channel] = (int)Math.Min((1L << pSrcDIB.ChannelDepths[channel]) - 1L, int.MaxValue);
					m_Int32min[channel] = 0;
					m_Int64max[channel] = (1L << pSrcDIB.ChannelDepths[channel]) - 1L;
					m_Int64min[channel] = 0L;
				}
			}
		}
	}
}
