/*
 * Holds pixel samples in a byte array behind the PixelBuffer interface, so each uint written keeps
 * only its low 8 bits. Setting Length to a new size replaces the array with a zeroed one and drops
 * earlier samples, while ArrayRef wraps whichever array is current.
 */
using ImageGear.Core;

namespace App.Imaging.Buffers
{
    internal sealed class BytePixelBuffer : PixelBuffer
    {
        private byte[] values = new byte[0];

        public BytePixelBuffer()
        {
        }

        public override ImGearArrayRef ArrayRef
        {
            get
            {
                return new ImGearArrayRef(values);
            }
        }

        public override int Length
        {
            get
            {
                return values.Length;
            }

            set
            {
                if (values.Length != value)
                {
                    // An unchanged length keeps the existing array and its samples.
                    values = new byte[value];
                }
            }
        }

        public override uint this [int index]
        {
            get
            {
                return values [index];
            }

            set
            {
                values [index] = (byte)value;
            }
        }

        public override void Fill(int start, int count, uint value)
        {
            App.Imaging.ArrayHelper.Fill(values, start, count, (byte)value);
        }
    }
}
