namespace ImageGear.Formats
{
	/// <summary>
	/// The children of an additional layer information block in the PSD metadata tree.
	/// </summary>
	public enum ImGearPhotoshopAdditionalLayerInfoTagIDs
	{
		/// <summary>The 4-character key of the block.</summary>
		Layer = 0,
		/// <summary>The data of the block.</summary>
		Data = 1
	}
}
