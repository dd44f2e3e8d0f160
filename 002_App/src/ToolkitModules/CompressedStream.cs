using System.IO;

namespace ToolkitModules
{
    // 
    // The base of the handles that pack or unpack the bytes of an inner stream on their way
    // through; they replace ReadByte and Write and reach the inner stream through BaseStream.
    // 
    internal abstract class CompressedStream : App.Imaging.Resampling.SeekableStreamReader
    {
        protected CompressedStream(Stream stream, ImageDataDescriptors.ByteOrder byteOrder, bool ownsStream)
            : base(stream, byteOrder, ownsStream)
        {
        }
    }
}
