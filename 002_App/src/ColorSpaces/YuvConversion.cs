/*
 * Converts an RGB color value to YUV by normalizing the channels, applying a luma formula and two
 * chroma formulas, and scaling back to the depth's range. The chroma channels are then shifted by
 * the middle value and everything is clamped. Unlike the YCbCr and YIQ listeners, this one runs
 * its math on normalized values.
 */
using System;
namespace ColorSpaces
{
    internal sealed class YuvConversion
    {
        public static ImageResampling.ColorTransform CreateYuv(App.Flags.ColorConverter.ImageSource source)
        {
            return ChangeNotification.TransformPipeline.Create(new YuvConversion.YuvTransform(source.ColorDepth), source);
        }
        private YuvConversion() { }
        private class YuvTransform : ChangeNotification.IChangeListener
        {
            private double highest;
            private double middle;
            public YuvTransform(int colorDepth)
            {
                this.highest = ImageDataDescriptors.ColorLimits.HighestValues[colorDepth];
                this.middle = ImageDataDescriptors.ColorLimits.MiddleValues[colorDepth];
            }
            public void OnChanged(ChangeNotification.ColorValue source, ChangeNotification.ColorValue target)
            {
                source.Normalize(this.highest);
                target.First = 0.299 * source.First + 0.587 * source.Second + 0.114 * source.Third;
                // The U and V coefficients nearly cancel, each summing to within 0.00001 of 0.
                // Gray therefore gives chroma close to 0, and after the offset close to middle.
                target.Second = -0.14713 * source.First - 0.28886 * source.Second + 0.436 * source.Third;
                target.Third = 0.615 * source.First - 0.51498 * source.Second - 0.10001 * source.Third;
                target.Scale(this.highest);
                target.AddOffsets(0.0, this.middle, this.middle);
                target.Clamp(0.0, this.highest);
            }
        }
    }
}
