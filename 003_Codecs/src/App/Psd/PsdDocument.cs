using ImageGear.Core;

namespace App.Psd
{
	/// <summary>
	/// What the reader takes from a PSD file before its pixels: header, thumbnail, resolution,
	/// layer records and where the image data starts.
	/// </summary>
	internal sealed class PsdDocument : CodecModel.CodecPage
	{
		public PsdHeader psdFileHdr = new PsdHeader();
		public PsdThumbnailInfo psdThumbnail = new PsdThumbnailInfo();
		public ImGearResolution res;
		/// <summary>The table that maps linear values to sRGB for Lab files (mode 9), or null.</summary>
		public byte[] lpbRGBLUT;
		public ImGearColorProfile pProfile;
		/// <summary>Where the composite image data (its compression field) starts.</summary>
		public int lBitmapOffset;
		public ushort wCompression;
		public int lLayersCount;
		public int lNonEmptyLayersCount;
		/// <summary>The layer asked for by index, or -1.</summary>
		public int lLayer2Read;
		public PsdLayer[] lpLayers;
		/// <summary>The layer read instead of the composite, or null.</summary>
		public PsdLayer lpLayer;
		public int nExtraChannels;
		public bool bMainPageAlphaPresent;
		public bool bLayersAlphaPresent;
		public bool bFirstExtraChannelUnknown;
		public bool bLoadFirstExtraChannelAsAlpha;
		/// <summary>The alpha channel names resource (1006), parsed.</summary>
		public string[] ExtraChannelsNames;
		/// <summary>The display info resource (1007), raw.</summary>
		public byte[] ExtraChannelsInfo;
	}
}
