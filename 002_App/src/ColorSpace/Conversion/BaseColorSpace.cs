/*
 * Picks a ColorConverter for a color space ID. FindConverter first normalizes the ID. When
 * ImGearColorProfileManager.EnableProfiles is set, it tries a profile-based converter for CMYK or
 * LAB. Otherwise it builds a built-in one through CreateColorSpace. FindConverterForProfile reuses
 * a profile converter only if it matches the given profile, then asks ColorProfileSpace for one
 * built for that profile, and otherwise defers to FindConverter.
 */
using ImageGear.Core;
using ImageTransforms;

namespace ColorSpace.Conversion {
	internal abstract class BaseColorSpace : ColorConverter {
		#region Constructors

		public BaseColorSpace(ImGearColorSpaceIDs colorSpaceId)
			: base(colorSpaceId, false) {
		}

		#endregion

		#region Static Methods

		public static ColorConverter FindConverter(ImGearColorSpaceIDs colorSpaceId) {
			// Keeps only the low byte of the ID, so a value of 0x1203 would become 0x03; the four
			// RGBA variants instead only have the 0x400 bit cleared, keeping their other bits.
			int spaceId = ((int)colorSpaceId) & 0xff;
			ColorConverter converter = null;
			if (colorSpaceId == ImGearColorSpaceIDs.RGBA ||
				colorSpaceId == ImGearColorSpaceIDs.RGBPA ||
				colorSpaceId == ImGearColorSpaceIDs.RGBAEx ||
				colorSpaceId == ImGearColorSpaceIDs.RGBPAEx) {
				spaceId = ((int)colorSpaceId) & (~0x400);
			}

			if (ImGearColorProfileManager.EnableProfiles) {
				switch (spaceId) {
				case ((int)ImGearColorSpaceIDs.CMYK):
					converter = FindProfileConverter(ImGearColorSpaceIDs.CMYK);
					if (converter != null) {
						break;
					}
					converter = ColorProfileSpace.CreateConverter(ImGearColorSpaceIDs.CMYK);
					break;
				case ((int)ImGearColorSpaceIDs.LAB):
					converter = FindProfileConverter(ImGearColorSpaceIDs.LAB);
					if (converter != null) {
						break;
					}
					// For LAB this line is always reached when profiles are enabled, because
					// FindProfileConverter has no LAB case.
					converter = ColorProfileSpace.CreateConverter(ImGearColorSpaceIDs.LAB);
					break;
				}
				if (converter != null) {
					return converter;
				}
			}

			// The fallback to NONE means FindConverter never returns null, since CreateColorSpace
			// builds a new UnspecifiedSpace for NONE.
			converter = CreateColorSpace((ImGearColorSpaceIDs)spaceId);
			if (converter == null) {
				converter = CreateColorSpace(ImGearColorSpaceIDs.NONE);
			}
			return converter;
		}

		public static ColorConverter FindConverterForProfile(ImGearColorSpaceIDs colorSpaceId, ImGearColorProfile profile) {
			// Profiles disabled, a null profile and a failed match all end in FindConverter with
			// the original, unmasked ID.
			if (!ImGearColorProfileManager.EnableProfiles) {
				return FindConverter(colorSpaceId);
			}
			if (profile == null) {
				return FindConverter(colorSpaceId);
			}

			int spaceId = ((int)colorSpaceId) & 0xff;
			ColorConverter converter = null;
			if (colorSpaceId == ImGearColorSpaceIDs.RGBA ||
				colorSpaceId == ImGearColorSpaceIDs.RGBPA ||
				colorSpaceId == ImGearColorSpaceIDs.RGBAEx ||
				colorSpaceId == ImGearColorSpaceIDs.RGBPAEx) {
				spaceId = ((int)colorSpaceId) & (~0x400);
			}

			// Only CMYK, RGB, RGBA and RGBPA can give a converter here; the cast below relies on
			// ColorProfileSpace.CreateConverter returning a ColorProfileSpace.
			converter = FindProfileConverter((ImGearColorSpaceIDs)spaceId);
			if (converter != null) {
				ColorProfileSpace profileSpace = (ColorProfileSpace)converter;
				if (profileSpace.Matches(profile)) {
					return profileSpace;
				}
			}

			converter = ColorProfileSpace.FindConverterForProfile((ImGearColorSpaceIDs)spaceId, profile);
			if (converter != null) {
				return converter;
			}
			return FindConverter(colorSpaceId);
		}

		/// <summary>
		/// Each call returns a new instance; an ID not listed gives null, which FindConverter
		/// replaces with the NONE converter.
		/// </summary>
		static ColorConverter CreateColorSpace(ImGearColorSpaceIDs colorSpaceId) {
			switch (colorSpaceId) {
			case ImGearColorSpaceIDs.RGB:
				return new RgbSpace();
			case ImGearColorSpaceIDs.LAB:
				return new GrayColorSpace();
			case ImGearColorSpaceIDs.YCbCr:
				return new YCbCrColorSpace();
			case ImGearColorSpaceIDs.YUV:
				return new YuvSpace();
			case ImGearColorSpaceIDs.HLS:
				return new RgbColorSpace();
			case ImGearColorSpaceIDs.Gy:
				return new GraySpace();
			case ImGearColorSpaceIDs.IHS:
				return new IhsSpace();
			case ImGearColorSpaceIDs.YIQ:
				return new CmykColorSpace();
			case ImGearColorSpaceIDs.CMY:
				return new LabColorSpace();
			case ImGearColorSpaceIDs.CMYK:
				return new YuvColorSpace();
			case ImGearColorSpaceIDs.NONE:
				return new UnspecifiedSpace();
			case ImGearColorSpaceIDs.RGBA:
				return new RgbaSpace();
			case ImGearColorSpaceIDs.RGBPA:
				return new PremultipliedRgbaSpace();
			default:
				return null;
			}
		}

		/// <summary>
		/// Gives a profile-based converter for the four listed IDs and null for every other ID.
		/// </summary>
		static ColorConverter FindProfileConverter(ImGearColorSpaceIDs colorSpaceId) {
			switch (colorSpaceId) {
			case ImGearColorSpaceIDs.CMYK:
				return ColorProfileSpace.CreateConverter(ImGearColorSpaceIDs.CMYK);
			case ImGearColorSpaceIDs.RGB:
				return ColorProfileSpace.CreateConverter(ImGearColorSpaceIDs.RGB);
			case ImGearColorSpaceIDs.RGBA:
				return ColorProfileSpace.CreateConverter(ImGearColorSpaceIDs.RGBA);
			case ImGearColorSpaceIDs.RGBPA:
				return ColorProfileSpace.CreateConverter(ImGearColorSpaceIDs.RGBPA);
			}
			return null;
		}

		#endregion
	}
}
