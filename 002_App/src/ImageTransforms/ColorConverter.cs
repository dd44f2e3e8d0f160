using System;
using System.Collections.Generic;
using ImageGear.Core;

namespace ImageTransforms
{
    /// <summary>
    /// Converts single pixels of byte samples in one colour space into three display bytes, in
    /// blue, green, red order. The colour channels go to RGB through the colour transforms of the
    /// page conversion; a space with alpha is then laid over the background.
    /// </summary>
    internal abstract class ColorConverter
    {
        /// <summary>
        /// Byte samples: the only kind the display pixels come in.
        /// </summary>
        private static readonly App.Flags.ColorConverter.ImageSource ByteSource = new App.Flags.ColorConverter.ImageSource { ValueStore = RasterHelper.ValueStoreKind.BYTE, ColorDepth = 8 };

        private static readonly ImGearColorSpace Rgb = new ImGearColorSpace(ImGearColorSpaceIDs.RGB);

        private readonly ImGearColorSpaceIDs m_ColorSpaceId;
        private readonly int m_ColorChannels;
        private readonly ImageResampling.ColorTransform m_ToRgb;
        private readonly byte[] m_Rgb = new byte[3];
        private readonly ImGearArrayRef m_RgbRef;

        /// <summary>
        /// Makes the converter for the colour space id. profiled tells a converter that stands for
        /// a colour profile from a built-in space; both convert the same way.
        /// </summary>
        protected ColorConverter(ImGearColorSpaceIDs colorSpaceId, bool profiled)
        {
            m_ColorSpaceId = colorSpaceId;
            ImGearColorSpace space = new ImGearColorSpace(colorSpaceId);
            m_ColorChannels = space.ColorChannelCount;
            if (ImageResampling.ColorTransform.CanCreate(space.Color, ImGearColorSpaceIDs.RGB))
            {
                m_ToRgb = ImageResampling.ColorTransform.Create(ByteSource, space, null, Rgb);
            }
            m_RgbRef = new ImGearArrayRef(m_Rgb);
        }

        /// <summary>
        /// Colour a pixel with alpha is laid over; none counts as black.
        /// </summary>
        public IImGearRGBQuad Background { get; set; }

        /// <summary>
        /// Colour space id the converter reads.
        /// </summary>
        public ImGearColorSpaceIDs ColorSpaceId
        {
            get { return m_ColorSpaceId; }
        }

        /// <summary>
        /// A converter for the pixels of the colour space id that uses the profile where profiles
        /// are on and the profile fits; a row holds width pixels of channelCount samples.
        /// Converters already made for the same id and profile are taken from converters.
        /// </summary>
        public static ColorConverter CreateProfileConverter(ImGearColorSpaceIDs colorSpaceId, ImGearColorProfile profile, int width, int channelCount, Dictionary<object, ColorConverter> converters)
        {
            object key = Tuple.Create(colorSpaceId, (object)profile ?? typeof(ColorConverter));
            ColorConverter converter;
            if (converters != null && converters.TryGetValue(key, out converter))
            {
                return converter;
            }
            converter = global::ColorSpace.Conversion.BaseColorSpace.FindConverterForProfile(colorSpaceId, profile);
            if (converters != null)
            {
                converters[key] = converter;
            }
            return converter;
        }

        /// <summary>
        /// A converter that reads the samples by their colour space id alone; no profile applies.
        /// </summary>
        public static ColorConverter CreateTypeConverter(ImGearColorSpaceIDs colorSpaceId, Dictionary<object, ColorConverter> converters)
        {
            object key = Tuple.Create(colorSpaceId, (object)typeof(ImGearColorSpaceIDs));
            ColorConverter converter;
            if (converters != null && converters.TryGetValue(key, out converter))
            {
                return converter;
            }
            converter = global::ColorSpace.Conversion.BaseColorSpace.FindConverter(colorSpaceId);
            if (converters != null)
            {
                converters[key] = converter;
            }
            return converter;
        }

        /// <summary>
        /// Called for each pixel before ConvertPixel. Every pixel converts from its own samples,
        /// so the position is not kept.
        /// </summary>
        public virtual void SetPosition(byte[] pixels, int offset, int row, int column)
        {
        }

        /// <summary>
        /// Has the writer put the byte samples of the pixel at column of the row starting at
        /// rowOffset into its pixel buffer, then positions the converter on that buffer.
        /// </summary>
        public void LoadFromWriter(App.Compositing.Writers.PixelWriterBase writer, int rowOffset, int pixelLength, int row, int column)
        {
            writer.WritePixels(rowOffset + column * pixelLength);
            SetPosition(writer.Pixels, 0, row, column);
        }

        /// <summary>
        /// Rows the caller skips; nothing is kept per row.
        /// </summary>
        public virtual void SkipRows(int rows)
        {
        }

        /// <summary>
        /// Converts the pixel at sourceOffset into blue, green, red at targetOffset. With alpha
        /// a, a plain colour c gives (c a + b (255 - a)) / 255 over background b, and a
        /// premultiplied one c + b (255 - a) / 255.
        /// </summary>
        public void ConvertPixel(byte[] source, int sourceOffset, byte[] target, int targetOffset)
        {
            ToRgb(source, sourceOffset, m_Rgb);
            if ((m_ColorSpaceId & (ImGearColorSpaceIDs.A | ImGearColorSpaceIDs.P)) != 0)
            {
                int alpha = source[sourceOffset + m_ColorChannels];
                int rest = 255 - alpha;
                bool premultiplied = (m_ColorSpaceId & ImGearColorSpaceIDs.P) != 0;
                IImGearRGBQuad background = Background;
                int[] under = background == null ? new int[3] : new int[] { background.Red, background.Green, background.Blue };
                for (int i = 0; i < 3; i++)
                {
                    int value = premultiplied ? m_Rgb[i] * 255 + under[i] * rest : m_Rgb[i] * alpha + under[i] * rest;
                    m_Rgb[i] = (byte)Math.Min(255, (value + 127) / 255);
                }
            }
            target[targetOffset] = m_Rgb[2];
            target[targetOffset + 1] = m_Rgb[1];
            target[targetOffset + 2] = m_Rgb[0];
        }

        /// <summary>
        /// Puts the colour channels of the pixel as red, green, blue bytes into rgb.
        /// </summary>
        protected virtual void ToRgb(byte[] source, int offset, byte[] rgb)
        {
            m_ToRgb.Convert(new ImGearArrayRef(source, offset), m_ColorChannels, m_RgbRef, 3, 1);
        }
    }
}
