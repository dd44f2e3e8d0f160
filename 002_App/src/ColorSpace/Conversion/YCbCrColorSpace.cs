using ImageGear.Core;

namespace ColorSpace.Conversion {
	/// <summary>
	/// Display converter of YCbCr pixels.
	/// </summary>
	internal sealed class YCbCrColorSpace : BaseColorSpace {
		public YCbCrColorSpace()
			: base(ImGearColorSpaceIDs.YCbCr) {
		}
	}
}
