/*
 * Abstract base and factory for per-pixel processors. Create picks an implementation from the
 * image's channel depths and color space, and the caller then calls ProcessPixels for each pixel
 * and SkipRows when rows are passed over. Subclasses find a pixel's source offset with
 * m_RasterLength and m_PixelLegth. After converting the pixel, they apply m_Blender, m_LUT and
 * m_ContrastLUT.
 */
using ImageGear.Core;
using FormatCodecs;
using ImageDataDescriptors;

namespace PixelProcessing
{
    abstract partial class PixelProcessor
    {
        protected int m_RasterLength;
        protected int m_PixelLegth;
        protected int m_ColorsQty;
        protected ImGearLUT m_LUT;
        protected ImGearRGBLUT m_ContrastLUT;
        protected bool m_ContainsExtra;
        protected ImGearExtraChannelInfo [] m_ExtraChannelsInfo;
        protected ExtraChannelCompositor m_Blender;


        /// <summary>
        /// Writes one converted pixel for the given row and column into dest starting at
        /// destOffset.
        /// </summary>
        public abstract void ProcessPixels(byte[] dest, int destOffset, int row, int column);

        /// <summary>
        /// Does nothing by default; a subclass whose converter keeps row state overrides it.
        /// </summary>
        public virtual void SkipRows(int rows)
        {
        }

        public static PixelProcessor Create(ColorDib dib, ImGearColorProfile profile, ImGearLUT lut, ImGearMultichannelLUT multiLut, IImGearRGBQuad background, ImGearDisplayChannels channels, ColorConversion.DibCacheFactory.CacheSource cache)
        {
            ImGearColorSpace colorSpace = dib.ColorSpace;

            // If any channel depth differs from the contrast channel buffer depth, images with
            // alpha go to an expander and all others go to a pixel writer.
            if (! FormatPlugins.BitDepthUtil.AllEqual( dib.ChannelDepths, App.Contrast.ChannelBuffer.ChannelDepth ) )
            {
                if ( colorSpace.ContainsAlpha)
                {
                    return ExpanderBase.Create(dib, lut, multiLut, background, channels);
                }

                return App.Compositing.Writers.PixelWriterBase.Create(dib, profile, lut, multiLut, channels, cache);
            }
            else
            {
                // Clearing the Ex flag lets extended variants of a color space id match the same
                // branches below.
                ImGearColorSpaceIDs colorSpaceId = colorSpace.Value & ~ImGearColorSpaceIDs.Ex;

                if (colorSpaceId == ImGearColorSpaceIDs.RGB)
                {
                    return new RgbaPixelProcessor(dib, profile, lut, multiLut, channels, cache);
                }

                if (colorSpaceId == ImGearColorSpaceIDs.RGBA)
                {
                    return new RgbPixelProcessor(dib, profile, lut, multiLut, background, channels, cache);
                }

                if (colorSpaceId == ImGearColorSpaceIDs.RGBPA)
                {
                    return new BgrPixelProcessor(dib, profile, lut, multiLut, background, channels, cache);
                }

                // Any other byte-depth color space with alpha is expanded, and the remaining ones
                // go to BytePixelPipe.
                if (colorSpace.ContainsAlpha)
                {
                    return new ByteRgbaExpander(dib, lut, multiLut, background, channels);
                }

                return new App.Compositing.Writers.BytePixelPipe(dib, profile, lut, multiLut, channels, cache);
            }
        }
        
        /// <summary>
        /// Caps the value at 255, so 300 becomes 255. An unsigned value cannot fall below zero.
        /// </summary>
        protected byte ClampToByte (uint value)
        {
            return (byte) System.Math.Max(0U, System.Math.Min(255U, value));
        }

        /// <summary>
        /// Same cap for 64-bit intermediate sums.
        /// </summary>
        protected byte ClampToByteWide (ulong value)
        {
            return (byte) System.Math.Max(0UL, System.Math.Min(255UL, value));
        }
    }
}
