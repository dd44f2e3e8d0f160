namespace ToolkitModules
{
    /// <summary>
    /// The parts of the toolkit that a licence check names: the core, the advanced raster formats,
    /// the vector format data and the two web features.
    /// </summary>
    internal enum ToolkitModule
    {
        CORE,
        FormatsAdvanced,
        Data,
        WebViewer,
        WebAnnotations
    }
}
