/*
 * Groups image state: a render target, read-only bounds and clip bounds, orientation, a native
 * handle, an RGB color with a use flag, and a sized byte buffer.
 */
namespace App.Imaging2 {
  using System;
  using ImageGear.Core;
  using ImageScaling;

  internal interface IImageState {
    RenderSettings Target { get; set; }
    IImGearRectangle Bounds { get; }
    IImGearRectangle ClipBounds { get; }
    ImGearOrientationModes Orientation { get; set; }
    IntPtr Handle { get; set; }
    byte Red { get; set; }
    byte Green { get; set; }
    byte Blue { get; set; }
    bool UseColor { get; set; }
    byte[] Buffer { get; set; }
    int Width { get; set; }
    int Height { get; set; }
  }
}
