using ImageGear.Core;

namespace App.Compositing.Kernels
{

    /// <summary>
    /// Constant value data compositor to set pixels as SHORT
    /// </summary>
    internal class ShortConstantKernel : ConstantKernel
    {
        /// <summary>
        /// Initialize a compositor.
        /// </summary>
        /// <param name="pixelSize">Pixel size</param>
        /// <param name="alphaIndex">Alpha channel index</param>
        /// <param name="constantValue">Constant value to set</param>
        public ShortConstantKernel(int pixelSize, int alphaIndex, uint constantValue) : base(pixelSize, alphaIndex, constantValue)
        {
        }

        /// <summary>
        /// Set constant value as SHORT into destination buffer.
        /// </summary>
        /// <param name="destination">Raster data</param>
        /// <param name="count">Number of pixels to set</param>
        public override void ConvertToSource(ImGearArrayRef destination, int count)
        {
            // The destination must hold a short array. Any other storage throws
            // InvalidCastException.
            short[] walker = (short[])destination.Content;
            int i = destination.Offset + destinationAlphaIndex_;

            // A count of zero writes nothing. Each step moves one whole pixel, so only one channel
            // is filled.
            for (; count-- != 0;)
            {
                // In an unchecked context only the low 16 bits are kept, so 0x1FFFF is written as
                // -1.
                walker[i] = (short)constantValue_;
                i += destinationPixelSize_;
            }
        }
    }
}
