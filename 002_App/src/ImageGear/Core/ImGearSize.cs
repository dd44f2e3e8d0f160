namespace ImageGear.Core
{
	/// <summary>
	/// An integer width and height.
	/// </summary>
	public struct ImGearSize: IImGearSize
	{
		private int _width;
		private int _height;

		public int Width
		{
			get { return _width; }
			set { _width = value; }
		}

		public int Height
		{
			get { return _height; }
			set { _height = value; }
		}
	}
}
