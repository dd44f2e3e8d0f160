using System;
namespace ColorSpaces
{
    internal sealed class YiqConversion
    {
        public static ImageResampling.ColorTransform CreateYiq(App.Flags.ColorConverter.ImageSource source)
        {
            return ChangeNotification.TransformPipeline.Create(new YiqConversion.YiqTransform(source.ColorDepth), source);
        }
        private YiqConversion() { }
        private class YiqTransform : ChangeNotification.IChangeListener
        {
            private double highest;
            private double middle;
            public YiqTransform(int colorDepth)
            {
                this.highest = ImageDataDescriptors.ColorLimits.HighestValues[colorDepth];
                this.middle = ImageDataDescriptors.ColorLimits.MiddleValues[colorDepth];
            }
            public void OnChanged(ChangeNotification.ColorValue source, ChangeNotification.ColorValue target)
            {
                // Uses raw values with no Normalize, as in YCbCr.
                target.First = 0.299 * source.First + 0.587 * source.Second + 0.114 * source.Third;
                target.Second = 0.596 * source.First - 0.274 * source.Second - 0.322 * source.Third + this.middle;
                target.Third = 0.212 * source.First - 0.523 * source.Second + 0.311 * source.Third + this.middle;
                target.Clamp(0.0, this.highest);
            }
        }
    }
}
