namespace ImageDataDescriptors
{
    /// <summary>
    /// The order in which a FileHandle reads and writes the bytes of its multi-byte integers.
    /// </summary>
    internal enum ByteOrder
    {
        LITTLE_ENDIAN = 0,
        BIG_ENDIAN = 1,
    }
}
