/*
 * Converts a row between a run list and a two-level sample buffer. runs[0] holds the used length
 * of the list and boundary positions follow from runs[1]; runs ending at odd indices hold
 * highestValue and those at even indices hold 0, so a row always opens with a highestValue run,
 * possibly empty. Attach must come first, since it binds the run array and sizes the buffer.
 */
namespace App.Imaging.Buffers
{
    internal sealed class ScanlineCodec : RowCodec
    {
        private PixelBuffer pixels;
        private int[] runs;
        private readonly uint middleValue;
        private readonly uint highestValue;

        public ScanlineCodec(PixelBuffer pixels, int depthIndex)
        {
            this.pixels = pixels;
            middleValue = ImageDataDescriptors.ColorLimits.MiddleValues[depthIndex];
            highestValue = ImageDataDescriptors.ColorLimits.HighestValues[depthIndex];
        }

        public override ImageGear.Core.ImGearArrayRef ArrayRef
        {
            get
            {
                return pixels.ArrayRef;
            }
        }

        public override void Attach(ImageGear.Core.ImGearArrayRef array, int length)
        {
            runs = (int[])array.Content;
            pixels.Length = length;
        }

        public override void Decode()
        {
            // A blank run list fills the whole row with ValueOf(WhiteColor): highestValue if
            // WhiteColor is odd, otherwise 0.
            if (ImageTransforms.RasterHelper.IsBlank(runs))
            {
                pixels.Fill(0, pixels.Length, ValueOf(ImageScaling.BinaryDib.WhiteColor));
                return;
            }

            int position = 0;
            int index = 1;

            while (position < pixels.Length)
            {
                pixels.Fill(position, runs[index] - position, ValueOf(index));
                position = runs[index++];
            }
        }

        public override void Encode()
        {
            int position = 0;
            int index = 1;

            while (position < pixels.Length)
            {
                // With highestValue 255 and middleValue 128, samples 200,210,30,40,220 quantize to
                // 1,1,0,0,1, giving boundaries 2 and 4, then 5 three times, and runs[0] = 6.
                if (ParityOf(index) != QuantizeBit(pixels[position]))
                {
                    runs[index++] = position;
                }
                position++;
            }

            runs[index++] = pixels.Length;
            runs[index++] = pixels.Length;
            runs[index++] = pixels.Length;
            runs[0] = index;
        }

        private static uint ParityOf(int value)
        {
            return (uint)(value & 1);
        }

        private uint ValueOf(int value)
        {
            return highestValue * ParityOf(value);
        }

        private uint QuantizeBit(uint value)
        {
            return (value + middleValue) / highestValue;
        }
    }

    internal sealed class RowCodecFactory
    {
        private RowCodecFactory()
        {
        }

        public static RowCodec Create(ImageTransforms.RasterHelper.ValueStoreKind kind, int depthIndex)
        {
            PixelBuffer buffer = PixelBuffer.Create(kind);
            return new ScanlineCodec(buffer, depthIndex);
        }
    }
}
