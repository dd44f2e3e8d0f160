namespace ImageGear.Processing
{
	/// <summary>
	/// Options of the Bayer reduction method: ordered dithering with a Bayer matrix.
	/// </summary>
	public class ImGearBayerReductionOptions
	{
		/// <summary>
		/// The side of the Bayer matrix: 2, 4, 8 or 16 (the default is 4). A larger matrix gives
		/// more intermediate shades and a finer pattern.
		/// </summary>
		public int MatrixSize = 4;
	}

	/// <summary>
	/// Options of the Bitonal reduction method: a threshold on the luminance of each pixel.
	/// </summary>
	public class ImGearBitonalReductionOptions
	{
		/// <summary>
		/// The luminance, from 0 to 255, from which on a pixel becomes white (the default is 128);
		/// darker pixels become black.
		/// </summary>
		public int Threshold = 128;
	}

	/// <summary>
	/// Options of the Diffuse reduction method: Floyd-Steinberg error diffusion.
	/// </summary>
	public class ImGearDiffuseReductionOptions
	{
		/// <summary>
		/// When true (the default), rows are walked alternately left to right and right to left,
		/// which keeps the error from drifting into diagonal streaks.
		/// </summary>
		public bool Serpentine = true;
	}

	/// <summary>
	/// Options of the Halftone reduction method: ordered dithering with a clustered-dot screen.
	/// </summary>
	public class ImGearHalftoneReductionOptions
	{
		/// <summary>
		/// The side in pixels of one halftone cell, from 2 to 16 (the default is 4). The dot of a
		/// cell grows from its centre as the shade gets brighter.
		/// </summary>
		public int CellSize = 4;
	}

	/// <summary>
	/// Options of the Median Cut reduction method.
	/// </summary>
	public class ImGearMedianCutReductionOptions
	{
		/// <summary>
		/// When true (the default), the box with the most pixels is split next; otherwise the box
		/// with the widest colour range.
		/// </summary>
		public bool SplitByPopulation = true;
	}

	/// <summary>
	/// Options of the Octree reduction method.
	/// </summary>
	public class ImGearOctreeReductionOptions
	{
		/// <summary>
		/// The depth of the colour tree, from 1 to 8 (the default is 8): colours that agree in
		/// their first MaxLevel bits of each channel always fall into the same palette entry.
		/// </summary>
		public int MaxLevel = 8;
	}

	/// <summary>
	/// Options of the Popularity reduction method.
	/// </summary>
	public class ImGearPopularityReductionOptions
	{
		/// <summary>
		/// The bits of each channel, from 1 to 8, that tell colours apart when they are counted
		/// (the default is 5): colours that agree in these bits are counted as one, and the most
		/// frequent of these cells give the palette.
		/// </summary>
		public int ColorPrecision = 5;
	}
}
