using ImageGear.Core;

namespace ColorSpace.Conversion {
	/// <summary>
	/// Display converter of YUV pixels.
	/// </summary>
	internal sealed class YuvSpace : BaseColorSpace {
		public YuvSpace()
			: base(ImGearColorSpaceIDs.YUV) {
		}
	}
}
