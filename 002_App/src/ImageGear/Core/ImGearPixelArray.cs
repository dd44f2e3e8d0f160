using System;

namespace ImageGear.Core
{
	/// <summary>
	/// A run of pixels copied out of a DIB: one array element per channel sample, the pixels one
	/// after another. Samples of up to 8 bits are held in a byte[], up to 16 bits in a short[] and
	/// deeper ones in an int[]. A 1-bit image gives one byte per pixel, 0 or 1.
	/// </summary>
	public class ImGearPixelArray
	{
		private int pixelCount;
		private int channelCount;
		private int bitsPerChannel;
		private Array data;

		/// <summary>
		/// A zeroed array for pixelCount pixels of channelCount samples of bitsPerChannel bits.
		/// </summary>
		public ImGearPixelArray(int pixelCount, int channelCount, int bitsPerChannel)
			: this(pixelCount, channelCount, bitsPerChannel, CreateStorage(pixelCount * channelCount, bitsPerChannel))
		{
		}

		/// <summary>
		/// Wraps samples that are already in an array; the array is not copied.
		/// </summary>
		public ImGearPixelArray(int pixelCount, int channelCount, int bitsPerChannel, Array data)
		{
			if (pixelCount < 0 || channelCount < 1 || data == null || data.Length < pixelCount * channelCount)
				ImGearException.ThrowError(ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE, string.Empty, pixelCount);
			this.pixelCount = pixelCount;
			this.channelCount = channelCount;
			this.bitsPerChannel = bitsPerChannel;
			this.data = data;
		}

		/// <summary>
		/// The number of pixels.
		/// </summary>
		public int PixelCount
		{
			get { return pixelCount; }
		}

		/// <summary>
		/// The number of samples of each pixel.
		/// </summary>
		public int ChannelCount
		{
			get { return channelCount; }
		}

		/// <summary>
		/// The depth of one sample.
		/// </summary>
		public int BitsPerChannel
		{
			get { return bitsPerChannel; }
		}

		/// <summary>
		/// The samples, PixelCount * ChannelCount of them.
		/// </summary>
		public Array Data
		{
			get { return data; }
		}

		/// <summary>
		/// An array of count elements of the type that holds samples of the given depth.
		/// </summary>
		internal static Array CreateStorage(int count, int bitsPerChannel)
		{
			if (bitsPerChannel <= 8)
				return new byte[count];
			if (bitsPerChannel <= 16)
				return new short[count];
			return new int[count];
		}
	}
}
