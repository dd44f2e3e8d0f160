using ImageGear.Core;

namespace ColorSpace.Conversion {
	/// <summary>
	/// Display converter of the CMYK id: the inks and black are taken off white.
	/// </summary>
	internal sealed class YuvColorSpace : BaseColorSpace {
		public YuvColorSpace()
			: base(ImGearColorSpaceIDs.CMYK) {
		}
	}
}
