using System;
using ImageGear.Core;
namespace ChangeNotification
{
    /// <summary>
    /// Runs a listener over every pixel: the first three samples of each source pixel go in, and
    /// the three values it leaves in the target are stored cut to whole numbers.
    /// </summary>
    internal sealed class TransformPipeline : ImageResampling.ColorTransform
    {
        private readonly IChangeListener listener;
        private readonly ColorValue source = new ColorValue();
        private readonly ColorValue target = new ColorValue();

        private TransformPipeline(IChangeListener listener)
        {
            this.listener = listener;
        }

        public static ImageResampling.ColorTransform Create(IChangeListener listener, App.Flags.ColorConverter.ImageSource source)
        {
            // Every conversion works on samples of source.ColorDepth, which its listener already
            // holds; the storage kind is read from the buffers themselves.
            return new TransformPipeline(listener);
        }

        public override void Convert(ImGearArrayRef sourceRow, int sourcePixelSize, ImGearArrayRef targetRow, int targetPixelSize, int count)
        {
            Array input = sourceRow.Content, output = targetRow.Content;
            int s = sourceRow.Offset, t = targetRow.Offset;
            for (int i = 0; i < count; i++, s += sourcePixelSize, t += targetPixelSize)
            {
                this.source.First = ReadSample(input, s);
                this.source.Second = ReadSample(input, s + 1);
                this.source.Third = ReadSample(input, s + 2);
                this.target.First = this.target.Second = this.target.Third = 0d;
                this.listener.OnChanged(this.source, this.target);
                WriteSample(output, t, (uint)this.target.First);
                WriteSample(output, t + 1, (uint)this.target.Second);
                WriteSample(output, t + 2, (uint)this.target.Third);
            }
        }
    }
}
