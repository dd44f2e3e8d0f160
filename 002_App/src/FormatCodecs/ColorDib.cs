using System;
using ImageGear.Core;

namespace FormatCodecs
{
	/// <summary>
	/// An image whose rows lie one after another in one flat array, <see cref="m_Pixels"/>.
	/// With a pixel of 8 bits or more every sample takes one element: byte[] for channels of up to
	/// 8 bits, short[] up to 16 bits, int[] beyond, the samples of a pixel side by side. Pixels of
	/// fewer than 8 bits are packed into a byte[], the first pixel in the most significant bits.
	/// Rows are not padded, so row r starts at r * GetRowStride().
	/// </summary>
	public class ColorDib : ImGearDIB
	{
		/// <summary>
		/// The samples of all rows.
		/// </summary>
		public Array m_Pixels;

		private int rowStride;
		private bool packed;
		private bool signed;

		/// <summary>
		/// A new image of zeroed pixels. The pixels are zeroed whatever initialize says.
		/// </summary>
		public ColorDib(int width, int height, ImGearColorSpace colorSpace, int[] channelDepths, bool initialize)
			: base(width, height, colorSpace, channelDepths)
		{
			packed = BitDepth < 8;
			if (packed)
			{
				rowStride = GetRowSize(width, 1, BitDepth);
				m_Pixels = new byte[rowStride * height];
			}
			else
			{
				rowStride = width * ChannelCount;
				m_Pixels = ImGearPixelArray.CreateStorage(rowStride * height, BitsPerChannel);
			}
		}

		/// <summary>
		/// True when the samples are two's complement values.
		/// </summary>
		public override bool Signed
		{
			get { return signed; }
			set { signed = value; }
		}

		/// <summary>
		/// The index in <see cref="m_Pixels"/> of the first element of a row.
		/// </summary>
		public int GetRowOffset(int row)
		{
			return row * rowStride;
		}

		/// <summary>
		/// The number of elements from the start of one row to the start of the next.
		/// </summary>
		public int GetRowStride()
		{
			return rowStride;
		}

		/// <summary>
		/// The number of elements that hold the pixels of one row: the stride, as rows are not
		/// padded.
		/// </summary>
		public int GetRowLength()
		{
			return rowStride;
		}

		/// <summary>
		/// The whole pixel array, from its first element.
		/// </summary>
		public ImGearArrayRef GetImage()
		{
			return new ImGearArrayRef(m_Pixels, 0);
		}

		/// <summary>
		/// The pixel array at the first element of a row.
		/// </summary>
		public override ImGearArrayRef GetRaster(int row)
		{
			return new ImGearArrayRef(m_Pixels, GetRowOffset(row));
		}

		/// <summary>
		/// The bytes of a row of width pixels: packed for pixels of fewer than 8 bits, otherwise
		/// bytesPerPixel bytes a pixel.
		/// </summary>
		public static int GetRowSize(int width, int bytesPerPixel, int bitDepth)
		{
			if (bitDepth < 8)
				return (width * bitDepth + 7) / 8;
			return width * bytesPerPixel;
		}

		protected override void ReadPixels(int x, int y, int count, Array target, int targetIndex)
		{
			if (!packed)
			{
				Array.Copy(m_Pixels, GetRowOffset(y) + x * ChannelCount, target, targetIndex, count * ChannelCount);
				return;
			}
			byte[] pixels = (byte[])m_Pixels;
			byte[] samples = (byte[])target;
			int depth = BitDepth;
			int mask = (1 << depth) - 1;
			int rowStart = GetRowOffset(y) * 8;
			for (int i = 0; i < count; i++)
			{
				int bit = rowStart + (x + i) * depth;
				int value = pixels[bit >> 3] >> (8 - depth - (bit & 7));
				samples[targetIndex + i] = (byte)(value & mask);
			}
		}

		protected override void WritePixels(int x, int y, int count, Array source, int sourceIndex)
		{
			if (!packed)
			{
				Array.Copy(source, sourceIndex, m_Pixels, GetRowOffset(y) + x * ChannelCount, count * ChannelCount);
				return;
			}
			byte[] pixels = (byte[])m_Pixels;
			byte[] samples = (byte[])source;
			int depth = BitDepth;
			int mask = (1 << depth) - 1;
			int rowStart = GetRowOffset(y) * 8;
			for (int i = 0; i < count; i++)
			{
				int bit = rowStart + (x + i) * depth;
				int shift = 8 - depth - (bit & 7);
				pixels[bit >> 3] = (byte)((pixels[bit >> 3] & ~(mask << shift)) | ((samples[sourceIndex + i] & mask) << shift));
			}
		}

		protected override void CopyPixelsFrom(ImGearDIB source)
		{
			Array pixels = ((ColorDib)source).m_Pixels;
			Array.Copy(pixels, 0, m_Pixels, 0, Math.Min(pixels.Length, m_Pixels.Length));
		}
	}
}
