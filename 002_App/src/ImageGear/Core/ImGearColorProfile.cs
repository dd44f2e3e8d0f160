using ImageDataDescriptors;

namespace ImageGear.Core
{
    /// <summary>
    /// An ICC colour profile kept as its bytes. Only the header is read: it names the colour
    /// space of the data the profile describes.
    /// </summary>
    public class ImGearColorProfile
    {
        private readonly byte[] m_Data;
        private readonly ImGearColorSpaceIDs m_ColorSpace;

        /// <summary>
        /// Takes the bytes of a profile. Data shorter than the 128-byte header, shorter than the
        /// size the header gives, or without the 'acsp' signature at byte 36 is not a profile.
        /// </summary>
        public ImGearColorProfile(byte[] data)
        {
            if (data == null || data.Length < 128 || (uint)EndianConverter.ToInt32(data, 0, ByteOrder.BIG_ENDIAN) > (uint)data.Length || EndianConverter.ToInt32(data, 36, ByteOrder.BIG_ENDIAN) != 0x61637370)
            {
                ImGearException.ThrowError(ImGearErrorCodes.CANT_READ_PROFILE);
            }
            m_Data = (byte[])data.Clone();
            m_ColorSpace = ToColorSpace((uint)EndianConverter.ToInt32(data, 16, ByteOrder.BIG_ENDIAN));
        }

        /// <summary>
        /// Colour space of the data the profile describes; NONE for spaces the library has no
        /// id for.
        /// </summary>
        public ImGearColorSpaceIDs ColorSpace
        {
            get { return m_ColorSpace; }
        }

        /// <summary>
        /// True when other holds the same profile bytes.
        /// </summary>
        internal bool SameAs(ImGearColorProfile other)
        {
            if (other == null || other.m_Data.Length != m_Data.Length)
            {
                return false;
            }
            for (int i = 0; i < m_Data.Length; i++)
            {
                if (other.m_Data[i] != m_Data[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The data colour space signatures: 'RGB ', 'GRAY', 'CMYK', 'CMY ', 'Lab ', 'YCbr', 'HLS '.
        /// </summary>
        private static ImGearColorSpaceIDs ToColorSpace(uint signature)
        {
            switch (signature)
            {
                case 0x52474220:
                    return ImGearColorSpaceIDs.RGB;
                case 0x47524159:
                    return ImGearColorSpaceIDs.Gy;
                case 0x434D594B:
                    return ImGearColorSpaceIDs.CMYK;
                case 0x434D5920:
                    return ImGearColorSpaceIDs.CMY;
                case 0x4C616220:
                    return ImGearColorSpaceIDs.LAB;
                case 0x59436272:
                    return ImGearColorSpaceIDs.YCbCr;
                case 0x484C5320:
                    return ImGearColorSpaceIDs.HLS;
                default:
                    return ImGearColorSpaceIDs.NONE;
            }
        }
    }
}
