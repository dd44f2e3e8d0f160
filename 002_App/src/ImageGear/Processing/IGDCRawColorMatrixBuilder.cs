using System;
using ImageGear.Core;

namespace ImageGear.Processing
{
	/// <summary>
	/// Represents an instance of Digital Camera Raw Color Matrix profile builder for TIFF 6.0 DNG (Digital NegativeR).
	/// </summary>
	[Obsolete("IGDCRawColorMatrixBuilder is an internal class which will be removed from the public API in a future release.")]
	public class IGDCRawColorMatrixBuilder
	{
		private IGDoubleMatrix origColorMatrix;
		private IGDoubleMatrix neutralPointColorMatrix;
		private double lowTemperature;
		private double highTemperature;

		// D50 white point
		private static ImGearDoublePoint d50WhitePoint = new ImGearDoublePoint(0.3457, 0.3585);

		/// <summary>
		/// Initializes a new instance using the specified two arrays and two <see cref="ImGearIlluminant"/> values.
		/// </summary>
		/// <param name="colorMatrix1">An array of 3x3 color matrix used for the standard light source.
		/// <para>Must not be <c>null</c>.</para></param>
		/// <param name="illuminant1">A <see cref="ImGearIlluminant"/> value for
		/// <paramref name="colorMatrix1"/>.</param>
		/// <param name="colorMatrix2">An array of 3x3 color matrix used for another illuminant.
		/// <para>Can be <c>null</c>.</para></param>
		/// <param name="illuminant2">A <see cref="ImGearIlluminant"/> value for
		/// <paramref name="colorMatrix2"/>.</param>
		public IGDCRawColorMatrixBuilder(
			double[,] colorMatrix1, ImGearIlluminant illuminant1,
			double[,] colorMatrix2, ImGearIlluminant illuminant2)
		{
			if (colorMatrix2 != null)
				Init(new IGDoubleMatrix(colorMatrix1), illuminant1, new IGDoubleMatrix(colorMatrix2), illuminant2);
			else
				Init(new IGDoubleMatrix(colorMatrix1), illuminant1, null, ImGearIlluminant.Unknown);
		}

		/// <summary>
		/// Initializes a new instance using the specified two arrays and two <see cref="ImGearIlluminant"/> values.
		/// </summary>
		/// <param name="colorMatrix1">An array of 3x3 color matrix used for the standard light source.
		/// <para>Must not be <c>null</c>.</para></param>
		/// <param name="illuminant1">A <see cref="ImGearIlluminant"/> value for
		/// <paramref name="colorMatrix1"/>.</param>
		/// <param name="colorMatrix2">An array of 3x3 color matrix used for another illuminant.
		/// <para>Can be <c>null</c>.</para></param>
		/// <param name="illuminant2">A <see cref="ImGearIlluminant"/> value for
		/// <paramref name="colorMatrix2"/>.</param>
		public IGDCRawColorMatrixBuilder(
			IGDoubleMatrix colorMatrix1, ImGearIlluminant illuminant1,
			IGDoubleMatrix colorMatrix2, ImGearIlluminant illuminant2)
		{
			if (colorMatrix2 != null)
				Init(colorMatrix1, illuminant1, colorMatrix2, illuminant2);
			else
				Init(colorMatrix1, illuminant1, null, ImGearIlluminant.Unknown);
		}

		/// <summary>
		/// Calculates a white point
		/// </summary>
		/// <param name="neutralColor">A RGB coordinates of the neutral color,
		/// which represents a white point in the current color model</param>
		/// <returns>The current white point</returns>
		public ImGearDoublePoint CalculateWhitePoint(double[] neutralColor)
		{
			return Iterate_XYZToCamera(neutralColor);
		}

		/// <summary>
		/// Calculates a color matrix that could be used (for example) to
		/// convert a color from the RGB (pixel) color model
		/// to the CIE XYZ or IGColorModelCode.IG_CS_USER color models.
		/// </summary>
		/// <param name="whitePoint">The white point in the calculated color model.</param>
		/// <returns>The conversion matrix.</returns>
		public double[,] CalculateConversionMatrix(ImGearDoublePoint whitePoint)
		{
			IGDoubleMatrix matrix;

			matrix = FindRGBtoCamera(whitePoint);
			// The values are copied so the returned array does not alias the matrix's own storage.
			return (double[,])matrix.GetValues().Clone();
		}

		// Bradford chromatic adaptation from one reference white to another.
		public static IGDoubleMatrix PrepareAdaptationMatrix(
			ImGearDoublePoint sourceReferenceWhite, ImGearDoublePoint destinationReferenceWhite)
		{
			double[,] m = { { 0.8951, 0.2664, -0.1614 }, { -0.7502, 1.7135, 0.0367 }, { 0.0389, -0.0685, 1.0296 } };

			IGDoubleMatrix mAdapt = new IGDoubleMatrix(m);
			IGDoubleMatrix mAdaptInv = mAdapt.Inverse();

			// Convert white points from xy to XYZ vector
			double[] vSr = XYToXYZ(sourceReferenceWhite);
			double[] vDr = XYToXYZ(destinationReferenceWhite);

			// Convert XYZ to cone space
			double[] vAr = mAdapt * vSr;
			double[] vAw = mAdapt * vDr;

			IGDoubleMatrix mScale = IGDoubleMatrix.CreateDefault(3, 3);
			// In the cone space each channel is scaled by destination over source. A source white
			// with a zero cone response would divide by zero.
			for (int i = 0; i < 3; ++i)
				mScale.GetValues()[i, i] = vAw[i] / vAr[i];

			// Convert back from cone space to XYZ
			IGDoubleMatrix mToOriginalMatrix = mAdaptInv * mScale;
			// The result is applied as inverse(M) * S * M to XYZ column vectors.
			IGDoubleMatrix mAdaptationMatrix = mToOriginalMatrix * mAdapt;

			return mAdaptationMatrix;
		}

		// Returns max value in given vector (used for gray scale normalization)
		private double GetMax(double[] v)
		{
			int count = v.GetLength(0);

			double max = v[0];
			for (int i = 1; i < count; ++i)
				if (max < v[i])
					max = v[i];
			return max;
		}

		// Calculates matrix converting camera values to linear RGB for
		// given white point
		private IGDoubleMatrix FindRGBtoCamera(ImGearDoublePoint whitePoint)
		{
			// RGB to XYZ primaries relative to a D50 white, which matches the adaptation source
			// used below.
			double[,] m = { { 0.4361, 0.3851, 0.1431 }, { 0.2225, 0.7169, 0.0606 }, { 0.0139, 0.0971, 0.7141 } };

			// Source is sRGB 
			IGDoubleMatrix RGBtoXYZ = new IGDoubleMatrix(m);

			// Adapt to white point
			IGDoubleMatrix mA = PrepareAdaptationMatrix(d50WhitePoint, whitePoint);

			// Convert to camera native white
			IGDoubleMatrix XYZtoCam = FindXYZToCamera(whitePoint);
			IGDoubleMatrix RGBtoCam = XYZtoCam * mA;

			// Normalize by the maximum component
			double max = GetMax(RGBtoCam * XYToXYZ(d50WhitePoint));
			RGBtoCam.Scale(1.0 / max);

			// Chained right to left: linear RGB is taken to XYZ (D50), then adapted and mapped to
			// camera values. The pseudo-inverse gives camera to RGB.
			IGDoubleMatrix RGBtoRGB = RGBtoCam * RGBtoXYZ;

			IGDoubleMatrix CamToRGB = RGBtoRGB.PseudoInverse();
			return CamToRGB;
		}

		private void Init(IGDoubleMatrix colorMatrix1, ImGearIlluminant illuminant1,
						  IGDoubleMatrix colorMatrix2, ImGearIlluminant illuminant2)
		{
			int cols, rows;

			if (colorMatrix1 == null)
				ImGearException.ThrowError(ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE, "colorMatrix1");

			rows = colorMatrix1.GetRowCount();
			cols = colorMatrix1.GetColCount();

			// Check Dimensions
			if (cols != 3)
				ImGearException.ThrowError(ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE, cols.ToString(), 3);

			// Copies are stored, so later changes to the caller's matrices do not affect this
			// builder.
			this.origColorMatrix = colorMatrix1.Clone();
			this.lowTemperature = ImGearWhiteBalance.GetIlluminantTemperature(illuminant1);

			if (colorMatrix2 != null)
			{
				if (colorMatrix2.GetRowCount() != rows)
					ImGearException.ThrowError(ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE, colorMatrix2.GetRowCount().ToString(), rows);
				if (colorMatrix2.GetColCount() != 3)
					ImGearException.ThrowError(ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE, colorMatrix2.GetColCount().ToString(), 3);

				this.neutralPointColorMatrix = colorMatrix2.Clone();
				this.highTemperature = ImGearWhiteBalance.GetIlluminantTemperature(illuminant2);
			}
			else
			{
				this.neutralPointColorMatrix = null;
				// The high temperature is only read when a second matrix exists, so this value is
				// never used in the blend.
				this.highTemperature = ImGearWhiteBalance.GetIlluminantTemperature(ImGearIlluminant.Unknown);
			}
		}

		/// <summary>
		/// Converts 2-dimensional <see cref="ImGearDoublePoint"/> coordinates in a specific color model
		/// to 2-D coordinates with an empirically picked third coordinate (z == 1.0).
		/// </summary>
		/// <param name="value">A custom color model point
		/// <para>Must not be <c>null</c>.</para></param>
		/// <returns>The <see cref="ImGearDoublePoint"/> with converted coordinates (2-D).</returns>
		public ImGearDoublePoint XYZToXY(double[] value)
		{
			double sum;
			double X, Y, Z;
			X = value[0];
			Y = value[1];
			Z = value[2];
			sum = X + Y + Z;
			// A zero or negative sum has no chromaticity, so D50 is returned in its place.
			if (sum > 0)
				return new ImGearDoublePoint(X / sum, Y / sum);
			else
				return d50WhitePoint;
		}

		/// <summary>
		/// Converts 2-dimensional color model coordinates in a
		/// <see cref="ImGearDoublePoint"/> structure to 3-D coordinates
		/// (x, y, z), where z is empirically determined.
		/// </summary>
		/// <param name="value">Color model point.
		/// <para>Must not be <c>null</c>.</para></param>
		public static double[] XYToXYZ(ImGearDoublePoint value)
		{
			double[] result = new double[3];
			double scale;
			// Clamps x and y into [0.01, 0.99] so the division by y cannot blow up and stays
			// finite.
			if (value.X < 0.01)
				value.X = 0.01;

			if (value.X > 0.99)
				value.X = 0.99;

			if (value.Y < 0.01)
				value.Y = 0.01;

			if (value.Y > 0.99)
				value.Y = 0.99;

			// Keeps x + y below 1 so the derived Z stays positive; for example, (0.6, 0.5) scales
			// by 0.9 to (0.54, 0.45).
			if ((value.X + value.Y) > 0.99)
			{
				scale = 0.99 / (value.X + value.Y);
				value.X *= scale;
				value.Y *= scale;
			}

			// Y is fixed at 1, so the result is the white with unit luminance: X = x/y and Z = (1
			// - x - y)/y.
			result[0] = value.X / value.Y; // X
			result[1] = 1.0; // Y
			result[2] = (1.0 - value.X - value.Y) / value.Y; // Z

			return result;
		}

		/// <summary>
		/// Calculates an intermediate color matrix, which is later used
		/// for CalculateWhitePoint
		/// </summary>
		/// <param name="whitePoint">The resulting neutral color.</param>
		/// <returns>The conversion matrix.</returns>
		public IGDoubleMatrix FindXYZToCamera(ImGearDoublePoint whitePoint)
		{
			IGDoubleMatrix XYZtoCamera;
			ImGearWhiteBalance wb;

			// With a single matrix the white point is ignored and a copy is returned, so callers
			// may modify the result.
			if (neutralPointColorMatrix == null)
				return this.origColorMatrix.Clone();

			wb = new ImGearWhiteBalance(whitePoint);
			double alpha = 0;
			double invT;
			// Temperatures at or beyond either calibration temperature clamp to that calibration
			// matrix, so nothing is extrapolated past the two illuminants.
			if (wb.Temperature <= this.lowTemperature)
				alpha = 1.0d;
			else if (wb.Temperature >= this.highTemperature)
				alpha = 0.0d;
			else
			{
				invT = 1.0d / wb.Temperature;
				// Blending is linear in inverse temperature (mired-like), not in kelvin. For
				// example, with 2856 K and 6504 K, a 4000 K white gives alpha of roughly 0.50, not
				// the 0.69 a linear kelvin blend would give.
				alpha = (invT - 1.0d / this.highTemperature) / (1 / this.lowTemperature - 1 / this.highTemperature);
			}
			if (alpha >= 1.0)
				return this.origColorMatrix.Clone();
			if (alpha <= 0)
				return this.neutralPointColorMatrix.Clone();

			IGDoubleMatrix m1 = this.origColorMatrix * alpha;
			IGDoubleMatrix m2 = this.neutralPointColorMatrix * (1 - alpha);
			XYZtoCamera = m1 + m2;

			return XYZtoCamera;
		}

		// Performs iterations for shifting white point for achieiving
		// neutralColor as neurtral for given model
		private ImGearDoublePoint Iterate_XYZToCamera(double[] neutralColor)
		{
			// The fixed point is found by repeating: pick a white point, blend the matrix for its
			// temperature, map the neutral camera colour back to XYZ, and take that as the next
			// white point. At most 30 passes are made.
			int count = 30;
			// Start search white point from D50
			ImGearDoublePoint whitePoint = new ImGearDoublePoint(d50WhitePoint);

			for (int iter = 0; iter < count; iter++)
			{
				IGDoubleMatrix matrix1;
				IGDoubleMatrix matrix2;
				double[] real;

				matrix1 = this.FindXYZToCamera(whitePoint);
				matrix2 = matrix1.PseudoInverse();
				real = matrix2 * neutralColor;

				ImGearDoublePoint nWhite;
				nWhite = this.XYZToXY(real);

				// Converged once the L1 distance between successive xy estimates falls below 1e-7;
				// the returned point is the newly computed one, not the previous guess.
				if (Math.Abs(nWhite.X - whitePoint.X) + Math.Abs(nWhite.Y - whitePoint.Y) < 0.0000001)
					return nWhite;

				if (iter == count - 1)
				{
					// On the last pass the new estimate is averaged with the previous one, so a
					// search that keeps oscillating ends between the two points it alternates
					// between.
					nWhite.X = (whitePoint.X + nWhite.X) * 0.5;
					nWhite.Y = (whitePoint.Y + nWhite.Y) * 0.5;
				}

				whitePoint = nWhite;
			}
			return whitePoint;
		}
	}
}
