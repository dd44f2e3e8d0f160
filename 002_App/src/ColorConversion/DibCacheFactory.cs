using System.Collections.Generic;

namespace ColorConversion
{
    /// <summary>
    /// Shared state of the display conversions of one image.
    /// </summary>
    internal sealed class DibCacheFactory
    {
        /// <summary>
        /// What the pixel processors of one image share: the converters already made, by colour
        /// space id and profile, so each is made once.
        /// </summary>
        internal sealed class CacheSource
        {
            private readonly Dictionary<object, ImageTransforms.ColorConverter> converters = new Dictionary<object, ImageTransforms.ColorConverter>();

            public Dictionary<object, ImageTransforms.ColorConverter> Converters
            {
                get { return converters; }
            }
        }

        /// <summary>
        /// Reads converted rows of one DIB for the display: Attach attaches the DIB, SetRectangles picks the
        /// source rectangle (a row) and the output rectangle it is scaled to, DibCacheFactory.ConvertRows
        /// converts it. The pixel processor is made on the first conversion and kept.
        /// </summary>
        internal class DibCacheReader
        {
            private ImageGear.Core.ImGearDIB dib;
            private ImageGear.Core.ImGearRectangle sourceRect;
            private ImageGear.Core.ImGearRectangle outputRect;
            internal PixelProcessing.PixelProcessor Processor;

            /// <summary>
            /// The converters shared with the other readers of the image.
            /// </summary>
            public CacheSource Source;

            public ImageGear.Core.ImGearDIB DIB
            {
                get { return dib; }
            }

            public ImageGear.Core.ImGearRectangle SourceRect
            {
                get { return sourceRect; }
            }

            public ImageGear.Core.ImGearRectangle OutputRect
            {
                get { return outputRect; }
            }

            /// <summary>
            /// Attaches the DIB and picks the first rectangles. Rows are taken nearest-neighbour,
            /// which is what the display asks for.
            /// </summary>
            public void Attach(ImageGear.Core.ImGearDIB dib, ImageGear.Core.ImGearRectangle source, ImageGear.Core.ImGearRectangle line, ImageGear.Core.ImGearRectangle output, ImageGear.Processing.ImGearInterpolationOptions options, ImageResampling.InterpolationMode mode, int startChannel, int channelCount)
            {
                this.dib = dib;
                Processor = null;
                SetRectangles(source, line, output);
            }

            /// <summary>
            /// Picks the source rectangle and the output rectangle (inside the line) it fills.
            /// </summary>
            public void SetRectangles(ImageGear.Core.ImGearRectangle source, ImageGear.Core.ImGearRectangle line, ImageGear.Core.ImGearRectangle output)
            {
                sourceRect = source;
                outputRect = output;
            }
        }

        /// <summary>
        /// A reader that may keep the DIB reader between calls.
        /// </summary>
        internal sealed class DibCacheConfig : DibCacheReader
        {
            public bool _CacheDIBReader;
        }

        /// <summary>
        /// A new reader.
        /// </summary>
        internal static DibCacheReader CreateReader()
        {
            return new DibCacheConfig();
        }

        /// <summary>
        /// Converts the picked rectangle of the reader to 24-bit blue, green, red rows of the output
        /// size, through the LUT, the multichannel LUT and the colour profile; alpha is blended
        /// over background.
        /// </summary>
        internal static App.Contrast.ChannelBuffer ConvertRows(DibCacheReader reader, ImageGear.Core.ImGearLUT lut, ImageGear.Core.ImGearMultichannelLUT multiLut, ImageGear.Core.IImGearRGBQuad background, ImageGear.Core.ImGearDisplayChannels channels, ImageGear.Core.ImGearColorProfile profile)
        {
            ImageGear.Core.ImGearRectangle source = reader.SourceRect;
            ImageGear.Core.ImGearRectangle output = reader.OutputRect;
            if (reader.Processor == null)
                reader.Processor = PixelProcessing.PixelProcessor.Create((FormatCodecs.ColorDib)reader.DIB, profile, lut, multiLut, background, channels, reader.Source);
            App.Contrast.ChannelBuffer result = new App.Contrast.ChannelBuffer(output.Width, output.Height, 24, null, 0, 0);
            int[] columns = FormatCapabilities.IndexMapper.BuildIndexMap(output.Width, source.Width);
            int[] rows = FormatCapabilities.IndexMapper.BuildIndexMap(output.Height, source.Height);
            for (int y = 0; y < output.Height; y++)
            {
                result.SeekRow(y);
                for (int x = 0; x < output.Width; x++)
                {
                    reader.Processor.ProcessPixels(result.Content, result.Carriage, source.Top + rows[y], source.Left + columns[x]);
                    result.Carriage += 3;
                }
            }
            return result;
        }

        /// <summary>
        /// Fills target from the 1-bit source of the context by its infill tables: for each pixel
        /// of the clip the black pixels of its source block (ColumnsMap and RowsMap, end excluded)
        /// are counted, and the table of the block's size turns the count into a 4-bit level, 15
        /// white and 0 black. A 4-bit target takes the level; a 1-bit target is white from level 8.
        /// </summary>
        internal static void Process(ImageGear.Core.ImGearDIB target, FormatCapabilities.InterpolationContext context)
        {
            ImageScaling.BinaryDib source = (ImageScaling.BinaryDib)context.DIB;
            ImageGear.Core.ImGearRectangle clip = context.Clip;
            bool binaryTarget = target.BitsPerChannel == 1;
            for (int y = clip.Top; y <= clip.Bottom; y++)
            {
                int firstRow = context.RowsMap[y];
                int lastRow = context.RowsMap[y + 1];
                ImageGear.Core.ImGearPixelArray row = new ImageGear.Core.ImGearPixelArray(clip.Width, 1, target.BitsPerChannel);
                byte[] levels = (byte[])row.Data;
                for (int x = clip.Left; x <= clip.Right; x++)
                {
                    int black = 0;
                    for (int sy = firstRow; sy < lastRow; sy++)
                        for (int sx = context.ColumnsMap[x]; sx < context.ColumnsMap[x + 1]; sx++)
                            if (source.GetPixelColor(sx, sy) == ImageScaling.BinaryDib.BlackColor)
                                black++;
                    int[] table = (lastRow - firstRow > context.m_NeigHeight ? context.LargeNeigsColors : context.SmallNeigsColors)[x - clip.Left];
                    int level = table[black];
                    levels[x - clip.Left] = binaryTarget ? (byte)(level >= 8 ? 1 : 0) : (byte)level;
                }
                target.UpdateRowFrom(clip.Left, y, row);
            }
        }
    }
}