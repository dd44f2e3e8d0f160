using System;

namespace ImageGear.Core
{
	/// <summary>
	/// An integer point. As a value type, an array of points holds its points in place.
	/// </summary>
	public struct ImGearPoint: IImGearPoint
	{
		private int _x;
		private int _y;

		/// <summary>
		/// A point at the given coordinates.
		/// </summary>
		public ImGearPoint(int x, int y)
		{
			_x = x;
			_y = y;
		}

		/// <summary>
		/// A copy of another point.
		/// </summary>
		public ImGearPoint(IImGearPoint point)
		{
			_x = point.X;
			_y = point.Y;
		}

		/// <summary>
		/// The vector that runs from the second point to the first.
		/// </summary>
		public ImGearPoint(IImGearPoint point1, IImGearPoint point2)
		{
			_x = point1.X - point2.X;
			_y = point1.Y - point2.Y;
		}

		public int X
		{
			get { return _x; }
			set { _x = value; }
		}

		public int Y
		{
			get { return _y; }
			set { _y = value; }
		}

		public void Offset(int offsetX, int offsetY)
		{
			_x += offsetX;
			_y += offsetY;
		}

		/// <summary>
		/// The distance from the origin to the point.
		/// </summary>
		public double GetLength()
		{
			return Math.Sqrt((double)_x * _x + (double)_y * _y);
		}
	}
}
