using System;

namespace ImageGear.Core
{
	/// <summary>
	/// The colour space of an image: a base space (RGB, gray, indexed ...) and the flags for an
	/// alpha channel (plain or premultiplied) and for extra channels after it.
	/// </summary>
	[Serializable]
	public class ImGearColorSpace
	{
		private ImGearColorSpaceIDs value;

		/// <summary>
		/// A colour space with the given id.
		/// </summary>
		public ImGearColorSpace(ImGearColorSpaceIDs value)
		{
			this.value = value;
		}

		/// <summary>
		/// The id: base space in the low byte, flags above it.
		/// </summary>
		public ImGearColorSpaceIDs Value
		{
			get { return value; }
		}

		/// <summary>
		/// The base space, without the alpha and extra flags.
		/// </summary>
		public ImGearColorSpaceIDs Color
		{
			get { return value & ImGearColorSpaceIDs.ColorMask; }
		}

		/// <summary>
		/// The number of colour channels of the base space; an indexed image has one.
		/// </summary>
		public int ColorChannelCount
		{
			get { return GetColorChannelCount(Color); }
		}

		/// <summary>
		/// True when an alpha channel, plain or premultiplied, follows the colour channels.
		/// </summary>
		public bool ContainsAlpha
		{
			get { return 0 != (value & (ImGearColorSpaceIDs.A | ImGearColorSpaceIDs.P)); }
		}

		/// <summary>
		/// The number of alpha channels: 1 with an alpha channel, plain or premultiplied, else 0.
		/// </summary>
		public int AlphaChannelCount
		{
			get { return ContainsAlpha ? 1 : 0; }
		}

		/// <summary>
		/// True when the alpha channel is premultiplied into the colour channels.
		/// </summary>
		public bool IsPremultiplied
		{
			get { return 0 != (value & ImGearColorSpaceIDs.P); }
		}

		/// <summary>
		/// True when extra channels follow the colour and alpha channels.
		/// </summary>
		public bool ContainsExtra
		{
			get { return 0 != (value & ImGearColorSpaceIDs.Ex); }
		}

		/// <summary>
		/// The index of the alpha channel, or -1 without one.
		/// </summary>
		public int AlphaIndex
		{
			get { return ContainsAlpha ? ColorChannelCount : -1; }
		}

		/// <summary>
		/// The index of the first extra channel: after the colour channels and the alpha channel.
		/// </summary>
		public int ExtraStartIndex
		{
			get { return ColorChannelCount + (ContainsAlpha ? 1 : 0); }
		}

		/// <summary>
		/// The number of extra channels among the given channel depths.
		/// </summary>
		public int GetExtraChannelCount(int[] channels)
		{
			return Math.Max(0, channels.Length - ExtraStartIndex);
		}

		/// <summary>
		/// True when the channel depths fit the space: at least one depth for each colour channel
		/// and the alpha channel, more only when the space has extra channels, and every depth
		/// between 1 and 32 bits.
		/// </summary>
		public static bool AreChannelsValid(ImGearColorSpace space, int[] channels)
		{
			if (space == null || channels == null)
				return false;
			int needed = space.ExtraStartIndex;
			if (channels.Length < needed || (channels.Length > needed && !space.ContainsExtra))
				return false;
			foreach (int depth in channels)
			{
				if (depth < 1 || depth > 32)
					return false;
			}
			return true;
		}

		private static int GetColorChannelCount(ImGearColorSpaceIDs baseSpace)
		{
			switch (baseSpace)
			{
				case ImGearColorSpaceIDs.NONE:
					return 0;
				case ImGearColorSpaceIDs.Gy:
				case ImGearColorSpaceIDs.I:
					return 1;
				case ImGearColorSpaceIDs.CMYK:
					return 4;
				default:
					return 3;
			}
		}
	}
}
