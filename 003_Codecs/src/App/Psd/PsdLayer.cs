using System.Collections;

namespace App.Psd
{
	/// <summary>
	/// One layer record of the layer info section; bounds are exclusive on the right and bottom.
	/// </summary>
	internal sealed class PsdLayer
	{
		public uint dwLayerNum;
		public uint dwTop;
		public uint dwLeft;
		public uint dwBottom;
		public uint dwRight;
		public ushort wChannels;
		public PsdChannelInfo[] lpChannels;
		public byte[] BlendSign;
		public byte[] BlendKey;
		public byte bOpacity;
		public byte bClipping;
		/// <summary>Bit 1 (value 2) set means the layer is hidden.</summary>
		public byte bFlags;
		public byte bPadding;
		public uint dwExtDataSize;
		public LayerMask Mask = new LayerMask();
		public PsdBlendingRanges Blending = new PsdBlendingRanges();
		/// <summary>The Pascal name, without its length byte, or null.</summary>
		public byte[] lpName;
		/// <summary>The Unicode name from the additional layer information, or null.</summary>
		public string strUName;
		public uint dwAdjustCount;
		/// <summary>The additional layer information blocks (PsdTaggedBlock), or null.</summary>
		public ArrayList lppAdjust;
	}
}
