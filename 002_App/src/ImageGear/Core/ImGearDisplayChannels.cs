namespace ImageGear.Core
{
    /// <summary>
    /// The channels a page display shows; the display pipeline passes it to the pixel processors.
    /// </summary>
    public sealed class ImGearDisplayChannels
    {
    }
}
