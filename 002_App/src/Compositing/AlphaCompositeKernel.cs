namespace Compositing {
	using global::ImageGear.Core;
	using global::Blending;
	using global::App.Compositing.Kernels;
	
	
	/// <summary>
	/// Base class for kernels that composite with alpha.
	/// </summary>
	internal abstract class AlphaCompositeKernel : CompositeKernel {
		
		// Source image surface array
		protected ImGearArrayRef source_;
		
		// Cache
		protected readonly InterpolatorBase alphaManipulator_;
		
		/// <summary>
		/// Prepares the source array for compositing.
		/// </summary>
		protected abstract void PrepareSource();
		
		/// <summary>
		/// Initializes a new instance of the <see cref="AlphaCompositeKernel"/> class.
		/// </summary>
		public AlphaCompositeKernel(int sourcewidth, int sourceheight, int sourcePixelSize, int destinationPixelSize, int alphaInd)
			:
			base(sourcewidth, sourceheight, sourcePixelSize, destinationPixelSize) {
			// alphaInd is passed to InterpolatorBase.ForDepth unchanged, and the interpolator it
			// returns is kept for the life of the kernel.
			alphaManipulator_ = InterpolatorBase.ForDepth(alphaInd);
		}
		
		/// <summary>
		/// Stores the source array and prepares it for compositing.
		/// </summary>
		/// <param name="sourceArr">The source arr.</param>
		/// <param name="y">The index.</param>
		public override void ConvertToDestination(ImageGear.Core.ImGearArrayRef sourceArr, int y) {
			// source_ is set before the base conversion so that PrepareSource, which runs last,
			// sees this row's array.
			source_ = sourceArr;
			base.ConvertToDestination(sourceArr, y);
			PrepareSource();
		}
	}
}
