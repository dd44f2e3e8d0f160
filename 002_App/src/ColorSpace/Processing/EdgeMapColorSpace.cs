/*
 * Edge-map processor that hands its row processor and method straight to its base.
 */
using ImageGear.Processing;

namespace ColorSpace.Processing {
	internal class EdgeMapColorSpace : EdgeMapBase {
		#region Constructors

		public EdgeMapColorSpace(ScanlineBuffers.KernelRowProcessor processor, ImGearEdgeMapMethods method) : base(processor, method) {
		}

		#endregion
	}
}
