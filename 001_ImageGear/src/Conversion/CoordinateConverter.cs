using System;
using ImageGear.Core;
using ImageGear.Display;

namespace Conversion
{
	/// <summary>
	/// Converts points, rectangles and lengths between the image and the display of a page.
	/// </summary>
	internal abstract class CoordinateConverter
	{
		/// <summary>Resolution of a display when nothing better is known.</summary>
		protected const double StandardDisplayDpi = 96.0;

		/// <summary>Resolution that font sizes in points refer to.</summary>
		protected const double StandardImageDpi = 72.0;

		/// <summary>The surface the conversion is made for; may be null.</summary>
		protected System.Drawing.Graphics _context;

		public abstract IImGearRectangle ToDisplayRectangle(IImGearRectangle rectangle);
		public abstract IImGearRectangle ToImageRectangle(IImGearRectangle rectangle);
		public abstract void ToDisplayPoints(Array points);
		public abstract void ToImagePoints(Array points);
		public abstract IImGearPoint ToDisplayPoint(IImGearPoint point);
		public abstract IImGearPoint ToImagePoint(IImGearPoint point);
		public abstract double ToDisplayLength(double length);
		public abstract double ToImageLength(double length);
		public abstract IImGearDoublePoint ToDisplayDoublePoint(IImGearDoublePoint point);
		public abstract IImGearDoublePoint ToImageDoublePoint(IImGearDoublePoint point);
		public abstract float ConvertLengthForDpi(float length, float targetDpi);
		protected abstract void DispatchConversion(ImGearPage page, IImGearScrollableView view, ImGearCoordConvModes mode, Array points);
		public abstract ImGearOrientationModes ArtOrientation { get; }
		public abstract ImGearOrientationModes DisplayOrientation { get; }
		public abstract ImGearOrientationModes PageOrientation { get; }
	}
}
