using Codecs;

namespace App.Plotting
{
  /// <summary>
  /// Filled by CreateDefaultOptions. The loaders cast their options to this type, so no other LoadOptions
  /// can be passed.
  /// </summary>
  internal class PlotterOptions : CodecModel.LoadOptions
  {
    public int m_Width;
    public int m_BkColor;

    public PlotterOptions()
    {
    }
  }
}
