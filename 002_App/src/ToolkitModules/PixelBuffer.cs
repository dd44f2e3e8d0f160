/*
 * Declares the contract for pixel staging buffers that load raw row data, give out pixels as uint
 * values and write them back.
 */
namespace ToolkitModules
{
    using ImageGear.Core;

    internal abstract class PixelBuffer
    {
        public uint[] Pixel;
        protected int m_Carriage;

        protected PixelBuffer(int size)
        {
            this.Pixel = new uint[size];
        }

        /// <summary>
        /// Splits the array reference into its content object and offset, then forwards them to the
        /// subclass's LoadFrom.
        /// </summary>
        public virtual void LoadFromRef(ImGearArrayRef data, int count)
        {
            this.LoadFrom(data.Content, data.Offset, count);
        }

        public abstract void LoadFrom(object data, int offset, int count);
        public abstract void Initialize();
        public abstract uint[] GetPixels();
        public abstract uint[] ReadPixels(int count);
        public abstract void Release();
        public abstract void WritePixels(uint[] pixels);
    }
}
