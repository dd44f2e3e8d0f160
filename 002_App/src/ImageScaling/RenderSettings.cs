/*
 * Describes a drawing surface: rectangle fills, image drawing, page unit, clip rectangle,
 * horizontal and vertical DPI, and device-context access.
 */
namespace ImageScaling {
  using System;
  using System.Drawing;
  using ImageGear.Core;

  internal interface RenderSettings {
    void FillRectangle(Color color, int x, int y, int width, int height);
    GraphicsUnit PageUnit { get; set; }
    void DrawImage(Image image, int x, int y);
    ImGearRectangle ClipRect { get; }
    IntPtr GetHdc();
    void ReleaseHdc(IntPtr hdc);
    float DpiX { get; }
    float DpiY { get; }
  }
}
