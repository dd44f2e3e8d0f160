namespace App.Psd
{
	/// <summary>
	/// A channel entry of a layer record (ID: 0, 1, 2... colour, 65535 transparency, 65534 user
	/// mask) and where its image data lies.
	/// </summary>
	internal sealed class PsdChannelInfo
	{
		public ushort wChannelID;
		/// <summary>Length of the channel's image data, its compression field included.</summary>
		public ulong dwLength64;
		public ushort wCompression;
		/// <summary>Where the data starts, after the compression field.</summary>
		public int lOffset;
	}
}
