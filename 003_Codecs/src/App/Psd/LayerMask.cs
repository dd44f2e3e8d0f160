namespace App.Psd
{
	/// <summary>
	/// The layer mask data of a layer record; dwSize 0 means the layer has none. With a size
	/// above 20 the real flags, real user mask background and real bounds follow.
	/// </summary>
	internal sealed class LayerMask
	{
		public uint dwSize;
		public uint dwTop;
		public uint dwLeft;
		public uint dwBottom;
		public uint dwRight;
		public byte bDefColor;
		public byte bFlags;
		public ushort wPadding;
		public bool b36Data;
		public byte b36RealFlags;
		public byte b36RealUserBg;
	}
}
