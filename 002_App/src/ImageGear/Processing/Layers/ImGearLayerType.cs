namespace ImageGear.Processing.Layers
{
	/// <summary>
	/// The kind of a layer.
	/// </summary>
	public enum ImGearLayerType
	{
		/// <summary>
		/// A layer without pixels (a file layer with empty bounds).
		/// </summary>
		Empty = 0,
		/// <summary>
		/// A layer that holds a page (<see cref="ImGearImageLayer"/>).
		/// </summary>
		Image = 1
	}
}
