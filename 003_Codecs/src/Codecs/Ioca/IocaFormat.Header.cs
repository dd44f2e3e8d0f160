using ImageGear.Core;

namespace Codecs.Ioca
{
	  internal sealed partial class IocaFormat
	  {
		  /// <summary>
		  /// The codes of the IOCA self-defining fields that ReadHeader meets before the image
		  /// data. A field is a code byte and a length byte; the extended code 0xFE is followed by
		  /// the real code and a two-byte length.
		  /// </summary>
		  internal enum ICAMarkers : byte
		  {
			  BEGINSEGMENT = 0x70,
			  ENDSEGMENT = 0x71,
			  BEGINCONTENT = 0x91,
			  IMAGEDATA = 0x92,
			  ENDCONTENT = 0x93,
			  IMAGESIZE = 0x94,
			  IMAGEENCODE = 0x95,
			  IDESIZE = 0x96,
			  LUT = 0x97,
			  EXTENDED_CODE = 0xFE
		  }

		  /// <summary>
		  /// What the IOCA fields before the image data tell: size, resolution, compression and
		  /// bit order, and the length of the first image data segment.
		  /// </summary>
		  internal struct IocaHeader
		  {
			  public byte SizeUnits;

			  public short XRes;

			  public short YRes;

			  public ImGearResolution Res;

			  public short Width;

			  public short Height;

			  public byte CompressionType;

			  public byte CompressionRecordId;

			  public byte BitOrder;

			  public byte FillOrder;

			  public byte IdeSize;

			  public ushort FirstIOCASegmentSize;
		  }
	  }
}
