using System;
using BinaryFilters;
using ImageGear.Core;
using ImageScaling;
using ImageTransforms;

namespace ImageGear.Processing
{
	public sealed partial class ImGearProcessing
	{
		/// <summary>
		/// Scales the image of a page to a new size.
		/// </summary>
		/// <param name="page">The page to resize.</param>
		/// <param name="width">The new width.</param>
		/// <param name="height">The new height.</param>
		/// <param name="options">The interpolation and its settings; null picks pixels without
		/// interpolation. A 1-bit image scaled with GRAYSCALE options becomes 4-bit.</param>
		public static void Resize(ImGearRasterPage page, int width, int height, ImGearInterpolationOptions options)
		{
			CheckLicense();
			if (!verifier.CanApplyResize(page, width, height, options))
				Refuse();

			PageRoiTransforms.ScaleRoi(page, width, height);
			page.DIB = ResizeImage(page.DIB, width, height, options);
		}

		/// <summary>
		/// Gives the image of a page a new size without scaling it: the image is placed with its
		/// top-left corner at (offsetX, offsetY) of the new canvas, and the canvas it doesn't
		/// cover takes the fill colour.
		/// </summary>
		/// <param name="page">The page whose canvas changes.</param>
		/// <param name="width">The new width.</param>
		/// <param name="height">The new height.</param>
		/// <param name="offsetX">The column of the new canvas where the image starts.</param>
		/// <param name="offsetY">The row of the new canvas where the image starts.</param>
		/// <param name="fill">The colour of the uncovered canvas; null for white on a 1-bit image
		/// and zero samples on others.</param>
		public static void ResizeCanvas(ImGearRasterPage page, int width, int height, int offsetX, int offsetY, ImGearPixel fill)
		{
			CheckLicense();
			if (!verifier.CanApplyResizeCanvas(page, width, height))
				Refuse();
			if (width < 1 || height < 1)
				ImGearException.ThrowError(ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE, string.Empty, width);

			if (page.DIB is BinaryDib)
				page.DIB = Resampler.ExtractRegion((BinaryDib)page.DIB, width, height, offsetX, offsetY, fill);
			else
				page.DIB = ImageResampler.CopyRegion(page.DIB, width, height, offsetX, offsetY, fill);
			PageRoiTransforms.OffsetRoi(page, width, height, offsetX, offsetY);
		}

		/// <summary>
		/// A new raster page holding the image of a page scaled to a size. The page itself is
		/// left as it is; a vector page is rasterized first.
		/// </summary>
		/// <param name="page">The page to make the thumbnail of.</param>
		/// <param name="width">The width of the thumbnail.</param>
		/// <param name="height">The height of the thumbnail.</param>
		/// <param name="options">The interpolation and its settings; null picks pixels without
		/// interpolation.</param>
		/// <returns>The thumbnail page.</returns>
		public static ImGearPage CreateThumbnail(ImGearPage page, int width, int height, ImGearInterpolationOptions options)
		{
			CheckLicense();
			if (!verifier.CanApplyCreateThumbnail(page, width, height, options))
				Refuse();

			ImGearRasterPage source = page as ImGearRasterPage;
			if (source == null)
			{
				// A vector page can't be scaled as a drawing here, so its rendering is scaled.
				source = ((ImGearVectorPage)page).Rasterize();
				if (!verifier.CanApplyResize(source, width, height, options))
					Refuse();
			}

			ImGearDIB image = ResizeImage(source.DIB, width, height, options);
			ImGearRasterPage thumbnail = new ImGearRasterPage(image.Width, image.Height, image.ColorSpace, image.ChannelDepths, false);
			thumbnail.DIB = image;
			return thumbnail;
		}

		/// <summary>
		/// A new image of the given size scaled from source: 1-bit images by the run-length
		/// scaler, the others by the packed one.
		/// </summary>
		private static ImGearDIB ResizeImage(ImGearDIB source, int width, int height, ImGearInterpolationOptions options)
		{
			if (width < 1 || height < 1)
				ImGearException.ThrowError(ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE, string.Empty, width);
			if (options == null)
				options = ImGearInterpolationOptions.GetDefault(ImGearInterpolations.NONE);

			if (source is BinaryDib)
				return Resampler.Interpolate((BinaryDib)source, width, height, options);
			return ImageResampler.ResizeWithOptions(source, width, height, options);
		}
	}
}
