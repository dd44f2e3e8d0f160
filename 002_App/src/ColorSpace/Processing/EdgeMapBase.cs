using ImageGear.Processing;

namespace ColorSpace.Processing {
	/// <summary>
	/// Edge map over the rows a kernel row processor prepares, by one of the edge map methods.
	/// </summary>
	internal abstract class EdgeMapBase {
		protected EdgeMapBase(ScanlineBuffers.KernelRowProcessor processor, ImGearEdgeMapMethods method) {
		}
	}
}
