using ImageGear.Core;

namespace ImageGear.Processing.Layers
{
	/// <summary>
	/// A raster page whose image is the composition of a stack of layers: the page's own DIB holds
	/// the composite image, Layers the layers it is composed of, bottom first.
	/// </summary>
	public class ImGearLayeredPage : ImGearRasterPage
	{
		private ImGearLayerArray layers = new ImGearLayerArray();
		private ImGearSize compositionDimensions;
		private int[] compositionChannelDepths;
		private ImGearColorSpace compositionColorSpace;

		/// <summary>
		/// A page with a composite image of the given size, colour space and channel depths and no
		/// layers.
		/// </summary>
		public ImGearLayeredPage(int width, int height, ImGearColorSpace colorSpace, int[] channelDepths, bool initialize)
			: base(width, height, colorSpace, channelDepths, initialize)
		{
			compositionDimensions = new ImGearSize();
			compositionDimensions.Width = width;
			compositionDimensions.Height = height;
			compositionChannelDepths = channelDepths;
			compositionColorSpace = colorSpace;
		}

		/// <summary>
		/// The layers, bottom first.
		/// </summary>
		public ImGearLayerArray Layers
		{
			get { return layers; }
		}

		/// <summary>
		/// The size of the composition the layers are placed on.
		/// </summary>
		public ImGearSize CompositionDimensions
		{
			get { return compositionDimensions; }
			set { compositionDimensions = value; }
		}

		/// <summary>
		/// The channel depths of the composition.
		/// </summary>
		public int[] CompositionChanellDepths
		{
			get { return compositionChannelDepths; }
			set { compositionChannelDepths = value; }
		}

		/// <summary>
		/// The colour space of the composition.
		/// </summary>
		public ImGearColorSpace CompositionColorSpace
		{
			get { return compositionColorSpace; }
			set { compositionColorSpace = value; }
		}

		/// <summary>
		/// Makes dib the page's composite image.
		/// </summary>
		public void AddDIB(ImGearDIB dib)
		{
			DIB = dib;
		}

		/// <summary>
		/// A copy of the page with its own image, metadata and copies of the layers.
		/// </summary>
		public override ImGearPage Clone()
		{
			ImGearLayeredPage copy = (ImGearLayeredPage)base.Clone();
			copy.layers = layers.Clone();
			return copy;
		}
	}
}
