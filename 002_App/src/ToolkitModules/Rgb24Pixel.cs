/*
 * Describes a 24-bit RGB channel buffer over an image area, with or without a caller-supplied byte
 * array.
 */
namespace ToolkitModules
{
    using ImageGear.Core;

    internal class Rgb24Pixel : App.Contrast.ChannelBuffer
    {
        public Rgb24Pixel(int width, int height, int offset, int stride) : base(width, height, 0x18, null, null, offset, stride)
        {
        }

        public Rgb24Pixel(int width, int height, byte[] data, int offset, int stride) : base(width, height, 0x18, null, data, offset, stride)
        {
        }

        /// <summary>
        /// Three 8-bit channels, matching the 0x18 (24) bits per pixel passed to the base.
        /// </summary>
        public static readonly int[] Channels = new int[]
{
            8,
            8,
            8,
        };
    }
}
