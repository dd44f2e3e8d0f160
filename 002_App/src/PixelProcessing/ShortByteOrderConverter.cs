/*
 * Decodes 16-bit samples by turning the target span into bytes in the chosen byte order and
 * letting DecodeRows fill those bytes from the stream. The bytes are then turned back into shorts
 * and copied back into the span. The header methods read a negative header as a repeat of -header
 * + 1 items and a non-negative one as header + 1 items.
 */
using App.Rendering;
using ImageDataDescriptors;
namespace PixelProcessing
{
    class ShortByteOrderConverter : SampleProcessorBase
    {
        protected ByteOrder m_ByteOrder;

        /// <summary>
        /// m_ByteOrder keeps its default value with this constructor.
        /// </summary>
        public ShortByteOrderConverter( bool translate )
        {
            this.m_xlat = translate;
        }

        public ShortByteOrderConverter( bool translate, ByteOrder byteOrder )
        {
            this.m_xlat = translate;
            this.m_ByteOrder = byteOrder;
        }

        #region SampleProcessorBase Members

        public override bool CanProcess(sbyte header, long position)
        {
            // Every header is accepted, wherever it appears in the stream.
            return true;
        }

        public override int GetDecodeLength(sbyte header)
        {
            return (-header) + 1;
        }

        public override void Reset()
        {
        }

        public override int GetPositiveOffset(sbyte header)
        {
            return header + 1;
        }

        public override void ConvertSamples(ToolkitModules.FileHandle stream, short[] samples, int offset, int count)
        {
            // Each short takes two bytes, so 10 samples decode 20 bytes.
            byte[] bytes = App.Imaging.ArrayHelper.ToBytes( count*2, samples, offset, this.m_ByteOrder ); 
            this.DecodeRows( stream, bytes, 0, count*2 );
            short[] converted = App.Imaging.ArrayHelper.ToShorts( count, bytes, 0, this.m_ByteOrder );
            // The converted values replace the original span starting at offset.
            System.Array.Copy( converted, 0, samples, offset, count);
        }

        #endregion
    }
}
