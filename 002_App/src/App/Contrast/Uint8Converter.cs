/*
 * Byte form of the same conversions with full scale 255: CMYK to RGB subtracts each ink and K from
 * 255 and clamps at zero, and RGB to CMYK inverts and moves the smallest inverted value into K.
 * Row variants walk a strided CMYK buffer for count pixels against a packed three-byte RGB buffer
 * starting at index 0.
 */
namespace App.Contrast {
	using global::System;

	
	/// <summary>
	/// Converts 8-bit pixels between CMYK and RGB.
	/// </summary>
	internal class Uint8Converter {
		
		/// <summary>
		/// Initializes a new <see cref="Uint8Converter"/> instance.
		/// </summary>
		public Uint8Converter() {
		}
		
		/// <summary>
		/// Converts rows of CMYK pixels to packed RGB pixels.
		/// </summary>
		public static void InvertRows8(byte[] source, int sourceOffset, byte[] destination, int stride, int count) {
			int destinationIndex;
			int limit;
			int black;
			int num3;

			// limit marks the offset of the last pixel, so exactly count pixels are read for a
			// positive stride.
			limit = sourceOffset + (count - 1) * stride;
			destinationIndex = 0;
			while (sourceOffset <= limit) {
				black = source[sourceOffset + 3];

				// int arithmetic lets the result go below zero before clamping, e.g. C 200 with K
				// 100 gives -45, stored as 0.
				num3 = 255 - source[sourceOffset] - black;
				destination[destinationIndex++] = num3 < 0 ? (byte)0 : (byte)num3;

				num3 = 255 - source[sourceOffset + 1] - black;
				destination[destinationIndex++] = num3 < 0 ? (byte)0 : (byte)num3;

				num3 = 255 - source[sourceOffset + 2] - black;
				destination[destinationIndex++] = num3 < 0 ? (byte)0 : (byte)num3;
				
				sourceOffset += stride;
			}
		}
		
		/// <summary>
		/// Converts a single CMYK pixel to an RGB pixel.
		/// </summary>
		public static void InvertPixel8(byte[] source, int offset, byte[] destination) {
			int black;
			int num2;
			
			black = source[offset + 3];

			num2 = 255 - source[offset] - black;
			destination[0] = num2 < 0 ? (byte)0 : (byte)num2;

			num2 = 255 - source[offset + 1] - black;
			destination[1] = num2 < 0 ? (byte)0 : (byte)num2;
			
			num2 = 255 - source[offset + 2] - black;
			destination[2] = num2 < 0 ? (byte)0 : (byte)num2;
		}
		
		/// <summary>
		/// Converts packed RGB pixels to rows of CMYK pixels.
		/// </summary>
		public static void ConvertRowsToCmyk8(byte[] source, byte[] destination, int destinationOffset, int stride, int count) {
			int sourceIndex;
			int limit;
			byte threshold;
			byte minbyte;
			byte num3;
			byte replacementvalue;
			
			limit = destinationOffset + (count - 1) * stride;
			sourceIndex = 0;
			
			while (destinationOffset <= limit) {
				// threshold, minbyte and num3 hold the inverted R, G and B values, the C, M and Y
				// before K is taken out.
				threshold = (byte)(255 - source[sourceIndex++]);
				minbyte = (byte)(255 - source[sourceIndex++]);
				num3 = (byte)(255 - source[sourceIndex++]);

				// K is the smallest of the three, so no subtraction wraps; RGB (100, 150, 200)
				// inverts to 155, 105, 55 and gives C 100, M 50, Y 0, K 55.
				if (threshold <= minbyte && threshold <= num3)
					replacementvalue = threshold;
				else if (minbyte <= num3)
					replacementvalue = minbyte;
				else
					replacementvalue = num3;

				destination[destinationOffset + 0] = (byte)(threshold - replacementvalue);
				destination[destinationOffset + 1] = (byte)(minbyte - replacementvalue);
				destination[destinationOffset + 2] = (byte)(num3 - replacementvalue);
				destination[destinationOffset + 3] = replacementvalue;

				destinationOffset += stride;
			}
		}
		
		/// <summary>
		/// Converts a single RGB pixel to a CMYK pixel.
		/// </summary>
		public static void ConvertPixelToCmyk8(byte[] source, byte[] destination, int destinationOffset) {
			byte cyan, magenta, num3;
			byte num4;
			
			cyan = (byte)(255 - source[0]);
			magenta = (byte)(255 - source[1]);
			num3 = (byte)(255 - source[2]);

			// Same minimum rule as the row version, for one pixel written at a caller-chosen
			// destination offset.
			if (cyan <= magenta && cyan <= num3)
				num4 = cyan;
			else if (magenta <= num3)
				num4 = magenta;
			else
				num4 = num3;

			destination[destinationOffset + 0] = (byte)(cyan - num4);
			destination[destinationOffset + 1] = (byte)(magenta - num4);
			destination[destinationOffset + 2] = (byte)(num3 - num4);
			destination[destinationOffset + 3] = num4;
		}
	}
}
