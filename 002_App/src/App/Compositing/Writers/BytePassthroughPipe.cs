using ColorConversion;
using ImageGear.Core;
using PixelProcessing;
using FormatCodecs;

namespace App.Compositing.Writers
{

    /// <summary>
    /// Attribute maker that takes raster bytes and no LUTs. It copies a single source
    /// byte into the destination.
    /// </summary>
    class BytePassthroughPipe : PixelProcessor
    {
        /// <summary>
        /// Buffer containing the raster pixels.
        /// </summary>
        private byte[] m_SourcePixels;

        /// <summary>
        /// Initialize the attribute maker from the passed parameters.
        /// </summary>
        /// <param name="sourceRaster">Raster to take pixels from</param>
        /// <param name="profile">color profile of source raster, not used</param>
        /// <param name="lut">LUT to apply after brightness and contrast adjustment</param>
        /// <param name="mlut">LUT to apply to each pixel channel after brightness and contrast adjustment</param>
        /// <param name="dispchan">Channels to copy</param>
        /// <param name="converter">converter to use for color space conversion</param>
        public BytePassthroughPipe(ColorDib sourceRaster, ImGearColorProfile profile, ImGearLUT lut, ImGearMultichannelLUT mlut, ImGearDisplayChannels dispchan, DibCacheFactory.CacheSource converter)
            : base(sourceRaster, lut, mlut, dispchan, converter)
        {
            // The raster must hold a byte array. Other storage throws InvalidCastException.
            m_SourcePixels = (byte[])sourceRaster.m_Pixels;
        }

        /// <summary>
        /// Nothing to do for this maker.
        /// </summary>
        /// <param name="rows">Not used</param>
        public override void SkipRows(int rows)
        {
        }

        /// <summary>
        /// Take the source pixels the maker is pre-configured to handle.
        /// </summary>
        /// <param name="destination">Attribute array to append color to</param>
        /// <param name="offset">Offset in destination to put color values</param>
        /// <param name="row">Row to take pixels from</param>
        /// <param name="column">Column to take pixels from</param>
        public override void ProcessPixels(byte[] destination, int offset, int row, int column)
        {
            // Only the first sample of the pixel goes to a single destination byte. No LUT,
            // converter or blender is applied here. With a raster length of 300, a pixel length of
            // 3, row 2 and column 5, the byte at 615 is read.
            destination[offset] = this.m_SourcePixels[row * m_RasterLength + column * m_PixelLegth];
        }
    }
}
