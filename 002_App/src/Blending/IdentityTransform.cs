namespace Blending {
	/// <summary>
	/// A simplest translator that do not change values at all
	/// </summary>
	internal sealed class IdentityTransform : BinaryFilters.Packer {

		/// <summary>
		/// Creates new simplest translator
		/// </summary>
		public IdentityTransform() {
		}

		/// <summary>
		/// Translates the single old value to the new one
		/// </summary>
		/// <param name="value">Old value</param>
		/// <returns>New translated value</returns>
		public override uint Encode(uint value) {
			// Encode and Decode both return their input, so a round trip is lossless at any depth.
			return value;
		}

		/// <summary>
		/// Translates the single new value to the old one
		/// </summary>
		/// <param name="value">New value</param>
		/// <returns>Old translated value</returns>
		public override uint Decode(uint value) {
			return value;
		}
	}
}
