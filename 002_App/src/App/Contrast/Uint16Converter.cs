/*
 * Static helpers convert 16-bit CMYK to RGB by subtracting each ink and K from full scale and
 * clamping at zero, and RGB to CMYK by inverting and moving the smallest of C, M and Y into K. Row
 * variants step a CMYK buffer by stride for count pixels while the RGB side is packed three values
 * per pixel from index 0; pixel variants handle one pixel at fixed RGB indexes 0 to 2.
 */
namespace App.Contrast {
	using global::System;

	
	/// <summary>
	/// Converts 16-bit pixels between CMYK and RGB.
	/// </summary>
	internal class Uint16Converter {
		
		/// <summary>
		/// Initializes a new <see cref="Uint16Converter"/> instance.
		/// </summary>
		public Uint16Converter() {
		}
		
		/// <summary>
		/// Converts rows of CMYK pixels to packed RGB pixels.
		/// </summary>
		public static void InvertRows16(ushort[] source, int sourceOffset, ushort[] destination, int stride, int count) {
			int destinationIndex;
			int limit;
			int black;
			int value;

			// limit is the offset of the last pixel; with a positive stride, a count of zero or
			// less means the loop body never runs.
			limit = sourceOffset + (count - 1) * stride;
			destinationIndex = 0;
			while (sourceOffset <= limit) {
				black = source[sourceOffset + 3];

				// Done in int so the result can go negative, e.g. C 40000 with K 30000 gives
				// -4465, stored as 0.
				value = 65535 - source[sourceOffset + 0] - black;
				destination[destinationIndex++] = value < 0 ? (ushort)0 : (ushort)value;

				value = 65535 - source[sourceOffset + 1] - black;
				destination[destinationIndex++] = value < 0 ? (ushort)0 : (ushort)value;

				value = 65535 - source[sourceOffset + 2] - black;
				destination[destinationIndex++] = value < 0 ? (ushort)0 : (ushort)value;

				sourceOffset += stride;
			}
		}
		
		/// <summary>
		/// Converts a single CMYK pixel to an RGB pixel.
		/// </summary>
		public static void InvertPixel16(ushort[] source, int offset, ushort[] destination) {
			int black;
			int value;
			
			// The fourth value of the CMYK pixel is K.
			black = source[offset + 3];

			value = 65535 - source[offset + 0] - black;
			destination[0] = value < 0 ? (ushort)0 : (ushort)value;
			
			value = 65535 - source[offset + 1] - black;
			destination[1] = value < 0 ? (ushort)0 : (ushort)value;
			
			value = 65535 - source[offset + 2] - black;
			destination[2] = value < 0 ? (ushort)0 : (ushort)value;
		}
		
		/// <summary>
		/// Converts packed RGB pixels to rows of CMYK pixels.
		/// </summary>
		public static void ConvertRowsToCmyk16(ushort[] source, ushort[] destination, int destinationOffset, int stride, int count) {
			int sourceIndex;
			int limit;
			ushort cyan;
			ushort magenta;
			ushort yellow;
			ushort black;
			
			limit = destinationOffset + (count - 1) * stride;
			sourceIndex = 0;
			
			while (destinationOffset <= limit) {
				cyan = (ushort)(65535 - source[sourceIndex++]);
				magenta = (ushort)(65535 - source[sourceIndex++]);
				yellow = (ushort)(65535 - source[sourceIndex++]);

				// K is the smallest of C, M and Y, so each subtraction below stays non-negative
				// and at least one ink becomes 0; RGB (10000, 20000, 30000) inverts to 55535,
				// 45535, 35535 and yields C 20000, M 10000, Y 0, K 35535.
				if (cyan <= magenta && cyan <= yellow)
					black = cyan;
				else if (magenta <= yellow)
					black = magenta;
				else
					black = yellow;

				destination[destinationOffset + 0] = (ushort)(cyan - black);
				destination[destinationOffset + 1] = (ushort)(magenta - black);
				destination[destinationOffset + 2] = (ushort)(yellow - black);
				destination[destinationOffset + 3] = black;

				destinationOffset += stride;
			}
		}
		
		/// <summary>
		/// Converts a single RGB pixel to a CMYK pixel.
		/// </summary>
		public static void ConvertPixelToCmyk16(ushort[] source, ushort[] destination, int destinationOffset) {
			ushort cyan, magenta, yellow;
			ushort k;
			
			cyan = (ushort)(65535 - source[0]);
			magenta = (ushort)(65535 - source[1]);
			yellow = (ushort)(65535 - source[2]);

			if (cyan <= magenta && cyan <= yellow)
				k = cyan;
			else if (magenta <= yellow)
				k = magenta;
			else
				k = yellow;

			destination[destinationOffset + 0] = (ushort)(cyan - k);
			destination[destinationOffset + 1] = (ushort)(magenta - k);
			destination[destinationOffset + 2] = (ushort)(yellow - k);
			destination[destinationOffset + 3] = k;
		}
	}
}
