namespace Annotations.Marks
{
    /// <summary>
    /// Resource table of the type names the worker looks up in a loaded component assembly.
    /// The stand-in image component (stubs/ImageComponent) answers to all of them.
    /// </summary>
    internal static class Res
    {
        internal const string s_3DIEImageAssembly = "ImageGear.Web.Stubs.StandInImageComponent";
        internal const string s_3ExtendableImagingComponentClass = "ImageGear.Web.Stubs.StandInImageComponent";
        internal const string s_4ImageXViewClass = "ImageGear.Web.Stubs.StandInImageComponent";
    }
}
