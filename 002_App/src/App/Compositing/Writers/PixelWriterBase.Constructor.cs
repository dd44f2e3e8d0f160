using ColorConversion;
using FormatPlugins;
using ImageGear.Core;
using ImageTransforms;
using PixelProcessing;
using FormatCodecs;

namespace App.Compositing.Writers
{
    internal abstract partial class PixelWriterBase
    {
        /// <summary>
        /// Subclasses scale each sample to a byte into m_Pixel, so the converter is made for byte
        /// pixels of the source color space. A sample v of depth d becomes (255 * v + middle) /
        /// highest, with highest the largest value of d bits and middle half of it.
        /// </summary>
        /// <param name="sourceRaster">Raster object</param>
        /// <param name="profile">Source raster profile</param>
        /// <param name="lut">Lut that performs level manipulation</param>
        /// <param name="mlut">Multichannel LUT for channel mapping</param>
        /// <param name="dispchan">Display type</param>
        /// <param name="converter">Set of converters to use for conversion calls</param>
        protected PixelWriterBase(ColorDib sourceRaster, ImGearColorProfile profile, ImGearLUT lut, ImGearMultichannelLUT mlut, ImGearDisplayChannels dispchan, DibCacheFactory.CacheSource converter)
            : base(sourceRaster, lut, mlut, dispchan, converter)
        {
            m_Pixel = new byte[m_PixelLegth];
            m_HighestColors = new uint[m_PixelLegth];
            m_MiddleColors = new uint[m_PixelLegth];
            for (int i = 0; i < m_PixelLegth; i++)
            {
                m_HighestColors[i] = BitDepthUtil.GetBitMask(sourceRaster.ChannelDepths[i]);
                m_MiddleColors[i] = m_HighestColors[i] / 2;
            }

            // When no cache source is given, null is passed for the converter set.
            m_Converter = ColorConverter.CreateProfileConverter(sourceRaster.ColorSpace.Value, profile, sourceRaster.Width, sourceRaster.ChannelCount, converter == null ? null : converter.Converters);
        }
    }
}
