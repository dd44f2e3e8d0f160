namespace App.Psd
{
	/// <summary>
	/// The source and destination blending range of one channel.
	/// </summary>
	internal sealed class PsdBlendRange
	{
		public uint dwSrc;
		public uint dwDist;
	}
}
