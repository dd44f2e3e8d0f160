/*
 * Chooses how a row of samples is converted between a source layout given as per-entry bit depths
 * and a target value store kind. CreateRowCodec passes the source depths as the target depths, and
 * CreateRowCodecFromTable then tests four cases in order: a store kind of 0 yields a ScanlineCodec
 * from RowCodecFactory, differing depth arrays yield a table-driven codec, equal depths with equal
 * kinds yield a pass-through codec, and anything else yields a size-based codec picked by both
 * kinds. A codec is bound to outside data with Attach before Encode or Decode runs.
 */
using ImageGear.Core;

namespace App.Imaging.Buffers
{
    internal abstract class RowCodec
    {
        public static RowCodec CreateRowCodec(int[] depths, ImageTransforms.RasterHelper.ValueStoreKind targetKind)
        {
            return CreateRowCodecFromTable(depths, targetKind, depths);
        }

        public static RowCodec CreateRowCodecFromTable(int[] depths, ImageTransforms.RasterHelper.ValueStoreKind targetKind, int[] targetDepths)
        {
            // This test comes before the depth comparison, so it wins even when the depths differ;
            // only targetDepths[0] is used, as the depth index for the ScanlineCodec, and an empty
            // targetDepths array fails here.
            if (ImageTransforms.RasterHelper.GetStoreKind(depths) == 0)
            {
                return RowCodecFactory.Create(targetKind, targetDepths[0]);
            }

            ImageTransforms.RasterHelper.ValueStoreKind sourceKind = ImageTransforms.RasterHelper.GetStoreKind(depths);
            // Any nonzero Compare result counts as a mismatch, e.g. depths {8,8,8} against
            // {16,16,16}; the table takes the target depths first and the source depths second.
            if (App.Imaging.ArrayHelper.Compare(depths, targetDepths) != 0)
            {
                return CreateRowCodecWithTable(sourceKind, targetKind, new App.Flags.ColumnCodec(targetDepths, depths));
            }

            if (targetKind == sourceKind)
            {
                return new App.Flags.PassThroughRowCodec();
            }

            // The size is the number of depth entries, e.g. 3 for {8,8,8}.
            return CreateRowCodecSized(sourceKind, targetKind, depths.Length);
        }

        public static RowCodec CreateRowCodecSized(ImageTransforms.RasterHelper.ValueStoreKind sourceKind, ImageTransforms.RasterHelper.ValueStoreKind targetKind, int size)
        {
            switch (sourceKind)
            {
                case ImageTransforms.RasterHelper.ValueStoreKind.BYTE:
                    return PackerFactory.CreateCodec(targetKind, size);
                case ImageTransforms.RasterHelper.ValueStoreKind.SHORT:
                    return PixelBuffers.PixelBufferFactory2.CreateFromSize(targetKind, size);
                case ImageTransforms.RasterHelper.ValueStoreKind.INT:
                    return PixelBuffers.PixelBufferFactory.Create(targetKind, size);
                default:
                    ImGearException.ThrowError(ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE, StringDecoding.StringDecryptor2.GetDecodedString(492986912), (int)sourceKind);
                    return null;
            }
        }

        public static RowCodec CreateRowCodecWithTable(ImageTransforms.RasterHelper.ValueStoreKind sourceKind, ImageTransforms.RasterHelper.ValueStoreKind targetKind, App.Flags.ColumnCodec table)
        {
            switch (sourceKind)
            {
                case ImageTransforms.RasterHelper.ValueStoreKind.BYTE:
                    return PackerFactory.CreateCodecWithTable(targetKind, table);
                case ImageTransforms.RasterHelper.ValueStoreKind.SHORT:
                    return PixelBuffers.PixelBufferFactory2.CreateFromSource(targetKind, table);
                case ImageTransforms.RasterHelper.ValueStoreKind.INT:
                    return PixelBuffers.PixelBufferFactory.CreateForCodec(targetKind, table);
                default:
                    ImGearException.ThrowError(ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE, App.Strings.StringDecoder.Decode(492986941), (int)sourceKind);
                    return null;
            }
        }

        public abstract ImGearArrayRef ArrayRef
        {
            get;
        }

        public abstract void Attach(ImGearArrayRef array, int length);

        public abstract void Encode();
        public abstract void Decode();

        protected RowCodec()
        {
        }
    }
}
