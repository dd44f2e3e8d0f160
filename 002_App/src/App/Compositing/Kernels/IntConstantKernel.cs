using ImageGear.Core;

namespace App.Compositing.Kernels
{

    /// <summary>
    /// Constant value data compositor to set pixels as INT
    /// </summary>
    internal class IntConstantKernel : ConstantKernel
    {
        /// <summary>
        /// Initialize a compositor.
        /// </summary>
        /// <param name="pixelSize">Pixel size</param>
        /// <param name="alphaIndex">Alpha channel index</param>
        /// <param name="constantValue">Constant value to set</param>
        public IntConstantKernel(int pixelSize, int alphaIndex, uint constantValue) : base(pixelSize, alphaIndex, constantValue)
        {
        }

        /// <summary>
        /// Set constant value as INT into destination buffer.
        /// </summary>
        /// <param name="destination">Raster data</param>
        /// <param name="count">Number of pixels to set</param>
        public override void ConvertToSource(ImGearArrayRef destination, int count)
        {
            // The destination must hold an int array. Any other storage throws
            // InvalidCastException.
            int[] walker = (int[])destination.Content;
            int i = destination.Offset + destinationAlphaIndex_;

            // A count of zero writes nothing. Each step moves one whole pixel, so only one channel
            // is set.
            for (; count-- != 0;)
            {
                // The cast keeps the bit pattern, so 0xFFFFFFFF is stored as -1.
                walker[i] = (int)constantValue_;
                i += destinationPixelSize_;
            }
        }
    }
}
