/*
 * Holds a scale factor and a flag choosing smooth scaling.
 */
namespace App.Imaging2 {

  internal interface IScaleSettings {
    double Scale { get; set; }
    bool Smooth { get; set; }
  }
}
