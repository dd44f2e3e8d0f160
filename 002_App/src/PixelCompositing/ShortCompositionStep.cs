/*
 * Runs the same per-pixel loop as the byte step over short arrays, writing each channel before
 * alpha, combined with that pixel's alpha through ScaleAndAdd. The samples are read as unsigned
 * 16-bit values and written back as shorts.
 */
namespace PixelCompositing
{
    internal sealed class ShortCompositionStep : CompositionBase
    {
        public ShortCompositionStep(int first, int second, int third, int fourth, int colorDepth)
            : base(first, second, third, fourth, colorDepth)
        {
        }

        protected override void PrepareSource()
        {
            short[] source = (short[])source_.Content;
            short[] composition = (short[])composition_.Content;
            int skip = sourcePixelSize_ - sourceAlphaIndex_;
            int sourceIndex = source_.Offset;
            int compositionIndex = composition_.Offset;
            int remaining = compositionLength_;
            uint alpha = default(uint);
            while (remaining-- != 0)
            {
                // Casting through ushort reads stored shorts as 0 to 65535, so a stored -1 gives
                // an alpha of 65535.
                alpha = (ushort)source[sourceIndex + sourceAlphaIndex_];
                for (int channel = sourceAlphaIndex_ - 1; channel >= 0; channel--)
                {
                    // The ushort cast keeps only the low 16 bits of the result before it is
                    // reinterpreted as short, so 65535 is stored as -1.
                    composition[compositionIndex++] = (short)(ushort)alphaManipulator_.ScaleAndAdd((ushort)source[sourceIndex++], alpha);
                }
                compositionIndex += skip;
                sourceIndex += skip;
            }
        }
    }
}
