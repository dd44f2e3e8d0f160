using System;
using ImageScaling;

namespace ImageGear.Core
{
	/// <summary>
	/// A region of interest given by a 1-bit mask placed with its top-left corner at (Left, Top).
	/// Mask pixels of value 1 are inside the region, pixels of value 0 outside it, so two masks
	/// intersect by AND-ing their pixels.
	/// </summary>
	[Serializable]
	public class ImGearROIMask : ImGearROI
	{
		private BinaryDib mask;

		/// <summary>
		/// A region made of mask placed at (left, top).
		/// </summary>
		public ImGearROIMask(int left, int top, BinaryDib mask)
		{
			if (mask == null)
				ImGearException.ThrowError(ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE, string.Empty, 0);
			Left = left;
			Top = top;
			this.mask = mask;
		}

		/// <summary>
		/// The mask image.
		/// </summary>
		public BinaryDib Mask
		{
			get { return mask; }
			set
			{
				if (value == null)
					ImGearException.ThrowError(ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE, string.Empty, 0);
				mask = value;
			}
		}

		/// <summary>
		/// The rectangle the mask covers, Right and Bottom inclusive.
		/// </summary>
		public override ImGearRectangle BoundRectangle
		{
			get { return new ImGearRectangle(Left, Top, mask.Width, mask.Height); }
		}

		/// <summary>
		/// True when (coordinateX, coordinateY) falls on a mask pixel of value 1.
		/// </summary>
		public override bool PointInRegion(int coordinateX, int coordinateY)
		{
			int x = coordinateX - Left;
			int y = coordinateY - Top;
			if (x < 0 || y < 0 || x >= mask.Width || y >= mask.Height)
				return false;
			return 0 != mask.GetPixelColor(x, y);
		}

		/// <summary>
		/// A copy of this region with a copy of its mask.
		/// </summary>
		public override ImGearROI Clone()
		{
			BinaryDib copy = new BinaryDib(mask.Width, mask.Height, mask.ColorSpace, true);
			ImGearDIB.Copy(copy, mask);
			return new ImGearROIMask(Left, Top, copy);
		}
	}
}
