/*
 * Converts a YUV color value back to RGB, mirroring the forward YUV listener in reverse. The
 * middle offset is removed from U and V and all channels are normalized. The inverse coefficients
 * rebuild R, G and B, and the result is scaled to the depth's range and clamped.
 */
using System;
namespace ColorSpaces
{
    internal sealed class YuvToRgbConversion
    {
        public static ImageResampling.ColorTransform CreateYuvToRgb(App.Flags.ColorConverter.ImageSource source)
        {
            return ChangeNotification.TransformPipeline.Create(new YuvToRgbConversion.YuvToRgbTransform(source.ColorDepth), source);
        }
        private YuvToRgbConversion() { }
        private class YuvToRgbTransform : ChangeNotification.IChangeListener
        {
            private double highest;
            private double middle;
            public YuvToRgbTransform(int colorDepth)
            {
                this.highest = ImageDataDescriptors.ColorLimits.HighestValues[colorDepth];
                this.middle = ImageDataDescriptors.ColorLimits.MiddleValues[colorDepth];
            }
            public void OnChanged(ChangeNotification.ColorValue source, ChangeNotification.ColorValue target)
            {
                // Removing the offset must come before Normalize, since the forward path added it
                // after scaling.
                source.SubtractOffsets(0.0, this.middle, this.middle);
                source.Normalize(this.highest);
                // With U = V = 0 each output equals Y, so gray survives the round trip. R uses
                // only V and B uses only U.
                target.First = source.First + 1.13983 * source.Third;
                target.Second = source.First - 0.39465 * source.Second - 0.5806 * source.Third;
                target.Third = source.First + 2.03211 * source.Second;
                target.Scale(this.highest);
                target.Clamp(0.0, this.highest);
            }
        }
    }
}
