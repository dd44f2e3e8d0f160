using System;
using ImageGear.Core;
using ImageTransforms;

namespace ColorSpace.Conversion {
	/// <summary>
	/// Display converter that stands for a colour profile: the standard profile of its space when
	/// made without one. RGB is taken as sRGB and LAB as CIE L*a*b* under D50 (L over 0 to 255 for
	/// 0 to 100, a and b around 128), which goes to sRGB through the Bradford-adapted matrix and
	/// the sRGB curve. Other spaces convert as their built-in converters do.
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

		protected override void ToRgb(byte[] source, int offset, byte[] rgb) {
			if ((ColorSpaceId & ImGearColorSpaceIDs.ColorMask) != ImGearColorSpaceIDs.LAB) {
				base.ToRgb(source, offset, rgb);
				return;
			}
			double l = source[offset] * 100d / 255d;
			double fy = (l + 16d) / 116d;
			double fx = fy + (source[offset + 1] - 128) / 500d;
			double fz = fy - (source[offset + 2] - 128) / 200d;
			// D50 white.
			double x = 0.9642 * InverseCurve(fx);
			double y = InverseCurve(fy);
			double z = 0.8249 * InverseCurve(fz);
			rgb[0] = Encode(3.1338561 * x - 1.6168667 * y - 0.4906146 * z);
			rgb[1] = Encode(-0.9787684 * x + 1.9161415 * y + 0.0334540 * z);
			rgb[2] = Encode(0.0719453 * x - 0.2289914 * y + 1.4052427 * z);
		}

		static double InverseCurve(double f) {
			return f > 6d / 29d ? f * f * f : 3d * (6d / 29d) * (6d / 29d) * (f - 4d / 29d);
		}

		/// <summary>
		/// Linear light to an sRGB byte.
		/// </summary>
		static byte Encode(double linear) {
			linear = Math.Max(0d, Math.Min(1d, linear));
			double value = linear <= 0.0031308 ? 12.92 * linear : 1.055 * Math.Pow(linear, 1d / 2.4) - 0.055;
			return (byte)(value * 255d + 0.5);
		}
	}
}
