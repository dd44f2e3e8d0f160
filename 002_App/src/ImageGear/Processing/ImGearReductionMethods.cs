namespace ImageGear.Processing
{
	/// <summary>
	/// How a colour image is reduced to an indexed image with a palette of a given size. OCTREE,
	/// POPULARITY and MEDIAN build the palette from the colours of the image; HALFTONE, DIFFUSE,
	/// BAYER and SCALE use a palette fixed in advance (an even colour cube, or a gray ramp for a
	/// gray image); BITONAL gives black and white.
	/// </summary>
	public enum ImGearReductionMethods
	{
		OCTREE,
		POPULARITY,
		MEDIAN,
		HALFTONE,
		DIFFUSE,
		BAYER,
		SCALE,
		BITONAL
	}
}
