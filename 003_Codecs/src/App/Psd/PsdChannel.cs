namespace App.Psd
{
	/// <summary>
	/// The reading state of one channel: its place in the file, a buffer of its compressed bytes
	/// and the row last decoded (lpImageBuff).
	/// </summary>
	internal struct PsdChannel
	{
		public ushort wChannelID;
		public ushort wCompression;
		public int lFilePos;
		/// <summary>Bytes of the channel not yet read into lpBuffer.</summary>
		public int lSize;
		public int lBuffSize;
		public byte[] lpBuffer;
		public int lBuffContent;
		public int lCurBuffPos;
		public byte[] lpImageBuff;
		public PsdChannel[] maskData;
		public App.Compression.Inflater.InflateState stateDeflate;
	}
}
