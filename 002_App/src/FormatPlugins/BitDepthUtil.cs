using System;
using ImageGear.Core;

namespace FormatPlugins
{
	/// <summary>
	/// Value ranges and storage sizes of channel depths.
	/// </summary>
	internal sealed class BitDepthUtil
	{
		/// <summary>
		/// The deepest channel handled: 32 bits.
		/// </summary>
		public const int MaxSupportedDepth = 32;

		private BitDepthUtil()
		{
		}

		/// <summary>
		/// The depth of the deepest channel.
		/// </summary>
		public static int GetMaxChannelDepth(int[] channelDepths)
		{
			int max = 0;
			foreach (int depth in channelDepths)
				max = Math.Max(max, depth);
			return max;
		}

		/// <summary>
		/// The depth of the deepest of the first colorChannelCount channels.
		/// </summary>
		public static int GetColorChannelDepth(int[] channelDepths, int colorChannelCount)
		{
			int max = 0;
			for (int i = 0; i < colorChannelCount && i < channelDepths.Length; i++)
				max = Math.Max(max, channelDepths[i]);
			return max;
		}

		/// <summary>
		/// The deepest colour channel a base space takes: 8 bits for an index, 32 otherwise.
		/// </summary>
		public static int GetMaxColorDepth(ImGearColorSpaceIDs colorSpace)
		{
			return (colorSpace & ImGearColorSpaceIDs.ColorMask) == ImGearColorSpaceIDs.I ? 8 : MaxSupportedDepth;
		}

		/// <summary>
		/// True when every channel has the given depth.
		/// </summary>
		public static bool AllEqual(int[] channelDepths, int depth)
		{
			foreach (int channelDepth in channelDepths)
			{
				if (channelDepth != depth)
					return false;
			}
			return true;
		}

		/// <summary>
		/// The bits of the element that stores a sample of the given depth: 8, 16 or 32.
		/// </summary>
		public static int GetStorageDepth(int depth)
		{
			if (depth <= 8)
				return 8;
			if (depth <= 16)
				return 16;
			return 32;
		}

		/// <summary>
		/// The mask of the low depth bits, for example 0xFF for 8.
		/// </summary>
		public static uint GetBitMask(int depth)
		{
			return depth >= 32 ? uint.MaxValue : (1u << depth) - 1;
		}

		/// <summary>
		/// The smallest signed value of the given depth, for example -128 for 8.
		/// </summary>
		public static long GetMinValue(int depth)
		{
			return -(1L << (depth - 1));
		}

		/// <summary>
		/// The largest signed value of the given depth, for example 127 for 8.
		/// </summary>
		public static long GetMaxValue(int depth)
		{
			return (1L << (depth - 1)) - 1;
		}

		/// <summary>
		/// The smallest unsigned value, 0.
		/// </summary>
		public static uint GetMinUValue(int depth)
		{
			return 0;
		}

		/// <summary>
		/// The largest unsigned value of the given depth, for example 255 for 8.
		/// </summary>
		public static long GetMaxUValue(int depth)
		{
			return (1L << depth) - 1;
		}
	}
}
