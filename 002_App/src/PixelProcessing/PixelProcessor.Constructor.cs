using ImageGear.Core;
using FormatCodecs;
using ImageDataDescriptors;

namespace PixelProcessing
{
    abstract partial class PixelProcessor
    {
        /// <summary>
        /// Reads the layout of the DIB: a row is m_RasterLength elements apart and a pixel
        /// m_PixelLegth elements wide. The LUT is kept as given; a multichannel LUT becomes the
        /// per-channel contrast table, its first three LUTs taken as red, green and blue. The
        /// extra channels of a space that has them are blended by an ExtraChannelCompositor.
        /// </summary>
        protected PixelProcessor(ColorDib dib, ImGearLUT lut, ImGearMultichannelLUT multiLut, ImGearDisplayChannels channels, ColorConversion.DibCacheFactory.CacheSource cache)
        {
            m_RasterLength = dib.GetRowStride();
            m_PixelLegth = dib.ChannelCount;
            m_ColorsQty = dib.ColorSpace.ColorChannelCount;
            m_LUT = lut;

            m_ContrastLUT = multiLut as ImGearRGBLUT;
            if (m_ContrastLUT == null && multiLut != null && multiLut.ChannelLUTs.Length >= 3)
            {
                m_ContrastLUT = new ImGearRGBLUT();
                m_ContrastLUT.RedLUT = multiLut.ChannelLUTs[0];
                m_ContrastLUT.GreenLUT = multiLut.ChannelLUTs[1];
                m_ContrastLUT.BlueLUT = multiLut.ChannelLUTs[2];
            }

            m_ContainsExtra = dib.ColorSpace.ContainsExtra;
            m_ExtraChannelsInfo = dib.ExtraChannelInfo;
            if (m_ContainsExtra && m_ExtraChannelsInfo != null)
            {
                m_Blender = new ExtraChannelCompositor(new App.Flags.ColorConverter.ImageSource { ValueStore = ImageTransforms.RasterHelper.ValueStoreKind.BYTE, ColorDepth = 8 }, dib.ColorSpace, m_ExtraChannelsInfo, dib.ChannelCount);
            }
        }
    }
}
