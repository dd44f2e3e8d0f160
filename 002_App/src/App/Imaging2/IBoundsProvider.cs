/*
 * Declares a contract for objects that report one rectangular area.
 */
namespace App.Imaging2 {
  using ImageGear.Core;

  internal interface IBoundsProvider {
    IImGearRectangle Area { get; }
  }
}
