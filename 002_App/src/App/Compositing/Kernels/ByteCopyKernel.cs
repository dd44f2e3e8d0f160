using System;
using ImageGear.Core;

namespace App.Compositing.Kernels
{

    /// <summary>
    /// Convert and composite a BYTE composition raster into a target raster
    /// </summary>
    internal class ByteCopyKernel : CopyKernel
    {

        /// <summary>
        /// Initialize a conversion IDataCompositor object.
        /// </summary>
        /// <param name="destinationPixelSize">Pixel size in the destination raster</param>
        /// <param name="destinationAlphaIndex">Alpha channel index in the destination raster</param>
        /// <param name="sourcePixelSize">Pixel size in the source raster</param>
        /// <param name="sourceAlphaIndex">Alpha channel index in the source raster</param>
        public ByteCopyKernel(int destinationPixelSize, int destinationAlphaIndex, int sourcePixelSize, int sourceAlphaIndex)
            : base(destinationPixelSize, destinationAlphaIndex, sourcePixelSize, sourceAlphaIndex)
        {
        }

        /// <summary>
        /// Convert and composite a BYTE composition raster into the target raster
        /// </summary>
        /// <param name="destination">destination buffer</param>
        /// <param name="count">number of elements in composition to convert</param>
        public override void ConvertToSource(ImGearArrayRef destination, int count)
        {
            // Clamping to compositionLength_ keeps the copy inside the composition buffer. A
            // caller asking for more pixels than were stored gets only the stored ones.
            CopyBytes(composition_, sourcePixelSize_, sourceAlphaIndex_, destination, destinationPixelSize_, destinationAlphaIndex_, Math.Min(compositionLength_, count));
        }

        /// <summary>
        /// Copy one byte per pixel from the source buffer into the destination buffer.
        /// </summary>
        /// <param name="source">Source buffer</param>
        /// <param name="sourcePixelSize">Pixel size in the source buffer</param>
        /// <param name="sourceIndex">Channel index in the source buffer</param>
        /// <param name="destination">Destination buffer</param>
        /// <param name="destinationPixelSize">Pixel size in the destination buffer</param>
        /// <param name="destinationIndex">Channel index in the destination buffer</param>
        /// <param name="count">Number of pixels to copy</param>
        public static void CopyBytes(ImGearArrayRef source, int sourcePixelSize, int sourceIndex, ImGearArrayRef destination, int destinationPixelSize, int destinationIndex, int count)
        {
            // Both buffers must hold byte arrays. Any other storage throws InvalidCastException
            // here.
            byte[] q = (byte[])source.Content;
            byte[] v = (byte[])destination.Content;
            int u = source.Offset + sourceIndex;
            int w = destination.Offset + destinationIndex;

            // The loop counts down to zero, so count must not be negative. A count of zero copies
            // nothing.
            while (count-- != 0)
            {
                v[w] = q[u];
                // Each step moves one whole pixel, so only one channel is touched. With pixel size
                // 4 and index 3, writes land at Offset+3, Offset+7, Offset+11.
                w += destinationPixelSize;
                u += sourcePixelSize;
            }
        }
    }
}
