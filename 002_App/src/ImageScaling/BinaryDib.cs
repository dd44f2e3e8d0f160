using System;
using ImageGear.Core;
using ImageTransforms;

namespace ImageScaling
{
	/// <summary>
	/// A 1-bit image kept as one run-length row per scan line in <see cref="Rasters"/>. A row is
	/// an int[]: element 0 holds the number of elements used, then come the columns where the
	/// colour changes, ascending, and three copies of the width end the row. The row starts
	/// white, so the pixels before the transition at index i have the colour
	/// <see cref="GetRunColor"/>(i): white (1) for odd i, black (0) for even i. A null row is
	/// all white.
	/// </summary>
	public class BinaryDib : ImGearDIB
	{
		/// <summary>
		/// The pixel value of white.
		/// </summary>
		public const int WhiteColor = 1;

		/// <summary>
		/// The pixel value of black.
		/// </summary>
		public const int BlackColor = 0;

		private int[][] rasters;

		/// <summary>
		/// A new 1-bit image. With initialize every row is made white; otherwise the rows stay
		/// null until they are written.
		/// </summary>
		public BinaryDib(int width, int height, ImGearColorSpace colorSpace, bool initialize)
			: base(width, height, colorSpace, new int[] { 1 })
		{
			rasters = new int[height][];
			if (initialize)
			{
				for (int row = 0; row < height; row++)
					rasters[row] = RasterHelper.CreateBlankRaster(width);
			}
		}

		/// <summary>
		/// The run-length rows, one per scan line.
		/// </summary>
		public int[][] Rasters
		{
			get { return rasters; }
		}

		/// <summary>
		/// The colour of the run that ends at the transition at index i of a row.
		/// </summary>
		public static int GetRunColor(int index)
		{
			return index & 1;
		}

		/// <summary>
		/// The colour of one pixel, <see cref="WhiteColor"/> or <see cref="BlackColor"/>.
		/// </summary>
		public int GetPixelColor(int x, int y)
		{
			int[] runs = rasters[y];
			if (RasterHelper.IsBlank(runs))
				return WhiteColor;
			int index = 1;
			while (runs[index] <= x)
				index++;
			return GetRunColor(index);
		}

		/// <summary>
		/// The run-length row itself, from element 0.
		/// </summary>
		public override ImGearArrayRef GetRaster(int row)
		{
			return new ImGearArrayRef(rasters[row], 0);
		}

		protected override void ReadPixels(int x, int y, int count, Array target, int targetIndex)
		{
			byte[] row = new byte[Width];
			ExpandRow(rasters[y], row);
			Array.Copy(row, x, target, targetIndex, count);
		}

		protected override void WritePixels(int x, int y, int count, Array source, int sourceIndex)
		{
			byte[] row = new byte[Width];
			ExpandRow(rasters[y], row);
			Array.Copy(source, sourceIndex, row, x, count);
			rasters[y] = CollapseRow(row);
		}

		protected override void CopyPixelsFrom(ImGearDIB source)
		{
			BinaryDib binary = (BinaryDib)source;
			int rows = Math.Min(Height, binary.Height);
			for (int row = 0; row < rows; row++)
			{
				if (Width == binary.Width)
				{
					rasters[row] = RasterHelper.CopyRaster(binary.rasters[row]);
				}
				else
				{
					byte[] source_row = new byte[binary.Width];
					byte[] target_row = new byte[Width];
					for (int i = 0; i < target_row.Length; i++)
						target_row[i] = WhiteColor;
					binary.ExpandRow(binary.rasters[row], source_row);
					Array.Copy(source_row, 0, target_row, 0, Math.Min(Width, binary.Width));
					rasters[row] = CollapseRow(target_row);
				}
			}
		}

		/// <summary>
		/// Writes one byte per pixel, 1 for white and 0 for black. Collapsing keeps the low bit of each byte, as a 1-bit sample.
		/// </summary>
		private void ExpandRow(int[] runs, byte[] row)
		{
			if (RasterHelper.IsBlank(runs))
			{
				for (int i = 0; i < row.Length; i++)
					row[i] = WhiteColor;
				return;
			}
			int position = 0;
			int index = 1;
			while (position < row.Length)
			{
				int end = Math.Min(runs[index], row.Length);
				byte color = (byte)GetRunColor(index);
				while (position < end)
					row[position++] = color;
				index++;
			}
		}

		/// <summary>
		/// Builds a run-length row from one byte per pixel; a byte with its low bit set is white.
		/// </summary>
		private int[] CollapseRow(byte[] row)
		{
			int[] buffer = RasterHelper.AllocateRaster(row.Length);
			int count = 1;
			int color = WhiteColor;
			for (int x = 0; x < row.Length; x++)
			{
				int pixel = (row[x] & 1) != 0 ? WhiteColor : BlackColor;
				if (pixel != color)
				{
					buffer[count++] = x;
					color = pixel;
				}
			}
			buffer[count++] = row.Length;
			buffer[count++] = row.Length;
			buffer[count++] = row.Length;
			buffer[0] = count;
			return RasterHelper.CopyRaster(buffer);
		}
	}
}
