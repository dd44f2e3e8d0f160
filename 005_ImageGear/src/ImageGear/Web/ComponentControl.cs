namespace ImageGear.Web
{
    /// <summary>
    /// The kinds of imaging component a request can be handed to. Each kind has its own list
    /// of worker slots in the pool.
    /// </summary>
    internal enum ComponentControl
    {
        /// <summary>
        /// Not chosen yet; the handler reads the configuration to pick one.
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// The component named in the configuration, whichever kind it is.
        /// </summary>
        ImageComponent,
        /// <summary>
        /// The component that renders ordinary image files.
        /// </summary>
        DrarivanImage,
        /// <summary>
        /// An extendable imaging component.
        /// </summary>
        ImagXpress,
        /// <summary>
        /// The component that renders PDF documents.
        /// </summary>
        PdfXpress
    }
}
