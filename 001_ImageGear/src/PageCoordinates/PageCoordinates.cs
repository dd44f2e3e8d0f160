/*
 * Declares data-type tags with fixed values and two header records: a named block with its size,
 * and a typed data item with its size.
 */
namespace PageCoordinates
{
 internal enum ArtDataType
 {
  ART_DT_DEFAULT_NAMED_BLOCK = 2,
  ART_DT_MARK_ATTRIBUTE      = 5,
  ART_DT_NAMED_BLOCK         = 6
 };
}

namespace Headers
{
 using System;

 internal struct ArtBlockHeader
 {
  public String szName;
  public uint dwBlockSize;
 };

 internal struct ArtDataHeader
 {
  public PageCoordinates.ArtDataType dwDataType;
  public Int32 dwDataSize;
 };
}
