namespace ImageResampling {

  /// <summary>
  /// NONE is member 0, so it is the default of an unset field.
  /// </summary>
  internal enum InterpolationMode {
     NONE       // No interpolation
    ,BILINEAR   // Linear interpolation
  }
}
