using ColorConversion;
using ImageGear.Core;
using FormatCodecs;

namespace App.Compositing.Writers
{
    /// <summary>
    /// Attribute maker that takes a 32-bit INT buffer as the raster and 2 LUTs.
    /// </summary>
    internal class Int32PixelWriter : PixelWriterBase
    {

        /// <summary>
        /// Buffer containing the raster pixels.
        /// </summary>
        private int[] m_SourcePixels;

        /// <summary>
        /// Whether the raster data is signed.
        /// </summary>
        private bool m_Signed;

        /// <summary>
        /// Whether the raster is gray with more than 16 bits per pixel.
        /// </summary>
        private bool m_WideGray;

        /// <summary>
        /// Initialize the attribute maker from the passed parameters.
        /// </summary>
        /// <param name="sourceRaster">Raster to take pixels from</param>
        /// <param name="profile">color profile of source raster</param>
        /// <param name="lut">LUT to apply after brightness and contrast adjustment</param>
        /// <param name="mlut">MLUT to apply to each pixel channel after brightness and contrast adjustment</param>
        /// <param name="dispchan">Channels to copy</param>
        /// <param name="converter">converter to use for color space conversion</param>
        public Int32PixelWriter(ColorDib sourceRaster, ImGearColorProfile profile, ImGearLUT lut, ImGearMultichannelLUT mlut, ImGearDisplayChannels dispchan, DibCacheFactory.CacheSource converter)
            : base(sourceRaster, profile, lut, mlut, dispchan, converter)
        {
            // The raster must hold an int array. Other storage throws InvalidCastException.
            m_SourcePixels = (int[])sourceRaster.m_Pixels;
            m_Signed = sourceRaster.Signed;
            // The color space is masked before comparing, so any gray variant with more than 16
            // bits counts as wide gray.
            m_WideGray = (sourceRaster.ColorSpace.Value & ImGearColorSpaceIDs.ColorMask) == ImGearColorSpaceIDs.Gy && sourceRaster.BitDepth > 16;
        }

        /// <summary>
        /// Take the source pixels the maker is preconfigured to handle.
        /// </summary>
        /// <param name="column">Position in the raster to take pixels from</param>
        public override void WritePixels(int column)
        {
            for (int i = 0; i < m_PixelLegth; ++i)
            {
                if (m_LUT == null)
                {
                    // The sample is read unsigned and multiplied in 64 bits, so 255 * v cannot
                    // overflow. With highest 65535 and middle 32767, v = 65535 maps to 255.
                    m_Pixel[i] = ClampToByteWide((ulong)(255L * (uint)this.m_SourcePixels[column++] + m_MiddleColors[i]) / m_HighestColors[i]);
                }
                else if (!m_WideGray)
                {
                    // For rasters that are not wide gray, the LUT is indexed with the int as
                    // stored.
                    m_Pixel[i] = (byte)m_LUT[this.m_SourcePixels[column++]];
                }
                else if (!m_Signed)
                {
                    // For unsigned wide gray the sample is widened through uint, so a stored -1
                    // indexes as 4294967295.
                    m_Pixel[i] = (byte)m_LUT[(long)(uint)this.m_SourcePixels[column++]];
                }
                else
                {
                    // For signed wide gray the sample keeps its sign when widened, so -1 indexes
                    // as -1.
                    m_Pixel[i] = (byte)m_LUT[(long)this.m_SourcePixels[column++]];
                }
            }
        }
    }
}
