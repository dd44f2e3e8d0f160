using ImageGear.Core;

namespace ColorSpace.Conversion {
	/// <summary>
	/// Display converter of gray pixels: the level is repeated in red, green and blue.
	/// </summary>
	internal sealed class GraySpace : BaseColorSpace {
		public GraySpace()
			: base(ImGearColorSpaceIDs.Gy) {
		}
	}
}
