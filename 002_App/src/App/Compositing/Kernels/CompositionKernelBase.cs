using App.Compositing.Writers;
using ImageGear.Core;

namespace App.Compositing.Kernels
{

    /// <summary>
    /// Base class that converts and composites a composition data raster into a target data raster
    /// </summary>
    abstract internal class CompositionKernelBase : CompositionStep
    {
        /// <summary>
        /// Composition buffer, set by SetComposition. Used by primitive data compositors
        /// to hold data temporarily while doing compositing operations.
        /// </summary>
        protected ImGearArrayRef composition_;

        /// <summary>
        /// Number of elements in the composition buffer
        /// </summary>
        protected int compositionLength_;

        /// <summary>
        /// Initialize a data compositor.
        /// </summary>
        /// <param name="pixelSize">Pixel size in the destination raster</param>
        /// <param name="alphaIndex">Alpha channel index in the destination raster</param>
        protected CompositionKernelBase(int pixelSize, int alphaIndex, int conversionIndex, int conversionSize) : base(pixelSize, alphaIndex, conversionIndex, conversionSize)
        {
        }

        /// <summary>
        /// Gets composition buffer.
        /// </summary>
        public override ImGearArrayRef Buffer
        {
            get
            {
                return composition_;
            }
        }

        /// <summary>
        /// Gets number of elements in composition buffer.
        /// </summary>
        public override int SourceIndex
        {
            get
            {
                return compositionLength_;
            }
        }

        /// <summary>
        /// Save the address of the buffer where composition data is to be stored before calling Composite or Convert.
        /// </summary>
        /// <param name="composition">Buffer where composition data is to be stored</param>
        /// <param name="count">Number of elements in composition buffer</param>
        public override void ConvertToDestination(ImGearArrayRef composition, int count)
        {
            // The caller's buffer is kept as given, unlike CompositeKernel, which allocates its
            // own.
            composition_ = composition;
            // The count is taken as the buffer length without checking it against the buffer's
            // size.
            compositionLength_ = count;
        }
    }
}
