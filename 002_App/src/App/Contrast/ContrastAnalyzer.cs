namespace App.Contrast {
	using global::ImageGear.Core;
	using global::ImageGear.Processing;
	
	
	/// <summary>
	/// Resolves the contrast mode used to create contrast mask in ImGearDIB.Contrast.
	/// </summary>
	internal sealed class ContrastAnalyzer {
		
		/// <summary>
		/// Prevents a default instance of the <see cref="ContrastAnalyzer"/> class from being created.
		/// </summary>
		private ContrastAnalyzer() {
		}
		
		/// <summary>
		/// Resolves the contrast mode for the specified sender.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="mode">The mode.</param>
		/// <returns>Whether contrast can be applied in the resolved mode.</returns>
		public static bool CanApply(ImGearDIB sender, ref ImGearContrastModes mode) {
			// AUTO is rewritten through the ref parameter, so the caller gets PIXEL when there is
			// no palette and PALETTE when there is one.
			if (mode == ImGearContrastModes.AUTO)
				mode = (sender.Palette == null)
					? ImGearContrastModes.PIXEL
					: ImGearContrastModes.PALETTE;
			
			if (mode == ImGearContrastModes.PALETTE)
				return sender.Palette != null;

			// Any mode other than PALETTE or PIXEL is accepted without checking the image.
			if (mode != ImGearContrastModes.PIXEL)
				return true;

			if (sender.Palette == null)
				return true;

			// A paletted image in PIXEL mode passes only if PaletteUtil.IsValidPalette accepts its
			// palette.
			return global::ImageScaling.PaletteUtil.IsValidPalette(sender.Palette);
		}
	}
}
