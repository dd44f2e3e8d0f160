using System;
using ImageGear.Core;

namespace ImageTransforms
{
	/// <summary>
	/// Helpers for the run-length rows of 1-bit images and for the element types that hold samples.
	/// A run-length row is an int[]: element 0 holds the number of elements used, the transition
	/// columns follow in ascending order, and three copies of the row width end it. The first run
	/// is white. A null row is blank: all white.
	/// </summary>
	internal sealed class RasterHelper
	{
		/// <summary>
		/// The element type that holds the samples of an image or a buffer.
		/// </summary>
		public enum ValueStoreKind
		{
			/// <summary>
			/// 1-bit pixels kept as run-length rows.
			/// </summary>
			RUNS = 0,
			BYTE = 1,
			SHORT = 2,
			INT = 3
		}

		/// <summary>
		/// How the samples of an array made by <see cref="CreateArray"/> are laid out.
		/// </summary>
		public enum ColorModeType
		{
			/// <summary>
			/// The samples of a pixel side by side, pixel after pixel.
			/// </summary>
			STANDARD = 0
		}

		/// <summary>
		/// The elements of a row with no transition: the length, and the width three times.
		/// </summary>
		public const int BlankRunEndsLength = 4;

		private RasterHelper()
		{
		}

		/// <summary>
		/// A work buffer for a row of up to transitions transitions, with room for the length
		/// element and the three closing widths.
		/// </summary>
		public static int[] AllocateRaster(int transitions)
		{
			return new int[transitions + BlankRunEndsLength + 1];
		}

		/// <summary>
		/// A white row of the given width.
		/// </summary>
		public static int[] CreateBlankRaster(int width)
		{
			return new int[] { BlankRunEndsLength, width, width, width };
		}

		/// <summary>
		/// True for a blank row, one that is not stored.
		/// </summary>
		public static bool IsBlank(int[] raster)
		{
			return raster == null;
		}

		/// <summary>
		/// A new array holding the used part of a row (raster[0] elements). A blank row stays null.
		/// </summary>
		public static int[] CopyRaster(int[] raster)
		{
			if (IsBlank(raster))
				return null;
			int[] result = new int[raster[0]];
			Array.Copy(raster, 0, result, 0, result.Length);
			return result;
		}

		/// <summary>
		/// Builds the run-length row of width packed pixels read from data at offset, eight pixels
		/// a byte with the first pixel in the most significant bit. A set bit is white.
		/// </summary>
		public static void EncodeRuns(byte[] data, int offset, int[] raster, int width)
		{
			int count = 1;
			int color = 1;
			for (int x = 0; x < width; x++)
			{
				int bit = (data[offset + (x >> 3)] >> (7 - (x & 7))) & 1;
				if (bit != color)
				{
					raster[count++] = x;
					color = bit;
				}
			}
			raster[count++] = width;
			raster[count++] = width;
			raster[count++] = width;
			raster[0] = count;
		}

		/// <summary>
		/// Writes a run-length row as packed pixels into data at offset, eight pixels a byte with
		/// the first pixel in the most significant bit, white as a set bit. count pixels are written;
		/// a negative count writes the whole row. Bits after the last pixel of the last byte are 0.
		/// </summary>
		public static void UnpackRuns(int[] raster, byte[] data, int offset, int count)
		{
			int width = raster[raster[0] - 1];
			if (count < 0 || count > width)
				count = width;
			int bytes = (count + 7) >> 3;
			for (int i = 0; i < bytes; i++)
				data[offset + i] = 0;
			int position = 0;
			int index = 1;
			while (position < count)
			{
				int end = Math.Min(raster[index], count);
				if ((index & 1) == 1)
				{
					for (; position < end; position++)
						data[offset + (position >> 3)] |= (byte)(0x80 >> (position & 7));
				}
				position = Math.Max(position, end);
				index++;
			}
		}

		/// <summary>
		/// Copies a row of width 4-bit pixels, packed two a byte with the first pixel in the high
		/// nibble, from source at sourceOffset to target at targetOffset: (width + 1) / 2 bytes.
		/// </summary>
		public static void CopyNibbles(byte[] source, int sourceOffset, byte[] target, int targetOffset, int width)
		{
			Array.Copy(source, sourceOffset, target, targetOffset, (width + 1) >> 1);
		}

		/// <summary>
		/// Swaps the first and third samples of count 3-byte pixels from offset on, turning
		/// blue-green-red pixels into red-green-blue ones and back.
		/// </summary>
		public static void SwapRedBlue(byte[] data, int offset, int count)
		{
			for (int i = 0; i < count; i++)
			{
				int first = offset + i * 3;
				byte swap = data[first];
				data[first] = data[first + 2];
				data[first + 2] = swap;
			}
		}

		/// <summary>
		/// The element type for samples of the given depth.
		/// </summary>
		public static ValueStoreKind GetValueStoreKind(int depth)
		{
			if (depth <= 1)
				return ValueStoreKind.RUNS;
			if (depth <= 8)
				return ValueStoreKind.BYTE;
			if (depth <= 16)
				return ValueStoreKind.SHORT;
			return ValueStoreKind.INT;
		}

		/// <summary>
		/// The element type for an image of these channel depths: run-length rows for one 1-bit
		/// channel, otherwise the type that holds the deepest channel.
		/// </summary>
		public static ValueStoreKind GetStoreKind(int[] channelDepths)
		{
			if (channelDepths.Length == 1 && channelDepths[0] == 1)
				return ValueStoreKind.RUNS;
			int max = 0;
			foreach (int depth in channelDepths)
				max = Math.Max(max, depth);
			return max <= 1 ? ValueStoreKind.BYTE : GetValueStoreKind(max);
		}

		/// <summary>
		/// The element type of an array.
		/// </summary>
		public static ValueStoreKind GetValueStore(Array content)
		{
			if (content is int[] || content is uint[])
				return ValueStoreKind.INT;
			if (content is short[] || content is ushort[])
				return ValueStoreKind.SHORT;
			return ValueStoreKind.BYTE;
		}

		/// <summary>
		/// A new array of pixelSize * length elements of the given kind.
		/// </summary>
		public static ImGearArrayRef CreateArray(ColorModeType mode, ValueStoreKind kind, int pixelSize, int length)
		{
			int count = pixelSize * length;
			switch (kind)
			{
				case ValueStoreKind.SHORT:
					return new ImGearArrayRef(new short[count]);
				case ValueStoreKind.INT:
				case ValueStoreKind.RUNS:
					return new ImGearArrayRef(new int[count]);
				default:
					return new ImGearArrayRef(new byte[count]);
			}
		}
	}
}
