using System;

namespace ImageGear.Core
{
	/// <summary>
	/// A rectangular region of interest: Left and Top of the base class with a width and height.
	/// </summary>
	[Serializable]
	public class ImGearROIRectangle : ImGearROI
	{
		/// <summary>
		/// The width of the region.
		/// </summary>
		public int Width;

		/// <summary>
		/// The height of the region.
		/// </summary>
		public int Height;

		/// <summary>
		/// A region of width by height pixels with its top-left corner at (left, top).
		/// </summary>
		public ImGearROIRectangle(int left, int top, int width, int height)
		{
			Left = left;
			Top = top;
			Width = width;
			Height = height;
		}

		/// <summary>
		/// The rectangle covered, Right and Bottom inclusive.
		/// </summary>
		public override ImGearRectangle BoundRectangle
		{
			get { return new ImGearRectangle(Left, Top, Width, Height); }
		}

		/// <summary>
		/// True when (coordinateX, coordinateY) lies inside the rectangle.
		/// </summary>
		public override bool PointInRegion(int coordinateX, int coordinateY)
		{
			return coordinateX >= Left && coordinateX < Left + Width && coordinateY >= Top && coordinateY < Top + Height;
		}

		/// <summary>
		/// A copy of this region.
		/// </summary>
		public override ImGearROI Clone()
		{
			return new ImGearROIRectangle(Left, Top, Width, Height);
		}
	}
}
