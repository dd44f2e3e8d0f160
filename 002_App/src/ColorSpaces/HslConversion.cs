/*
 * Converts one RGB color value into HSL for an image transform pipeline. The static factory wraps
 * a private listener in a pipeline, and that listener keeps the maximum channel value for the
 * source's color depth. The pipeline calls OnChanged with a source triple and a target triple. The
 * listener works out hue, lightness and saturation on a 0 to 1 basis, turns hue from degrees into
 * a fraction of a turn, and brings all three back to the depth's range.
 */
using System;
namespace ColorSpaces
{
    internal sealed class HslConversion
    {
        public static ImageResampling.ColorTransform CreateHsl(App.Flags.ColorConverter.ImageSource source)
        {
            // Each call builds a fresh transform sized for this source's color depth.
            return ChangeNotification.TransformPipeline.Create(new HslConversion.HslTransform(source.ColorDepth), source);
        }
        /// <summary>
        /// The private constructor keeps the class a holder for the factory only.
        /// </summary>
        private HslConversion() { }
        private class HslTransform : ChangeNotification.IChangeListener
        {
            private double highest;
            public HslTransform(int colorDepth)
            {
                // colorDepth must be a valid index into the limits table.
                this.highest = ImageDataDescriptors.ColorLimits.HighestValues[colorDepth];
            }
            public void OnChanged(ChangeNotification.ColorValue source, ChangeNotification.ColorValue target)
            {
                source.Normalize(this.highest);
                // The lightness and saturation formulas below assume channels on a 0 to 1 scale,
                // which is why Normalize runs first.
                double min = Math.Min(source.First, Math.Min(source.Second, source.Third));
                double max = Math.Max(source.First, Math.Max(source.Second, source.Third));
                target.First = 0d;
                target.Second = (max + min) / 2d;
                target.Third = 0d;
                // For a gray input max equals min, so hue and saturation stay 0 and only lightness
                // is set.
                if (max != min)
                {
                    target.Third = ((target.Second <= 0.5) ? (max - min) / (max + min) : ((max - min) / (2d - max - min)));
                    double delta = max - min;
                    // Ties go to the first matching channel. Example: (1, 0, 0.5) has its max in
                    // First, giving (0 - 0.5) / 1 = -0.5; times 60 that is -30, and the wrap below
                    // makes it 330 degrees.
                    if (source.First == max)
                    {
                        target.First = (source.Second - source.Third) / delta;
                    }
                    else if (source.Second == max)
                    {
                        target.First = 2d + (source.Third - source.First) / delta;
                    }
                    else if (source.Third == max)
                    {
                        target.First = 4d + (source.First - source.Second) / delta;
                    }
                    target.First *= 60d;
                    if (target.First < 0d)
                    {
                        target.First += 360d;
                    }
                }
                // Hue becomes a fraction of a full turn, so pure green at 120 degrees becomes 1/3
                // before scaling.
                target.First /= 360d;
                target.Scale(this.highest);
                target.Clamp(0d, this.highest);
            }
        }
    }
}
