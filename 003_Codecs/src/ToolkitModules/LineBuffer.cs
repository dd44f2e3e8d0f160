namespace ToolkitModules
{
	/// <summary>
	/// Sizes that follow from the bit depth of a row of pixels.
	/// </summary>
	internal static class LineBuffer
	{
		/// <summary>
		/// The number of palette entries of an indexed image with pixels of the given bit depth.
		/// </summary>
		public static int GetPaletteSize(int bitDepth)
		{
			return 1 << bitDepth;
		}
	}
}
