using System;

namespace ImageGear.Core
{
	/// <summary>
	/// A page whose image is a drawing rather than pixels. Its format decides which processing
	/// operations it takes and how it is turned into pixels; processing asks it before it works on
	/// the page, and a page that can't be processed as it is can still be rasterized.
	/// </summary>
	public abstract class ImGearVectorPage : ImGearPage
	{
		/// <summary>
		/// A raster page holding the drawing rendered at the page's size, colour space and
		/// channel depths.
		/// </summary>
		public abstract ImGearRasterPage Rasterize();

		/// <summary>
		/// True when the page supports every operation in the given set.
		/// </summary>
		internal abstract bool SupportsOperations(App.Imaging2.ImageOperations operations);
	}
}
