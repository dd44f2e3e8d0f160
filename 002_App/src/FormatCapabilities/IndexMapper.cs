/*
 * Maps each destination pixel index to a source index by rounding down, caching the column and row
 * maps between Resample calls and rebuilding one only when its source or device dimension changes.
 */
namespace FormatCapabilities
{
    using ImageGear.Core;
    using ImageGear.Processing;
    using ImageResampling;

    class IndexMapper : InterpolatorFactory
    {
        /// <summary>
        /// Holds targetSize + 1 entries once built, and stays null until Resample sees a width
        /// change.
        /// </summary>
        public int[] ColumnsMap = null;

        public int[] RowsMap = null;

        public IndexMapper(ImGearDIB dib) : base(dib, ImGearInterpolations.NONE)
        {
        }

        protected IndexMapper(ImGearDIB dib, ImGearInterpolations interpolation, ScaleKind scaleKind, InterpolationMode mode) : base(dib, interpolation, scaleKind, mode)
        {
        }

        public override void Resample(IImGearRectangle image, IImGearRectangle device, IImGearRectangle clip, ImGearInterpolationOptions options)
        {
            // Compares against the rectangles saved by the previous call, so the copies below must
            // come last.
            if(Image.Width != image.Width
                || Device.Width != device.Width)
            {
                ColumnsMap = BuildIndexMap(device.Width, image.Width);
            }
            if(Image.Height != image.Height
                || Device.Height != device.Height)
            {
                RowsMap = BuildIndexMap(device.Height, image.Height);
            }
            Image.CopyFrom(image);
            Device.CopyFrom(device);
            Clip.CopyFrom(clip);
        }

        internal static int[] BuildIndexMap(int targetSize, int sourceSize)
        {
            // Entry i is floor(i * sourceSize / targetSize), computed in long to avoid int
            // overflow; for target 4 and source 10 this gives 0, 2, 5, 7, 10.
            int[] map = new int[targetSize + 1];
            long index = 0;
            long accumulated = 0;
            for (; index <= targetSize; ++index)
            {
                map[index] = (int)(accumulated / targetSize);
                accumulated += sourceSize;
            }
            return map;
        }
    }
}
