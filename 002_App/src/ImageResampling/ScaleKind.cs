/*
 * Names two scaling kinds: none or interpolated.
 */
namespace ImageResampling {

  internal enum ScaleKind {
     NONE
    ,INTERPOLATE
  }
}
