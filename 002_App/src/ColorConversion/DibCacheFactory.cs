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