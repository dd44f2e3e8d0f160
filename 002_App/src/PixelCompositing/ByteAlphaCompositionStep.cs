using Compositing;

namespace PixelCompositing
{
    internal sealed class ByteAlphaCompositionStep : ByteCompositionBase
    {
        public ByteAlphaCompositionStep(int first, int second, int third, int fourth, int colorDepth)
            : base(first, second, third, fourth, colorDepth)
        {
        }

        /// <summary>
        /// Matches the byte step but calls ScaleRounded instead of ScaleAndAdd. Channels before the alpha
        /// slot are written, and the alpha slot and any later slots are stepped over.
        /// </summary>
        protected override void PrepareSource()
        {
            byte[] source = (byte[])source_.Content;
            byte[] composition = (byte[])composition_.Content;
            int skip = sourcePixelSize_ - sourceAlphaIndex_;
            int sourceIndex = source_.Offset;
            int compositionIndex = composition_.Offset;
            int remaining = compositionLength_;
            uint alpha = default(uint);
            // Runs once per pixel. A zero length writes nothing.
            while (remaining-- != 0)
            {
                alpha = source[sourceIndex + sourceAlphaIndex_];
                for (int channel = sourceAlphaIndex_ - 1; channel >= 0; channel--)
                {
                    // Only the low 8 bits of the uint result are stored.
                    composition[compositionIndex++] = (byte)alphaManipulator_.ScaleRounded(source[sourceIndex++], alpha);
                }
                // skip equals the pixel size minus the alpha index. With 4 and 3 it is 1.
                compositionIndex += skip;
                sourceIndex += skip;
            }
        }
    }
}
