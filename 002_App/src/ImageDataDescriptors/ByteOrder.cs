namespace ImageDataDescriptors
{
    /// <summary>
    /// The order in which a FileHandle reads and writes the bytes of its multi-byte integers.
    /// Big-endian is the zero value, the order a handle cast from 0 reads in.
    /// </summary>
    internal enum ByteOrder
    {
        BIG_ENDIAN = 0,
        LITTLE_ENDIAN = 1,
    }
}
