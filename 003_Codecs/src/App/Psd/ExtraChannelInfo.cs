using ImageGear.Core;

namespace App.Psd
{
	/// <summary>
	/// The colour space and channel depths a layer or the composite image is read into.
	/// </summary>
	internal sealed class ExtraChannelInfo
	{
		public ImGearColorSpaceIDs ColorSpaceValue;
		public int nDibChannels;
		public int[] chDepth = new int[0];
	}
}
