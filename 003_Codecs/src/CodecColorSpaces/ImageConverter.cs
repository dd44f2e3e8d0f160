using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using ImageGear.Core;

namespace CodecColorSpaces
{
	/// <summary>
	/// Turns a System.Drawing bitmap into a raster page.
	/// </summary>
	internal static class ImageConverter
	{
		/// <summary>
		/// A 24-bit RGB page holding the pixels of the bitmap (red, green, blue a pixel).
		/// </summary>
		public static ImGearRasterPage FromBitmap(Bitmap bitmap)
		{
			int width = bitmap.Width;
			int height = bitmap.Height;
			ImGearRasterPage page = new ImGearRasterPage(width, height, new ImGearColorSpace(ImGearColorSpaceIDs.RGB), new int[] { 8, 8, 8 }, false);
			BitmapData data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
			try
			{
				// The locked rows hold blue, green, red a pixel, stride bytes a row.
				byte[] row = new byte[width * 3];
				for (int y = 0; y < height; y++)
				{
					Marshal.Copy(new System.IntPtr(data.Scan0.ToInt64() + (long)y * data.Stride), row, 0, row.Length);
					ImGearArrayRef raster = page.DIB.GetRaster(y);
					byte[] pixels = (byte[])raster.Content;
					int offset = raster.Offset;
					for (int x = 0; x < width; x++)
					{
						pixels[offset + x * 3] = row[x * 3 + 2];
						pixels[offset + x * 3 + 1] = row[x * 3 + 1];
						pixels[offset + x * 3 + 2] = row[x * 3];
					}
				}
			}
			finally
			{
				bitmap.UnlockBits(data);
			}
			return page;
		}
	}
}
