/*
 * Holds pixel samples in a 16-bit array behind the PixelBuffer interface and treats them as
 * unsigned: writes keep the low 16 bits and reads go through ushort, so 40000 is stored as the bit
 * pattern of -25536 and read back as 40000. Setting Length to a new size replaces the array with a
 * zeroed one.
 */
using ImageGear.Core;

namespace App.Imaging.Buffers
{
    internal sealed class ShortPixelBuffer : PixelBuffer
    {
        private short[] values = new short[0];

        public ShortPixelBuffer()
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
                    values = new short[value];
                }
            }
        }

        public override uint this [int index]
        {
            get
            {
                return (ushort)values [index];
            }

            set
            {
                values [index] = (short)(ushort)value;
            }
        }

        public override void Fill(int start, int count, uint value)
        {
            App.Imaging.ArrayHelper.Fill(values, start, count, (short)(ushort)value);
        }
    }
}
