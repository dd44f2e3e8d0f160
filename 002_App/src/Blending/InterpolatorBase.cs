using System;

namespace Blending {
    /// <summary>
    /// Base class for value interpolators working with a given color depth.
    /// </summary>
    internal abstract class InterpolatorBase {
        /// <summary>
        /// Color depth from which the wide interpolator is used
        /// </summary>
        private static int wideDepth;
        private static InterpolatorBase[] interpolators;

        /// <summary>
        /// Constructor for class holding a static data
        /// </summary>
        static InterpolatorBase() {
            // Depths below this get 32-bit arithmetic; this depth and above get the 64-bit
            // WideInterpolator.
            wideDepth = 16;
            interpolators = new InterpolatorBase[FormatPlugins.BitDepthUtil.MaxSupportedDepth];

            // One shared instance per depth, stored at index depth - 1.
            for (var i = FormatPlugins.BitDepthUtil.MaxSupportedDepth; i > 0; --i) {
                interpolators[i - 1] = ((i < wideDepth) ? ((InterpolatorBase)new DepthInterpolator(i)) : ((InterpolatorBase)new WideInterpolator(i)));
            }
        }

        public abstract uint Interpolate(uint first, uint second, uint weight);

        public abstract uint InterpolateDelta(uint first, uint second, uint weight);

        public abstract uint ScaleAndAdd(uint value, uint weight);

        public abstract uint ScaleRounded(uint value, uint weight);

        /// <summary>
        /// Valid for depth 1 to MaxSupportedDepth; 0 or a larger depth throws
        /// IndexOutOfRangeException.
        /// </summary>
        public static InterpolatorBase ForDepth(int depth) {
            return interpolators[depth - 1];
        }
    }

    /// <summary>
    /// Interpolator used for color depths less than 16 bits.
    /// </summary>
    internal sealed class DepthInterpolator : InterpolatorBase {
        /// <summary>
        /// Half of color range for old color depth
        /// </summary>
        private readonly uint middle;

        /// <summary>
        /// Color range for old color depth
        /// </summary>
        private readonly uint highest;

        /// <summary>
        /// Creates new small allocator used for old color depths less than 16 bits
        /// </summary>
        /// <param name="depth">Color depth to use</param>
        public DepthInterpolator(int depth) {
            this.middle = ImageDataDescriptors.ColorLimits.MiddleValues[depth];
            this.highest = ImageDataDescriptors.ColorLimits.HighestValues[depth];
        }

        /// <summary>
        /// Uses (v1*W1 + v2*W2) formula for values calculation
        /// </summary>
        /// <param name="first">First value</param>
        /// <param name="second">Second value</param>
        /// <param name="weight">Weight of W1 value</param>
        /// <returns>Result of (v1*W1 + v2*W2) calculation expanded to new color depth</returns>
        public override uint Interpolate(uint first, uint second, uint weight) {
            // Weight runs from 0 to highest and must not exceed it, or highest - weight wraps.
            // With highest 255 and middle 127, weight 255 gives (first * 255 + 127) / 255 = first,
            // and weight 0 gives second.
            return (first * weight + second * (this.highest - weight) + this.middle) / this.highest;
        }

        /// <summary>
        /// Uses (v1 + v2*W2) formula for values calculation.
        /// </summary>
        /// <param name="first">First value</param>
        /// <param name="second">Second value</param>
        /// <param name="weight">Weight of W2 value</param>
        /// <returns>Result of (v1 + v2*W2) calculation expanded to new color depth</returns>
        public override uint InterpolateDelta(uint first, uint second, uint weight) {
            // Only second is weighted; first is added as is, so the result can exceed highest.
            return first + (second * (this.highest - weight) + this.middle) / this.highest;
        }

        /// <summary>
        /// Uses (v*W2) formula for values calculation.
        /// </summary>
        /// <param name="value">Value</param>
        /// <param name="weight">Weight of W2 value</param>
        /// <returns>Result of (v*W2) calculation expanded to new color depth</returns>
        public override uint ScaleAndAdd(uint value, uint weight) {
            // Adding middle rounds to nearest: with highest 255 and middle 127, value 255 at
            // weight 128 gives (32640 + 127) / 255 = 128.
            return (value * weight + this.middle) / this.highest;
        }

        /// <summary>
        /// Uses (v/W) formula for values calculation.
        /// </summary>
        /// <param name="value">Value</param>
        /// <param name="weight">Weight of W value</param>
        /// <returns>Result of (v/W) calculation expanded to new color depth</returns>
        public override uint ScaleRounded(uint value, uint weight) {
            // Adding half the divisor rounds to nearest: value 1, highest 255, weight 2 gives (255
            // + 1) / 2 = 128.
            var half = weight >> 1;

            // A zero weight returns 0 instead of dividing by zero.
            if (weight == 0) {
                return 0;
            }

            return (value * this.highest + half) / weight;
        }
    }

    /// <summary>
    /// Represents the avarage gray data calculator
    /// </summary>
    internal sealed class SimpleAverager : ChannelAverager {

        /// <summary>
        /// Creates new gray middle range calculator
        /// </summary>
        public SimpleAverager() {
        }

        /// <summary>
        /// Calculates middle value of three values
        /// </summary>
        /// <param name="first">First value</param>
        /// <param name="second">Second value</param>
        /// <param name="third">Third value</param>
        /// <returns>Resulted middle value</returns>
        public override uint Average(uint first, uint second, uint third) {
            // Sums in 32 bits, so the three values together must stay below 2^32.
            return (first + second + third) / 3;
        }
    }

    /// <summary>
    /// Represents the avarage gray data calculator
    /// </summary>
    internal sealed class WideAverager : ChannelAverager {

        /// <summary>
        /// Creates new gray middle range calculator
        /// </summary>
        public WideAverager() {
        }

        /// <summary>
        /// Calculates middle value of three values
        /// </summary>
        /// <param name="first">First value</param>
        /// <param name="second">Second value</param>
        /// <param name="third">Third value</param>
        /// <returns>Resulted middle value</returns>
        public override uint Average(uint first, uint second, uint third) {
            // Widening to ulong keeps the sum of three full 32-bit values from wrapping.
            return (uint)((first + (ulong)second + third) / 3);
        }
    }

    /// <summary>
    /// Base class for middle range gray level calculators.
    /// </summary>
    internal abstract class ChannelAverager {
        public abstract uint Average(uint first, uint second, uint third);

        /// <summary>
        /// Sizes from 30 up use the 64-bit averager; smaller sizes use the 32-bit one.
        /// </summary>
        private static readonly int wideSize = 15 * 2;
        private static ChannelAverager simple = new SimpleAverager();
        private static ChannelAverager wide = new WideAverager();

        public static ChannelAverager ForSize(int size) {
            if (size >= ChannelAverager.wideSize) return wide; return simple;
        }
    }

    /// <summary>
    /// Same formulas as DepthInterpolator, but products are taken in 64 bits so values and weights
    /// of 16 bits and more do not overflow.
    /// </summary>
    internal sealed class WideInterpolator : InterpolatorBase {
        /// <summary>
        /// Half of color range for old color depth
        /// </summary>
        private readonly ulong middle;

        /// <summary>
        /// Color range for old color depth
        /// </summary>
        private readonly ulong highest;

        /// <summary>
        /// Creates new large allocator used for old color depths greater than or equal to 16 bits
        /// </summary>
        /// <param name="depth">Color depth to use</param>
        public WideInterpolator(int depth) {
            this.middle = ImageDataDescriptors.ColorLimits.MiddleValues[depth];
            this.highest = ImageDataDescriptors.ColorLimits.HighestValues[depth];
        }

        /// <summary>
        /// Uses (v1*W1 + v2*W2) formula for values calculation
        /// </summary>
        /// <param name="first">First value</param>
        /// <param name="second">Second value</param>
        /// <param name="weight">Weight of W1 value</param>
        /// <returns>Result of (v1*W1 + v2*W2) calculation expanded to new color depth</returns>
        public override uint Interpolate(uint first, uint second, uint weight) {
            // The casts to ulong come before the multiplications; multiplying uints first would
            // wrap before widening.
            return (uint)((this.middle + (ulong)first * (ulong)weight + second * (this.highest - weight)) / this.highest);
        }

        /// <summary>
        /// Uses (v1 + v2*W2) formula for values calculation
        /// </summary>
        /// <param name="first">First value</param>
        /// <param name="second">Second value</param>
        /// <param name="weight">Weight of W2 value</param>
        /// <returns>Result of (v1 + v2*W2) calculation expanded to new color depth</returns>
        public override uint InterpolateDelta(uint first, uint second, uint weight) {
            return (uint)((first + (second * (this.highest - weight) + this.middle) / this.highest));
        }

        /// <summary>
        /// Uses (v*W2) formula for values calculation
        /// </summary>
        /// <param name="value">Value</param>
        /// <param name="weight">Weight of W2 value</param>
        /// <returns>Result of (v*W2) calculation expanded to new color depth</returns>
        public override uint ScaleAndAdd(uint value, uint weight) {
            // Rounds to nearest like the 32-bit version, with the product taken in 64 bits.
            return ((uint)(((ulong)value * (ulong)weight + this.middle) / this.highest));
        }

        /// <summary>
        /// Uses (v/W) formula for values calculation
        /// </summary>
        /// <param name="value">Value</param>
        /// <param name="weight">Weight of W value</param>
        /// <returns>Result of (v/W) calculation expanded to new color depth</returns>
        public override uint ScaleRounded(uint value, uint weight) {
            ulong half = weight >> 1;

            // A zero weight returns 0 instead of dividing by zero.
            if (weight == 0) {
                return 0;
            }

            // value * highest is taken in 64 bits because highest is a ulong.
            return ((uint)((value * this.highest + half) / weight));
        }
    }
}
