using ImageGear.Core;

namespace ColorSpace.Conversion {
	/// <summary>
	/// Display converter of RGB pixels with plain alpha, laid over the background.
	/// </summary>
	internal sealed class RgbaSpace : BaseColorSpace {
		public RgbaSpace()
			: base(ImGearColorSpaceIDs.RGBA) {
		}
	}
}
