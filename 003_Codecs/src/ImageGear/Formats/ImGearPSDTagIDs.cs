namespace ImageGear.Formats
{
	/// <summary>
	/// The tags of the sections of the PSD metadata tree.
	/// </summary>
	public enum ImGearPSDTagIDs
	{
		/// <summary>The image resources section, one child per resource block.</summary>
		IMAGE_RESOURCES = 2110,
		/// <summary>The additional layer information blocks that follow the layer records.</summary>
		LayerInfo = 2112
	}
}
