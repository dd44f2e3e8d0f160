using ImageGear.Processing;

namespace ColorSpace.Processing {
	/// <summary>
	/// Edge map over the rows a kernel row processor prepares, by one of the edge map methods.
	/// </summary>
	internal abstract class EdgeMapBase {
		protected readonly ScanlineBuffers.KernelRowProcessor m_Processor;
		protected readonly ImGearEdgeMapMethods m_Method;

		protected EdgeMapBase(ScanlineBuffers.KernelRowProcessor processor, ImGearEdgeMapMethods method) {
			m_Processor = processor;
			m_Method = method;
		}
	}
}
