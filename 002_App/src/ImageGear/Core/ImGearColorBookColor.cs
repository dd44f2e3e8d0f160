namespace ImageGear.Core
{
    /// <summary>
    /// One named colour of a colour book, with its value in the book's colour space.
    /// </summary>
    public class ImGearColorBookColor : IImGearColorBookColor
    {
        private readonly string m_Name;
        private readonly long m_ID;
        private readonly ImGearColorSpace m_ColorSpace;
        private readonly ImGearPixel m_Value;

        public ImGearColorBookColor(string name, long id, ImGearColorSpace colorSpace, ImGearPixel value)
        {
            m_Name = name;
            m_ID = id;
            m_ColorSpace = colorSpace;
            m_Value = value.Clone();
        }

        public string Name
        {
            get { return m_Name; }
        }

        public long ID
        {
            get { return m_ID; }
        }

        /// <summary>
        /// Colour space of the value.
        /// </summary>
        public ImGearColorSpace ColorSpace
        {
            get { return m_ColorSpace; }
        }

        public ImGearPixel GetColorValueCopy()
        {
            return m_Value.Clone();
        }
    }
}
