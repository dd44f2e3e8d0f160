using ImageResampling;

namespace ImageGear.Processing
{
	/// <summary>
	/// The interpolation used to resize or rotate an image, with the settings of that method.
	/// The subclasses carry each method's own settings.
	/// </summary>
	public class ImGearInterpolationOptions
	{
		private readonly ImGearInterpolations _interpolation;

		protected ImGearInterpolationOptions(ImGearInterpolations interpolation)
		{
			_interpolation = interpolation;
		}

		/// <summary>
		/// The interpolation method.
		/// </summary>
		public ImGearInterpolations Interpolation
		{
			get { return _interpolation; }
		}

		/// <summary>
		/// NONE when pixels are only picked (no interpolation, nearest neighbour), else INTERPOLATE.
		/// </summary>
		internal ScaleKind Kind
		{
			get
			{
				return (_interpolation == ImGearInterpolations.NONE || _interpolation == ImGearInterpolations.NEAREST_NEIGHBOR)
					? ScaleKind.NONE : ScaleKind.INTERPOLATE;
			}
		}

		/// <summary>
		/// The options of the method with their default settings.
		/// </summary>
		public static ImGearInterpolationOptions GetDefault(ImGearInterpolations interpolation)
		{
			switch (interpolation)
			{
				case ImGearInterpolations.AVERAGE:
					return new ImGearAverageInterpolationOptions();
				case ImGearInterpolations.BILINEAR:
					return new ImGearBilinearInterpolationOptions();
				case ImGearInterpolations.BICUBIC:
					return new ImGearBicubicInterpolationOptions();
				case ImGearInterpolations.GRAYSCALE:
					return new ImGearGrayScaleInterpolationOptions();
				case ImGearInterpolations.PRESERVE_WHITE:
					return new ImGearPreserveWhiteInterpolationOptions();
				case ImGearInterpolations.PRESERVE_BLACK:
					return new ImGearPreserveBlackInterpolationOptions();
				default:
					return new ImGearInterpolationOptions(interpolation);
			}
		}
	}

	/// <summary>
	/// Average interpolation.
	/// </summary>
	public class ImGearAverageInterpolationOptions: ImGearInterpolationOptions
	{
		public ImGearAverageInterpolationOptions() : base(ImGearInterpolations.AVERAGE)
		{
		}
	}

	/// <summary>
	/// Bilinear interpolation. Sharpness blends the kernel between a flat 0.5 (0) and the full taper (1).
	/// </summary>
	public class ImGearBilinearInterpolationOptions: ImGearInterpolationOptions
	{
		public double Sharpness = 1.0;

		public ImGearBilinearInterpolationOptions() : base(ImGearInterpolations.BILINEAR)
		{
		}
	}

	/// <summary>
	/// Bicubic interpolation. A coefficient of zero is not set.
	/// </summary>
	public class ImGearBicubicInterpolationOptions: ImGearInterpolationOptions
	{
		public double Sharpness = 1.0;
		public double CoefficientA;
		public double CoefficientB;

		public ImGearBicubicInterpolationOptions() : base(ImGearInterpolations.BICUBIC)
		{
		}
	}

	/// <summary>
	/// 1-bit to gray interpolation; Threshold is a percentage.
	/// </summary>
	public class ImGearGrayScaleInterpolationOptions: ImGearInterpolationOptions
	{
		public int Threshold = 50;

		public ImGearGrayScaleInterpolationOptions() : base(ImGearInterpolations.GRAYSCALE)
		{
		}
	}

	/// <summary>
	/// 1-bit interpolation that keeps white pixels; Threshold is a percentage.
	/// </summary>
	public class ImGearPreserveWhiteInterpolationOptions: ImGearInterpolationOptions
	{
		public int Threshold = 50;

		public ImGearPreserveWhiteInterpolationOptions() : base(ImGearInterpolations.PRESERVE_WHITE)
		{
		}
	}

	/// <summary>
	/// 1-bit interpolation that keeps black pixels; Threshold is a percentage.
	/// </summary>
	public class ImGearPreserveBlackInterpolationOptions: ImGearInterpolationOptions
	{
		public int Threshold = 50;

		public ImGearPreserveBlackInterpolationOptions() : base(ImGearInterpolations.PRESERVE_BLACK)
		{
		}
	}
}
