namespace App.Contrast {
	using global::ImageGear.Core;
	using global::ImageGear.Processing;
	using global::ImageScaling;

	/// <summary>
	/// Tells whether the contrast of a 1-bit image can be inverted in a given mode. The
	/// counterpart of <see cref="ContrastAnalyzer"/> for run-length images.
	/// </summary>
	internal sealed class ContrastChecker {

		private ContrastChecker() {
		}

		/// <summary>
		/// PALETTE inverts the palette entries, so it needs a palette; AUTO and PIXEL swap black and
		/// white in the rows, which a run-length image always allows. Any other mode is refused.
		/// </summary>
		public static bool CanInvert(ImGearDIB sender, ImGearContrastModes mode) {
			if (!(sender is BinaryDib))
				return false;
			if (mode == ImGearContrastModes.PALETTE)
				return sender.Palette != null;
			return mode == ImGearContrastModes.AUTO || mode == ImGearContrastModes.PIXEL;
		}
	}
}
