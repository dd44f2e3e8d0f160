namespace Blending {
	/// <summary>
	/// A translator that do very small color changes on translation
	/// </summary>
	internal sealed class LinearTransform : BinaryFilters.Packer {
		private readonly uint oldMiddle;		// Middle values for color new and old depth
		private readonly uint newMiddle;
		private readonly uint oldHighest;		// Highest values for new and olds
		private readonly uint newHighest;

		/// <summary>
		/// Creates new small colors change translator
		/// </summary>
		/// <param name="oldDepth">Old depth</param>
		/// <param name="newDepth">New depth</param>
		public LinearTransform(int oldDepth, int newDepth) {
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
			// All arithmetic is 32-bit unsigned, so oldMiddle + newHighest * value must stay below
			// 2^32; FixedPointInterpolator does the same rounding in 64 bits.
			return (this.oldMiddle + this.newHighest * value) / this.oldHighest;
		}

		/// <summary>
		/// Translates the single new value to the old one
		/// </summary>
		/// <param name="value">New value</param>
		/// <returns>Old translated value</returns>
		public override uint Decode(uint value) {
			// Rounds to nearest with newMiddle; the same 32-bit limit applies to oldHighest *
			// value.
			return (this.newMiddle + this.oldHighest * value) / this.newHighest;
		}
	}
}
