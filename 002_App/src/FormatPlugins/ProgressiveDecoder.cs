namespace FormatPlugins
{
	/// <summary>
	/// A codec's reader that decodes a page in steps; each codec that has one derives its own.
	/// It keeps where each page of the file starts and the metadata read with that table.
	/// </summary>
	internal abstract class ProgressiveDecoder
	{
		/// <summary>
		/// The offset of each page in the file, filled by the codec.
		/// </summary>
		protected int[] m_PageOffsets = new int[0];

		/// <summary>
		/// The metadata read with the page table, or null.
		/// </summary>
		public ImageGear.Core.ImGearMetadataTree MetaDataTree;

		/// <summary>
		/// The number of pages in the table.
		/// </summary>
		public int PageCount
		{
			get { return m_PageOffsets.Length; }
		}
	}
}
