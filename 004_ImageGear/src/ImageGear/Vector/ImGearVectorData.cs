using System;
using ImageGear.Core;
using Dwf;

namespace ImageGear.Vector
{
	/// <summary>
	/// Puts raster pages into a drawing's raster entities.
	/// </summary>
	internal static class ImGearVectorData
	{
		/// <summary>
		/// Sizes the raster entity to the page and gives it the page's pixels as opaque colours:
		/// through the palette for an indexed page, as grey levels for another one-channel page, as
		/// the first three channels otherwise.
		/// </summary>
		internal static void AttachPage(IntPtr raster, ImGearPage page)
		{
			ImGearDIB dib = page.DIB;
			int width = dib.Width;
			int height = dib.Height;
			ImGearVectorColor[] colors = new ImGearVectorColor[width * height];
			ImGearRGBQuad[] palette = dib.Palette;
			for (int y = 0; y < height; y++)
			{
				ImGearPixelArray row = dib.GetRowCopy(0, y, width);
				int channels = row.ChannelCount;
				int maxValue = (1 << Math.Min(row.BitsPerChannel, 16)) - 1;
				for (int x = 0; x < width; x++)
				{
					ImGearVectorColor color = new ImGearVectorColor();
					int first = Convert.ToInt32(row.Data.GetValue(x * channels));
					if (channels == 1 && palette != null && first < palette.Length)
					{
						color.m_r = palette[first].Red;
						color.m_g = palette[first].Green;
						color.m_b = palette[first].Blue;
					}
					else if (channels < 3)
					{
						color.m_r = color.m_g = color.m_b = (byte)(first * 255 / maxValue);
					}
					else
					{
						color.m_r = (byte)(first * 255 / maxValue);
						color.m_g = (byte)(Convert.ToInt32(row.Data.GetValue(x * channels + 1)) * 255 / maxValue);
						color.m_b = (byte)(Convert.ToInt32(row.Data.GetValue(x * channels + 2)) * 255 / maxValue);
					}
					color.m_a = 255;
					colors[y * width + x] = color;
				}
			}
			NativeVectorMethods.RasterInit(raster, width, height);
			NativeVectorMethods.RasterSetDataValue(raster, colors);
		}
	}
}
