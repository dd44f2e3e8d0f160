namespace BinaryFilters
{
    /// <summary>
    /// What a FileHandle may do with its file or byte segment. The values are those of
    /// System.IO.FileAccess, which FileHandle.OpenFile casts them to.
    /// </summary>
    internal enum OpenAccess
    {
        READ = 1,
        WRITE = 2,
        READ_WRITE = 3,
    }
}
