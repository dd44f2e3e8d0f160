/*
 * Converts a YCbCr color value back to RGB in the channel's own range. The middle offset is taken
 * off both chroma channels so they are signed again. The inverse coefficients then rebuild R, G
 * and B, which are clamped to the depth's maximum.
 */
using System;
namespace ColorSpaces
{
    internal sealed class YCbCrToRgbConversion
    {
        public static ImageResampling.ColorTransform CreateYCbCrToRgb(App.Flags.ColorConverter.ImageSource source)
        {
            return ChangeNotification.TransformPipeline.Create(new YCbCrToRgbConversion.YCbCrToRgbTransform(source.ColorDepth), source);
        }
        private YCbCrToRgbConversion() { }
        private class YCbCrToRgbTransform : ChangeNotification.IChangeListener
        {
            private double highest;
            private double middle;
            public YCbCrToRgbTransform(int colorDepth)
            {
                this.highest = ImageDataDescriptors.ColorLimits.HighestValues[colorDepth];
                this.middle = ImageDataDescriptors.ColorLimits.MiddleValues[colorDepth];
            }
            public void OnChanged(ChangeNotification.ColorValue source, ChangeNotification.ColorValue target)
            {
                // Without this step a gray input, whose chroma sits at middle, would come out
                // tinted; after it, zero chroma gives R = G = B = Y.
                source.SubtractOffsets(0.0, this.middle, this.middle);
                // R depends only on Cr (Third) and B only on Cb (Second), while G uses both.
                target.First = source.First + 1.402 * source.Third;
                target.Second = source.First - 0.34414 * source.Second - 0.71414 * source.Third;
                target.Third = source.First + 1.772 * source.Second;
                target.Clamp(0.0, this.highest);
            }
        }
    }
}
