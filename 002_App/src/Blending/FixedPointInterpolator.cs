namespace Blending {
	/// <summary>
	/// A translator that scales values being translated
	/// </summary>
	internal sealed class FixedPointInterpolator : BinaryFilters.Packer {
		private readonly ulong oldMiddle;		// Middle values for color news and old depth
		private readonly ulong newMiddle;
		private readonly ulong oldHighest;		// Highest values for news and olds
		private readonly ulong newHighest;

		/// <summary>
		/// Creates new scaling translator
		/// </summary>
		/// <param name="oldDepth">Old color depth</param>
		/// <param name="newDepth">New color depth</param>
		public FixedPointInterpolator(int oldDepth, int newDepth) {
			this.oldMiddle = ImageDataDescriptors.ColorLimits.MiddleValues[oldDepth];
			this.newMiddle = ImageDataDescriptors.ColorLimits.MiddleValues[newDepth];
			this.oldHighest = ImageDataDescriptors.ColorLimits.HighestValues[oldDepth];
			this.newHighest = ImageDataDescriptors.ColorLimits.HighestValues[newDepth];
		}

		/// <summary>
		/// Translates the single old value to the new one
		/// </summary>
		/// <param name="value">Old value</param>
		/// <returns>New translated value</returns>
		public override uint Encode(uint value) {
			// The sum is computed in 64 bits, so newHighest * value does not wrap at deep
			// channels; adding oldMiddle rounds to nearest. With old highest 15, old middle 7 and
			// new highest 255, 15 maps to (7 + 3825) / 15 = 255.
			return (uint)((this.oldMiddle + this.newHighest * value) / this.oldHighest);
		}

		/// <summary>
		/// Translates the single new value to the old one
		/// </summary>
		/// <param name="value">New value</param>
		/// <returns>Old translated value</returns>
		public override uint Decode(uint value) {
			// Same rounding with the roles of old and new swapped.
			return (uint)((this.newMiddle + this.oldHighest * value) / this.newHighest);
		}

	}
}
