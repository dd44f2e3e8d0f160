/*
 * Converts an RGB color value into L*a*b* through a pipeline built around a listener that holds
 * the depth's maximum and middle values. OnChanged passes the normalized channels through a linear
 * matrix to get x, y and z, then applies a piecewise curve. It forms L, a and b from the curved
 * values and maps them into the depth's range, centering a and b on the middle value.
 */
using System;
namespace ColorSpaces
{
    internal sealed class LabConversion
    {
        public static ImageResampling.ColorTransform CreateLab(App.Flags.ColorConverter.ImageSource source)
        {
            return ChangeNotification.TransformPipeline.Create(new LabConversion.LabTransform(source.ColorDepth), source);
        }
        private LabConversion() { }
        private class LabTransform : ChangeNotification.IChangeListener
        {
            private double middle;
            private double highest;
            public LabTransform(int colorDepth)
            {
                this.middle = ImageDataDescriptors.ColorLimits.MiddleValues[colorDepth];
                this.highest = ImageDataDescriptors.ColorLimits.HighestValues[colorDepth];
            }
            public void OnChanged(ChangeNotification.ColorValue source, ChangeNotification.ColorValue target)
            {
                source.Normalize(this.highest);
                double x = 0.431 * source.First + 0.342 * source.Second + 0.178 * source.Third;
                double y = 0.222 * source.First + 0.707 * source.Second + 0.071 * source.Third;
                double z = 0.02 * source.First + 0.13 * source.Second + 0.939 * source.Third;
                // Dividing by these makes white (1, 1, 1) give x = y = z = 1, since its raw sums
                // are 0.951, 1.0 and 1.089.
                x /= 0.951;
                z /= 1.089;
                // White yields L = 100 and a = b = 0, and black yields 116 * LabCurve(0) - 16 = 0.
                target.First = 116d * LabCurve(y) - 16d;
                target.Second = 500d * (LabCurve(x) - LabCurve(y));
                target.Third = 200d * (LabCurve(y) - LabCurve(z));
                // L is divided by 100 and a and b by 256 before scaling. The middle offset then
                // shifts the signed a and b so that zero chroma sits at the middle value.
                target.DivideBy(100.0, 256.0, 256.0);
                target.Scale(this.highest);
                target.AddOffsets(0.0, this.middle, this.middle);
                target.Clamp(0.0, this.highest);
            }
            private static double LabCurve(double value)
            {
                // Above the small cutoff the curve is a cube root, and at or below it a linear
                // segment is used.
                if (0.008856 < value)
                {
                    return System.Math.Pow(value, 0.3333333333333333);
                }
                return 7.787 * value + 0.13793103448275862;
            }
        }
    }
}
