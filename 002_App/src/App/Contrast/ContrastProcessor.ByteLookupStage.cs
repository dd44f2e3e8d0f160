using System;
using FormatCodecs;
using ImageGear.Core;

namespace App.Contrast
{
	internal partial class ContrastProcessor
	{
		internal partial class ByteLookupStage
		{
			/// <summary>
			/// The table covers the full 8-bit range and is shared by every channel processed.
			/// Unsigned samples index it directly; signed samples index it by their distance from
			/// the channel minimum. For example, with gamma 0.5 the value 64 maps to about 0.501 *
			/// 255, which truncates to 127.
			/// </summary>
			public ByteLookupStage(ColorDib dib, int startChannel, int endChannel, IImGearRectangle rect, double gamma, bool convertToRGB)
				: base(dib, startChannel, endChannel, rect, convertToRGB)
			{
				m_gamma = gamma;
				m_lookup = new byte[256];

				for (int value = 0; value < 256; value++)
				{
					double corrected = Math.Pow(value / 255d, gamma) * 255d;
					// A result above 255, which can happen when gamma is 0 or negative, is clamped
					// so it cannot wrap in the byte table.
					if (corrected > 255d)
					{
						m_lookup[value] = 255;
					}
					else
					{
						m_lookup[value] = (byte)corrected;
					}
				}
			}
		}
	}
}
