using App.Compositing.Writers;
using ImageGear.Core;
using ImageTransforms;

namespace App.Compositing.Kernels
{

    /// <summary>
    /// Base class for composing data converters of a composition buffer into another buffer
    /// </summary>
    internal abstract class CompositeKernel : CompositionStep
    {
        /// <summary>
        /// Composition buffer, set by SetComposition. Used by primitive data compositors
        /// to hold data temporarily while doing compositing operations.
        /// </summary>
        protected ImGearArrayRef composition_ = new ImGearArrayRef();

        /// <summary>
        /// Number of elements in the composition buffer
        /// </summary>
        protected int compositionLength_;

        /// <summary>
        /// Initialize a data compositor
        /// </summary>
        protected CompositeKernel(int pixelSize, int alphaIndex, int conversionIndex, int conversionSize) : base(pixelSize, alphaIndex, conversionIndex, conversionSize)
        {
        }

        /// <summary>
        /// Gets composition buffer
        /// </summary>
        public override ImGearArrayRef Buffer
        {
            get
            {
                return composition_;
            }
        }

        /// <summary>
        /// Gets number of elements in composition buffer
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
            // Only the storage kind of the passed buffer is used. The buffer itself is never kept,
            // and data goes to a buffer owned by this kernel.
            AllocateComposition(composition, count);
        }

        /// <summary>
        /// Create a composition buffer if necessary and set the composition buffer
        /// and its length.
        /// </summary>
        /// <param name="composition">Composition buffer to set</param>
        /// <param name="compositionLength">Number of elements in the composition buffer</param>
        private void AllocateComposition(ImGearArrayRef composition, int compositionLength)
        {
            // The kernel's buffer is reused while the length stays the same, so repeated calls
            // with one count allocate once. The first call, with no content yet, always allocates.
            if (composition_.Content == null || compositionLength != compositionLength_)
            {
                // The assignment inside the argument list updates compositionLength_ together with
                // the new buffer, so the two stay in step. The buffer is sized from
                // sourcePixelSize_ and that length.
                composition_ = RasterHelper.CreateArray(RasterHelper.ColorModeType.STANDARD, RasterHelper.GetValueStore(composition.Content), sourcePixelSize_, compositionLength_ = compositionLength);
            }
        }
    }
}
