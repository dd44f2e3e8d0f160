/*
 * Base for index-mapping interpolators. After base.Resample runs, it records the threshold and
 * neighborhood size and lets the subclass prepare neighborhoods. It then picks infill color tables
 * for each clip column and calls the subclass's ApplyPalette when the image palette changes.
 */
using System.Runtime.CompilerServices;
using ImageGear.Core;
using ImageGear.Processing;
using ImageResampling;

namespace FormatCapabilities;

internal abstract class InterpolationContext : IndexMapper
{
    public ImGearRGBQuad[] m_InterpolatedPalette;

    protected ImGearRGBQuad[] m_Palette;

    public int[] m_NeigsInfill;

    /// <summary>
    /// For each clip column, these hold a reference to one row of m_InfillColorTable chosen in
    /// AssignInfillTables: Small from slot 0 or 1, Large from slot 2 or 3.
    /// </summary>
    public int[][] SmallNeigsColors;

    public int[][] LargeNeigsColors;

    protected int[][] m_InfillColorTable = new int[4][];

    /// <summary>
    /// These stay at -1 until Resample sets them, and GetThreshold also returns -1 for options
    /// without a threshold.
    /// </summary>
    public int m_Threshold = -1;

    public int m_NeigWidth = -1;

    public int m_NeigHeight = -1;

    protected static readonly ImGearRGBQuad[] s_DefaultPalette = ImageScaling.PaletteUtil.CreateDefaultPalette(1);

    public InterpolationContext(ImGearDIB dib, ImGearInterpolations interpolation, ImageResampling.ScaleKind scaleKind, ImageResampling.InterpolationMode mode)
        : base(dib, interpolation, scaleKind, mode)
    {
    }

    public override void Resample(IImGearRectangle sourceRect, IImGearRectangle targetRect, IImGearRectangle clipRect, ImGearInterpolationOptions options)
    {
        int width = clipRect.Width;
        // The per-column arrays are reallocated only when the new clip width differs from Clip's
        // width before base.Resample; otherwise the previous arrays are reused.
        if (Clip.Width != width)
        {
            m_NeigsInfill = new int[width];
            SmallNeigsColors = new int[width][];
            LargeNeigsColors = new int[width][];
        }
        base.Resample(sourceRect, targetRect, clipRect, options);
        int threshold = GetThreshold(options);
        m_Threshold = threshold;
        m_NeigWidth = ColumnsMap[1];
        m_NeigHeight = RowsMap[1];
        PrepareNeighborhoods();
        AssignInfillTables();
        // ApplyPalette is skipped when an interpolated palette already exists and the image
        // palette is null or Equals the cached one. Otherwise the palette is cached and
        // ApplyPalette runs.
        if (m_InterpolatedPalette != null)
        {
            if (DIB.Palette == null)
            {
                return;
            }
            if (DIB.Palette.Equals(m_Palette))
            {
                return;
            }
        }
        m_Palette = DIB.Palette;
        ApplyPalette();
    }

    /// <summary>
    /// A column whose span ColumnsMap[c+1]-ColumnsMap[c] exceeds m_NeigWidth gets tables 1 and 3;
    /// every other column gets 0 and 2. With ColumnsMap[1] = 2, a column spanning 3 gets 1 and 3.
    /// </summary>
    private void AssignInfillTables()
    {
        int index = 0;
        for (int num = Clip.Left; num <= Clip.Right; num++)
        {
            int num2 = ColumnsMap[num + 1] - ColumnsMap[num];
            SmallNeigsColors[index] = ((m_NeigWidth < num2) ? m_InfillColorTable[1] : m_InfillColorTable[0]);
            LargeNeigsColors[index] = ((m_NeigWidth < num2) ? m_InfillColorTable[3] : m_InfillColorTable[2]);
            index++;
        }
    }

    protected abstract void PrepareNeighborhoods();

    protected abstract void ApplyPalette();

    /// <summary>
    /// Only the gray-scale, preserve-black and preserve-white option types carry a threshold;
    /// anything else, including null, gives -1.
    /// </summary>
    private static int GetThreshold(ImGearInterpolationOptions options)
    {
        if (options is ImGearGrayScaleInterpolationOptions)
        {
            return ((ImGearGrayScaleInterpolationOptions)options).Threshold;
        }
        if (options is ImGearPreserveBlackInterpolationOptions)
        {
            return ((ImGearPreserveBlackInterpolationOptions)options).Threshold;
        }
        if (options is ImGearPreserveWhiteInterpolationOptions)
        {
            return ((ImGearPreserveWhiteInterpolationOptions)options).Threshold;
        }
        return -1;
    }
}
