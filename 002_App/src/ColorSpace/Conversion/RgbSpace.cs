using ImageGear.Core;

namespace ColorSpace.Conversion {
	/// <summary>
	/// Display converter of RGB pixels: red, green and blue are taken as they are.
	/// </summary>
	internal sealed class RgbSpace : BaseColorSpace {
		public RgbSpace()
			: base(ImGearColorSpaceIDs.RGB) {
		}
	}
}
