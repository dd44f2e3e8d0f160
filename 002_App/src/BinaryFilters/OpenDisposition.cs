namespace BinaryFilters
{
    /// <summary>
    /// How FileHandle.OpenFile opens a file. The values are those of System.IO.FileMode, which
    /// OpenFile casts them to.
    /// </summary>
    internal enum OpenDisposition
    {
        CREATE_NEW = 1,
        CREATE = 2,
        OPEN = 3,
        OPEN_OR_CREATE = 4,
        TRUNCATE = 5,
        APPEND = 6,
    }
}
