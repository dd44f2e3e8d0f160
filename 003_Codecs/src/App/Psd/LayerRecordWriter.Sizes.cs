using ImageDataDescriptors;
using ImageGear.Core;
using ToolkitModules;

namespace App.Psd
{
	internal partial class LayerRecordWriter : App.Imaging.Resampling.RasterCodec
	{
		/// <summary>
		/// Reads a section length: 4 bytes in a PSD file, 8 in a PSB file (version 2).
		/// </summary>
		private static long ReadLength(FileHandle stream, PsdHeader header)
		{
			if (header.wVersion == 2)
			{
				return stream.ReadInt64();
			}
			return (uint)stream.ReadInt32();
		}

		/// <summary>
		/// Bytes of a section length: 4 in a PSD file, 8 in a PSB file.
		/// </summary>
		private static int PSDGetPacketNumSize(PsdHeader header)
		{
			return header.wVersion == 2 ? 8 : 4;
		}

		/// <summary>
		/// Writes a section length in PSDGetPacketNumSize bytes.
		/// </summary>
		private static void PSDWritePacketNum(FileHandle stream, PsdHeader header, ulong value)
		{
			if (header.wVersion == 2)
			{
				stream.WriteInt64((long)value);
			}
			else
			{
				stream.WriteUInt32((uint)value);
			}
		}

		/// <summary>
		/// Reads the byte count of one RLE row: 2 bytes in a PSD file, 4 in a PSB file.
		/// </summary>
		private static int ReadRowCount(FileHandle stream, PsdHeader header)
		{
			if (header.wVersion == 2)
			{
				return stream.ReadInt32();
			}
			return (ushort)stream.ReadInt16();
		}

		/// <summary>
		/// Bytes of the byte count of one RLE row: 2 in a PSD file, 4 in a PSB file.
		/// </summary>
		private static int GetRowCountSize(PsdHeader header)
		{
			return header.wVersion == 2 ? 4 : 2;
		}

		/// <summary>
		/// Writes the byte count of one RLE row in GetRowCountSize bytes.
		/// </summary>
		private static void WriteRowLength(FileHandle stream, PsdHeader header, uint length)
		{
			if (header.wVersion == 2)
			{
				stream.WriteUInt32(length);
			}
			else
			{
				stream.WriteUInt16((ushort)length);
			}
		}

		/// <summary>
		/// The index of the channel with the given ID, or -1 if the layer has none.
		/// </summary>
		private static int FindChannelIndex(PsdChannel[] channels, int channelCount, int channelId)
		{
			for (int i = 0; i < channelCount; i++)
			{
				if (channels[i].wChannelID == channelId)
				{
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// Stores pixel x of the decoded 8-bit rows into the DIB row at offset, one sample per DIB
		/// channel in the order of channelMap; a channel the file lacks gives 0.
		/// </summary>
		private static void StorePixel(PsdDocument document, ImGearArrayRef raster, int offset, int x, PsdLayer layer, PsdChannel[] channels, int[] channelMap, int dibChannels, bool hasAlpha, int alphaChannel)
		{
			byte[] bytes = (byte[])raster.Content;
			for (int c = 0; c < dibChannels && c < channelMap.Length; c++)
			{
				bytes[offset + c] = channelMap[c] != -1 ? channels[channelMap[c]].lpImageBuff[x] : (byte)0;
			}
		}

		/// <summary>
		/// StorePixel for 16-bit samples, read from the decoded rows in the given byte order.
		/// </summary>
		private static void StorePixel16(PsdDocument document, ImGearArrayRef raster, int offset, int x, PsdLayer layer, PsdChannel[] channels, int[] channelMap, int dibChannels, bool hasAlpha, int alphaChannel, ByteOrder order)
		{
			short[] shorts = (short[])raster.Content;
			for (int c = 0; c < dibChannels && c < channelMap.Length; c++)
			{
				shorts[offset + c] = channelMap[c] != -1 ? EndianConverter.ToInt16(channels[channelMap[c]].lpImageBuff, x * 2, order) : (short)0;
			}
		}
	}
}
