/*
 * Picks a composition step by the source's value store. Int, short and byte stores each get the
 * matching step class, built from the four index arguments and the source's color depth.
 * Validation runs first, and any other store kind returns null, so callers must handle a null
 * result.
 */
using App.Compositing.Writers;
using App.Flags;
using ImageTransforms;

namespace PixelCompositing
{
    internal sealed class CompositorFactory
    {
        /// <summary>
        /// With a private constructor the class cannot be instantiated, so only the static Create
        /// is used.
        /// </summary>
        private CompositorFactory()
        {
        }

        public static CompositionStep Create(App.Flags.ColorConverter.ImageSource source, int first, int second, int third, int fourth)
        {
            SourceValidator.Validate(source);
            switch (source.ValueStore)
            {
                case RasterHelper.ValueStoreKind.INT:
                    return new Int32CompositionStep(first, second, third, fourth, source.ColorDepth);
                case RasterHelper.ValueStoreKind.SHORT:
                    return new ShortCompositionStep(first, second, third, fourth, source.ColorDepth);
                case RasterHelper.ValueStoreKind.BYTE:
                    return new ByteCompositionStep(first, second, third, fourth, source.ColorDepth);
                default:
                    return null;
            }
        }
    }
}
