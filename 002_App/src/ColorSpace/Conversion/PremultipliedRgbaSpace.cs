using ImageGear.Core;

namespace ColorSpace.Conversion {
	/// <summary>
	/// Display converter of RGB pixels with premultiplied alpha, laid over the background.
	/// </summary>
	internal sealed class PremultipliedRgbaSpace : BaseColorSpace {
		public PremultipliedRgbaSpace()
			: base(ImGearColorSpaceIDs.RGBPA) {
		}
	}
}
