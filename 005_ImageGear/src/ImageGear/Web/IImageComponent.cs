namespace ImageGear.Web
{
    /// <summary>
    /// Defines an ImageGear Server component that services HTTP requests.
    /// </summary>
    public interface IImageComponent
    {
        /// <summary>
        /// Get or set the PegasusComponentData member holding the HTTP request for this object.
        /// </summary>
        PegasusComponentData ImageDataRequest { get; set; }

        /// <summary>
        /// If true the component has a valid ImageGear license.
        /// </summary>
        bool IsControlLicensed { get; set; }

        /// <summary>
        /// Processes the HTTP request and returns a result value.
        /// </summary>
        /// <returns>Result value.</returns>
        int PerformTask();

        /// <summary>
        /// Called before the current instance of the application is terminated.
        /// </summary>
        void Shutdown();

        /// <summary>
        /// Called if the component does not have a valid license.
        /// </summary>
        int PerformUnlicensedTask(ImageComponentData imageComponentData);

    }
}
