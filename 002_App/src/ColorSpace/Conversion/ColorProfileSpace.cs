using ImageGear.Core;
using ImageTransforms;

namespace ColorSpace.Conversion {
	/// <summary>
	/// Display converter that stands for a colour profile: the standard profile of its space when
	/// made without one. Its pixels convert as those of the built-in converter of the space do.
	/// </summary>
	internal sealed class ColorProfileSpace : ColorConverter {
		readonly ImGearColorProfile m_Profile;

		ColorProfileSpace(ImGearColorSpaceIDs colorSpaceId, ImGearColorProfile profile)
			: base(colorSpaceId, true) {
			m_Profile = profile;
		}

		/// <summary>
		/// The converter of the standard profile of the space.
		/// </summary>
		public static ColorConverter CreateConverter(ImGearColorSpaceIDs colorSpaceId) {
			return new ColorProfileSpace(colorSpaceId, null);
		}

		/// <summary>
		/// A converter for the profile, or null when the profile describes another colour space.
		/// </summary>
		public static ColorConverter FindConverterForProfile(ImGearColorSpaceIDs colorSpaceId, ImGearColorProfile profile) {
			if (profile == null || profile.ColorSpace != (colorSpaceId & ImGearColorSpaceIDs.ColorMask)) {
				return null;
			}
			return new ColorProfileSpace(colorSpaceId, profile);
		}

		/// <summary>
		/// True when the converter was made for the same profile bytes.
		/// </summary>
		public bool Matches(ImGearColorProfile profile) {
			return m_Profile != null && m_Profile.SameAs(profile);
		}
	}
}
