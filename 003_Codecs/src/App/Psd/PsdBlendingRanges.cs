namespace App.Psd
{
	/// <summary>
	/// The layer blending ranges of a layer record: the composite gray range, then one source and
	/// destination range per channel.
	/// </summary>
	internal sealed class PsdBlendingRanges
	{
		public uint dwLength;
		public uint dwCompSrc;
		public uint dwCompDist;
		public PsdBlendRange[] lpRanges;
	}
}
