using System;
namespace ColorSpaces
{
    /// <summary>
    /// Converts HSL, stored as hue, lightness and saturation fractions scaled to the bit depth,
    /// back to RGB.
    /// </summary>
    internal sealed class HslToRgbConversion
    {
        public static ImageResampling.ColorTransform CreateHslToRgb(App.Flags.ColorConverter.ImageSource source)
        {
            return ChangeNotification.TransformPipeline.Create(new HslToRgbConversion.HslToRgbTransform(source.ColorDepth), source);
        }
        private HslToRgbConversion() { }
        private class HslToRgbTransform : ChangeNotification.IChangeListener
        {
            private double highest;
            public HslToRgbTransform(int colorDepth)
            {
                this.highest = ImageDataDescriptors.ColorLimits.HighestValues[colorDepth];
            }
            public void OnChanged(ChangeNotification.ColorValue source, ChangeNotification.ColorValue target)
            {
                source.Normalize(this.highest);
                double hue = source.First, lightness = source.Second, saturation = source.Third;
                if (saturation == 0d)
                {
                    // Greys carry no hue.
                    target.First = target.Second = target.Third = lightness;
                }
                else
                {
                    double q = (lightness <= 0.5) ? lightness * (1d + saturation) : lightness + saturation - lightness * saturation;
                    double p = 2d * lightness - q;
                    target.First = HueToChannel(p, q, hue + 1d / 3d);
                    target.Second = HueToChannel(p, q, hue);
                    target.Third = HueToChannel(p, q, hue - 1d / 3d);
                }
                target.Scale(this.highest);
                target.AddOffsets(0.5, 0.5, 0.5);
                target.Clamp(0d, this.highest);
            }
            /// <summary>
            /// The channel value at a hue position given as a fraction of a turn.
            /// </summary>
            private static double HueToChannel(double p, double q, double hue)
            {
                if (hue < 0d)
                {
                    hue += 1d;
                }
                if (hue > 1d)
                {
                    hue -= 1d;
                }
                if (hue < 1d / 6d)
                {
                    return p + (q - p) * 6d * hue;
                }
                if (hue < 0.5)
                {
                    return q;
                }
                if (hue < 2d / 3d)
                {
                    return p + (q - p) * (2d / 3d - hue) * 6d;
                }
                return p;
            }
        }
    }
}
