namespace ImageGear.Core
{
	/// <summary>
	/// A set of look-up tables, one for each channel of a pixel.
	/// </summary>
	public class ImGearMultichannelLUT
	{
		private ImGearLUT[] m_channelLUTs;

		/// <summary>
		/// Constructs a LUT for <paramref name="channelCount"/> channels, each an 8-bit to 8-bit table.
		/// </summary>
		/// <param name="channelCount">The number of channels.</param>
		public ImGearMultichannelLUT(int channelCount)
			: this(channelCount, 8, 8)
		{
		}

		/// <summary>
		/// Constructs a LUT for <paramref name="channelCount"/> channels, each an unsigned table of the
		/// given depths.
		/// </summary>
		/// <param name="channelCount">The number of channels.</param>
		/// <param name="inputDepth">The depth of each channel's input.</param>
		/// <param name="outputDepth">The depth of each channel's output.</param>
		public ImGearMultichannelLUT(int channelCount, int inputDepth, int outputDepth)
		{
			if (channelCount < 1)
			{
				ImGearException.ThrowError(ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE, "channelCount");
			}
			m_channelLUTs = new ImGearLUT[channelCount];
			for (int i = 0; i < channelCount; i++)
			{
				m_channelLUTs[i] = new ImGearFullLUT(inputDepth, false, outputDepth, false);
			}
		}

		/// <summary>
		/// The LUTs of the channels, in channel order.
		/// </summary>
		public ImGearLUT[] ChannelLUTs
		{
			get { return m_channelLUTs; }
		}

		/// <summary>
		/// Gets or sets the LUT of channel <paramref name="index"/>.
		/// </summary>
		public ImGearLUT this[int index]
		{
			get { return m_channelLUTs[index]; }
			set { m_channelLUTs[index] = value; }
		}
	}
}
