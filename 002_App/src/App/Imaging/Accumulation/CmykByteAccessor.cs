namespace App.Imaging.Accumulation
{
    /// <summary>
    /// Adds nothing to ByteAccessor: 8-bit CMYK samples are read and written as unsigned bytes.
    /// </summary>
    internal class CmykByteAccessor : ByteAccessor
    {
        public CmykByteAccessor(ScanlineBuffers.KernelRowProcessor opt)
            : base(opt)
        {
        }
    }
}
