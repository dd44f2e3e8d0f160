namespace BinaryFilters
{
    /// <summary>
    /// What other openers of the same file may do while a FileHandle has it open. The values are
    /// those of System.IO.FileShare, which FileHandle.OpenFile casts them to.
    /// </summary>
    internal enum ShareAccess
    {
        NONE = 0,
        READ = 1,
        WRITE = 2,
        READ_WRITE = 3,
        DELETE = 4,
    }
}
