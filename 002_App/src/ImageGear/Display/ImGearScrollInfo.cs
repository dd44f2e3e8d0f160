namespace ImageGear.Display
{
	/// <summary>
	/// Range, page size and position of the two scroll bars of a view.
	/// </summary>
	public struct ImGearScrollInfo
	{
		public ImGearScrollComponentInfo			Horizontal;
		public ImGearScrollComponentInfo			Vertical;
	}
}
