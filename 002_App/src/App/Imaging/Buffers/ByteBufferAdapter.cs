/*
 * Stages pixels in a private byte buffer and moves them to or from an attached array reference.
 * Attach sets the target and the pixel count, and grows the buffer when needed. Decode fills the
 * buffer from the target, and Encode writes it back. With a ColumnCodec, the codec converts
 * between the two forms; without one, the bytes are copied unchanged.
 */
using ImageGear.Core;
using System;
using App.Flags;

namespace App.Imaging.Buffers
{
    internal sealed class ByteBufferAdapter : RowCodec
    {
        private ImGearArrayRef m_target = new ImGearArrayRef();
        byte[] m_buffer;
        int m_pixelSize;
        int m_count;
        ColumnCodec m_codec;

        //===================================

        /// <summary>
        /// Creates ByteBufferAdapter.
        /// </summary>
        /// <param name="pixelSize">Number of bytes of a single pixel (SamplesPerImage * BytesPerSample).</param>
        public ByteBufferAdapter(int pixelSize)
        {
            m_pixelSize = pixelSize;
        }

        //===================================

        public ByteBufferAdapter(ColumnCodec codec)
        {
            // The pixel size is taken from the codec's Length.
            m_pixelSize = (m_codec = codec).Length;
        }

        //===================================

        public override ImGearArrayRef ArrayRef
        {
            get
            {
                // The returned reference covers the whole staging buffer. Its length can exceed
                // pixelSize times count after an earlier, larger Attach.
                return new ImGearArrayRef(m_buffer);
            }
        }

        public override void Attach(ImGearArrayRef arrayRef, int count)
        {
            // The buffer is replaced only when it is too small, so it keeps its largest size
            // across calls. For example, a pixelSize of 4 and a count of 100 need 400 bytes.
            if (m_buffer == null || m_pixelSize * count > m_buffer.Length)
            {
                m_buffer = new byte[m_pixelSize * count];
            }
            m_target = arrayRef;
            m_count = count;
        }

        //===================================

        public override void Encode()
        {
            if (m_codec != null)
            {
                // Pixel count is the count given to the last Attach. Example: 100 pixels.
                m_codec.Encode(m_buffer, 0, (byte[])m_target.Content, m_target.Offset, m_count);
            }
            else
            {
                Array.Copy(m_buffer, 0, m_target.Content, m_target.Offset, m_pixelSize * m_count);
            }
        }
        //===================================

        public override void Decode()
        {
            if (m_codec != null)
            {
                m_codec.Decode(m_buffer, 0, (byte[])m_target.Content, m_target.Offset, m_count);
            }
            else
            {
                // Content is cast to byte[], so a target that does not hold bytes makes the cast
                // throw.
                Array.Copy((byte[])m_target.Content, m_target.Offset, m_buffer, 0, m_pixelSize * m_count);
            }
        }
    }
}
