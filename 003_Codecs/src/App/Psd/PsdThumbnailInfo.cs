namespace App.Psd
{
	/// <summary>
	/// The header of the thumbnail resource (1033 or 1036): format 1 is JPEG-compressed RGB,
	/// format 0 raw RGB rows of dwWidthBytes; lOffset is where the data starts in the file.
	/// </summary>
	internal sealed class PsdThumbnailInfo
	{
		public uint dwFormat;
		public uint dwWidth;
		public uint dwHeight;
		public uint dwWidthBytes;
		public uint dwSize;
		public uint dwCompSize;
		public ushort wBpp;
		public ushort wPlans;
		public int lOffset;
	}
}
