using System.Drawing;
using System.IO;
using ImageGear.Core;
using ToolkitModules;

namespace App.Psd
{
	/// <summary>
	/// Reads the thumbnail resource of a PSD file: JPEG data (format 1) or raw 24-bit RGB rows of
	/// dwWidthBytes (format 0).
	/// </summary>
	internal sealed class PsdThumbnailReader : FormatPlugins.PartialImage
	{
		private readonly PsdThumbnailInfo info;

		public PsdThumbnailReader(PsdThumbnailInfo info)
		{
			this.info = info;
		}

		/// <summary>
		/// An 8-bit RGB page of the thumbnail's size, zeroed.
		/// </summary>
		public ImGearRasterPage CreatePage()
		{
			return new ImGearRasterPage((int)info.dwWidth, (int)info.dwHeight, new ImGearColorSpace(ImGearColorSpaceIDs.RGB), new int[] { 8, 8, 8 }, true);
		}

		/// <summary>
		/// Reads the thumbnail's pixels into the page, which CreatePage made.
		/// </summary>
		public void Fill(ImGearRasterPage page, FileHandle stream)
		{
			stream.Seek(info.lOffset, FormatCapabilities.StreamPosition.BEGIN);
			if (info.dwFormat == 1)
			{
				byte[] data = stream.ReadBytes((int)info.dwCompSize);
				using (Bitmap bitmap = new Bitmap(new MemoryStream(data)))
				{
					page.DIB = CodecColorSpaces.ImageConverter.FromBitmap(bitmap).DIB;
				}
				return;
			}
			int width = page.DIB.Width;
			for (int y = 0; y < page.DIB.Height && y < info.dwHeight; y++)
			{
				byte[] row = stream.ReadBytes((int)info.dwWidthBytes);
				ImGearArrayRef raster = page.DIB.GetRaster(y);
				byte[] pixels = (byte[])raster.Content;
				System.Array.Copy(row, 0, pixels, raster.Offset, System.Math.Min(width * 3, row.Length));
			}
		}
	}
}
