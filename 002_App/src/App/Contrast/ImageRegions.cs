namespace App.Contrast {
	using global::ImageGear.Core;
	using global::ImageScaling;
	using global::ImageTransforms;
	using global::ImagingKernels;
	/// <summary>
	/// Rectangles of an image as the filters use them, clamped the way <see cref="ImageRegion"/>
	/// clamps a working rectangle.
	/// </summary>
	internal static class ImageRegions {
		/// <summary>
		/// The part of the image a filter works on: a null or empty rectangle selects the whole
		/// image, any other is clamped to the image bounds as <see cref="ImageRegion"/> does.
		/// </summary>
		public static ImGearRectangle ClipToImage(ImGearDIB dib, IImGearRectangle rect) {
			ImageRegion region = new ImageRegion(dib, rect);
			return new ImGearRectangle(region.m_rectleft, region.m_recttop, region.m_rectwidth, region.m_rectheight);
		}

		/// <summary>
		/// Clips rectangle to the image and then shrinks it until the filter window around every
		/// pixel in it lies inside the image. The result can be empty (for example a window larger
		/// than the image), which the caller checks.
		/// </summary>
		public static void AdjustRectangle(BinaryDib source, ref ImGearRectangle rectangle, FilterParameters parameters) {
			ImGearRectangle area = ClipToImage(source, rectangle);
			int left = System.Math.Max(area.Left, -parameters.LeftOffset);
			int top = System.Math.Max(area.Top, -parameters.TopOffset);
			int right = System.Math.Min(area.Right, source.Width - 1 - parameters.RightOffset);
			int bottom = System.Math.Min(area.Bottom, source.Height - 1 - parameters.BottomOffset);
			rectangle = new ImGearRectangle(left, top, right - left + 1, bottom - top + 1);
		}

		/// <summary>
		/// Gives target the pixels of source that lie outside rectangle: rows above and below it
		/// are copied whole, and on the rows it crosses the columns left and right of it are copied
		/// while the columns inside keep what target holds.
		/// </summary>
		public static void CopyOutsideRectangle(BinaryDib target, BinaryDib source, ImGearRectangle rectangle) {
			int width = System.Math.Min(target.Width, source.Width);
			int rows = System.Math.Min(target.Height, source.Height);
			int packedLength = (width + 7) >> 3;
			byte[] sourceBits = new byte[packedLength];
			byte[] targetBits = new byte[packedLength];
			for (int row = 0; row < rows; row++) {
				if (row < rectangle.Top || row > rectangle.Bottom || rectangle.IsEmpty()) {
					target.Rasters[row] = RasterHelper.CopyRaster(source.Rasters[row]);
					continue;
				}
				RasterHelper.UnpackRuns(RowOf(source, row), sourceBits, 0, width);
				RasterHelper.UnpackRuns(RowOf(target, row), targetBits, 0, width);
				for (int x = 0; x < width; x++) {
					if (x >= rectangle.Left && x <= rectangle.Right)
						continue;
					int mask = 0x80 >> (x & 7);
					targetBits[x >> 3] = (byte)((targetBits[x >> 3] & ~mask) | (sourceBits[x >> 3] & mask));
				}
				int[] raster = RasterHelper.AllocateRaster(target.Width);
				RasterHelper.EncodeRuns(targetBits, 0, raster, width);
				target.Rasters[row] = RasterHelper.CopyRaster(raster);
			}
		}

		private static int[] RowOf(BinaryDib image, int row) {
			int[] raster = image.Rasters[row];
			return RasterHelper.IsBlank(raster) ? RasterHelper.CreateBlankRaster(image.Width) : raster;
		}
	}
}
