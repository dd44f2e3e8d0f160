using System;
using ImageGear.Core;

namespace PageWriting
{
	/// <summary>
	/// How a page is handed to a codec's writer: the colour space, channel depths and palette the
	/// rows are written in, and the call that gives each row.
	/// </summary>
	internal class PageWriter : IDisposable
	{
		/// <summary>
		/// Gives one row of the image, in the writer's colour space and depths.
		/// </summary>
		public delegate ImGearArrayRef RasterSource(ImGearDIB dib, int row, PageWriter writer);

		/// <summary>
		/// The attributes of the written colour space.
		/// </summary>
		public class ColorSpaceAttributes
		{
			/// <summary>
			/// The palette of an indexed colour space, or null.
			/// </summary>
			public ImGearRGBQuad[] Palette;
		}

		private ImGearColorSpace colorSpace;
		private int[] channelDepths;
		private ColorSpaceAttributes attributes;
		private RasterSource getRaster;
		private bool isDirect;

		/// <summary>
		/// A writer that gives the rows through getRaster; isDirect when they are the page's own
		/// rows, unconverted.
		/// </summary>
		public PageWriter(ImGearColorSpace colorSpace, int[] channelDepths, ImGearRGBQuad[] palette, RasterSource getRaster, bool isDirect)
		{
			this.colorSpace = colorSpace;
			this.channelDepths = channelDepths;
			this.attributes = new ColorSpaceAttributes();
			this.attributes.Palette = palette;
			this.getRaster = getRaster;
			this.isDirect = isDirect;
		}

		public ImGearColorSpace ColorSpace
		{
			get { return colorSpace; }
		}

		public int[] ChannelDepths
		{
			get { return channelDepths; }
		}

		public ColorSpaceAttributes ColorSpaceAttribs
		{
			get { return attributes; }
		}

		/// <summary>
		/// The call that gives row n of the page: GetRaster(page.DIB, n, writer).
		/// </summary>
		public RasterSource GetRaster
		{
			get { return getRaster; }
		}

		/// <summary>
		/// True when the rows are the page's own, so a codec may read them without a copy.
		/// </summary>
		public bool IsDirect
		{
			get { return isDirect; }
		}

		/// <summary>
		/// Drops the row source, so a writer is not used after its save.
		/// </summary>
		public void Dispose()
		{
			getRaster = null;
		}

		/// <summary>
		/// What a page is to be written in when its own format is not among those a codec takes:
		/// ColorConversion.ColorSpaceBuilder.Convert builds the writer from it.
		/// </summary>
		public class SaveConversionOptions
		{
			/// <summary>
			/// The formats the codec takes (CodecColorSpaces.ColorSpaceEntry), in its order of preference.
			/// </summary>
			public System.Collections.ArrayList SupportedPixelFormats;

			/// <summary>
			/// How the format is picked when the page's own is not supported.
			/// </summary>
			public ImageGear.Formats.ImGearRasterConversionModes ConversionMode;

			/// <summary>
			/// True when the writer is to give rows; false when it only tells whether (and how) the
			/// page can be written.
			/// </summary>
			public bool CompleteConstruction;

			/// <summary>
			/// True when colours are to be written in the standard space of their model rather than
			/// with the page's profile. The rows are given as the page holds them whatever it says.
			/// </summary>
			public bool StandardizeColorSpace;
		}
	}
}
