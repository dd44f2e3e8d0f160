namespace ImageGear.Display
{
	/// <summary>
	/// The zoom of a page display along each axis: device pixels per image pixel, each with the
	/// flag that locks it against the fit mode.
	/// </summary>
	public struct ImGearZoomInfo
	{
		public ImGearZoomComponentInfo				Horizontal;
		public ImGearZoomComponentInfo				Vertical;
	}
}
