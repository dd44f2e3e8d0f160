/*
 * Defines the sample store that codecs use through uint values whatever the element width, and
 * picks the concrete store for a value store kind. Create returns a new byte, short or int buffer,
 * and any other kind raises PARAMETER_HAS_INVALID_VALUE.
 */
using ImageGear.Core;

namespace App.Imaging.Buffers
{
    internal abstract class PixelBuffer
    {
        protected PixelBuffer()
        {
        }

        public static PixelBuffer Create(ImageTransforms.RasterHelper.ValueStoreKind kind)
        {
            switch (kind)
            {
                case ImageTransforms.RasterHelper.ValueStoreKind.BYTE:
                    return new BytePixelBuffer();
                case ImageTransforms.RasterHelper.ValueStoreKind.SHORT:
                    return new ShortPixelBuffer();
                case ImageTransforms.RasterHelper.ValueStoreKind.INT:
                    return new IntBuffer();
                default:
                    ImGearException.ThrowError(ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE, StringDecoding.StringDecoder2.DecodeString(492986919), (int)kind);
                    return null;
            }
        }

        public abstract ImGearArrayRef ArrayRef { 
            get; 
        }

        /// <summary>
        /// In the byte and short stores, setting a different length allocates a fresh zeroed array,
        /// so callers set it before writing samples.
        /// </summary>
        public abstract int Length {
            get;
            set;
        }

        public abstract uint this[int index] {
            get;
            set;
        }

        public abstract void Fill(int start, int count, uint value);
    }
}
