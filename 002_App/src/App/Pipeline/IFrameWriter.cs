/*
 * Declares a write step taking a CMYK color, then a color value.
 */
namespace App.Pipeline {
  using ChangeNotification;

  internal interface IFrameWriter {
    void Write(CmykColor color, ColorValue value);
  }
}
