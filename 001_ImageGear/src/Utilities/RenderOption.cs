/*
 * Lists option identifiers and kinds of annotation object, each member pinned to an explicit
 * number so that the value, not the declaration order, identifies it.
 */
namespace Utilities
{
 internal enum RenderOption
 {
  PRINT_ENABLE      =  0,
  SAVE_ENABLE       =  1,
  RECT_SELECTION    =  2,
  SHOW_LOCKS        =  3,
  DISABLE_CLIPPING  =  4,
  DISABLE_PAINTING  =  5,
  HIDE_SELECTION    =  6,
  CLIP_TEXT         =  7,
  HIDE_HOT_SPOTS    =  8,
  SAVE_ORIENTATION  =  9,
  LOAD_ORIENTATION  = 10,
  RESIZE_ENABLE     = 11,
  LARGEFONTS_ENABLE = 12,
  DISABLE_PPM_FOR_FONTS = 13,
  FULL_TEXTMARKS_SELECT = 14,
  USE_ONE_AS_FALSE      = 15,
  DO_NOT_MODIFY_CURSOR  = 16,
  SHADOW_FONTS          = 17,
  RECORD_DEBUG_INFO     = 18,
  WANG_LOAD_COMPATIBILITY = 19,
  WANG_SAVE_COMPATIBILITY = 20,
  SELECT_NO_CLIP          = 21,
  SELECT_SCROLL           = 22,
  BURN_IN_THRESHOLD_VALUE = 23,
  SHOW_TEXT_WARNING       = 24,
  CREATE_SCROLL           = 25,
  TRACK_FULL_COLOR        = 26
 }
 internal enum ArtObjectType
 {
  /// <summary>
  /// Zero is UNKNOWN, so default(ArtObjectType) and an unassigned field of this type read as
  /// UNKNOWN.
  /// </summary>
  UNKNOWN        =   0,

  // well-known ART marks:
  ELLIPSE        =   1,
  AUDIO          =   2,
  BUTTON         =   3,
  PROTRACTOR     =   4,
  POLYGON        =   5,
  RECTANGLE      =   6,
  TEXT           =   7,
  POLYLINE       =   8,
  ENCRYPTION     =   9,
  LINE           =  10,
  HOTSPOT        =  11,
  RICH_TEXT      =  12,
  IMAGE          =  13,
  RULER          =  14,

  // ISIS:
  POINT          = 516,
  CURVE          = 517,
  POLYRULER      = 518,
  
  CUSTOM         = 600
 }
}
