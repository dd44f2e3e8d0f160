/*
 * Builds lookup tables and a 16-shade palette for a threshold-driven gray infill.
 * PrepareNeighborhoods fills four tables, one per neighborhood size, that map a count from 0 up to
 * the cell total onto a shade from 15 down to 0. ApplyPalette turns the first two palette colors
 * into the 16-entry ramp that those shade values fit.
 */
using System;
using ImageGear.Core;
using ImageGear.Processing;
using ImageResampling;

namespace FormatCapabilities
{
	internal class ThresholdInfillDither : InterpolationContext
	{
		public ThresholdInfillDither(ImGearDIB dib) : base(dib, ImGearInterpolations.GRAYSCALE, ScaleKind.NONE, InterpolationMode.NONE)
		{
		}

		protected override void PrepareNeighborhoods()
		{
			// Thresholds above 50 are folded to their distance from 100, so both halves share one
			// slope; flag picks the mirrored formula.
			bool flag = 50 < base.m_Threshold;
			int num;
			if (flag)
			{
				num = 100 - base.m_Threshold;
			}
			else
			{
				num = base.m_Threshold;
			}
			int num2 = num;
			double num3 = 0.0;
			int neigHeight = base.m_NeigHeight;
			int num4 = 0;
			// Four tables are built in this order: width×height, (width+1)×height,
			// width×(height+1), (width+1)×(height+1).
			for (int i = 0; i < 2; i++)
			{
				int neigWidth = base.m_NeigWidth;
				int num5 = 0;
				while (num5 < 2)
				{
					int num6 = neigWidth * neigHeight;
					if (1 < num6)
					{
						// Slope per step: threshold 25 on a 2×2 neighborhood gives 25/50·15/3 =
						// 2.5.
						num3 = (double)num2 / 50.0 * 15.0 / (double)(num6 - 1);
					}
					base.m_InfillColorTable[num4] = new int[num6 + 1];
					if (flag)
					{
						for (int j = 1; j < num6; j++)
						{
							// Threshold 75 folds to 25, slope 2.5, so a 4-cell table becomes [15,
							// 13, 11, 8, 0].
							base.m_InfillColorTable[num4][j] = 15 - Math.Min(Math.Max((int)(num3 * (double)j - 0.5), 0), 15);
						}
					}
					else
					{
						for (int j = 1; j < num6; j++)
						{
							// With slope 2.5 and 4 cells this yields [15, 8, 5, 3, 0].
							base.m_InfillColorTable[num4][j] = Math.Min((int)(num3 * (double)(num6 - j) + 0.5), 15);
						}
					}
					// The end entries are fixed at 15 and 0 whatever the slope; a 1-cell table
					// holds only these.
					base.m_InfillColorTable[num4][0] = 15;
					base.m_InfillColorTable[num4][num6] = 0;
					neigWidth++;
					num5++;
					num4++;
				}
				neigHeight++;
			}
		}

		protected override void ApplyPalette()
		{
			Array array = InterpolationContext.s_DefaultPalette;
			if (base.m_Palette != null)
			{
				array = base.m_Palette;
			}
			ImGearRGBQuad imGearRGBQuad = ((ImGearRGBQuad[])array)[0];
			ImGearRGBQuad imGearRGBQuad2 = ((ImGearRGBQuad[])array)[1];
			int num = (int)(imGearRGBQuad2.Red - imGearRGBQuad.Red);
			int num2 = (int)(imGearRGBQuad2.Green - imGearRGBQuad.Green);
			int num3 = (int)(imGearRGBQuad2.Blue - imGearRGBQuad.Blue);
			base.m_InterpolatedPalette = new ImGearRGBQuad[16];
			// Entry i is color0 + i·delta/15 with truncating division, so entry 0 is exactly color
			// 0 and entry 15 exactly color 1.
			for (int i = 15; i >= 0; i--)
			{
				base.m_InterpolatedPalette[i].Red = (byte)((int)imGearRGBQuad.Red + i * num / 15);
				base.m_InterpolatedPalette[i].Green = (byte)((int)imGearRGBQuad.Green + i * num2 / 15);
				base.m_InterpolatedPalette[i].Blue = (byte)((int)imGearRGBQuad.Blue + i * num3 / 15);
			}
		}
	}
}
