/*
 * Converts an RGB color value to YCbCr directly in the channel's own range, with no normalizing.
 * Luma is a weighted sum, and the two chroma channels are signed differences shifted up by the
 * depth's middle value. All three results are clamped to the depth's range.
 */
using System;
namespace ColorSpaces
{
    internal sealed class YCbCrConversion
    {
        public static ImageResampling.ColorTransform CreateYCbCr(App.Flags.ColorConverter.ImageSource source)
        {
            return ChangeNotification.TransformPipeline.Create(new YCbCrConversion.YCbCrTransform(source.ColorDepth), source);
        }
        private YCbCrConversion() { }
        private class YCbCrTransform : ChangeNotification.IChangeListener
        {
            private double highest;
            private double middle;
            public YCbCrTransform(int colorDepth)
            {
                this.highest = ImageDataDescriptors.ColorLimits.HighestValues[colorDepth];
                this.middle = ImageDataDescriptors.ColorLimits.MiddleValues[colorDepth];
            }
            public void OnChanged(ChangeNotification.ColorValue source, ChangeNotification.ColorValue target)
            {
                // The luma weights sum to 1, so a gray input (v, v, v) gives Y = v.
                target.First = 0.299 * source.First + 0.587 * source.Second + 0.114 * source.Third;
                // Each set of chroma coefficients sums to 0, so gray gives Cb = Cr = middle.
                target.Second = -0.1687 * source.First - 0.3313 * source.Second + 0.5 * source.Third + this.middle;
                target.Third = 0.5 * source.First - 0.4187 * source.Second - 0.0813 * source.Third + this.middle;
                target.Clamp(0.0, this.highest);
            }
        }
    }
}
