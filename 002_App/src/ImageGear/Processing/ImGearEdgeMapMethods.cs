namespace ImageGear.Processing
{
	/// <summary>
	/// The kernels that an edge map is made with.
	/// </summary>
	public enum ImGearEdgeMapMethods
	{
		PREWITT,
		ROBERTS,
		SOBEL,
		LAPLACIAN,
		HORIZONTAL,
		VERTICAL,
		DIAG_POS_45,
		DIAG_NEG_45,
		LOG
	}
}
