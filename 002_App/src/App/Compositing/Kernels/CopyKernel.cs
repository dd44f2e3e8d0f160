using App.Flags;
using Compositing;
using ImageTransforms;

namespace App.Compositing.Kernels
{
    /// <summary>
    /// Base class that converts and composites a composition data raster into a target data raster
    /// </summary>
    abstract internal class CopyKernel : CompositionKernelBase
    {

        /// <summary>
        /// Initialize a conversion IDataCompositor object.
        /// </summary>
        /// <param name="destinationPixelSize">Pixel size in the destination raster</param>
        /// <param name="destinationAlphaIndex">Alpha channel index in the destination raster</param>
        /// <param name="sourcePixelSize">Pixel size in the source raster</param>
        /// <param name="sourceAlphaIndex">Alpha channel index in the source raster</param>
        public CopyKernel(int destinationPixelSize, int destinationAlphaIndex, int sourcePixelSize, int sourceAlphaIndex)
            : base(destinationPixelSize, destinationAlphaIndex, sourcePixelSize, sourceAlphaIndex)
        {
        }

        /// <summary>
        /// Create a data composition converter
        /// </summary>
        /// <param name="storageType">Storage data type</param>
        /// <param name="destinationPixelSize">Pixel size in the destination raster</param>
        /// <param name="destinationAlphaIndex">Alpha channel index in the destination raster</param>
        /// <param name="sourcePixelSize">Pixel size in the source raster</param>
        /// <param name="sourceAlphaIndex">Alpha channel index in the source raster</param>
        /// <returns>Converter object</returns>
        public static CopyKernel Create(App.Flags.ColorConverter.ImageSource storageType, int destinationPixelSize, int destinationAlphaIndex, int sourcePixelSize, int sourceAlphaIndex)
        {
            // Validation runs before the storage kind is read.
            SourceValidator.Validate(storageType);
            // The kernel class follows the storage kind. BYTE and SHORT copy one channel of 8- or
            // 16-bit samples, and INT maps to FillKernel.
            switch (storageType.ValueStore)
            {
                case RasterHelper.ValueStoreKind.BYTE:
                    return new ByteCopyKernel(destinationPixelSize, destinationAlphaIndex, sourcePixelSize, sourceAlphaIndex);
                case RasterHelper.ValueStoreKind.SHORT:
                    return new ShortCopyKernel(destinationPixelSize, destinationAlphaIndex, sourcePixelSize, sourceAlphaIndex);
                case RasterHelper.ValueStoreKind.INT:
                    return new FillKernel(destinationPixelSize, destinationAlphaIndex, sourcePixelSize, sourceAlphaIndex);
                // Any other storage kind yields null, so callers must check the result before use.
                default:
                    return null;
            }
        }
    }
}
