using System;
using System.ComponentModel;

namespace ImageGear.Core
{
	/// <summary>
	/// An integer rectangle given by its edges. Right and Bottom are inclusive, so Width is Right - Left + 1.
	/// A value type: assigning a rectangle copies it.
	/// </summary>
	public struct ImGearRectangle: IImGearRectangle
	{
		private int _left;
		private int _top;
		private int _right;
		private int _bottom;

		[NonSerialized]private PropertyChangedEventHandler propertyChanged;

		/// <summary>
		/// A rectangle at (left, top) of the given width and height.
		/// </summary>
		public ImGearRectangle(int left, int top, int width, int height)
		{
			_left = left;
			_top = top;
			_right = left + width - 1;
			_bottom = top + height - 1;
			propertyChanged = null;
		}

		/// <summary>
		/// A copy of another rectangle.
		/// </summary>
		public ImGearRectangle(IImGearRectangle rect)
		{
			_left = rect.Left;
			_top = rect.Top;
			_right = rect.Right;
			_bottom = rect.Bottom;
			propertyChanged = null;
		}

		public event PropertyChangedEventHandler PropertyChanged
		{
			add { propertyChanged += value; }
			remove { propertyChanged -= value; }
		}

		private void SetEdge(ref int edge, int value, string name)
		{
			if (edge == value)
				return;
			edge = value;
			if (propertyChanged != null)
				propertyChanged(this, new PropertyChangedEventArgs(name));
		}

		public int Left
		{
			get { return _left; }
			set { SetEdge(ref _left, value, "Left"); }
		}

		public int Top
		{
			get { return _top; }
			set { SetEdge(ref _top, value, "Top"); }
		}

		public int Right
		{
			get { return _right; }
			set { SetEdge(ref _right, value, "Right"); }
		}

		public int Bottom
		{
			get { return _bottom; }
			set { SetEdge(ref _bottom, value, "Bottom"); }
		}

		public int Width
		{
			get { return _right - _left + 1; }
		}

		public int Height
		{
			get { return _bottom - _top + 1; }
		}

		public bool IsWellFormed()
		{
			return _left <= _right && _top <= _bottom;
		}

		public bool IsEmpty()
		{
			return !IsWellFormed();
		}

		/// <summary>
		/// Makes the rectangle empty: zero width and height at the origin.
		/// </summary>
		public void Empty()
		{
			Left = 0;
			Top = 0;
			Right = -1;
			Bottom = -1;
		}

		public void Offset(int offsetX, int offsetY)
		{
			Left = _left + offsetX;
			Right = _right + offsetX;
			Top = _top + offsetY;
			Bottom = _bottom + offsetY;
		}

		/// <summary>
		/// Makes this rectangle the overlap of itself and the other one; returns whether they overlap.
		/// </summary>
		public bool Intersect(IImGearRectangle rect)
		{
			Left = Math.Max(_left, rect.Left);
			Top = Math.Max(_top, rect.Top);
			Right = Math.Min(_right, rect.Right);
			Bottom = Math.Min(_bottom, rect.Bottom);
			return IsWellFormed();
		}

		public void CopyFrom(IImGearRectangle rect)
		{
			Left = rect.Left;
			Top = rect.Top;
			Right = rect.Right;
			Bottom = rect.Bottom;
		}

		public bool Contains(IImGearPoint point)
		{
			return point.X >= _left && point.X <= _right && point.Y >= _top && point.Y <= _bottom;
		}

		public void Join(IImGearPoint point)
		{
			if (IsEmpty())
			{
				Left = Right = point.X;
				Top = Bottom = point.Y;
				return;
			}
			Left = Math.Min(_left, point.X);
			Top = Math.Min(_top, point.Y);
			Right = Math.Max(_right, point.X);
			Bottom = Math.Max(_bottom, point.Y);
		}
	}
}
