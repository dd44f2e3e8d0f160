using ImageGear.Core;

namespace ColorSpace.Conversion {
	/// <summary>
	/// Display converter for pixels with no known colour space: the first sample is shown as a
	/// gray level.
	/// </summary>
	internal sealed class UnspecifiedSpace : BaseColorSpace {
		public UnspecifiedSpace()
			: base(ImGearColorSpaceIDs.NONE) {
		}

		protected override void ToRgb(byte[] source, int offset, byte[] rgb) {
			rgb[0] = rgb[1] = rgb[2] = source[offset];
		}
	}
}
