namespace App.Psd
{
	/// <summary>
	/// The options of one load or save of a PSD file.
	/// </summary>
	internal sealed class PsdSaveContext : CodecModel.LoadOptions
	{
		/// <summary>The layer to read instead of the composite image; -1 for the composite.</summary>
		public int ReadLayerIndex = -1;
		public bool bLoadFirstExtraChannelAsAlpha;
		public PsdCompression nSaveCompressed;
		/// <summary>The document last read or written.</summary>
		public PsdDocument hdr;
	}
}
