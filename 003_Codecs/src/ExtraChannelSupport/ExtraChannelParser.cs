using System.Collections;
using System.IO;
using ImageGear.Core;

namespace ExtraChannelSupport
{
	/// <summary>
	/// Turns the PSD display info resource (1007: 14 bytes a channel, colour space, four 16-bit
	/// colour components, opacity 0..100, kind 0 selected areas, 1 protected areas, 2 spot, a pad
	/// byte) into extra channel descriptions, and back.
	/// </summary>
	internal static class ExtraChannelParser
	{
		private const int RecordSize = 14;

		/// <summary>
		/// How the first extra channel of the file stands to the image.
		/// </summary>
		internal enum AlphaMode
		{
			/// <summary>Every record describes an extra channel.</summary>
			None,
			/// <summary>The first record is the page's alpha channel and gives no description.</summary>
			MainPageAlpha,
			/// <summary>The first record describes a channel of unknown kind.</summary>
			FirstChannelUnknown
		}

		/// <summary>
		/// The extra channels described by the display info; names are kept by the file only.
		/// </summary>
		public static ImGearExtraChannelInfo[] Parse(byte[] displayInfo, string[] names, AlphaMode mode)
		{
			ArrayList channels = new ArrayList();
			int count = displayInfo == null ? 0 : displayInfo.Length / RecordSize;
			for (int i = 0; i < count; i++)
			{
				if (i == 0 && mode == AlphaMode.MainPageAlpha)
				{
					continue;
				}
				int offset = i * RecordSize;
				int space = ReadWord(displayInfo, offset);
				ImGearColorSpace colorSpace = new ImGearColorSpace(ImGearColorSpaceIDs.RGB);
				ImGearPixel color = new ImGearPixel(3, 8);
				// Colour space 0 is RGB; the colour of any other space is kept as black.
				if (space == 0)
				{
					for (int c = 0; c < 3; c++)
					{
						color[c] = ReadWord(displayInfo, offset + 2 + c * 2) >> 8;
					}
				}
				int opacity = ReadWord(displayInfo, offset + 10);
				int kind = displayInfo[offset + 12];
				ImGearExtraChannelInfo channel;
				if (i == 0 && mode == AlphaMode.FirstChannelUnknown)
				{
					channel = new ImGearColorChannelInfo(colorSpace, color);
				}
				else if (kind == 2)
				{
					channel = new ImGearColorChannelInfo(colorSpace, color);
				}
				else
				{
					channel = new ImGearMaskColorChannelInfo(kind == 1 ? ImGearMaskChannelModes.ColorIndicatesMaskedArea : ImGearMaskChannelModes.ColorIndicatesSelectedArea, colorSpace, color);
				}
				channel.Opacity = opacity > 100 ? 100 : opacity;
				channels.Add(channel);
			}
			return (ImGearExtraChannelInfo[])channels.ToArray(typeof(ImGearExtraChannelInfo));
		}

		/// <summary>
		/// count descriptions of selected-area masks shown in black at full opacity; none for a
		/// count below 1.
		/// </summary>
		public static ImGearExtraChannelInfo[] CreateDefault(int count)
		{
			ImGearExtraChannelInfo[] channels = new ImGearExtraChannelInfo[count > 0 ? count : 0];
			for (int i = 0; i < channels.Length; i++)
			{
				channels[i] = new ImGearMaskColorChannelInfo(ImGearMaskChannelModes.ColorIndicatesSelectedArea, new ImGearColorSpace(ImGearColorSpaceIDs.RGB), new ImGearPixel(3, 8));
			}
			return channels;
		}

		private static int ReadWord(byte[] data, int offset)
		{
			return (data[offset] << 8) | data[offset + 1];
		}

		/// <summary>
		/// The alpha channel names (1006) and display info (1007) resources.
		/// </summary>
		internal static class ExtraChannelHelper
		{
			/// <summary>
			/// The Pascal strings of the names resource.
			/// </summary>
			public static string[] ParseChannelNames(byte[] data)
			{
				ArrayList names = new ArrayList();
				int offset = 0;
				while (data != null && offset < data.Length)
				{
					int length = data[offset++];
					if (offset + length > data.Length)
					{
						length = data.Length - offset;
					}
					names.Add(TextBytes.ByteEncoding.GetString(length, data, offset));
					offset += length;
				}
				return (string[])names.ToArray(typeof(string));
			}

			/// <summary>
			/// One name for each channel: its number, counted from 1 (the descriptions hold no
			/// names).
			/// </summary>
			public static string[] GetChannelNames(ImGearExtraChannelInfo[] channels, bool premultiplied)
			{
				string[] names = new string[channels.Length];
				for (int i = 0; i < names.Length; i++)
				{
					names[i] = (i + 1).ToString(System.Globalization.CultureInfo.InvariantCulture);
				}
				return names;
			}

			/// <summary>
			/// The names as Pascal strings, each cut to 255 bytes.
			/// </summary>
			public static byte[] EncodeNames(string[] names)
			{
				MemoryStream data = new MemoryStream();
				foreach (string name in names)
				{
					byte[] bytes = TextBytes.ByteEncoding.GetBytes(name ?? string.Empty);
					int length = bytes.Length > 255 ? 255 : bytes.Length;
					data.WriteByte((byte)length);
					data.Write(bytes, 0, length);
				}
				return data.ToArray();
			}

			/// <summary>
			/// The display info of the channels; with containsAlpha a record for the page's alpha
			/// channel (a selected-area mask at full opacity) comes first, as the file stores that
			/// channel first.
			/// </summary>
			public static byte[] BuildDisplayInfo(ImGearExtraChannelInfo[] channels, bool containsAlpha)
			{
				int first = containsAlpha ? 1 : 0;
				byte[] data = new byte[(channels.Length + first) * RecordSize];
				if (containsAlpha)
				{
					data[11] = 100;
				}
				for (int i = 0; i < channels.Length; i++)
				{
					int offset = (i + first) * RecordSize;
					ImGearColorChannelInfo colorChannel = channels[i] as ImGearColorChannelInfo;
					if (colorChannel != null && colorChannel.ColorSpace != null && (colorChannel.ColorSpace.Value & ImGearColorSpaceIDs.ColorMask) == ImGearColorSpaceIDs.RGB)
					{
						ImGearPixel color = colorChannel.GetColorValueCopy();
						for (int c = 0; c < 3 && color != null && c < color.ChannelCount; c++)
						{
							int value = color[c] * 257;
							data[offset + 2 + c * 2] = (byte)(value >> 8);
							data[offset + 3 + c * 2] = (byte)value;
						}
					}
					data[offset + 10] = 0;
					data[offset + 11] = (byte)channels[i].Opacity;
					if (channels[i] is ImGearMaskColorChannelInfo)
					{
						data[offset + 12] = (byte)(((ImGearMaskColorChannelInfo)channels[i]).Mode == ImGearMaskChannelModes.ColorIndicatesMaskedArea ? 1 : 0);
					}
					else if (channels[i] is ImGearMaskSpotChannelInfo)
					{
						data[offset + 12] = (byte)(((ImGearMaskSpotChannelInfo)channels[i]).Mode == ImGearMaskChannelModes.ColorIndicatesMaskedArea ? 1 : 0);
					}
					else
					{
						data[offset + 12] = 2;
					}
				}
				return data;
			}
		}
	}
}
