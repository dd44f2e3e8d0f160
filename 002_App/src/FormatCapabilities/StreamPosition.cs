namespace FormatCapabilities
{
    /// <summary>
    /// The point a FileHandle seek offset is counted from. The values match
    /// System.IO.SeekOrigin, so one converts to the other by cast.
    /// </summary>
    internal enum StreamPosition
    {
        BEGIN = 0,
        CURRENT = 1,
        END = 2,
    }
}
