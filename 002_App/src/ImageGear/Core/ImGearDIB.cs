using System;
using FormatCodecs;
using ImageScaling;

namespace ImageGear.Core
{
	/// <summary>
	/// The pixels of a page with what describes them: size, colour space, channel depths, palette,
	/// resolution and extra-channel descriptions. Two kinds exist: <see cref="ColorDib"/> keeps
	/// its rows packed in one flat array, <see cref="BinaryDib"/> keeps 1-bit images as run-length
	/// rows. Pixels are copied in and out as <see cref="ImGearPixelArray"/>, one array element per
	/// sample, whatever the kind.
	/// </summary>
	public abstract class ImGearDIB
	{
		private int width;
		private int height;
		private ImGearColorSpace colorSpace;
		private int[] channelDepths;
		private ImGearRGBQuad[] palette;
		private ImGearResolution imageResolution = new ImGearResolution(ImGearResolutionUnits.NO_ABS);
		private ImGearExtraChannelInfo[] extraChannelInfo;

		/// <summary>
		/// Sets up the description; the kind allocates the pixels.
		/// </summary>
		protected ImGearDIB(int width, int height, ImGearColorSpace colorSpace, int[] channelDepths)
		{
			if (width < 0 || height < 0)
				ImGearException.ThrowError(ImGearErrorCodes.INVALID_IMAGE_DIMENSIONS, string.Empty, width);
			if (colorSpace == null || channelDepths == null || channelDepths.Length == 0)
				ImGearException.ThrowError(ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE, string.Empty, 0);
			this.width = width;
			this.height = height;
			this.colorSpace = colorSpace;
			this.channelDepths = (int[])channelDepths.Clone();
			if ((colorSpace.Value & ImGearColorSpaceIDs.ColorMask) == ImGearColorSpaceIDs.I)
				palette = PaletteUtil.CreateDefaultPalette(BitDepth);
		}

		/// <summary>
		/// The width in pixels.
		/// </summary>
		public int Width
		{
			get { return width; }
		}

		/// <summary>
		/// The height in pixels.
		/// </summary>
		public int Height
		{
			get { return height; }
		}

		/// <summary>
		/// The colour space of the pixels.
		/// </summary>
		public ImGearColorSpace ColorSpace
		{
			get { return colorSpace; }
		}

		/// <summary>
		/// The depth of each channel, in channel order.
		/// </summary>
		public int[] ChannelDepths
		{
			get { return channelDepths; }
		}

		/// <summary>
		/// The number of channels.
		/// </summary>
		public int ChannelCount
		{
			get { return channelDepths.Length; }
		}

		/// <summary>
		/// The bits of one pixel: the sum of the channel depths.
		/// </summary>
		public int BitDepth
		{
			get
			{
				int sum = 0;
				foreach (int depth in channelDepths)
					sum += depth;
				return sum;
			}
		}

		/// <summary>
		/// The depth of the deepest channel, which decides how samples are stored.
		/// </summary>
		public int BitsPerChannel
		{
			get { return FormatPlugins.BitDepthUtil.GetMaxChannelDepth(channelDepths); }
		}

		/// <summary>
		/// True when the samples are signed values. Only a <see cref="ColorDib"/> can hold them.
		/// </summary>
		public virtual bool Signed
		{
			get { return false; }
			set { }
		}

		/// <summary>
		/// The palette of an indexed image, or null.
		/// </summary>
		public ImGearRGBQuad[] Palette
		{
			get { return palette; }
			set { palette = value; }
		}

		/// <summary>
		/// The resolution of the image.
		/// </summary>
		public ImGearResolution ImageResolution
		{
			get { return imageResolution; }
			set { imageResolution = value; }
		}

		/// <summary>
		/// Descriptions of the extra channels, or null.
		/// </summary>
		public ImGearExtraChannelInfo[] ExtraChannelInfo
		{
			get { return extraChannelInfo; }
			set { extraChannelInfo = value; }
		}

		/// <summary>
		/// True when the image has no pixels.
		/// </summary>
		public bool IsEmpty()
		{
			return width == 0 || height == 0;
		}

		/// <summary>
		/// The rectangle of the whole image.
		/// </summary>
		public ImGearRectangle GetBounds()
		{
			return new ImGearRectangle(0, 0, width, height);
		}

		/// <summary>
		/// The stored data of one row: for a <see cref="ColorDib"/> its flat pixel array at the
		/// row's first sample, for a <see cref="BinaryDib"/> the run-length row itself.
		/// </summary>
		public abstract ImGearArrayRef GetRaster(int row);

		/// <summary>
		/// Copies count pixels of row y from column x on into target, one element per sample.
		/// </summary>
		protected abstract void ReadPixels(int x, int y, int count, Array target, int targetIndex);

		/// <summary>
		/// Writes count pixels of row y from column x on from source, one element per sample.
		/// </summary>
		protected abstract void WritePixels(int x, int y, int count, Array source, int sourceIndex);

		/// <summary>
		/// Copies the pixels of another image of the same kind into this one, as far as they fit.
		/// </summary>
		protected abstract void CopyPixelsFrom(ImGearDIB source);

		/// <summary>
		/// A copy of count pixels of row y starting at column x.
		/// </summary>
		public ImGearPixelArray GetRowCopy(int x, int y, int count)
		{
			CheckSpan(x, y, count, 1);
			ImGearPixelArray result = new ImGearPixelArray(count, ChannelCount, BitsPerChannel);
			ReadPixels(x, y, count, result.Data, 0);
			return result;
		}

		/// <summary>
		/// Writes the pixels of an array into row y from column x on.
		/// </summary>
		public void UpdateRowFrom(int x, int y, ImGearPixelArray pixels)
		{
			CheckSpan(x, y, pixels.PixelCount, 1);
			WritePixels(x, y, pixels.PixelCount, pixels.Data, 0);
		}

		/// <summary>
		/// A copy of count pixels of column x starting at row y.
		/// </summary>
		public ImGearPixelArray GetColumnCopy(int x, int y, int count)
		{
			CheckSpan(x, y, 1, count);
			ImGearPixelArray result = new ImGearPixelArray(count, ChannelCount, BitsPerChannel);
			for (int i = 0; i < count; i++)
				ReadPixels(x, y + i, 1, result.Data, i * ChannelCount);
			return result;
		}

		/// <summary>
		/// Writes the pixels of an array into column x from row y on.
		/// </summary>
		public void UpdateColumnFrom(int x, int y, ImGearPixelArray pixels)
		{
			CheckSpan(x, y, 1, pixels.PixelCount);
			for (int i = 0; i < pixels.PixelCount; i++)
				WritePixels(x, y + i, 1, pixels.Data, i * ChannelCount);
		}

		/// <summary>
		/// A copy of the area between two corners, both included, row after row. The corners may
		/// be given in either order.
		/// </summary>
		public ImGearPixelArray GetAreaCopy(int left, int top, int right, int bottom)
		{
			Normalize(ref left, ref top, ref right, ref bottom);
			int areaWidth = right - left + 1;
			int areaHeight = bottom - top + 1;
			CheckSpan(left, top, areaWidth, areaHeight);
			ImGearPixelArray result = new ImGearPixelArray(areaWidth * areaHeight, ChannelCount, BitsPerChannel);
			for (int row = 0; row < areaHeight; row++)
				ReadPixels(left, top + row, areaWidth, result.Data, row * areaWidth * ChannelCount);
			return result;
		}

		/// <summary>
		/// Writes an array made by <see cref="GetAreaCopy"/> back into the same area.
		/// </summary>
		public void UpdateAreaFrom(int left, int top, int right, int bottom, ImGearPixelArray pixels)
		{
			Normalize(ref left, ref top, ref right, ref bottom);
			int areaWidth = right - left + 1;
			int areaHeight = bottom - top + 1;
			CheckSpan(left, top, areaWidth, areaHeight);
			if (pixels.PixelCount < areaWidth * areaHeight)
				ImGearException.ThrowError(ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE, string.Empty, pixels.PixelCount);
			for (int row = 0; row < areaHeight; row++)
				WritePixels(left, top + row, areaWidth, pixels.Data, row * areaWidth * ChannelCount);
		}

		/// <summary>
		/// A new image: a <see cref="BinaryDib"/> for a single 1-bit channel, a
		/// <see cref="ColorDib"/> otherwise.
		/// </summary>
		public static ImGearDIB Create(int width, int height, ImGearColorSpace colorSpace, int[] channelDepths, bool initialize)
		{
			if (channelDepths != null && channelDepths.Length == 1 && channelDepths[0] == 1)
				return new BinaryDib(width, height, colorSpace, initialize);
			return new ColorDib(width, height, colorSpace, channelDepths, initialize);
		}

		/// <summary>
		/// Gives target the palette, resolution, extra-channel descriptions and signedness of
		/// source. Size, colour space, depths and pixels stay.
		/// </summary>
		public static void CopyProperties(ImGearDIB target, ImGearDIB source)
		{
			target.palette = source.palette == null ? null : (ImGearRGBQuad[])source.palette.Clone();
			target.imageResolution = source.imageResolution;
			target.extraChannelInfo = source.extraChannelInfo == null ? null : (ImGearExtraChannelInfo[])source.extraChannelInfo.Clone();
			target.Signed = source.Signed;
		}

		/// <summary>
		/// Copies the properties and the pixels of source into target. Images of the same kind
		/// copy their stored data as far as it fits; otherwise the common area is copied pixel
		/// by pixel.
		/// </summary>
		public static void Copy(ImGearDIB target, ImGearDIB source)
		{
			CopyProperties(target, source);
			if (target.GetType() == source.GetType() && target.ChannelCount == source.ChannelCount && target.BitsPerChannel == source.BitsPerChannel)
			{
				target.CopyPixelsFrom(source);
				return;
			}
			int copyWidth = Math.Min(target.width, source.width);
			int copyHeight = Math.Min(target.height, source.height);
			if (copyWidth == 0 || copyHeight == 0 || target.ChannelCount != source.ChannelCount)
				return;
			for (int row = 0; row < copyHeight; row++)
				target.UpdateRowFrom(0, row, source.GetRowCopy(0, row, copyWidth));
		}

		private void CheckSpan(int x, int y, int spanWidth, int spanHeight)
		{
			if (x < 0 || y < 0 || spanWidth < 0 || spanHeight < 0 || x + spanWidth > width || y + spanHeight > height)
				ImGearException.ThrowError(ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE, string.Empty, x);
		}

		private static void Normalize(ref int left, ref int top, ref int right, ref int bottom)
		{
			int swap;
			if (left > right)
			{
				swap = left; left = right; right = swap;
			}
			if (top > bottom)
			{
				swap = top; top = bottom; bottom = swap;
			}
		}
	}
}
