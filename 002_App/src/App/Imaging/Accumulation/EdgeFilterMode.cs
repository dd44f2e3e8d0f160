namespace App.Imaging.Accumulation
{
    /// <summary>
    /// How ConvolutionFilter.ApplySeparableFilter combines the smoothed value with the source
    /// sample: RAW writes the smoothed value, EDGE_ENHANCE adds the scaled difference from it
    /// (unsharp masking), EDGE_MAP adds the magnitude of a negative difference instead.
    /// </summary>
    internal enum EdgeFilterMode
    {
        RAW,
        EDGE_ENHANCE,
        EDGE_MAP
    }
}
