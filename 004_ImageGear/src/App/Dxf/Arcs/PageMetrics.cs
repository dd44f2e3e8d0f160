using ImageGear.Formats; // for ImGearFormats
using CodecModel; // for LoadOptions

namespace App.Dxf.Arcs {
  /// <summary>
  /// Holds a page's width and image format beside the codec context it extends.
  /// </summary>
  internal class PageMetrics : LoadOptions {
    // Public vars {
    public int m_Width;
    public ImGearFormats m_ImageFormat;
    // Public vars }

    public PageMetrics() {
    }
  }
}
