/*
 * Keeps a sliding window of row buffers, as many as the kernel is tall, around the row being
 * filtered. Each buffer is padded on both sides by half the kernel width with mirrored pixels, so
 * a kernel can run at the image edges without bounds checks. Color images copy straight from the
 * pixel array, and binary images are decoded from runs into one byte per pixel, 0 or 1. ProcessRow
 * must run first to build the window centered on the top of the rectangle. PrepareRow then needs
 * each later row in ascending order; it rotates the oldest buffer to the bottom and refills it.
 */
using System;
using App.Contrast;
using FormatCodecs;
using ImageGear.Core;
using ImageScaling;
using ImageTransforms;

namespace ScanlineBuffers
{
	internal class KernelRowProcessor : ChannelLayout
	{
		public FilterKernel m_kern;

		/// <summary>
		/// Slot k holds source row (current row − kernel height/2 + k); each has (width +
		/// 2·halfWidth)·channels elements.
		/// </summary>
		public Array[] RowBuffers;

		/// <summary>
		/// Elements per source row in m_pixels, used to turn a row number into an array offset; set
		/// only for color images.
		/// </summary>
		public int m_rasterlength;

		public Array m_pixels;

		public byte[] m_pixelsRLE;

		public BinaryDib m_runsDib;

		public KernelRowProcessor(ImGearDIB dib, FilterKernel kernel, int startChannel, int channelCount, IImGearRectangle rect) : base(dib, startChannel, channelCount, rect)
		{
			// Any image that is not a ColorDib is cast to BinaryDib, so another type throws
			// InvalidCastException here.
			if (dib is ColorDib)
			{
				ColorDib colorDib = (ColorDib)dib;
				this.m_pixels = colorDib.m_Pixels;
				this.m_pixelsRLE = null;
				this.m_rasterlength = colorDib.GetRowLength();
			}
			else
			{
				this.m_runsDib = (BinaryDib)dib;
				this.m_pixels = null;
				this.m_pixelsRLE = new byte[this.m_srcwidth * this.m_actchannelcount];
			}
			this.m_kern = kernel;
		}

		public void ProcessRow()
		{
			if (this.m_runsDib != null)
			{
				this.BuildRunRows();
				return;
			}
			this.BuildPixelRows();
		}

		public void BuildRunRows()
		{
			this.RowBuffers = new Array[this.m_kern.m_Height];
			int num = this.m_kern.m_Height / 2;
			int num2 = this.m_kern.m_Width / 2;
			// rastir holds one bit per pixel packed eight to a byte; tmpRow expands this to one
			// byte per pixel.
			byte[] rastir = new byte[(this.m_srcwidth + 7) / 8];
			byte[] tmpRow = new byte[this.m_srcwidth];
			int[] rastir2 = RasterHelper.CreateBlankRaster(this.m_srcwidth);
			// The window starts half the kernel height above the rectangle's top row.
			int i = this.m_recttop - num;
			int num3 = 0;
			while (num3 < this.m_kern.m_Height)
			{
				byte[] array = new byte[(this.m_srcwidth + 2 * num2) * this.m_actchannelcount];
				this.RowBuffers[num3] = array;
				int num7;
				if (i < 0)
				{
					// Rows above the image are mirrored; with recttop 0 and half-height 2, rows −2
					// and −1 read rows 2 and 1.
					num7 = this.m_recttop + (this.m_recttop - i);
				}
				else
				{
					num7 = i;
				}
				int[] array2 = this.m_runsDib.Rasters[num7];
				if (RasterHelper.IsBlank(array2))
				{
					// A blank raster is swapped for a freshly created blank one before unpacking.
					array2 = rastir2;
				}
				RasterHelper.UnpackRuns(array2, rastir, 0, -1);
				for (int j = 0; j < this.m_srcwidth; j++)
				{
					byte b = rastir[j / 8];
					// Bit 7 is the leftmost pixel of each byte, so pixel j is bit 7 − j%8 of byte
					// j/8; pixel 10 is bit 5 of byte 1.
					if ((b & (byte)(1 << (7 - j % 8))) != 0)
					{
						tmpRow[j] = 1;
					}
					else
					{
						tmpRow[j] = 0;
					}
				}
				// Pixel data lands after halfWidth·channels pad elements.
				Array.Copy(tmpRow, 0, array, num2 * this.m_actchannelcount, this.m_srcwidth * this.m_actchannelcount);
				int num4 = 1;
				// The left pad mirrors without repeating the edge pixel: slot halfWidth−1 gets
				// pixel 1, the next gets pixel 2. For width 5 and half-width 2, p0..p4 becomes p2
				// p1 p0 p1 p2 p3 p4 p3 p2.
				int num5 = num2 - 1;
				while (num5 >= 0)
				{
					int j;
					int num6 = num4 * this.m_actchannelcount;
					for (j = 0; j < this.m_actchannelcount; j++)
					{
						array.SetValue(tmpRow.GetValue(num6), num5 * this.m_actchannelcount + j);
						num6++;
					}
					num5--;
					num4++;
				}
				// The right pad starts from the second-to-last pixel and walks leftward.
				num4 = this.m_srcwidth - 2;
				num5 = 0;
				while (num5 < num2)
				{
					int j;
					int num6 = num4 * this.m_actchannelcount;
					for (j = 0; j < this.m_actchannelcount; j++)
					{
						array.SetValue(tmpRow.GetValue(num6), (this.m_srcwidth + num2 + num5) * this.m_actchannelcount + j);
						num6++;
					}
					num4--;
					num5++;
				}
				i++;
				num3++;
			}
		}

		public void BuildPixelRows()
		{
			int num = this.m_kern.m_Height / 2;
			int num2 = this.m_kern.m_Width / 2;
			this.RowBuffers = new Array[this.m_kern.m_Height];
			int i = this.m_recttop - num;
			int num3 = 0;
			while (num3 < this.m_kern.m_Height)
			{
				// The element type follows m_pixels, so the buffers match the byte[] or short[]
				// casts the accessors make.
				this.RowBuffers[num3] = Array.CreateInstance(this.m_pixels.GetType().GetElementType(), (this.m_srcwidth + 2 * num2) * this.m_actchannelcount);
				int num4;
				if (i < 0)
				{
					num4 = this.m_recttop + (this.m_recttop - i);
				}
				else
				{
					num4 = i;
				}
				// Converts the row number into the offset of that row's first element.
				num4 *= this.m_rasterlength;
				Array.Copy(this.m_pixels, num4, this.RowBuffers[num3], num2 * this.m_actchannelcount, this.m_srcwidth * this.m_actchannelcount);
				int num5 = 1;
				int num6 = num2 - 1;
				while (num6 >= 0)
				{
					int num7 = num4 + num5 * this.m_actchannelcount;
					for (int j = 0; j < this.m_actchannelcount; j++)
					{
						this.RowBuffers[num3].SetValue(this.m_pixels.GetValue(num7), num6 * this.m_actchannelcount + j);
						num7++;
					}
					num6--;
					num5++;
				}
				num5 = this.m_srcwidth - 2;
				num6 = 0;
				while (num6 < num2)
				{
					int num7 = num4 + num5 * this.m_actchannelcount;
					for (int j = 0; j < this.m_actchannelcount; j++)
					{
						this.RowBuffers[num3].SetValue(this.m_pixels.GetValue(num7), (this.m_srcwidth + num2 + num6) * this.m_actchannelcount + j);
						num7++;
					}
					num5--;
					num6++;
				}
				i++;
				num3++;
			}
		}

		public void PrepareRow(int row)
		{
			if (this.m_runsDib != null)
			{
				this.FillRunRows(row);
				return;
			}
			this.FillPixelRows(row);
		}

		public void FillRunRows(int row)
		{
			byte[] rastir = new byte[(this.m_srcwidth + 7) / 8];
			byte[] tmpRow = new byte[this.m_srcwidth];
			int[] rastir2 = RasterHelper.CreateBlankRaster(this.m_srcwidth);
			// The window for recttop was already built by ProcessRow, so there is nothing to
			// shift.
			if (row == this.m_recttop)
			{
				return;
			}
			int num = this.m_kern.m_Height / 2;
			int num2 = this.m_kern.m_Width / 2;
			Array array = this.RowBuffers[0];
			// Rotates the oldest buffer to the bottom and reuses it, so no new buffer is allocated
			// per row.
			for (int i = 0; i < this.m_kern.m_Height - 1; i++)
			{
				this.RowBuffers[i] = this.RowBuffers[i + 1];
			}
			this.RowBuffers[this.m_kern.m_Height - 1] = array;
			int num3 = row + num;
			if (num3 >= this.m_srcheight)
			{
				// Past the bottom the new slot copies slot srcheight − row. For a 3-row kernel on
				// a 10-row image at row 9, slot 1 holds row 9 and fills the slot for row 10.
				int num4 = num - num3 + this.m_srcheight;
				Array.Copy(this.RowBuffers[num4], 0, array, 0, (this.m_srcwidth + 2 * num2) * this.m_actchannelcount);
				return;
			}
			int[] array2 = this.m_runsDib.Rasters[num3];
			if (RasterHelper.IsBlank(array2))
			{
				array2 = rastir2;
			}
			RasterHelper.UnpackRuns(array2, rastir, 0, -1);
			for (int j = 0; j < this.m_srcwidth; j++)
			{
				byte b = rastir[j / 8];
				if ((b & (byte)(1 << (7 - j % 8))) != 0)
				{
					tmpRow[j] = 1;
				}
				else
				{
					tmpRow[j] = 0;
				}
			}
			Array.Copy(tmpRow, 0, array, num2 * this.m_actchannelcount, this.m_srcwidth * this.m_actchannelcount);
			int num5 = 1;
			int num6 = num2 - 1;
			while (num6 >= 0)
			{
				int num7 = num5 * this.m_actchannelcount;
				for (int j = 0; j < this.m_actchannelcount; j++)
				{
					array.SetValue(tmpRow.GetValue(num7), num6 * this.m_actchannelcount + j);
					num7++;
				}
				num6--;
				num5++;
			}
			num5 = this.m_srcwidth - 2;
			num6 = 0;
			while (num6 < num2)
			{
				int num7 = num5 * this.m_actchannelcount;
				for (int j = 0; j < this.m_actchannelcount; j++)
				{
					array.SetValue(tmpRow.GetValue(num7), (this.m_srcwidth + num2 + num6) * this.m_actchannelcount + j);
					num7++;
				}
				num5--;
				num6++;
			}
		}

		public void FillPixelRows(int row)
		{
			// Same rotation as FillRunRows, but refilled from m_pixels instead of decoded runs.
			if (row == this.m_recttop)
			{
				return;
			}
			int num = this.m_kern.m_Height / 2;
			int num2 = this.m_kern.m_Width / 2;
			Array array = this.RowBuffers[0];
			for (int i = 0; i < this.m_kern.m_Height - 1; i++)
			{
				this.RowBuffers[i] = this.RowBuffers[i + 1];
			}
			this.RowBuffers[this.m_kern.m_Height - 1] = array;
			int num4 = row + num;
			if (num4 >= this.m_srcheight)
			{
				int num5 = num - num4 + this.m_srcheight;
				Array.Copy(this.RowBuffers[num5], 0, array, 0, (this.m_srcwidth + 2 * num2) * this.m_actchannelcount);
				return;
			}
			// Only rows inside the image reach this point, so the offset stays within m_pixels.
			num4 *= this.m_rasterlength;
			Array.Copy(this.m_pixels, num4, array, num2 * this.m_actchannelcount, this.m_srcwidth * this.m_actchannelcount);
			int num3;
			int num6 = 1;
			int num7 = num2 - 1;
			while (num7 >= 0)
			{
				num3 = num4 + num6 * this.m_actchannelcount;
				for (int j = 0; j < this.m_actchannelcount; j++)
				{
					array.SetValue(this.m_pixels.GetValue(num3), num7 * this.m_actchannelcount + j);
					num3++;
				}
				num7--;
				num6++;
			}
			num6 = this.m_srcwidth - 2;
			num7 = 0;
			while (num7 < num2)
			{
				num3 = num4 + num6 * this.m_actchannelcount;
				for (int j = 0; j < this.m_actchannelcount; j++)
				{
					array.SetValue(this.m_pixels.GetValue(num3), (this.m_srcwidth + num2 + num7) * this.m_actchannelcount + j);
					num3++;
				}
				num6--;
				num7++;
			}
		}
	}
}
