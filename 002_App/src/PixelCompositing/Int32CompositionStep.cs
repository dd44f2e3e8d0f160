namespace PixelCompositing
{
    internal sealed class Int32CompositionStep : IntCompositionBase
    {
        public Int32CompositionStep(int first, int second, int third, int fourth, int colorDepth)
            : base(first, second, third, fourth, colorDepth)
        {
        }

        /// <summary>
        /// This is the 32-bit variant of the premultiplying step. Reading through uint makes negative ints
        /// count as large unsigned values. For example, -1 becomes 0xFFFFFFFF.
        /// </summary>
        protected override void PrepareSource()
        {
            int[] source = (int[])source_.Content;
            int[] composition = (int[])composition_.Content;
            int skip = sourcePixelSize_ - sourceAlphaIndex_;
            int sourceIndex = source_.Offset;
            int compositionIndex = composition_.Offset;
            int remaining = compositionLength_;
            uint alpha = default(uint);
            // Runs once per pixel. A zero length writes nothing.
            while (remaining-- != 0)
            {
                alpha = (uint)source[sourceIndex + sourceAlphaIndex_];
                for (int channel = sourceAlphaIndex_ - 1; channel >= 0; channel--)
                {
                    // The cast back to int keeps all 32 bits of the result unchanged.
                    composition[compositionIndex++] = (int)alphaManipulator_.ScaleAndAdd((uint)source[sourceIndex++], alpha);
                }
                // This moves past the alpha slot and any slots after it, to the next pixel.
                compositionIndex += skip;
                sourceIndex += skip;
            }
        }
    }
}
