// The base of the stand-ins for format handlers absent from this tree (nothing in the tree tells
// which format each read), so that ImGearAdvancedFormats.AddFormats can register the full list: a
// stand-in detects no file, counts no pages and saves none.
using ImageGear.Core;
using ImageGear.Formats;
using ToolkitModules;
using CodecModel;
using PageWriting;

namespace RasterFormats
{
    internal abstract class AbsentFormatHandler : App.Imaging.Resampling.RasterCodec
    {
        public override bool IsSignatureValid(FileHandle stream)
        {
            return false;
        }

        public override int GetPageCount(FileHandle stream, LoadOptions options)
        {
            return 0;
        }

        public override LoadOptions CreateDefaultOptions()
        {
            return null;
        }

        public override CodecPage CreateReader(FileHandle stream, int pageIndex, bool readMetadata, LoadOptions options)
        {
            ImGearException.ThrowError(ImGearErrorCodes.CANT_DETECT_FORMAT);
            return null;
        }

        public override ImGearRasterPage ReadPage(CodecPage codecPage)
        {
            ImGearException.ThrowError(ImGearErrorCodes.CANT_DETECT_FORMAT);
            return null;
        }

        public override void FillPage(ImGearRasterPage page, FileHandle stream, CodecPage codecPage)
        {
            ImGearException.ThrowError(ImGearErrorCodes.CANT_DETECT_FORMAT);
        }

        public override PageWriter CreateWriter(ImGearRasterPage page, LoadOptions options, ImGearCompressions compression, ImGearSaveOptions saveOptions, bool validate)
        {
            return null;
        }

        public override void WritePage(ImGearRasterPage page, FileHandle stream, int pageIndex, ImGearCompressions compression, ImGearSavingModes savingMode, ImGearSaveOptions options, LoadOptions context)
        {
            ImGearException.ThrowError(ImGearErrorCodes.CANT_SAVE_FORMAT);
        }
    }
}
