/*
 * Defines metadata tag ids for several formats. Each enum holds a FORMAT member plus the tag
 * numbers for that format. Tag values repeat across enums, for instance 0 is WIDTH in the CIFF
 * image info and TYPE in the CIFF focal length, so a tag number is only meaningful together with
 * its enum or FORMAT value.
 */
namespace ImageGear.Formats
{
	public enum ImGearBMPTagIDs
	{
		FORMAT						=		1,
		/// <summary>
		/// The BMP tags are written as 100 plus an offset, so WIDTH is 101 and TYPE is 117, while
		/// FORMAT at 1 stays below that block.
		/// </summary>
		SIZE							=		(100+0),
		WIDTH							=		(100+1),
		HEIGHT						=		(100+2),
		PLANES						=		(100+3),
		BITCOUNT					=		(100+4),
		COMPRESSION				=		(100+5),
		XPELSPERMETER			=		(100+6),
		YPELSPERMETER			=		(100+7),
		CLRUSED						=		(100+8),
		CLRIMPORTANT			=		(100+9),
		UNITS							=		(100+10),
		RECORDING					=		(100+11),
		RENDERING					=		(100+12),
		SIZE1							=		(100+13),
		SIZE2							=		(100+14),
		COLORENCODING			=		(100+15),
		IDENTIFIER				=		(100+16),
		TYPE							=		(100+17)
	}
	
	public enum ImGearBTRTagIDs
	{
		/// <summary>
		/// The BTR tags run from 900 to 911 without gaps.
		/// </summary>
		FORMAT						= 		29,
		MANUFACTURER			=		900,
		VERSION						=		901,
		IMAGETYPE					=		902,
		HORZRES						=		903,
		VERTRES						=		904,
		BITSPERPIXEL			=		905,
		PIXELSPERLINE			=		906,
		STORAGEFMT				=		907,
		TRANSFMT					=		908,
		PREVPAGE					=		909,
		NEXTPAGE					=		910,
		NUMLINES					=		911
	}
	
	public enum ImGearCALTagIDs
	{
		FORMAT						=		2,
		/// <summary>
		/// The CAL tags run from 300 to 312 without gaps.
		/// </summary>
		ApplicationData				=		300,
		SourceDocID					=		301,
		DestDocID					=		302,
		TextFileID					=		303,
		FigureID							=		304,
		RasterType							=		305,
		Orientation						=		306,
		PelCount						=		307,
		Density					=		308,
		SourceGraph						=		309,
		DocClass						=		310,	
		FOSIPubID					=		311,
		Notes							=		312
	}

	
	public enum ImGearCIFFAFInfoTagIDs
	{
		/// <summary>
		/// In the CIFF enums, FORMAT is declared first but holds a value in the 1300s, while the
		/// tags start at 0 or 1, so source order does not match numeric order.
		/// </summary>
		FORMAT									=	1305,
		NUM_AF_POINTS						=		0,
		VALID_AF_POINTS					=		1,
		CANON_IMAGE_WIDTH				=		2,
		CANON_IMAGE_HEIGHT			=		3,
		AF_IMAGE_WIDTH					=		4,
		AF_IMAGE_HEIGHT					=		5,
		AF_AREA_WIDTH						=		6,
		AF_AREA_HEIGHT					=		7,
		AF_AREA_X_POSITIONS			=		8,
		AF_AREA_Y_POSITIONS			=		9,
		AF_POINTS_IN_FOCUS			=		10,
		PRIMARY_AF_POINT_or_AFInfo	=		11,
		PRIMARY_AF_POINT				=		12,
		/// <summary>
		/// The AF tag numbers jump from 12 to 22 and then 26, so they are not consecutive indices.
		/// </summary>
		AFPOINTS_USED						=		22,
		AFPOINTS_USED1					=		26
	}
	
	public enum ImGearCIFFCanonCameraSettingsTagIDs
	{
		/// <summary>
		/// The camera setting tags skip 6, 8, 21, 30, 31, 38 and 39, so not every number in the
		/// range has a member.
		/// </summary>
		FORMAT									=	1302,
		MACRO_MODE							=		1,
		SELF_TIMER							=		2,
		QUALITY									=		3,
		CANON_FLASH_MODE				=		4,
		CONTINUOUS_DRIVE				=		5,
		FOCUS_MODE							=		7,
		RECORD_MODE							=		9,
		CANON_IMAGE_SIZE				=		10,
		EASY_MODE								=		11,
		DIGITAL_ZOOM						=		12,
		CONTRAST								=		13,
		SATURATION							=		14,
		SHARPNESS								=		15,
		ISO											=		16,
		METERING_MODE						=		17,
		FOCUS_TYPE							=		18,
		AFPOINT									=		19,
		CANON_EXPOSURE_MODE			=		20,
		LENS_TYPE								=		22,
		LONG_FOCAL							=		23,
		SHORT_FOCAL							=		24,
		FOCAL_UNITS							=		25,
		MAX_APERTURE						=		26,
		MIN_APERTURE						=		27,
		FLASH_ACTIVITY					=		28,
		FLASH_BITS							=		29,
		FOCUS_CONTINUOUS				=		32,
		AE_SETTING							=		33,
		IMAGE_STABILIZATION			=		34,
		DISPLAY_APERTURE				=		35,
		ZOOMED_RESOLUTION				=		36,
		ZOOMED_RESOLUTION_BASE	=		37,
		PHOTO_EFFECT						=		40,
		MANUAL_FLASH_OUTPUT			=		41,
		COLOR_TONE							=		42
	}
	
	public enum ImGearCIFFFocalLengthTagIDs
	{
		FORMAT									=	1303,
		/// <summary>
		/// The focal length tags run from 0 to 3.
		/// </summary>
		TYPE											=		0,
		LENGTH										=		1,
		PLANE_XSIZE								=		2,
		PLANE_YSIZE								=		3
	}
	
	public enum ImGearCIFFImageInfoTagIDs
	{
		FORMAT										=		1306,
		/// <summary>
		/// The image info tags run from 0 to 6.
		/// </summary>
		WIDTH											=		0,
		HEIGHT										=		1,
		PIXEL_ASPECT_RATIO				=		2,
		ROTATION									=		3,
		COMPONENT_BIT_DEPTH				=		4,
		COLOR_BIT_DEPTH						=		5,
		COLOR_BW									=		6
	}
	
	public enum ImGearCIFFShotInfoTagIDs
	{
		FORMAT										=		1304,
		/// <summary>
		/// The shot info tags begin at 1 and skip 11, 12, 18, 23, 25 and 30 to 32.
		/// </summary>
		AUTO_ISO									= 1,
		ISO												= 2,
		MEASURED_EV								= 3,
		TARGET_APERTURE						= 4,
		TARGET_EXPOSURETIME				= 5,
		EXPOSURE_COMPENSATION			= 6,
		WHITE_BALANCE							= 7,
		SLOW_SHUTTER							= 8,
		SEQUENCE_NUMBER						= 9,
		OPTICAL_ZOOM_CODE					= 10,
		FLASH_GUIDE_NUMBER				= 13,
		IXUS_AFPOINT							= 14,
		FLASH_EXPOSURE_COMP				= 15,
		AUTO_EXPOSURE_BRACKETING	= 16,
		AEBBRACKET_VALUE					= 17,
		FOCUS_DISTANCE_UPPER			= 19,
		FOCUS_DISTANCE_LOWER			= 20,
		FNUMBER										= 21,
		EXPOSURE_TIME							= 22,
		BULB_DURATION							= 24,
		CAMERA_TYPE								= 26,
		AUTO_ROTATE								= 27,
		ND_FILTER									= 28,
		SELF_TIMER2								= 29,
		FLASH_OUTPUT							= 33
	}
}
