using ImageGear.Core;

namespace ColorSpace.Conversion {
	/// <summary>
	/// Display converter of the LAB id: CIE L*a*b* pixels (a and b stored around the middle value) go to RGB.
	/// </summary>
	internal sealed class GrayColorSpace : BaseColorSpace {
		public GrayColorSpace()
			: base(ImGearColorSpaceIDs.LAB) {
		}
	}
}
