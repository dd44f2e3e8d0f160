using System;
using ImageGear.Core;

namespace ScanlineBuffers
{
	/// <summary>
	/// A separable Gaussian kernel with integer weights. The middle weight is CenterWeight and the
	/// others are CenterWeight * exp(-d² / (2 sigma²)) rounded, out to the last distance d that still
	/// rounds to at least 1. The same weights serve both passes, and the normalizer is their sum, so
	/// dividing a two-pass sum by the normalizer squared restores the scale of the samples.
	/// </summary>
	internal class GaussianKernel : IKernel
	{
		/// <summary>
		/// The weight of the middle tap. It bounds the sums: the normalizer is about 160 * sigma, so
		/// an 8-bit sample times the normalizer squared stays inside an int for sigma up to about 18.
		/// </summary>
		private const int CenterWeight = 64;

		public GaussianKernel(double sigma)
			: this(BuildWeights(sigma))
		{
		}

		private GaussianKernel(int[] weights)
			: base(weights, weights, Sum(weights))
		{
		}

		private static int[] BuildWeights(double sigma)
		{
			if (!(sigma > 0.0) || double.IsInfinity(sigma))
			{
				ImGearException.ThrowError(ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE, "sigma");
			}
			int radius = 0;
			while (Weight(radius + 1, sigma) >= 1)
				radius++;
			int[] weights = new int[2 * radius + 1];
			for (int d = 0; d <= radius; d++)
			{
				int w = Weight(d, sigma);
				weights[radius - d] = w;
				weights[radius + d] = w;
			}
			return weights;
		}

		private static int Weight(int distance, double sigma)
		{
			return (int)Math.Round(CenterWeight * Math.Exp(-(double)distance * distance / (2.0 * sigma * sigma)));
		}

		private static double Sum(int[] weights)
		{
			int sum = 0;
			foreach (int w in weights)
				sum += w;
			return sum;
		}
	}
}
