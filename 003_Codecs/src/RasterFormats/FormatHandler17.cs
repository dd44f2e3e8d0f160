// Stands in for a format handler absent from this tree (nothing in the tree tells which format it
// read), so that ImGearAdvancedFormats.AddFormats can register the full list: see AbsentFormatHandler.
namespace RasterFormats
{
    internal sealed class FormatHandler17 : RasterFormats.AbsentFormatHandler
    {
    }
}
