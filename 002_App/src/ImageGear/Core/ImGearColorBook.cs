namespace ImageGear.Core
{
    /// <summary>
    /// A spot colour book: the colours one vendor defines, found by their ids.
    /// </summary>
    public class ImGearColorBook : IImGearColorBook
    {
        private readonly ImGearSpotColorVendorID m_VendorID;
        private readonly string m_Title;
        private readonly ImGearColorSpaceIDs m_ColorType;
        private readonly ImGearColorBookColor[] m_Colors;

        /// <summary>
        /// A book of the vendor with the given colours, whose values are in colorType.
        /// </summary>
        public ImGearColorBook(ImGearSpotColorVendorID vendorID, string title, ImGearColorSpaceIDs colorType, ImGearColorBookColor[] colors)
        {
            m_VendorID = vendorID;
            m_Title = title;
            m_ColorType = colorType;
            m_Colors = (ImGearColorBookColor[])colors.Clone();
            ColorsPerPage = m_Colors.Length;
            FileName = Prefix = Postfix = Description = string.Empty;
        }

        public ImGearSpotColorVendorID VendorID
        {
            get { return m_VendorID; }
        }

        public string FileName { get; set; }

        public string Title
        {
            get { return m_Title; }
        }

        public string Prefix { get; set; }

        public string Postfix { get; set; }

        public string Description { get; set; }

        public int NumberOfColors
        {
            get { return m_Colors.Length; }
        }

        public int ColorsPerPage { get; set; }

        public int KeyColorPage { get; set; }

        public ImGearColorSpaceIDs ColorType
        {
            get { return m_ColorType; }
        }

        public ImGearColorBookColor[] Colors
        {
            get { return (ImGearColorBookColor[])m_Colors.Clone(); }
        }

        /// <summary>
        /// The colour with the id, or null when the book has none.
        /// </summary>
        public ImGearColorBookColor Get(long colorID)
        {
            foreach (ImGearColorBookColor color in m_Colors)
            {
                if (color.ID == colorID)
                {
                    return color;
                }
            }
            return null;
        }
    }
}
