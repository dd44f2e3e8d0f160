namespace ImageGear.Web
{
    /// <summary>
    /// This enum is used to specify ImageGear Image Server actions on
    /// HTTP requests.
    /// </summary>
    public enum ImageAction 
    {
        /// <summary>
        /// No operation to be performed on the receiving image
        /// </summary>
        DoNothing = 0,
        /// <summary>
        /// Implicit value 1; members after DoNothing number on from it, so inserting one here
        /// shifts every later value.
        /// </summary>
        QueryAttribute,
        /// <summary>
        /// Perform a 1:1 pass through of the image
        /// </summary>
        Full,
        Scale, 
        ScaleCrop,
        Thumbnail        
    };
}
