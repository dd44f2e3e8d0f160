namespace App.Contrast {
	using global::ImageGear.Core;
	
	/// <summary>
	/// 8-bit channel buffer with a color palette.
	/// </summary>
	internal class IndexedPalette8 : ChannelBuffer {
		
		/// <summary>
		/// This is a single channel of 8 bits. Both constructors also pass 8 to the base. The first
		/// passes a null table where the second passes the caller's table.
		/// </summary>
		static public readonly int[] Channels = { 8 };
		
		/// <summary>
		/// Initializes a new instance of the <see cref="IndexedPalette8"/> class.
		/// </summary>
		/// <param name="width">The width.</param>
		/// <param name="height">The height.</param>
		/// <param name="colors">The colors.</param>
		/// <param name="colorscent">The colorscent.</param>
		/// <param name="depth">The depth.</param>
		public IndexedPalette8(int width, int height, ImGearRGBQuad[] colors, int colorscent, int depth)
			:
			base(width, height, 8, colors, null, colorscent, depth) {
		}
		
		/// <summary>
		/// Initializes a new instance of the <see cref="IndexedPalette8"/> class.
		/// </summary>
		/// <param name="width">The width.</param>
		/// <param name="height">The height.</param>
		/// <param name="colors">The colors.</param>
		/// <param name="table">The table.</param>
		/// <param name="colorscent">The colorscent.</param>
		/// <param name="depth">The depth.</param>
		public IndexedPalette8(int width, int height, ImGearRGBQuad[] colors, byte[] table, int colorscent, int depth)
			:
			base(width, height, 8, colors, table, colorscent, depth) {
		}
	}
}
