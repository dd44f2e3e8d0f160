using ImageGear.Core;
using ImageGear.Formats;

namespace CodecModel
{
	/// <summary>
	/// What a codec reads from a page's header before its pixels: the codec keeps its own fields in
	/// a class derived from this one, and the metadata tree and palette here.
	/// </summary>
	internal abstract class CodecPage
	{
		private ImGearMetadataTree metadata;
		private ImGearRGBQuad[] palette;

		/// <summary>
		/// The metadata read with the header, or null if it was not asked for.
		/// </summary>
		public ImGearMetadataTree GetMetadata()
		{
			return metadata;
		}

		public void SetMetadata(ImGearMetadataTree tree)
		{
			metadata = tree;
		}

		/// <summary>
		/// The palette read with the header, or null.
		/// </summary>
		public ImGearRGBQuad[] GetPalette()
		{
			return palette;
		}

		public void SetPalette(ImGearRGBQuad[] value)
		{
			palette = value;
		}

		/// <summary>
		/// The compression the page is stored with; none unless the codec says otherwise.
		/// </summary>
		public virtual ImGearCompressions GetCompression()
		{
			return ImGearCompressions.NONE;
		}
	}
}
