/*
 * Defines channel-group selectors, color-space identifiers and error codes. Color-space values
 * pack a base space into the low byte and put alpha, P and extra-channel flags above it, so each
 * combined member is a bitwise OR of those parts.
 */
namespace ImageGear.Core
{
	public enum ImGearChannelGroups
	{
		COLOR 					= 0,
		ALPHA 					= 1,
		EXTRA 					= 2,
		COLOR_ALPHA 		= 3,	
		ALPHA_EXTRA 		= 4,
		ALL  						= 5
	}

	
	public enum ImGearColorSpaceIDs
	{
		NONE					=		 0,
		RGB						=		 1,
		Gy						=		 2,
		I							=		 3,
		IHS						=		 4,
		HLS						=		 5,
		LAB						=		 6,
		YIQ						=		 7,
		CMY						=		 8,
		CMYK					=		 9,
		YCbCr					=	0x0A,
		YUV						=	0x0B,
		/// <summary>
		/// ColorMask keeps the low byte. For example GyPA is 0x202, and 0x202 &amp; 0xFF gives 2,
		/// which is Gy.
		/// </summary>
		ColorMask			=	0x0ff,	/* Mask to return color space id bit */

			
		/// <summary>
		/// The flag bits sit above the mask: A is 0x100, P is 0x200 and Ex is 0x400, so they never
		/// collide with base ids up to 0xFF.
		/// </summary>
		A							=		1<<8,
		P							=		2<<8,
		Ex						=		4<<8,

		/// <summary>
		/// RGBA is 1 | 0x100 = 0x101, and masking it with ColorMask gives back RGB.
		/// </summary>
		RGBA					= RGB|A,

		RGBPA					= RGB|P,

		GyA						= Gy|A,

		GyPA					= Gy|P,

		GyPAEx				= Gy|P|Ex,

		GyEx					= Gy|Ex,

		GyAEx					= Gy|A|Ex,

		RGBAEx				= RGB|A|Ex,

		RGBPAEx				= RGB|P|Ex,

		RGBEx					= RGB|Ex,

		CMYKEx				= CMYK|Ex,

		/// <summary>
		/// Unknown is just the Ex bit, so masking it gives 0, the same base as NONE.
		/// </summary>
		Unknown				= Ex
	}

	
	public enum ImGearErrorCodes
	{
		/// <summary>
		/// Only SUCCESS has an explicit value. Each later member takes the previous value plus one,
		/// so NOT_LICENSED is 1, and inserting a member shifts every code after it.
		/// </summary>
		SUCCESS												= 0,

		NOT_LICENSED,
		NOT_IMPLEMENTED_YET,
		PARAMETER_HAS_INVALID_VALUE,
		INVALID_TYPE,
		VALUES_ARE_INCOMPATIBLE,
		OWNER_ALREADY_ASSIGNED,
		OWNER_NOT_ASSIGNED,
		CYCLIC_REFERENCE,
		INVALID_BITCOUNT_FOR_FORMAT,
		INVALID_HEADER_FOR_FORMAT,
		INVALID_RESOLUTION_VALUE_FOR_FORMAT,
		CANT_DETECT_FORMAT,
		CANT_FIND_FORMAT,
		FORMAT_ALREADY_ADDED,
		INVALID_COMPRESSION,
		PAGE_NOT_PRESENT,
		TILE_NOT_PRESENT,
		CANT_READ_PIXELS,
		INVALID_IMAGE_DIMENSIONS,
		INVALID_IMAGE_TILE_DIMENSIONS,
		CANT_SAVE_FORMAT,
		INVALID_COMPRESSED_DATA,
		DATA_STREAM_INCOMPLETE,
		INVALID_LOOK_UP_TABLE,
		THUMBNAIL_NOT_PRESENT,
		IP_FUNCTION_NOT_APPLICABLE_TO_DIB,
		PDF_FAILURE,
		JPEG2K_FAILURE,
		TWAIN_FAILURE,
		TWAIN_OPERATION_CANCELED,
		TWAIN_OPERATION_CANCELED_BY_EVENT,
		REC_FAILURE,
		REC_ENGINE_FAILURE,
		REC_ZERO_RESOLUTION,
		INTERNAL_FAILURE,
		CANT_READ_PROFILE,
		PROFILE_CONVERSION_FAILED,
		WRONG_METADATA_FORMAT,
		CANT_LOAD_LIBRARY,
		REQUIRE_8BIT_GRAYSCALE_1CHANNEL,
		REQUIRE_8_16_32BIT_GRAYSCALE_1CHANNEL,
		INVALID_COMPLEX_OBJECT,
		FFTW_NOT_INITIALIZED,
		SPOT_COLOR_IS_UNKNOWN,
		CANT_ADD_COLOR_TO_COLORBOOK,
		CANT_CREATE_COLORBOOK,
		MEDC_FAILURE,
		BARCODE_FAILURE,
		REC_CHAR_UNREPRESENTABLE_BY_FONT,
		REC_CANT_CREATE_UNIQUE_SETTINGS,
		REC_INSTANCE_DISPOSED
	}
}
