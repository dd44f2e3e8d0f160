using System;

namespace ImageGear.Core
{
	/// <summary>
	/// A page that holds a raster image, with an optional region of interest that processing is
	/// limited to.
	/// </summary>
	public class ImGearRasterPage : ImGearPage
	{
		private ImGearROI roi;
		private ImGearTransparency transparency;
		private ImGearColorProfile colorProfile;

		/// <summary>
		/// A page with a new image of the given size, colour space and channel depths: a 1-bit
		/// image is kept as run-length rows, any other as packed rows. With initialize the image
		/// starts white (1-bit) or zeroed; otherwise 1-bit rows are left for a reader to fill.
		/// </summary>
		public ImGearRasterPage(int width, int height, ImGearColorSpace colorSpace, int[] channelDepths, bool initialize)
		{
			DIB = ImGearDIB.Create(width, height, colorSpace, channelDepths, initialize);
		}

		/// <summary>
		/// The region of interest, or null for the whole image.
		/// </summary>
		public ImGearROI ROI
		{
			get { return roi; }
			set { roi = value; }
		}

		/// <summary>
		/// The colour that marks transparent pixels, or null for an opaque page.
		/// </summary>
		public ImGearTransparency Transparency
		{
			get { return transparency; }
			set { transparency = value; }
		}

		/// <summary>
		/// The colour profile the image's colours are given in, or null when it has none.
		/// </summary>
		public ImGearColorProfile ColorProfile
		{
			get { return colorProfile; }
			set { colorProfile = value; }
		}

		/// <summary>
		/// A copy of the page with its own image, metadata and region of interest.
		/// </summary>
		public override ImGearPage Clone()
		{
			ImGearRasterPage copy = (ImGearRasterPage)base.Clone();
			copy.roi = roi == null ? null : roi.Clone();
			return copy;
		}
	}
}
