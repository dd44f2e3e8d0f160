using System;
namespace ColorSpaces
{
    internal sealed class YiqToRgbConversion
    {
        public static ImageResampling.ColorTransform CreateYiqToRgb(App.Flags.ColorConverter.ImageSource source)
        {
            return ChangeNotification.TransformPipeline.Create(new YiqToRgbConversion.YiqToRgbTransform(source.ColorDepth), source);
        }
        private YiqToRgbConversion() { }
        private class YiqToRgbTransform : ChangeNotification.IChangeListener
        {
            private double highest;
            private double middle;
            public YiqToRgbTransform(int colorDepth)
            {
                this.highest = ImageDataDescriptors.ColorLimits.HighestValues[colorDepth];
                this.middle = ImageDataDescriptors.ColorLimits.MiddleValues[colorDepth];
            }
            public void OnChanged(ChangeNotification.ColorValue source, ChangeNotification.ColorValue target)
            {
                // Raw values as in the forward conversion; I and Q are recentred on zero first.
                source.SubtractOffsets(0.0, this.middle, this.middle);
                target.First = source.First + 0.956 * source.Second + 0.621 * source.Third;
                target.Second = source.First - 0.272 * source.Second - 0.647 * source.Third;
                target.Third = source.First - 1.106 * source.Second + 1.703 * source.Third;
                target.AddOffsets(0.5, 0.5, 0.5);
                target.Clamp(0.0, this.highest);
            }
        }
    }
}
