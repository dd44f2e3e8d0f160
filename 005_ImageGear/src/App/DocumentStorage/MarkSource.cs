using System;
using System.Drawing;

namespace App.DocumentStorage
{
	/// <summary>
	/// A raster surface that marks and watermarks are drawn onto, with its resolution in pixels
	/// per metre.
	/// </summary>
	public class MarkSource
	{
		readonly Bitmap target;

		/// <summary>Horizontal resolution in pixels per metre.</summary>
		public int ppmX;

		/// <summary>Vertical resolution in pixels per metre.</summary>
		public int ppmY;

		public MarkSource(Bitmap target)
		{
			if (target == null)
				throw new ArgumentNullException("target");
			this.target = target;
			ppmX = (int)Math.Round(target.HorizontalResolution * 39.37);
			ppmY = (int)Math.Round(target.VerticalResolution * 39.37);
		}

		/// <summary>
		/// Draws the image over the surface with its top-left corner at the point, at the
		/// image's own size in pixels.
		/// </summary>
		public void DrawImage(Bitmap image, int left, int top)
		{
			using (Graphics graphics = Graphics.FromImage(target))
				graphics.DrawImageUnscaled(image, left, top);
		}
	}
}
