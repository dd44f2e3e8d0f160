using Codecs;

namespace App.Plotting
{
  /// <summary>
  /// Filled by CreateOptions. The loaders cast their options to this type, so no other CodecContext
  /// can be passed.
  /// </summary>
  internal class PlotterOptions : CodecContext
  {
    public int m_Width;
    public int m_BkColor;

    public PlotterOptions()
    {
    }
  }
}
