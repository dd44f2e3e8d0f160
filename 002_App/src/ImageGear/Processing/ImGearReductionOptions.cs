using System;

using ImageGear.Core;

namespace ImageGear.Processing
{
    /// <summary>
    /// The <see cref="ImGearReductionOptions"/> contains a set of properties
    /// to specify a reduction type-specific options for the color image reduction.
    /// </summary>
	public class ImGearReductionOptions
    {
        /// <summary>
        /// Contains reduction type-specific options for the Bayer reduction method.
        /// </summary>
        public ImGearBayerReductionOptions Bayer;
        /// <summary>
        /// Contains reduction type-specific options for the Bitonal reduction method.
        /// </summary>
        public ImGearBitonalReductionOptions Bitonal;
        /// <summary>
        /// Contains reduction type-specific options for the Diffuse reduction method.
        /// </summary>
        public ImGearDiffuseReductionOptions Diffuse;
        /// <summary>
        /// Contains reduction type-specific options for the Halftone reduction method.
        /// </summary>
        public ImGearHalftoneReductionOptions Halftone;
        /// <summary>
        /// Contains reduction type-specific options for the Median Cut reduction method.
        /// </summary>
        public ImGearMedianCutReductionOptions Median;
        /// <summary>
        /// Contains reduction type-specific options for the Octree reduction method.
        /// </summary>
        public ImGearOctreeReductionOptions Octree;
        /// <summary>
        /// Contains reduction type-specific options for the Popularity reduction method.
        /// </summary>
        public ImGearPopularityReductionOptions Popularity;
        /// <summary>
        /// Contains reduction type-specific options specific for the Scale reduction method.
        /// </summary>
        public ImGearScaleReductionOptions Scale;
        /// <summary>
        /// Initializes a new instance of the <see cref="ImGearReductionOptions"/> class that contains
        /// a set of properties to specify a type-specific options for the color image reduction.
        /// </summary>
        public ImGearReductionOptions()
        {
            // Every per-method option object is created here, so callers can set fields on any
            // method's options without creating the object first.
            Bayer = new ImGearBayerReductionOptions();
            Bitonal = new ImGearBitonalReductionOptions();
            Diffuse = new ImGearDiffuseReductionOptions();
            Halftone = new ImGearHalftoneReductionOptions();
            Median = new ImGearMedianCutReductionOptions();
            Octree = new ImGearOctreeReductionOptions();
            Popularity = new ImGearPopularityReductionOptions();
            Scale = new ImGearScaleReductionOptions();
        }
    }

    /// <summary>
    /// The <see cref="ImGearScaleReductionOptions"/> contains a set of properties
    /// to specify the scale-reduction options type for the color image reduction.
    /// </summary>
    public class ImGearScaleReductionOptions
    {
        /// <summary>
        /// Specifies whether the <see cref="Scale"/> method scales pixels.
        /// </summary>
        /// <remarks>
        /// If the value of this property is true (the default is false), the
        /// <see cref="Scale"/> method selects the RGB values <i>without scaling them</i>,
        /// and then converts the resulting subset to the palette. Consequently, 
        /// the result will not be as accurate as the result when the value
        /// of this property is false. Set the value to true only if the time 
        /// saved by not scaling pixels is important.
        /// </remarks>
        public bool DontScalePixels;
    }

	/// <include file='VersionInfo.xml' path='ImageGear/Documentation/Elements/Element[@name="ImGearWhiteBalance"]/*' />
	public sealed class ImGearWhiteBalance
	{
		/// <summary>
		/// The inverse scale of the tint.
		/// </summary>
		private const double TintScale = -3000.0;

		/// <summary>
		/// The temperature offset.
		/// </summary>
		private double m_temperature;

		/// <summary>
		/// The tint offset.
		/// </summary>
		private double m_tint;

		/// <summary>
		/// Planckian locus.
		/// </summary>
		private IsothermEntry[] PlanckianTable = new IsothermEntry[] 
			{
				new IsothermEntry(0.0, 0.18006, 0.26352, -0.24341),
				new IsothermEntry(10.0, 0.18066, 0.26589, -0.25479),
				new IsothermEntry(20.0, 0.18133, 0.26846, -0.26876),
				new IsothermEntry(30.0, 0.18208, 0.27119, -0.28539),
				new IsothermEntry(40.0, 0.18293, 0.27407, -0.30470),
				new IsothermEntry(50.0, 0.18388, 0.27709, -0.32675),
				new IsothermEntry(60.0, 0.18494, 0.28021, -0.35156),
				new IsothermEntry(70.0, 0.18611, 0.28342, -0.37915),
				new IsothermEntry(80.0, 0.18740, 0.28668, -0.40955),
				new IsothermEntry(90.0, 0.18880, 0.28997, -0.44278),
				new IsothermEntry(100.0, 0.19032, 0.29326, -0.47888),
				new IsothermEntry(125.0, 0.19462, 0.30141, -0.58204),
				new IsothermEntry(150.0, 0.19962, 0.30921, -0.70471),
				new IsothermEntry(175.0, 0.20525, 0.31647, -0.84901),
				new IsothermEntry(200.0, 0.21142, 0.32312, -1.01820),
				new IsothermEntry(225.0, 0.21807, 0.32909, -1.21680),
				new IsothermEntry(250.0, 0.22511, 0.33439, -1.45120),
				new IsothermEntry(275.0, 0.23247, 0.33904, -1.72980),
				new IsothermEntry(300.0, 0.24010, 0.34308, -2.06370),
				new IsothermEntry(325.0, 0.24792, 0.34655, -2.46810),
				new IsothermEntry(350.0, 0.25591, 0.34951, -2.96410),
				new IsothermEntry(375.0, 0.26400, 0.35200, -3.58140),
				new IsothermEntry(400.0, 0.27218, 0.35407, -4.36330),
				new IsothermEntry(425.0, 0.28039, 0.35577, -5.37620),
				new IsothermEntry(450.0, 0.28863, 0.35714, -6.72620),
				new IsothermEntry(475.0, 0.29685, 0.35823, -8.59550),
				new IsothermEntry(500.0, 0.30505, 0.35907, -11.32400),
				new IsothermEntry(525.0, 0.31320, 0.35968, -15.62800),
				new IsothermEntry(550.0, 0.32129, 0.36011, -23.32500),
				new IsothermEntry(575.0, 0.32931, 0.36038, -40.77000),
				new IsothermEntry(600.0, 0.33724, 0.36051, -116.45000)
			};
		/// <include file='VersionInfo.xml' path='ImageGear/Documentation/Elements/Element[@name="ImGearWhiteBalance"]/*' />
		public ImGearWhiteBalance(double temperature, double tint)
		{
			// Values are stored as given. No range check is made, and GetWhiteXY divides by the
			// temperature.
			m_temperature = temperature;
			m_tint = tint;
		}
		/// <summary>
		/// Calculates an image's temperature and tint from the XY coordinates of its white point.
		/// </summary>
		/// <param name="whitePoint">The point that contains the x and y coordinates of the white balance.</param>
		public ImGearWhiteBalance(ImGearDoublePoint whitePoint)
		{
			// Convert to (u,v) coordinates
			double u = ((2.0 * whitePoint.X) / (1.5 - whitePoint.X + (6.0 * whitePoint.Y)));
			// These are CIE 1960 (u, v) chromaticity coordinates. GetWhiteXY applies the inverse
			// conversion.
			double v = ((3.0 * whitePoint.Y) / (1.5 - whitePoint.X + (6.0 * whitePoint.Y)));

			// Search for line pair coordinate is between.
			double prevDU = 0.0;
			double prevDV = 0.0;

			double prevDist = 0;
			double du = 0E0;
			double dv = 0E0;
			double dist = 0E0;
			double dt;
			double length;
			int i;
			// The search starts at 1 so that entry i-1 always exists, and stops at 30, the last
			// table index. The table must be in ascending Mired order. The loop ends at the first
			// isotherm whose signed distance is not positive, so the point lies between lines i-1
			// and i.
			for (i = 1; i <= 30; i++) 
			{
				// Unit vector along the isotemperature line.
				du = 1E0;
				dv = PlanckianTable[i].IsothermSlope;
				length = Math.Sqrt(1E0 + (dv * dv));
				du /= length;
				dv /= length;

				// Distance of (u, v) from the isotemperature line.
				double temp_du = u - PlanckianTable[i].ChromaticityU;
				double temp_dv = v - PlanckianTable[i].ChromaticityV;
				dist = -temp_du * dv + temp_dv * du;
				if (dist <= 0E0 || i == 30)
				{
					// Found line pairs coordinate is between
					break;
				}
				prevDist = dist;
				prevDU = du;
				prevDV = dv;
			}

			// A positive distance here means the loop ran out at i == 30 without crossing.
			// Clamping to zero gives dt = 0, so the result takes entry 30 entirely.
			if (dist > 0E0)
			{
				dist = 0E0;
			}
			dist = -dist;
			// At i == 1, prevDist was never set. dt = 0 puts the full weight on entry 1 (10 mired,
			// 100000 K). Entry 0 (0 mired) then gets no weight.
			if (i == 1)
			{
				dt = 0E0;
			}
			else
			{
				// The loop only continued while dist > 0, so prevDist is positive and dt lies in
				// [0, 1). For example, prevDist 0.003 and dist 0.001 give dt = 0.25, which is a
				// quarter of the way from line i toward line i-1.
				dt = dist / (prevDist + dist);
			}

			// Interpolate between slopes in temperature as a
			// function of reciprocal temperature, then solve for temperature
			m_temperature = 1.0E6 / ((PlanckianTable[i-1].Mired * dt) + (PlanckianTable[i].Mired * (1E0 - dt)));

			// Interpolate u, v and tangent vectors as function of reciprocal
			// temperature
			u -= (PlanckianTable[i-1].ChromaticityU * dt + (PlanckianTable[i].ChromaticityU * (1.0 - dt)));
			v -= (PlanckianTable[i-1].ChromaticityV * dt + (PlanckianTable[i].ChromaticityV * (1.0 - dt)));

			// At i == 1, prevDU and prevDV are still zero, but dt is zero too, so they add
			// nothing.
			du = (du * (1.0 - dt) + prevDU * dt);
			dv = (dv * (1.0 - dt) + prevDV * dt);

			length = Math.Sqrt(du * du + dv * dv);
			du /= length;
			dv /= length;

			// Tint is the offset projected onto the interpolated isotherm direction, times -3000.
			// An offset of 0.001 along that direction gives a tint of -3.
			m_tint = (u * du + v * dv) * TintScale;
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="ImGearWhiteBalance"/> class
		/// using a white point calculated from the Planckian curve.
		/// </summary>
		/// <param name="preset">A common white point.</param>
		public ImGearWhiteBalance(ImGearWhiteBalancePreset preset)
		{
			// Any preset not listed here leaves temperature and tint at 0.0.
			switch (preset) 
			{
				case ImGearWhiteBalancePreset.Shade :
					m_temperature = 7500;
					m_tint = 10.0;
					break;
				case ImGearWhiteBalancePreset.Fluorescent:
					m_temperature = 3800;
					m_tint = 21.0;
					break;
				case ImGearWhiteBalancePreset.Cloudy:
					m_temperature = 6500;
					m_tint = 10.0;
					break;
				case ImGearWhiteBalancePreset.Daylight:
					m_temperature = 5500;
					m_tint = 10.0;
					break;
				case ImGearWhiteBalancePreset.Flash:
					m_temperature = 5500;
					m_tint = 0.0;
					break;
				case ImGearWhiteBalancePreset.Tungsten:
					m_temperature = 2850;
					m_tint = 0.0;
					break;
			}
		}
		/// <summary>
		/// The temperature of the <see cref="ImGearWhiteBalance"/>.
		/// </summary>
		public double Temperature 
		{
			get 
			{
				return m_temperature;
			}
			set 
			{
				m_temperature = value;
			}
		}
		/// <summary>
		/// The tint of the <see cref="ImGearWhiteBalance"/>.
		/// </summary>
		public double Tint 
		{
			get 
			{
				return m_tint;
			}
			set 
			{
				m_tint = value;
			}
		}
		/// <summary>
		/// Retrieves the white balance from the <see cref="ImGearWhiteBalance"/> temperature <see cref="Temperature"/> and tint <see cref="Tint"/>.
		/// </summary>
		/// <returns>The XY coordinates of the white point.</returns>
		public ImGearDoublePoint GetWhiteXY()
		{
			ImGearDoublePoint whitePoint = new ImGearDoublePoint(0, 0);

			
			// Convert temperature and tint to uv
			double iT = 1E6 / m_temperature;
			double iVT= m_tint / TintScale;
            
			int i_line_segment;
			// Finds the first segment whose upper entry exceeds iT. The cap at 29 keeps index +1
			// within the 31 entries. Above 600 mired, the last segment is used with a negative
			// _alpha, which extrapolates.
			for (i_line_segment= 0; i_line_segment <= 29; i_line_segment++) 
			{
			
				if (iT < PlanckianTable[i_line_segment + 1].Mired || i_line_segment == 29) 
				{
					break;
				}
			}

			// _alpha is the weight on the lower entry. For example, 5000 K gives iT = 200. The
			// search stops at segment 14 (200 to 225 mired), so _alpha = 1 and u, v are exactly
			// entry 14's.
			double _alpha = (PlanckianTable[i_line_segment + 1].Mired - iT) /(PlanckianTable[i_line_segment + 1].Mired - PlanckianTable[i_line_segment].Mired);

			// Interpolate on line connecting isotemperature lines.
			double u = (PlanckianTable[i_line_segment].ChromaticityU * _alpha) + (PlanckianTable[i_line_segment +1].ChromaticityU * (1.0 - _alpha));
			double v = (PlanckianTable[i_line_segment].ChromaticityV * _alpha) + (PlanckianTable[i_line_segment +1].ChromaticityV * (1.0 - _alpha));

			// Find unit vectors parallel to curve.
			double cosAlpha = 1.0;
			double sinAlpha = PlanckianTable[i_line_segment].IsothermSlope;
			double cosBeta = 1.0;
			double sinBeta = PlanckianTable[i_line_segment + 1].IsothermSlope;

			double tempdv = Math.Sqrt(1.0 + (sinAlpha * sinAlpha));
			double tempdt = Math.Sqrt(1.0 + (sinBeta * sinBeta));
			cosAlpha /= tempdv;
			sinAlpha /= tempdv;
			cosBeta /= tempdt;
			sinBeta /= tempdt;

			// Interpolate unit vector along curve.
			double du = cosAlpha * _alpha + cosBeta * (1.0 - _alpha);
			double dv = sinAlpha * _alpha + sinBeta * (1.0 - _alpha);

			// Normalize.
			tempdt = Math.Sqrt(du * du + dv * dv);
			du /= tempdt;
			dv /= tempdt;

			// The new point.
			u += du * iVT;
			v += dv * iVT;

			// Convert uv to white point.
			whitePoint.X = (1.5 * u) / (u - (4.0 * v) + 2.0);
			whitePoint.Y = v / (u - (4.0 * v) + 2.0);
			return whitePoint;
		}

		/// <summary>
		/// Color temperature for known illuminants.
		/// </summary>
		internal static double GetIlluminantTemperature(ImGearIlluminant Value)
		{
			// A result of 0.0 means no temperature is listed for that illuminant, including any
			// unlisted value.
			switch (Value) 
			{
				case ImGearIlluminant.Daylight:
					return 5500.0;
				case ImGearIlluminant.Fluorescent:
					return 4200.0;
				case ImGearIlluminant.Tungsten:
					return 2850.0;
				case ImGearIlluminant.Flash:
					return 5500.0;
				case ImGearIlluminant.Sonxxx_58:
				case ImGearIlluminant.Sonxxx_59:
				case ImGearIlluminant.Sonxxx_60:
				case ImGearIlluminant.Sonxxx_61:
					return 0.0;
				case ImGearIlluminant.FineWeather:
					return 5500.0;
				case ImGearIlluminant.CloudyWeather:
					return 6500.0;
				case ImGearIlluminant.Shade:
					return 7500.0;
				case ImGearIlluminant.DaylightFluorescent:
					return 6400.0;
				case ImGearIlluminant.DayWhiteFluorescent:
					return 5000.0;
				case ImGearIlluminant.CoolWhiteFluorescent:
					return 4200.0;
				case ImGearIlluminant.WhiteFluorescent:
					return 3450.0;
				case ImGearIlluminant.Panasonic_16:
					return 0.0;
				case ImGearIlluminant.StandardA:
					return 2850.0;
				case ImGearIlluminant.StandardB:
					return 5500.0;
				case ImGearIlluminant.StandardC:
					return 6500.0;
				case ImGearIlluminant.D55:
					return 5500.0;
				case ImGearIlluminant.D65:
					return 6500.0;
				case ImGearIlluminant.D75:
					return 7500.0;
				case ImGearIlluminant.D50:
					return 5000.0;
				case ImGearIlluminant.ISOStudioTungsten:
					return 3200.0;
				default:
					return 0.0;
			}
		}
		/// <summary>
		/// One row of the locus table: reciprocal temperature in mired (1e6 / kelvin), the locus
		/// point (u, v), and the slope of the isotemperature line through it. Both searches assume
		/// rows are in ascending Mired order.
		/// </summary>
		private struct IsothermEntry
		{
			public double Mired;
			public double ChromaticityU;
			public double ChromaticityV;
			public double IsothermSlope;

			public IsothermEntry(double _r, double _u, double _v, double _t)
			{
				Mired = _r;
				ChromaticityU = _u;
				ChromaticityV = _v;
				IsothermSlope = _t;
			}
		}
	}
}
