using App.Compositing.Writers;
using App.Flags;
using ImageTransforms;

namespace App.Compositing.Kernels
{

    /// <summary>
    /// Base data compositor class that sets constant values in the pixels of a target data buffer
    /// </summary>
    internal abstract class ConstantKernel : CompositionKernelBase
    {
        /// <summary>
        /// Constant value to set
        /// </summary>
        protected uint constantValue_;

        /// <summary>
        /// Initialize a constant value IDataCompositor
        /// </summary>
        /// <param name="pixelSize">Pixel size</param>
        /// <param name="alphaIndex">Alpha channel index</param>
        /// <param name="constantValue">Constant value to set</param>
        protected ConstantKernel(int pixelSize, int alphaIndex, uint constantValue) : base(0, CompositionStep.invalidIndex_, pixelSize, alphaIndex)
        {
            // The value is kept as uint, and each subclass narrows it to its own sample type when
            // writing.
            constantValue_ = constantValue;
        }

        /// <summary>
        /// Create a constant value compositor
        /// </summary>
        /// <param name="storageType">Storage data type</param>
        /// <param name="pixelSize">Pixel size</param>
        /// <param name="alphaIndex">Alpha channel index</param>
        /// <param name="constantValue">Constant value to set</param>
        /// <returns>New compositor object</returns>
        public static CompositionStep CreateConstant(App.Flags.ColorConverter.ImageSource storageType, int pixelSize, int alphaIndex, uint constantValue)
        {
            // Validation runs before the storage kind is read.
            SourceValidator.Validate(storageType);
            // BYTE storage maps to ConstantFiller, SHORT to ShortConstantKernel and INT to
            // IntConstantKernel.
            switch (storageType.ValueStore)
            {
                case RasterHelper.ValueStoreKind.BYTE:
                    return new ConstantFiller(pixelSize, alphaIndex, constantValue);
                case RasterHelper.ValueStoreKind.SHORT:
                    return new ShortConstantKernel(pixelSize, alphaIndex, constantValue);
                case RasterHelper.ValueStoreKind.INT:
                    return new IntConstantKernel(pixelSize, alphaIndex, constantValue);
                // Other storage kinds yield null, so callers must check the result.
                default:
                    return null;
            }
        }
    }
}
