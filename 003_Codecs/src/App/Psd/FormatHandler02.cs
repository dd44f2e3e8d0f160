// Stands in for a format handler absent from this tree (nothing in the tree tells which format it
// read), so that ImGearAdvancedFormats.AddFormats can register the full list: see AbsentFormatHandler.
namespace App.Psd
{
    internal sealed class FormatHandler02 : RasterFormats.AbsentFormatHandler
    {
    }
}
