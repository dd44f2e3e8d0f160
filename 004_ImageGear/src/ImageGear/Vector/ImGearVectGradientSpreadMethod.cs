namespace ImageGear.Vector
{
    /// <summary>
    /// Defines the spread method to use when computing gradient fills.
    /// </summary>
    public enum ImGearVectGradientSpreadMethod
    {
        Pad,
        Reflect,
        Repeat
    }

}
