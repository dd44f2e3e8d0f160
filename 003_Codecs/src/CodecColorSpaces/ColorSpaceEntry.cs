using ImageGear.Core;

namespace CodecColorSpaces
{
	/// <summary>
	/// One colour space and channel depth that a codec can write.
	/// </summary>
	internal class ColorSpaceEntry
	{
		private ImGearColorSpaceIDs colorSpace;
		private int depth;
		private int extraChannels;
		private ImGearRGBQuad[] palette;

		/// <summary>
		/// The colour space, the depth of each channel, the number of extra channels after the
		/// colour ones, and the palette to write with (null for the page's own).
		/// </summary>
		public ColorSpaceEntry(ImGearColorSpaceIDs colorSpace, int depth, int extraChannels, ImGearRGBQuad[] palette)
		{
			this.colorSpace = colorSpace;
			this.depth = depth;
			this.extraChannels = extraChannels;
			this.palette = palette;
		}

		public ImGearColorSpaceIDs ColorSpace
		{
			get { return colorSpace; }
		}

		public int Depth
		{
			get { return depth; }
		}

		public int ExtraChannels
		{
			get { return extraChannels; }
		}

		public ImGearRGBQuad[] Palette
		{
			get { return palette; }
		}
	}
}
