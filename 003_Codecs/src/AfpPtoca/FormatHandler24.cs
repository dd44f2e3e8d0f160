// Stands in for a format handler absent from this tree (nothing in the tree tells which format it
// read), so that ImGearAdvancedFormats.AddFormats can register the full list: see AbsentFormatHandler.
namespace AfpPtoca
{
    internal sealed class FormatHandler24 : RasterFormats.AbsentFormatHandler
    {
    }
}
