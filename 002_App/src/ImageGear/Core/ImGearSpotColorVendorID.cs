/*
 * Defines spot-color vendor ids in two ranges. The Syn-prefixed entries use small values from 3 to
 * 11, and the named books start at 3000, with UserColorBook at 3100. The values are explicit and
 * have gaps, for instance 3014 to 3019 and 3023 are unassigned, so they cannot be used as a
 * contiguous index range.
 */
namespace ImageGear.Core
{
	public enum ImGearSpotColorVendorID
	{
		
		SynPantone						= 3,
		SynFocoltone					= 4,
		SynTrumatch						= 5,
		SynToyo								= 6,
		SynHKS								= 10,
		SynDIC								= 11,
		
		ANPA									= 3000,
		Focoltone							= 3001,
		PantoneCoated					= 3002,
		PantoneProcess				= 3003,
		PantoneProSlim				= 3004,
		PantoneUncoated				= 3005,
		Toyo									= 3006,
		Trumatch							= 3007,
		HKSE									= 3008,			
		HKSK									= 3009,		
		HKSN									= 3010,		
		HKSZ									= 3011,		
		DIC										= 3012,		
																
		PantoneMatte					= 3013,
												
		PantonePastelCoated		= 3020,	
		PantonePastelUncoated	= 3021,	
		PantoneMetallic				= 3022,	
		HKSEProcess						= 3024,	
		HKSKProcess						= 3025,	
		HKSNProcess						= 3026,	
		HKSZProcess						= 3027,	
		PantoneProSlimEuro		= 3028,	
		PantoneProcessUncoated= 3029,	
		
		UserColorBook					= 3100
	}
}
