using ImageGear.Core;

namespace ColorSpace.Conversion {
	/// <summary>
	/// Display converter of the YIQ id: luma and the two NTSC chroma channels go to RGB.
	/// </summary>
	internal sealed class CmykColorSpace : BaseColorSpace {
		public CmykColorSpace()
			: base(ImGearColorSpaceIDs.YIQ) {
		}
	}
}
