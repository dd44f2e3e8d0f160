/*
 * Maps a target value store kind to one of three RowCodec implementations, built either from a
 * sample count or from a ColumnCodec table; RowCodec uses it when the source samples are stored as
 * bytes. Any other kind raises a PARAMETER_HAS_INVALID_VALUE error that carries the kind's integer
 * value.
 */
using System;
using ImageGear.Core;

namespace App.Imaging.Buffers
{
    internal sealed class PackerFactory
    {
        /// <summary>
        /// The private constructor leaves only the static methods usable.
        /// </summary>
        private PackerFactory() 
        {
        }

        public static RowCodec CreateCodec(ImageTransforms.RasterHelper.ValueStoreKind kind, int size)
        {
            switch (kind)
            {
                case ImageTransforms.RasterHelper.ValueStoreKind.BYTE:
                    return new ByteBufferAdapter(size);
                case ImageTransforms.RasterHelper.ValueStoreKind.SHORT:
                    return new PixelBuffers.Int16ByteBuffer(size);
                case ImageTransforms.RasterHelper.ValueStoreKind.INT:
                    return new PixelBuffers.Int32ByteBuffer(size);
                default:
                    ImGearException.ThrowError(ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE, App.Strings.StringDecoder.Decode(492986940), (int)kind);
                    // Reached only if ThrowError returns instead of throwing, in which case
                    // callers receive null.
                    return null;
            }
        }

        /// <summary>
        /// Same choice as CreateCodec, but the table is handed to each constructor in place of a
        /// count.
        /// </summary>
        public static RowCodec CreateCodecWithTable(ImageTransforms.RasterHelper.ValueStoreKind kind, App.Flags.ColumnCodec table)
        {
            switch (kind)
            {
                case ImageTransforms.RasterHelper.ValueStoreKind.BYTE:
                    return new ByteBufferAdapter(table);
                case ImageTransforms.RasterHelper.ValueStoreKind.SHORT:
                    return new PixelBuffers.Int16ByteBuffer(table);
                case ImageTransforms.RasterHelper.ValueStoreKind.INT:
                    return new PixelBuffers.Int32ByteBuffer(table);
                default:
                    ImGearException.ThrowError(ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE, StringDecoding.StringDecoder5.GetString(492986914), (int)kind);
                    return null;
            }
        }
    }
}
