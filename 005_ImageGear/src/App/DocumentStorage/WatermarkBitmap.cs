using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using ImageGear.Core;

namespace App.DocumentStorage
{
	/// <summary>
	/// A bitmap with elements drawn over it: the background image, then the children in their
	/// order. The composed image is rendered when it is asked for after a change.
	/// </summary>
	internal sealed class WatermarkBitmap
	{
		private readonly BitmapSource background;
		private readonly List<UIElement> children = new List<UIElement>();
		private BitmapSource composed;

		/// <summary>
		/// Draws over a copy of the image; the image itself is not changed.
		/// </summary>
		public WatermarkBitmap(BitmapSource source)
		{
			if (source == null)
				throw new ArgumentNullException("source");
			this.background = source;
			this.composed = source;
		}

		/// <summary>
		/// Draws over a black image of the size in pixels, at 96 dots per inch.
		/// </summary>
		public WatermarkBitmap(int width, int height)
			: this(BitmapSource.Create(width, height, 96, 96, PixelFormats.Bgr32, null, new byte[width * height * 4], width * 4))
		{
		}

		/// <summary>
		/// The background with every child drawn over it, in 32-bit pixels at 96 dots per inch.
		/// </summary>
		public BitmapSource GetSource()
		{
			if (this.composed == null)
			{
				int width = this.background.PixelWidth;
				int height = this.background.PixelHeight;
				DrawingVisual visual = new DrawingVisual();
				using (DrawingContext context = visual.RenderOpen())
				{
					context.DrawImage(this.background, new Rect(0, 0, width, height));
				}
				RenderTargetBitmap target = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
				target.Render(visual);
				foreach (UIElement child in this.children)
				{
					target.Render(child);
				}
				target.Freeze();
				this.composed = target;
			}
			return this.composed;
		}

		/// <summary>
		/// Puts the element in the drawing order just before the given child, so that child is
		/// drawn over it; with no child given, before all of them.
		/// </summary>
		public void PrependChild(UIElement element, UIElement before)
		{
			int index = before == null ? -1 : this.children.IndexOf(before);
			this.children.Insert(index < 0 ? 0 : index, element);
			this.composed = null;
		}

		/// <summary>
		/// The composed image as an 8-bit RGB raster page.
		/// </summary>
		public ImGearRasterPage ToRasterPage()
		{
			FormatConvertedBitmap rgb = new FormatConvertedBitmap(GetSource(), PixelFormats.Rgb24, null, 0);
			int width = rgb.PixelWidth;
			int height = rgb.PixelHeight;
			int stride = width * 3;
			ImGearRasterPage page = new ImGearRasterPage(width, height, new ImGearColorSpace(ImGearColorSpaceIDs.RGB), new int[] { 8, 8, 8 }, true);
			for (int y = 0; y < height; y++)
			{
				byte[] row = new byte[stride];
				rgb.CopyPixels(new Int32Rect(0, y, width, 1), row, stride, 0);
				page.DIB.UpdateRowFrom(0, y, new ImGearPixelArray(width, 3, 8, row));
			}
			return page;
		}
	}
}
