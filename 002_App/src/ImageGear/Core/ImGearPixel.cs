using System;

namespace ImageGear.Core
{
	/// <summary>
	/// One pixel value: a sample for each channel, with the depth of the samples.
	/// </summary>
	[Serializable]
	public class ImGearPixel
	{
		/// <summary>
		/// The samples, in the element type that holds them in a DIB of the same depth: byte[] up
		/// to 8 bits, short[] up to 16, int[] beyond.
		/// </summary>
		internal Array m_Channels;
		private int bitsPerChannel;

		/// <summary>
		/// A pixel of channelCount samples of bitsPerChannel bits, all 0.
		/// </summary>
		public ImGearPixel(int channelCount, int bitsPerChannel)
		{
			if (channelCount < 1)
				ImGearException.ThrowError(ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE, string.Empty, channelCount);
			m_Channels = ImGearPixelArray.CreateStorage(channelCount, bitsPerChannel);
			this.bitsPerChannel = bitsPerChannel;
		}

		/// <summary>
		/// The sample of one channel.
		/// </summary>
		public int this[int channel]
		{
			get
			{
				byte[] bytes = m_Channels as byte[];
				if (bytes != null)
					return bytes[channel];
				short[] shorts = m_Channels as short[];
				if (shorts != null)
					return (ushort)shorts[channel];
				return ((int[])m_Channels)[channel];
			}
			set
			{
				byte[] bytes = m_Channels as byte[];
				short[] shorts = m_Channels as short[];
				if (bytes != null)
					bytes[channel] = (byte)value;
				else if (shorts != null)
					shorts[channel] = (short)value;
				else
					((int[])m_Channels)[channel] = value;
			}
		}

		/// <summary>
		/// The number of channels.
		/// </summary>
		public int ChannelCount
		{
			get { return m_Channels.Length; }
		}

		/// <summary>
		/// The depth of each sample.
		/// </summary>
		public int BitsPerChannel
		{
			get { return bitsPerChannel; }
		}

		/// <summary>
		/// A copy of this pixel with its own samples.
		/// </summary>
		public ImGearPixel Clone()
		{
			ImGearPixel copy = new ImGearPixel(m_Channels.Length, bitsPerChannel);
			Array.Copy(m_Channels, copy.m_Channels, m_Channels.Length);
			return copy;
		}
	}
}
