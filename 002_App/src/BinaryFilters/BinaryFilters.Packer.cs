/*
 * Converts sample values between bit depths; Create picks an implementation from the two depths.
 */
namespace BinaryFilters
{
    internal abstract class Packer 
    {
        public abstract uint Encode(uint value);
        public abstract uint Decode(uint value);

        protected Packer()
        {
        }

        public static Packer Create(int sourceBits, int targetBits)
        {
            if (sourceBits == targetBits)
            {
                return new Blending.IdentityTransform();
            }

            // E.g. 16 to 24 bits sums to 40 and gets FixedPointInterpolator, while 8 to 16 sums to
            // 24 and gets LinearTransform.
            if (sourceBits + targetBits >= 32)
            {
                return new Blending.FixedPointInterpolator(sourceBits, targetBits);
            }

            return new Blending.LinearTransform(sourceBits, targetBits);
        }
    }
}
