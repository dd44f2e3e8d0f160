using System;
using ImageGear.Core;
using Dwf;

namespace ImageGear.Vector
{
	/// <summary>
	/// A page whose image is a drawing held by the vector engine. Its DIB describes the raster the
	/// drawing is turned into: size, colour space, channel depths and, for indexed pages, the
	/// palette.
	/// </summary>
	public class ImGearVectPage : ImGearVectorPage
	{
		/// <summary>
		/// The operations a drawing takes as it is: the engine rasterizes, rotates, resizes (and flips
		/// with it) and crops a drawing, but has no canvas to resize.
		/// </summary>
		private const App.Imaging2.ImageOperations SupportedOperations =
			App.Imaging2.ImageOperations.Rasterize | App.Imaging2.ImageOperations.Rotate |
			App.Imaging2.ImageOperations.Resize | App.Imaging2.ImageOperations.Flip |
			App.Imaging2.ImageOperations.Crop;

		private VectorDataHandle vectorData = new VectorDataHandle();

		/// <summary>
		/// A page for a drawing rendered width by height pixels in the colour space and channel
		/// depths given. The drawing is attached through <see cref="VectorData"/>.
		/// </summary>
		public ImGearVectPage(int width, int height, ImGearColorSpace colorSpace, int[] channelDepths)
		{
			DIB = ImGearDIB.Create(width, height, colorSpace, channelDepths, false);
		}

		/// <summary>
		/// The engine's handle of the drawing (zero for none); the page holds it once it is set.
		/// </summary>
		internal VectorDataHandle VectorData
		{
			get { return vectorData; }
		}

		/// <summary>
		/// The drawing rendered on a new raster page of this page's size, colour space and channel
		/// depths, an indexed page with this page's palette.
		/// </summary>
		public override ImGearRasterPage Rasterize()
		{
			ImGearRasterPage page = new ImGearRasterPage(DIB.Width, DIB.Height, new ImGearColorSpace(DIB.ColorSpace.Value), DIB.ChannelDepths, true);
			if (DIB.Palette != null)
				page.DIB.Palette = (ImGearRGBQuad[])DIB.Palette.Clone();
			page.DIB.ImageResolution = DIB.ImageResolution;
			VectorRasterizer.Render(vectorData.Handle, page.DIB);
			return page;
		}

		/// <summary>
		/// True when the engine takes every operation of the set on a drawing.
		/// </summary>
		internal override bool SupportsOperations(App.Imaging2.ImageOperations operations)
		{
			return (operations & ~SupportedOperations) == 0;
		}

		/// <summary>
		/// A copy of the page with its own copy of the drawing.
		/// </summary>
		public override ImGearPage Clone()
		{
			ImGearVectPage copy = (ImGearVectPage)base.Clone();
			copy.vectorData = new VectorDataHandle();
			if (vectorData.Handle != IntPtr.Zero)
				NativeVectorMethods.DataCopy(vectorData.Handle, ref copy.vectorData.Handle);
			return copy;
		}

		/// <summary>
		/// Where a vector page keeps the engine's handle of its drawing.
		/// </summary>
		internal sealed class VectorDataHandle
		{
			/// <summary>
			/// The drawing, as the engine's DataCreate or a reader hands it back.
			/// </summary>
			internal IntPtr Handle;
		}
	}
}
