/*
 * Converts an L*a*b* color value back to RGB by undoing the forward Lab steps in reverse order.
 * The middle offset comes off a and b, and the channels are normalized and stretched back to L in
 * 0..100 and a and b in units of 256. The curve is then inverted to get x, y and z. A matrix turns
 * these into RGB, which is scaled to the depth's range and clamped.
 */
using System;
namespace ColorSpaces
{
    internal sealed class LabToRgbConversion
    {
        public static ImageResampling.ColorTransform CreateLabToRgb(App.Flags.ColorConverter.ImageSource source)
        {
            return ChangeNotification.TransformPipeline.Create(new LabToRgbConversion.LabToRgbTransform(source.ColorDepth), source);
        }
        private LabToRgbConversion() { }
        private class LabToRgbTransform : ChangeNotification.IChangeListener
        {
            private double highest;
            private double middle;
            public LabToRgbTransform(int colorDepth)
            {
                this.highest = ImageDataDescriptors.ColorLimits.HighestValues[colorDepth];
                this.middle = ImageDataDescriptors.ColorLimits.MiddleValues[colorDepth];
            }
            public void OnChanged(ChangeNotification.ColorValue source, ChangeNotification.ColorValue target)
            {
                // The offsets must come off before normalizing, mirroring the forward path where
                // they were added after scaling.
                source.SubtractOffsets(0.0, this.middle, this.middle);
                source.Normalize(this.highest);
                source.MultiplyBy(100.0, 256.0, 256.0);
                // L = 100 gives fy = 1 and y = 1, and a and b then shift fy up or down to get x
                // and z.
                double fy = (source.First + 16d) / 116d;
                double y = InverseLabCurve(fy);
                // Multiplying by these constants restores the white-point division done on the
                // forward path.
                double x = InverseLabCurve(source.Second / 500d + fy) * 0.951;
                double z = InverseLabCurve(fy - source.Third / 200d) * 1.089;
                // The matrix maps x, y and z back to RGB on a 0 to 1 scale. Out-of-gamut results
                // can fall below 0 or above 1 and are cut off by the clamp.
                target.First = 3.063 * x - 1.393 * y - 0.476 * z;
                target.Second = -0.969 * x + 1.876 * y + 0.042 * z;
                target.Third = 0.068 * x - 0.229 * y + 1.069 * z;
                target.Scale(this.highest);
                target.AddOffsets(0.5, 0.5, 0.5);
                target.Clamp(0.0, this.highest);
            }
            private static double InverseLabCurve(double value)
            {
                // Each branch inverts the matching branch of LabCurve: the cube undoes the cube
                // root, and the linear form undoes the linear segment.
                if (!(value <= 0.206893034423))
                {
                    return value * value * value;
                }
                return (value - 0.13793103448275862) / 7.787;
            }
        }
    }
}
