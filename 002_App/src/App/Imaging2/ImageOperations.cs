/*
 * Flags for image operations that can be combined bitwise; All is the union of the six named
 * flags.
 */
namespace App.Imaging2 {
  using System;

  [Flags]
  internal enum ImageOperations {
     Rasterize   = 0x00000001
    ,Rotate      = 0x00000002
    ,Resize      = 0x00000004
    ,ResizeCanvas= 0x00000008
    ,Flip        = 0x00000100
    ,Crop        = 0x00000200
    ,All         = Rasterize | Rotate | Resize | ResizeCanvas | Flip | Crop
  };
}
