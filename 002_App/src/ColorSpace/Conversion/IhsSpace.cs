using System;
using ImageGear.Core;

namespace ColorSpace.Conversion {
	/// <summary>
	/// Display converter of IHS pixels: intensity and saturation run over 0 to 255 for 0 to 1,
	/// hue over 0 to 256 for a full turn. The hue picks the sector of two primaries; the third
	/// channel is I (1 - S), the leading one I (1 + S cos H / cos(60 - H)) and the other takes
	/// what is left of 3 I.
	/// </summary>
	internal sealed class IhsSpace : BaseColorSpace {
		public IhsSpace()
			: base(ImGearColorSpaceIDs.IHS) {
		}

		protected override void ToRgb(byte[] source, int offset, byte[] rgb) {
			double intensity = source[offset] / 255d;
			double hue = source[offset + 1] * 360d / 256d;
			double saturation = source[offset + 2] / 255d;
			// The sector says which channel leads (0 red, 1 green, 2 blue).
			int sector = (int)(hue / 120d);
			hue -= sector * 120d;
			double low = intensity * (1d - saturation);
			double lead = intensity * (1d + saturation * Math.Cos(hue * Math.PI / 180d) / Math.Cos((60d - hue) * Math.PI / 180d));
			double next = 3d * intensity - (low + lead);
			rgb[sector] = ToByte(lead);
			rgb[(sector + 1) % 3] = ToByte(next);
			rgb[(sector + 2) % 3] = ToByte(low);
		}

		static byte ToByte(double value) {
			return (byte)Math.Max(0d, Math.Min(255d, value * 255d + 0.5));
		}
	}
}
