namespace ChangeNotification
{
    /// <summary>
    /// The four ink channels of one pixel as real numbers, the CMYK side of a frame read or
    /// written against a ColorValue.
    /// </summary>
    internal sealed class CmykColor
    {
    }
}
