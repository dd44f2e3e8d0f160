using ImageGear.Core;

namespace ColorSpace.Conversion {
	/// <summary>
	/// Display converter of the CMY id: each ink is the complement of its RGB channel.
	/// </summary>
	internal sealed class LabColorSpace : BaseColorSpace {
		public LabColorSpace()
			: base(ImGearColorSpaceIDs.CMY) {
		}
	}
}
