using System;
using ImageGear.Core;
using FormatCodecs;
using ImageScaling;

namespace ImageGear.Display
{
	/// <summary>
	/// The pixels of a DIB as a page display shows them: blue, green, red bytes, or one gray byte
	/// where ResampleRenderer works at 8 bits and the LUT keeps the channels equal. Rows are
	/// converted once, when first asked for: indexed images through their palette, bitonal ones
	/// to black and white, all others through the pixel processor of their colour space.
	/// </summary>
	internal sealed class DisplayRaster
	{
		private readonly ImGearDIB dib;
		private readonly ImGearLUT singleLUT;
		private readonly ImGearLUT[] channelLUTs;
		private readonly PixelProcessing.PixelProcessor processor;
		private readonly byte[][] rows;
		private readonly int bytesPerPixel;

		public DisplayRaster(ImGearDIB dib, ImGearMultichannelLUT lut, ImGearLUT summaryLUT, ImGearColorProfile profile, IImGearRGBQuad background, ImGearDisplayChannels channels)
		{
			this.dib = dib;
			rows = new byte[dib.Height][];
			// One table serves all channels; three or more serve red, green and blue.
			if (lut != null && lut.ChannelLUTs.Length >= 3)
				channelLUTs = new ImGearLUT[] { lut[2], lut[1], lut[0] };
			else if (lut != null && lut.ChannelLUTs.Length > 0)
				singleLUT = lut[0];
			bytesPerPixel = ImageResampling.ResampleRenderer.GetPixelBitDepth(dib) == 8 && channelLUTs == null ? 1 : 3;
			bool indexed = (dib.ColorSpace.Value & ImGearColorSpaceIDs.ColorMask) == ImGearColorSpaceIDs.I;
			if (!(dib is BinaryDib) && !indexed)
				processor = PixelProcessing.PixelProcessor.Create((ColorDib)dib, profile, summaryLUT, null, background, channels, new ColorConversion.DibCacheFactory.CacheSource());
		}

		/// <summary>
		/// 1 for 8-bit gray output, 3 for 24-bit.
		/// </summary>
		public int BytesPerPixel
		{
			get { return bytesPerPixel; }
		}

		/// <summary>
		/// Puts the shown bytes of pixel (x, y) into pixel: blue, green, red, or gray first.
		/// </summary>
		public void Get(int x, int y, byte[] pixel)
		{
			byte[] row = GetRow(y);
			pixel[0] = row[3 * x];
			pixel[1] = row[3 * x + 1];
			pixel[2] = row[3 * x + 2];
		}

		/// <summary>
		/// The bilinear blend at image position (x, y), pixel centres on whole numbers, of the
		/// four nearest pixels inside area.
		/// </summary>
		public void Blend(double x, double y, ImGearRectangle area, byte[] pixel, byte[] work)
		{
			x = Math.Max(area.Left, Math.Min(area.Right, x));
			y = Math.Max(area.Top, Math.Min(area.Bottom, y));
			int x0 = (int)Math.Floor(x);
			int y0 = (int)Math.Floor(y);
			int x1 = Math.Min(x0 + 1, area.Right);
			int y1 = Math.Min(y0 + 1, area.Bottom);
			double fx = x - x0;
			double fy = y - y0;
			byte[] top = GetRow(y0);
			byte[] bottom = GetRow(y1);
			for (int k = 0; k < 3; k++)
			{
				double upper = top[3 * x0 + k] + (top[3 * x1 + k] - top[3 * x0 + k]) * fx;
				double lower = bottom[3 * x0 + k] + (bottom[3 * x1 + k] - bottom[3 * x0 + k]) * fx;
				pixel[k] = (byte)Math.Round(upper + (lower - upper) * fy);
			}
		}

		/// <summary>
		/// The shown bytes of row y, three a pixel: blue, green, red.
		/// </summary>
		internal byte[] GetRow(int y)
		{
			if (rows[y] != null)
				return rows[y];
			int width = dib.Width;
			byte[] row = new byte[3 * width];
			if (processor != null)
			{
				for (int x = 0; x < width; x++)
					processor.ProcessPixels(row, 3 * x, y, x);
			}
			else
			{
				Array samples = dib.GetRowCopy(0, y, width).Data;
				int channelCount = dib is BinaryDib ? 1 : dib.ChannelCount;
				ImGearRGBQuad[] palette = dib.Palette;
				int maximum = (1 << Math.Min(dib.BitsPerChannel, 16)) - 1;
				for (int x = 0; x < width; x++)
				{
					int index = Convert.ToInt32(samples.GetValue(x * channelCount));
					if (dib is BinaryDib)
					{
						row[3 * x] = row[3 * x + 1] = row[3 * x + 2] = (byte)(index == BinaryDib.WhiteColor ? 255 : 0);
					}
					else if (palette != null && index < palette.Length)
					{
						row[3 * x] = palette[index].Blue;
						row[3 * x + 1] = palette[index].Green;
						row[3 * x + 2] = palette[index].Red;
					}
					else
					{
						// No palette: the index is a gray level.
						row[3 * x] = row[3 * x + 1] = row[3 * x + 2] = (byte)(Math.Min(index, maximum) * 255 / Math.Max(maximum, 1));
					}
				}
			}
			for (int i = 0; i < row.Length; i++)
			{
				if (channelLUTs != null)
					row[i] = (byte)channelLUTs[i % 3][row[i]];
				else if (singleLUT != null)
					row[i] = (byte)singleLUT[row[i]];
			}
			rows[y] = row;
			return row;
		}
	}
}
