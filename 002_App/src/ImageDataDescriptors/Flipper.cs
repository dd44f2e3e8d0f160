/*
 * Mirrors a ColorDib's pixels in place, either top to bottom or left to right. FlipEx picks the
 * direction; any mode other than HORIZONTAL flips vertically. The vertical flip swaps whole rows
 * through a temporary row, and the horizontal flip reverses each row pixel by pixel with
 * ReverseRaster.
 */
using ImageGear.Core;
using FormatCodecs;

namespace ImageDataDescriptors
{
	internal sealed class Flipper 
	{
		public static void FlipEx(ColorDib buff, ImGearFlipModes flipMode)
		{
			switch (flipMode)
			{
				case ImGearFlipModes.HORIZONTAL:
					FlipHorizontal(buff);
					break;
				default:
					FlipVertical(buff);
					break;
			}
		}

		public static void FlipVertical(ColorDib buff)
		{
			// cache reference to image
			System.Array source = buff.GetImage().Content;

			buff.GetRowStride();
			// The temporary row matches the image array's element type and holds Width *
			// ChannelCount elements, one row of samples.
			System.Array cache = System.Array.CreateInstance(source.GetType().GetElementType(), buff.Width * buff.ChannelCount);

			// Rows i and Height - 1 - i are swapped; with an odd height the middle row stays where
			// it is.
			for (int i = 0; i < (buff.Height / 2); i++)
			{
				int topOffset    = buff.GetRaster(i).Offset;
				int bottomOffset = buff.GetRaster((buff.Height - i) - 1).Offset;
				
				System.Array.Copy(source, topOffset,  cache, 0, cache.Length);
				System.Array.Copy(source, bottomOffset, source, topOffset,  cache.Length);
				System.Array.Copy(cache,                     0, source, bottomOffset, cache.Length);
			}
		}	
	
		public static void FlipHorizontal(ColorDib buff)
		{
			int rasterStride;
			{
				// cache some of the read-only values
				int width  = buff.Width;
				int height = buff.Height;
				
				// cache reference to data buffer
				System.Array array = buff.GetImage().Content;
		
				rasterStride = buff.GetRowStride();
							
				// Row starts are found by stepping the row stride from element 0, counted in array
				// elements.
				int topline = 0;
			
				for (int rasterCount = 0; rasterCount < height; rasterCount++)
				{
					ReverseRaster(array, topline, width, buff.ChannelCount, buff.BitsPerChannel);
					topline += rasterStride;
				}
			}
		}
		
		private static void ReverseRaster(System.Array buffer, int lower, int width, int channels, int depth)
		{
			// Pixels before element_lower are swapped with their mirror images, keeping channel
			// order inside each pixel. With width 5 and 3 channels, pixel 0 swaps with 4 and pixel
			// 1 with 3, while pixel 2 stays. Depths other than 8, 16 and 32 leave the row
			// unchanged.
			int element_lower = lower + channels * (width / 2);
			int higher = lower + channels * (width - 1);
			int i;

			switch(depth)
			{
				case 8:
				{
					byte[] cur_buffer = (byte[]) buffer;
					byte tmp;

                    while (lower < element_lower)
                    {
                        for (i = 0; i < channels; i++)
                        {
							tmp = cur_buffer[lower];
							cur_buffer[lower++] = cur_buffer[higher+i];
							cur_buffer[higher+i] = tmp;
						}
						higher -= channels;
					}
					break;
				}
				case 16:
				{
					short[] cur_buffer = (short[]) buffer;
					short tmp;

                    while (lower < element_lower)
                    {
						for (i = 0; i < channels; i++)
						{
							tmp = cur_buffer[lower];
							cur_buffer[lower++] = cur_buffer[higher+i];
							cur_buffer[higher+i] = tmp;
						}
						higher -= channels;
					}
					break;
				}
				case 32:
				{
					int[] cur_buffer = (int[]) buffer;
					int tmp;

                    while (lower < element_lower)
                    {
						for (i = 0; i < channels; i++)
						{
							tmp = cur_buffer[lower];
							cur_buffer[lower++] = cur_buffer[higher+i];
							cur_buffer[higher+i] = tmp;
						}
						higher -= channels;
					}
					break;
				}
			}
		}
	}// class

}// namespace
