using System.Collections.Generic;

namespace ColorConversion
{
    /// <summary>
    /// Shared state of the display conversions of one image.
    /// </summary>
    internal sealed class DibCacheFactory
    {
        /// <summary>
        /// What the pixel processors of one image share: the converters already made, by colour
        /// space id and profile, so each is made once.
        /// </summary>
        internal sealed class CacheSource
        {
            private readonly Dictionary<object, ImageTransforms.ColorConverter> converters = new Dictionary<object, ImageTransforms.ColorConverter>();

            public Dictionary<object, ImageTransforms.ColorConverter> Converters
            {
                get { return converters; }
            }
        }
    }
}
