namespace ImageGear.Core
{
    /// <summary>
    /// Settings of colour profile use.
    /// </summary>
    public static class ImGearColorProfileManager
    {
        /// <summary>
        /// When true, CMYK, LAB and RGB pixels are displayed through profile converters; off by
        /// default.
        /// </summary>
        public static bool EnableProfiles { get; set; }
    }
}
