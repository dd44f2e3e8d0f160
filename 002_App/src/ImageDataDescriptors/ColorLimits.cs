using System;

namespace ImageDataDescriptors
{
	/// <summary>
	/// Value limits of each channel depth, indexed by the depth (0 to 32), and angle constants.
	/// </summary>
	internal sealed class ColorLimits
	{
		/// <summary>
		/// The largest value of each depth: 2^depth - 1.
		/// </summary>
		public static readonly uint[] HighestValues = BuildHighestValues();

		/// <summary>
		/// The middle value of each depth: 2^(depth - 1), 0 for depth 0.
		/// </summary>
		public static readonly uint[] MiddleValues = BuildMiddleValues();

		/// <summary>
		/// Half of pi.
		/// </summary>
		public const double PIDiv2 = Math.PI / 2;

		private ColorLimits()
		{
		}

		/// <summary>
		/// value limited to the range from minimum to maximum.
		/// </summary>
		public static long Clamp(long minimum, long value, long maximum)
		{
			if (value < minimum)
				return minimum;
			if (value > maximum)
				return maximum;
			return value;
		}

		private static uint[] BuildHighestValues()
		{
			uint[] values = new uint[33];
			for (int depth = 0; depth <= 32; depth++)
				values[depth] = (uint)((1UL << depth) - 1);
			return values;
		}

		private static uint[] BuildMiddleValues()
		{
			uint[] values = new uint[33];
			for (int depth = 1; depth <= 32; depth++)
				values[depth] = 1u << (depth - 1);
			return values;
		}
	}
}
