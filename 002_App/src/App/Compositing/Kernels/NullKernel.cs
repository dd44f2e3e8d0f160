using App.Compositing.Writers;

namespace App.Compositing.Kernels
{
    /// <summary>
    /// Data compositor default implementation
    /// </summary>
    internal class NullKernel : CompositionKernelBase
    {
        /// <summary>
        /// Compositor constructor.
        /// </summary>
        public NullKernel() : base(0, CompositionStep.invalidIndex_, 0, CompositionStep.invalidIndex_)
        {
        }

        /// <summary>
        /// Default data compositor does absolutely nothing!
        /// </summary>
        /// <param name="destination">Destination of composition data, not used.</param>
        /// <param name="count">Number of pixels to composite, not used.</param>
        public override void ConvertToSource(ImageGear.Core.ImGearArrayRef destination, int count)
        {
        }
    }
}
