using System.ComponentModel;

namespace ImageGear.Core
{
	/// <summary>
	/// Where the first row and the first column of a stored image are shown: one of the eight
	/// placements of <see cref="ImGearOrientationModes"/>. Rotating, flipping and combining
	/// orientations follow the same placements.
	/// </summary>
	public class ImGearOrientation : IImGearOrientation
	{
		// For each mode (index = mode - 1) the display directions of a step along a stored row
		// (x) and down a stored column (y), as x and y of the display (y downwards).
		private static readonly int[,] Axes = new int[,]
		{
			{ 1, 0, 0, 1 },		// TOP_LEFT
			{ -1, 0, 0, 1 },	// TOP_RIGHT
			{ -1, 0, 0, -1 },	// BOTTOM_RIGHT
			{ 1, 0, 0, -1 },	// BOTTOM_LEFT
			{ 0, 1, 1, 0 },		// LEFT_TOP
			{ 0, 1, -1, 0 },	// RIGHT_TOP
			{ 0, -1, -1, 0 },	// RIGHT_BOTTOM
			{ 0, -1, 1, 0 }		// LEFT_BOTTOM
		};

		private ImGearOrientationModes value;

		public event PropertyChangedEventHandler PropertyChanged;

		public ImGearOrientation(ImGearOrientationModes value)
		{
			this.value = value;
		}

		public ImGearOrientationModes Value
		{
			get { return value; }
			set
			{
				if (this.value != value)
				{
					this.value = value;
					if (PropertyChanged != null)
					{
						PropertyChanged(this, new PropertyChangedEventArgs("Value"));
					}
				}
			}
		}

		/// <summary>
		/// Turns the shown image clockwise by the given number of right angles.
		/// </summary>
		public void Rotate(ImGearRotationValues rotationValue)
		{
			int[] axes = GetAxes(value);
			for (int turn = 0; turn < (int)rotationValue; turn++)
			{
				// A clockwise right angle takes (x, y) to (-y, x).
				axes = new int[] { -axes[1], axes[0], -axes[3], axes[2] };
			}
			Value = FromAxes(axes);
		}

		/// <summary>
		/// Mirrors the shown image left to right (HORIZONTAL) or top to bottom (VERTICAL).
		/// </summary>
		public void Flip(ImGearFlipModes flipMode)
		{
			int[] axes = GetAxes(value);
			if (flipMode == ImGearFlipModes.HORIZONTAL)
			{
				axes = new int[] { -axes[0], axes[1], -axes[2], axes[3] };
			}
			else
			{
				axes = new int[] { axes[0], -axes[1], axes[2], -axes[3] };
			}
			Value = FromAxes(axes);
		}

		/// <summary>
		/// Back to TOP_LEFT: the image shown as it is stored.
		/// </summary>
		public void SetToDefault()
		{
			Value = ImGearOrientationModes.TOP_LEFT;
		}

		/// <summary>
		/// Sets first to the orientation of an image placed by first and then shown through
		/// second, and returns it.
		/// </summary>
		public static ImGearOrientation Combine(ImGearOrientation first, IImGearOrientation second)
		{
			int[] a = GetAxes(first.Value);
			int[] b = GetAxes(second.Value);
			// A display step (u, v) of the first placement is shown by the second at
			// u * (b0, b1) + v * (b2, b3).
			int[] axes = new int[]
			{
				a[0] * b[0] + a[1] * b[2], a[0] * b[1] + a[1] * b[3],
				a[2] * b[0] + a[3] * b[2], a[2] * b[1] + a[3] * b[3]
			};
			first.Value = FromAxes(axes);
			return first;
		}

		private static int[] GetAxes(ImGearOrientationModes mode)
		{
			int index = (int)mode - 1;
			if (index < 0 || index > 7)
			{
				index = 0;
			}
			return new int[] { Axes[index, 0], Axes[index, 1], Axes[index, 2], Axes[index, 3] };
		}

		private static ImGearOrientationModes FromAxes(int[] axes)
		{
			for (int index = 0; index < 8; index++)
			{
				if (Axes[index, 0] == axes[0] && Axes[index, 1] == axes[1] && Axes[index, 2] == axes[2] && Axes[index, 3] == axes[3])
				{
					return (ImGearOrientationModes)(index + 1);
				}
			}
			return ImGearOrientationModes.TOP_LEFT;
		}
	}
}
