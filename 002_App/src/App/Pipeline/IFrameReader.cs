/*
 * Declares a read step taking a color value and a CMYK color.
 */
namespace App.Pipeline {
  using ChangeNotification;

  internal interface IFrameReader {
    void Read(ColorValue value, CmykColor color);
  }
}
