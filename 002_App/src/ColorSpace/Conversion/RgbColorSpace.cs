using ImageGear.Core;

namespace ColorSpace.Conversion {
	/// <summary>
	/// Display converter of the HLS id: hue, lightness and saturation pixels go to RGB.
	/// </summary>
	internal sealed class RgbColorSpace : BaseColorSpace {
		public RgbColorSpace()
			: base(ImGearColorSpaceIDs.HLS) {
		}
	}
}
