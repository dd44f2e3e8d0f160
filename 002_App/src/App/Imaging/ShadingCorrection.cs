/*
 * Corrects brightness gradients over a rectangle of a single-channel grayscale image, either by
 * adding a ramp whose slopes the caller chooses or by fitting a least-squares plane to the
 * rectangle and subtracting it. Each public entry point first checks the format with
 * IsSingleChannelGrayscale, clips the rectangle to the image with ImageRegions.ClipToImage, and
 * rejects regions less than two pixels wide or high. Pixel work happens on a copy from
 * GetAreaCopy, walked row by row with one running index, and is written back with UpdateAreaFrom,
 * so the passed image is changed in place and also returned. RemoveFittedPlane and
 * FitPlaneCoefficients share ComputePlaneFit, which takes its own copy of the region.
 */
using ImageGear.Core;
using App.Contrast;

namespace App.Imaging
{
	/// <summary>
	/// Has no fields, so the constructor creates an empty instance and all work goes through the
	/// static methods.
	/// </summary>
	internal class ShadingCorrection
	{
		public ShadingCorrection()
		{
		}

		/// <summary>
		/// Adds a tilted ramp to each pixel: columnWeight per column and rowWeight per row,
		/// measured from the integer centre (halfWidth, halfHeight), so the centre pixel keeps its
		/// value and opposite edges move in opposite directions. Results are clamped to 0..maxValue
		/// and truncated toward zero when cast back. Example, unsigned 8-bit, width 5, columnWeight
		/// 10: halfWidth is 2, so on the centre row a pixel of 15 at x 0 becomes 15 - 20 = -5,
		/// clamped to 0, and at x 4 becomes 35.
		/// </summary>
		public static ImGearDIB ApplyWeightedFilter(ImGearDIB dib, double columnWeight, double rowWeight, IImGearRectangle rectangle)
		{
			if (!IsSingleChannelGrayscale(dib))
			{
				ImGearException.ThrowError(ImGearErrorCodes.REQUIRE_8_16_32BIT_GRAYSCALE_1CHANNEL);
			}
			// Clipping runs before the size check, so a rectangle lying mostly outside the image
			// can still fail with INVALID_IMAGE_DIMENSIONS.
			ImGearRectangle area = ImageRegions.ClipToImage(dib, rectangle);
			int index = 0;
			int width = area.Width;
			int height = area.Height;
			int halfHeight = height / 2;
			int halfWidth = width / 2;
			// A width or height below 2 gives a zero half and is rejected, which also rules out an
			// empty clipped area.
			if (halfHeight == 0 || halfWidth == 0)
			{
				ImGearException.ThrowError(ImGearErrorCodes.INVALID_IMAGE_DIMENSIONS);
			}
			int bitsPerChannel = dib.BitsPerChannel;
			// For unsigned 8 bits this is 255, and for 16 bits it is 65535. Signed depths use the
			// largest positive value of the type.
			long maxValue = dib.Signed ? (1L << (bitsPerChannel - 1)) - 1 : (1L << bitsPerChannel) - 1;
			// The lower clamp is 0 for signed depths as well, so any result below zero is stored
			// as 0.
			int minValue = 0;
			// Working on a copy means nothing reaches the image until UpdateAreaFrom at the end,
			// so an exception inside the loops leaves the image as it was.
			ImGearPixelArray pixels = dib.GetAreaCopy(area.Left, area.Top, area.Right, area.Bottom);
			double value;
			// Each branch reads the buffer as the element type for its depth; with no default
			// case, a depth other than 8, 16 or 32 leaves the copy unchanged before it is written
			// back.
			if (dib.Signed)
			{
				switch (bitsPerChannel)
				{
				case 8:
					for (int y = 0; y < height; y++)
					{
						for (int x = 0; x < width; x++)
						{
							// The byte is reinterpreted as sbyte, so stored values 128 to 255 read
							// as -128 to -1 before the ramp is added.
							value = (sbyte)((byte[])(object)pixels.Data)[index] + (columnWeight * (x - halfWidth) + rowWeight * (y - halfHeight));
							if (value >= minValue)
							{
								if (value > maxValue)
								{
									value = maxValue;
								}
							}
							else
							{
								value = minValue;
							}
							((byte[])(object)pixels.Data)[index] = (byte)value;
							index++;
						}
					}
					break;
				case 16:
					for (int y = 0; y < height; y++)
					{
						for (int x = 0; x < width; x++)
						{
							value = ((short[])(object)pixels.Data)[index] + (columnWeight * (x - halfWidth) + rowWeight * (y - halfHeight));
							if (value >= minValue)
							{
								if (value > maxValue)
								{
									value = maxValue;
								}
							}
							else
							{
								value = minValue;
							}
							((short[])(object)pixels.Data)[index] = (short)value;
							index++;
						}
					}
					break;
				case 32:
					for (int y = 0; y < height; y++)
					{
						for (int x = 0; x < width; x++)
						{
							value = ((int[])(object)pixels.Data)[index] + (columnWeight * (x - halfWidth) + rowWeight * (y - halfHeight));
							if (value >= minValue)
							{
								if (value > maxValue)
								{
									value = maxValue;
								}
							}
							else
							{
								value = minValue;
							}
							((int[])(object)pixels.Data)[index] = (int)value;
							index++;
						}
					}
					break;
				}
			}
			else
			{
				switch (bitsPerChannel)
				{
				case 8:
					for (int y = 0; y < height; y++)
					{
						for (int x = 0; x < width; x++)
						{
							value = ((byte[])(object)pixels.Data)[index] + (columnWeight * (x - halfWidth) + rowWeight * (y - halfHeight));
							if (value >= minValue)
							{
								if (value > maxValue)
								{
									value = maxValue;
								}
							}
							else
							{
								value = minValue;
							}
							((byte[])(object)pixels.Data)[index] = (byte)value;
							index++;
						}
					}
					break;
				case 16:
					for (int y = 0; y < height; y++)
					{
						for (int x = 0; x < width; x++)
						{
							// The short element is reinterpreted as ushort, so stored values above
							// 32767 are treated as the positive values 32768 to 65535.
							value = (ushort)((short[])(object)pixels.Data)[index] + (columnWeight * (x - halfWidth) + rowWeight * (y - halfHeight));
							if (value >= minValue)
							{
								if (value > maxValue)
								{
									value = maxValue;
								}
							}
							else
							{
								value = minValue;
							}
							((short[])(object)pixels.Data)[index] = (short)value;
							index++;
						}
					}
					break;
				case 32:
					for (int y = 0; y < height; y++)
					{
						for (int x = 0; x < width; x++)
						{
							// Reading through uint keeps values above int.MaxValue positive; on
							// write the clamped result is converted to uint and then reinterpreted
							// as int, so the full 0 to 4294967295 range fits in the int buffer.
							value = (uint)((int[])(object)pixels.Data)[index] + (columnWeight * (x - halfWidth) + rowWeight * (y - halfHeight));
							if (value >= minValue)
							{
								if (value > maxValue)
								{
									value = maxValue;
								}
							}
							else
							{
								value = minValue;
							}
							((int[])(object)pixels.Data)[index] = (int)(uint)value;
							index++;
						}
					}
					break;
				}
			}
			dib.UpdateAreaFrom(area.Left, area.Top, area.Right, area.Bottom, pixels);
			return dib;
		}

		/// <summary>
		/// Fits a plane to the clipped region with ComputePlaneFit, then subtracts slopeX * (x -
		/// halfWidth) + slopeY * (y - halfHeight) + offset from each pixel and clamps to
		/// 0..maxValue. Example, unsigned 8-bit 3x3 region whose rows each read 5, 15, 25: the fit
		/// gives slopeX 10, slopeY 0, offset 15, and halfWidth is 1, so with removeOffset false the
		/// row becomes 5 + 10, 15, 25 - 10, a flat 15, and with it true every pixel becomes 0.
		/// </summary>
		public static ImGearDIB RemoveFittedPlane(ImGearDIB dib, bool removeOffset, IImGearRectangle rectangle)
		{
			if (!IsSingleChannelGrayscale(dib))
			{
				ImGearException.ThrowError(ImGearErrorCodes.REQUIRE_8_16_32BIT_GRAYSCALE_1CHANNEL);
			}
			ImGearRectangle area = ImageRegions.ClipToImage(dib, rectangle);
			int bitsPerChannel = dib.BitsPerChannel;
			int index = 0;
			// Same limit as in ApplyWeightedFilter; for signed 16 bits it is 32767.
			long maxValue = dib.Signed ? (1L << (bitsPerChannel - 1)) - 1 : (1L << bitsPerChannel) - 1;
			int minValue = 0;
			int width = area.Width;
			int height = area.Height;
			int halfHeight = height >> 1;
			int halfWidth = width >> 1;
			if (halfHeight == 0 || halfWidth == 0)
			{
				ImGearException.ThrowError(ImGearErrorCodes.INVALID_IMAGE_DIMENSIONS);
			}
			double slopeX;
			double slopeY;
			double offset;
			// The fit runs before this method takes its copy, so the coefficients come from the
			// unmodified region.
			ComputePlaneFit(dib, out slopeX, out slopeY, out offset, area);
			// With removeOffset false only the tilt is removed and the region keeps its level;
			// with it true the fitted level, which for the centred fit is in effect the region's
			// mean, is subtracted as well.
			if (!removeOffset)
			{
				offset = 0.0;
			}
			ImGearPixelArray pixels = dib.GetAreaCopy(area.Left, area.Top, area.Right, area.Bottom);
			double value;
			if (dib.Signed)
			{
				switch (bitsPerChannel)
				{
				case 8:
					for (int y = 0; y < height; y++)
					{
						for (int x = 0; x < width; x++)
						{
							value = ((sbyte[])(object)pixels.Data)[index] - (slopeX * (x - halfWidth) + slopeY * (y - halfHeight) + offset);
							if (value >= minValue)
							{
								if (value > maxValue)
								{
									value = maxValue;
								}
							}
							else
							{
								value = minValue;
							}
							((sbyte[])(object)pixels.Data)[index] = (sbyte)value;
							index++;
						}
					}
					break;
				case 16:
					for (int y = 0; y < height; y++)
					{
						for (int x = 0; x < width; x++)
						{
							value = ((short[])(object)pixels.Data)[index] - (slopeX * (x - halfWidth) + slopeY * (y - halfHeight) + offset);
							if (value >= minValue)
							{
								if (value > maxValue)
								{
									value = maxValue;
								}
							}
							else
							{
								value = minValue;
							}
							((short[])(object)pixels.Data)[index] = (short)value;
							index++;
						}
					}
					break;
				case 32:
					for (int y = 0; y < height; y++)
					{
						for (int x = 0; x < width; x++)
						{
							value = ((int[])(object)pixels.Data)[index] - (slopeX * (x - halfWidth) + slopeY * (y - halfHeight) + offset);
							if (value >= minValue)
							{
								if (value > maxValue)
								{
									value = maxValue;
								}
							}
							else
							{
								value = minValue;
							}
							((int[])(object)pixels.Data)[index] = (int)value;
							index++;
						}
					}
					break;
				}
			}
			else
			{
				switch (bitsPerChannel)
				{
				case 8:
					for (int y = 0; y < height; y++)
					{
						for (int x = 0; x < width; x++)
						{
							value = ((byte[])(object)pixels.Data)[index] - (slopeX * (x - halfWidth) + slopeY * (y - halfHeight) + offset);
							if (value >= minValue)
							{
								if (value > maxValue)
								{
									value = maxValue;
								}
							}
							else
							{
								value = minValue;
							}
							((byte[])(object)pixels.Data)[index] = (byte)value;
							index++;
						}
					}
					break;
				case 16:
					for (int y = 0; y < height; y++)
					{
						for (int x = 0; x < width; x++)
						{
							value = ((ushort[])(object)pixels.Data)[index] - (slopeX * (x - halfWidth) + slopeY * (y - halfHeight) + offset);
							if (value >= minValue)
							{
								if (value > maxValue)
								{
									value = maxValue;
								}
							}
							else
							{
								value = minValue;
							}
							((ushort[])(object)pixels.Data)[index] = (ushort)value;
							index++;
						}
					}
					break;
				case 32:
					for (int y = 0; y < height; y++)
					{
						for (int x = 0; x < width; x++)
						{
							value = ((uint[])(object)pixels.Data)[index] - (slopeX * (x - halfWidth) + slopeY * (y - halfHeight) + offset);
							if (value >= minValue)
							{
								if (value > maxValue)
								{
									value = maxValue;
								}
							}
							else
							{
								value = minValue;
							}
							((uint[])(object)pixels.Data)[index] = (uint)value;
							index++;
						}
					}
					break;
				}
			}
			// Writes the corrected copy back over the same clipped rectangle the fit used.
			dib.UpdateAreaFrom(area.Left, area.Top, area.Right, area.Bottom, pixels);
			return dib;
		}

		/// <summary>
		/// Returns the plane coefficients without changing the image, after the same format check,
		/// clipping and two-pixel minimum that RemoveFittedPlane applies. The slopes are per column
		/// and per row away from the region's centre, and offset is the fitted value at that
		/// centre.
		/// </summary>
		public static void FitPlaneCoefficients(ImGearDIB dib, out double slopeX, out double slopeY, out double offset, IImGearRectangle rectangle)
		{
			if (!IsSingleChannelGrayscale(dib))
			{
				ImGearException.ThrowError(ImGearErrorCodes.REQUIRE_8_16_32BIT_GRAYSCALE_1CHANNEL);
			}
			ImGearRectangle area = ImageRegions.ClipToImage(dib, rectangle);
			int height = area.Height / 2;
			int width = area.Width / 2;
			if (height == 0 || width == 0)
			{
				ImGearException.ThrowError(ImGearErrorCodes.INVALID_IMAGE_DIMENSIONS);
			}
			ComputePlaneFit(dib, out slopeX, out slopeY, out offset, area);
		}

		/// <summary>
		/// Least-squares fit of pixel = slopeX * dx + slopeY * dy + offset, where dx and dy are
		/// distances from the exact centre ((width - 1) / 2, (height - 1) / 2). One pass
		/// accumulates the sums of the three normal equations, which are then solved by Cramer's
		/// rule. The rectangle must already be clipped, as the method does no format check or
		/// clipping itself.
		/// </summary>
		private static void ComputePlaneFit(ImGearDIB dib, out double slopeX, out double slopeY, out double offset, IImGearRectangle rectangle)
		{
			int width = rectangle.Width;
			int height = rectangle.Height;
			int bitsPerChannel = dib.BitsPerChannel;
			ImGearPixelArray pixels = dib.GetAreaCopy(rectangle.Left, rectangle.Top, rectangle.Right, rectangle.Bottom);
			double sumX = 0.0;
			double sumValue = 0.0;
			double sumY = 0.0;
			double sumXX = 0.0;
			double sumYY = 0.0;
			double sumXY = 0.0;
			double sumXValue = 0.0;
			double sumYValue = 0.0;
			int index = 0;
			// Half-pixel centres keep dx and dy symmetric, so sumX, sumY and sumXY come out zero;
			// for example, width 4 gives dx of -1.5, -0.5, 0.5 and 1.5.
			double centerY = (height - 1) / 2.0;
			double centerX = (width - 1) / 2.0;
			// A zero centre means a single row or column. This guard also keeps the determinant
			// non-zero, since with centred coordinates it reduces to sumXX * sumYY * count.
			if (centerY == 0.0 || centerX == 0.0)
			{
				ImGearException.ThrowError(ImGearErrorCodes.INVALID_IMAGE_DIMENSIONS);
			}
			double count = height * width;
			double pixel;
			if (dib.Signed)
			{
				switch (bitsPerChannel)
				{
				case 8:
					for (int row = 0; row < height; row++)
					{
						double dy = row - centerY;
						double dy2 = dy * dy;
						for (int column = 0; column < width; column++)
						{
							double dx = column - centerX;
							pixel = ((sbyte[])(object)pixels.Data)[index];
							sumX += dx;
							sumXX += dx * dx;
							sumXY += dx * dy;
							sumY += dy;
							sumYY += dy2;
							sumXValue += dx * pixel;
							sumYValue += dy * pixel;
							sumValue += pixel;
							index++;
						}
					}
					break;
				case 16:
					for (int row = 0; row < height; row++)
					{
						double dy = row - centerY;
						double dy2 = dy * dy;
						for (int column = 0; column < width; column++)
						{
							double dx = column - centerX;
							pixel = ((short[])(object)pixels.Data)[index];
							sumX += dx;
							sumXX += dx * dx;
							sumXY += dx * dy;
							sumY += dy;
							sumYY += dy2;
							sumXValue += dx * pixel;
							sumYValue += dy * pixel;
							sumValue += pixel;
							index++;
						}
					}
					break;
				case 32:
					for (int row = 0; row < height; row++)
					{
						double dy = row - centerY;
						double dy2 = dy * dy;
						for (int column = 0; column < width; column++)
						{
							double dx = column - centerX;
							pixel = ((int[])(object)pixels.Data)[index];
							sumX += dx;
							sumXX += dx * dx;
							sumXY += dx * dy;
							sumY += dy;
							sumYY += dy2;
							sumXValue += dx * pixel;
							sumYValue += dy * pixel;
							sumValue += pixel;
							index++;
						}
					}
					break;
				}
			}
			else
			{
				switch (bitsPerChannel)
				{
				case 8:
					for (int row = 0; row < height; row++)
					{
						double dy = row - centerY;
						double dy2 = dy * dy;
						for (int column = 0; column < width; column++)
						{
							double dx = column - centerX;
							pixel = ((byte[])(object)pixels.Data)[index];
							sumX += dx;
							sumXX += dx * dx;
							sumXY += dx * dy;
							sumY += dy;
							sumYY += dy2;
							sumXValue += dx * pixel;
							sumYValue += dy * pixel;
							sumValue += pixel;
							index++;
						}
					}
					break;
				case 16:
					for (int row = 0; row < height; row++)
					{
						double dy = row - centerY;
						double dy2 = dy * dy;
						for (int column = 0; column < width; column++)
						{
							double dx = column - centerX;
							pixel = ((ushort[])(object)pixels.Data)[index];
							sumX += dx;
							sumXX += dx * dx;
							sumXY += dx * dy;
							sumY += dy;
							sumYY += dy2;
							sumXValue += dx * pixel;
							sumYValue += dy * pixel;
							sumValue += pixel;
							index++;
						}
					}
					break;
				case 32:
					for (int row = 0; row < height; row++)
					{
						double dy = row - centerY;
						double dy2 = dy * dy;
						for (int column = 0; column < width; column++)
						{
							double dx = column - centerX;
							pixel = ((uint[])(object)pixels.Data)[index];
							sumX += dx;
							sumXX += dx * dx;
							sumXY += dx * dy;
							sumY += dy;
							sumYY += dy2;
							sumXValue += dx * pixel;
							sumYValue += dy * pixel;
							sumValue += pixel;
							index++;
						}
					}
					break;
				}
			}
			// The determinant is that of the matrix with rows (sumXX, sumXY, sumX), (sumXY, sumYY,
			// sumY), (sumX, sumY, count), expanded along its first row; each numerator swaps one
			// column for (sumXValue, sumYValue, sumValue). For a 3x3 region with rows 5, 15, 25:
			// sumXX = sumYY = 6 and count 9 give a determinant of 324, numeratorX is 60 * 54 =
			// 3240 for slopeX 10, and numeratorOffset is 6 * 6 * 135 = 4860 for offset 15.
			double determinant = sumXX * (sumYY * count - sumY * sumY) - sumXY * (sumXY * count - sumY * sumX) + sumX * (sumXY * sumY - sumYY * sumX);
			double numeratorX = sumXValue * (sumYY * count - sumY * sumY) - sumXY * (sumYValue * count - sumY * sumValue) + sumX * (sumYValue * sumY - sumYY * sumValue);
			double numeratorY = sumXX * (sumYValue * count - sumY * sumValue) - sumXValue * (sumXY * count - sumX * sumY) + sumX * (sumXY * sumValue - sumYValue * sumX);
			double numeratorOffset = sumXX * (sumYY * sumValue - sumYValue * sumY) - sumXY * (sumXY * sumValue - sumYValue * sumX) + sumXValue * (sumXY * sumY - sumYY * sumX);
			slopeX = numeratorX / determinant;
			slopeY = numeratorY / determinant;
			offset = numeratorOffset / determinant;
		}

		/// <summary>
		/// Returns true only for the Gy colour space with exactly one channel and a bit depth of 8,
		/// 16 or 32. Other formats return false rather than throwing, and the callers then raise
		/// REQUIRE_8_16_32BIT_GRAYSCALE_1CHANNEL.
		/// </summary>
		public static bool IsSingleChannelGrayscale(ImGearDIB dib)
		{
			ImGearColorSpace colorSpace = dib.ColorSpace;
			int channelCount = dib.ChannelCount;
			int bitDepth = dib.BitDepth;
			if (colorSpace.Value != ImGearColorSpaceIDs.Gy)
			{
				return false;
			}
			if (channelCount != 1)
			{
				return false;
			}
			return bitDepth == 8 || bitDepth == 16 || bitDepth == 32;
		}
	}
}
