namespace App.Psd
{
	/// <summary>
	/// The head of one image resource block: signature, ID, Pascal name (padded to an even size,
	/// dwNameLen bytes with the length byte) and data length (rounded up to even).
	/// </summary>
	internal struct PsdImageResource
	{
		public byte[] Signature;
		public ushort wID;
		public uint dwNameLen;
		public byte[] aName;
		public uint dwDataLen;
	}
}
