using System;

namespace ImageGear.Core
{
	/// <summary>
	/// A point with double precision. As a value type, an array of points holds its points in place.
	/// </summary>
	public struct ImGearDoublePoint: IImGearDoublePoint
	{
		private double _x;
		private double _y;

		/// <summary>
		/// A point at the given coordinates.
		/// </summary>
		public ImGearDoublePoint(double x, double y)
		{
			_x = x;
			_y = y;
		}

		/// <summary>
		/// A copy of another point.
		/// </summary>
		public ImGearDoublePoint(IImGearDoublePoint point)
		{
			_x = point.X;
			_y = point.Y;
		}

		/// <summary>
		/// The vector that runs from the second point to the first.
		/// </summary>
		public ImGearDoublePoint(IImGearDoublePoint point1, IImGearDoublePoint point2)
		{
			_x = point1.X - point2.X;
			_y = point1.Y - point2.Y;
		}

		public double X
		{
			get { return _x; }
			set { _x = value; }
		}

		public double Y
		{
			get { return _y; }
			set { _y = value; }
		}

		public void Offset(double offsetX, double offsetY)
		{
			_x += offsetX;
			_y += offsetY;
		}

		/// <summary>
		/// The distance from the origin to the point.
		/// </summary>
		public double GetLength()
		{
			return Math.Sqrt(_x * _x + _y * _y);
		}
	}
}
