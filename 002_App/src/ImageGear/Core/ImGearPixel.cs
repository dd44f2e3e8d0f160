using System;

namespace ImageGear.Core
{
	/// <summary>
	/// One pixel value: a sample for each channel, with the depth of the samples.
	/// </summary>
	[Serializable]
	public class ImGearPixel
	{
		private int[] values;
		private int bitsPerChannel;

		/// <summary>
		/// A pixel of channelCount samples of bitsPerChannel bits, all 0.
		/// </summary>
		public ImGearPixel(int channelCount, int bitsPerChannel)
		{
			if (channelCount < 1)
				ImGearException.ThrowError(ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE, string.Empty, channelCount);
			values = new int[channelCount];
			this.bitsPerChannel = bitsPerChannel;
		}

		/// <summary>
		/// The sample of one channel.
		/// </summary>
		public int this[int channel]
		{
			get { return values[channel]; }
			set { values[channel] = value; }
		}

		/// <summary>
		/// The number of channels.
		/// </summary>
		public int ChannelCount
		{
			get { return values.Length; }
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
			ImGearPixel copy = new ImGearPixel(values.Length, bitsPerChannel);
			Array.Copy(values, copy.values, values.Length);
			return copy;
		}
	}
}
