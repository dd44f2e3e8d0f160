using System.IO;
using ImageGear.Core;
using ImageGear.Formats;
using ToolkitModules;

namespace MetadataSupport
{
	/// <summary>
	/// Reads and writes the image resource blocks of a PSD file as a metadata tree: one child tree
	/// (format PHOTOSHOP, tag = resource ID) per block, holding the data length (leaf 2) and the
	/// data (leaf 4).
	/// </summary>
	internal static class MetadataWriter
	{
		private const int LengthLeafTag = 2;
		private const int DataLeafTag = 4;
		private const int ResolutionInfoID = 1005;

		/// <summary>
		/// The signatures of the file format (Adobe's Photoshop file format specification).
		/// </summary>
		internal static class PsdConstants
		{
			/// <summary>The file signature, "8BPS".</summary>
			public static readonly byte[] PSD_FILE_SIGNATURE = new byte[] { 0x38, 0x42, 0x50, 0x53 };
			/// <summary>The signature of image resource and layer blocks, "8BIM".</summary>
			public static readonly byte[] PSD_RESOUCE_SIGNATURE = new byte[] { 0x38, 0x42, 0x49, 0x4D };
		}

		/// <summary>
		/// The ResolutionInfo resource (1005): resolutions as 16.16 fixed-point numbers, units 1
		/// (pixels per inch) or 2 (pixels per centimetre).
		/// </summary>
		internal struct ResolutionInfo
		{
			public uint hRes;
			public ushort hResUnit;
			public ushort widthUnit;
			public uint vRes;
			public ushort vResUnit;
			public ushort heightUnit;
		}

		/// <summary>
		/// The resource blocks among the next length bytes of the stream, as a tree of the given
		/// format and tag. Reading stops at a block without the resource signature or one that
		/// runs past the section; the stream is left where reading stopped.
		/// </summary>
		public static ImGearMetadataTree ReadResourceBlocks(FileHandle stream, ImGearMetadataFormats format, int tag, int length)
		{
			ImGearMetadataTree tree = new ImGearMetadataTree(format, tag);
			long end = stream.Position + length;
			while (stream.Position + 12 <= end)
			{
				byte[] signature = stream.ReadBytes(4);
				if (!App.Psd.LayerRecordWriter.BytesEqual(PsdConstants.PSD_RESOUCE_SIGNATURE, signature))
				{
					break;
				}
				int id = (ushort)stream.ReadInt16();
				int nameLength = stream.ReadByte();
				byte[] name = stream.ReadBytes(nameLength);
				// The name with its length byte is padded to an even size.
				if ((nameLength & 1) == 0)
				{
					stream.ReadByte();
				}
				int size = stream.ReadInt32();
				if (size < 0 || stream.Position + size > end)
				{
					break;
				}
				byte[] data = stream.ReadBytes(size);
				if ((size & 1) != 0 && stream.Position < end)
				{
					stream.ReadByte();
				}
				ImGearMetadataTree resource = new ImGearMetadataTree(ImGearMetadataFormats.PHOTOSHOP, id, TextBytes.ByteEncoding.GetString(name.Length, name, 0));
				resource.Children.Add(new ImGearMetadataLeaf(ImGearMetadataFormats.PHOTOSHOP, LengthLeafTag, size, ImGearNativeDataTypes.INT32, false));
				resource.Children.Add(new ImGearMetadataLeaf(ImGearMetadataFormats.PHOTOSHOP, DataLeafTag, data, ImGearNativeDataTypes.BYTE_ARRAY_INDIRECT, false));
				tree.Children.Add(resource);
			}
			return tree;
		}

		/// <summary>
		/// Puts the resolution into the tree as its ResolutionInfo resource, replacing any there:
		/// centimetre resolutions are stored per centimetre, all others per inch.
		/// </summary>
		public static void SetResolution(ImGearMetadataTree tree, ImGearResolution resolution)
		{
			ImGearMetadataNode existing = tree.Children.LookUp(ResolutionInfoID);
			if (existing != null)
			{
				tree.Children.Remove(existing);
			}
			ushort unit = (ushort)(resolution.Units == ImGearResolutionUnits.CENTIMETERS ? 2 : 1);
			uint horizontal = resolution.XDenominator != 0 ? (uint)(resolution.XNumerator / resolution.XDenominator) : 0u;
			uint vertical = resolution.YDenominator != 0 ? (uint)(resolution.YNumerator / resolution.YDenominator) : 0u;
			byte[] data = new byte[16];
			ImageDataDescriptors.EndianConverter.WriteUInt32(horizontal << 16, data, 0, ImageDataDescriptors.ByteOrder.BIG_ENDIAN);
			ImageDataDescriptors.EndianConverter.WriteUInt16(unit, data, 4, ImageDataDescriptors.ByteOrder.BIG_ENDIAN);
			ImageDataDescriptors.EndianConverter.WriteUInt16(unit, data, 6, ImageDataDescriptors.ByteOrder.BIG_ENDIAN);
			ImageDataDescriptors.EndianConverter.WriteUInt32(vertical << 16, data, 8, ImageDataDescriptors.ByteOrder.BIG_ENDIAN);
			ImageDataDescriptors.EndianConverter.WriteUInt16(unit, data, 12, ImageDataDescriptors.ByteOrder.BIG_ENDIAN);
			ImageDataDescriptors.EndianConverter.WriteUInt16(unit, data, 14, ImageDataDescriptors.ByteOrder.BIG_ENDIAN);
			ImGearMetadataTree resource = new ImGearMetadataTree(ImGearMetadataFormats.PHOTOSHOP, ResolutionInfoID);
			resource.Children.Add(new ImGearMetadataLeaf(ImGearMetadataFormats.PHOTOSHOP, LengthLeafTag, data.Length, ImGearNativeDataTypes.INT32, false));
			resource.Children.Add(new ImGearMetadataLeaf(ImGearMetadataFormats.PHOTOSHOP, DataLeafTag, data, ImGearNativeDataTypes.BYTE_ARRAY_INDIRECT, false));
			tree.Children.Add(resource);
		}

		/// <summary>
		/// The resource blocks of the tree's child trees, in order, as they stand in a file: the
		/// signature, the ID (the child's tag), an empty name, the data length and the data, padded
		/// to an even size. A child without a data leaf gives a block with no data.
		/// </summary>
		public static byte[] ToBytes(ImGearMetadataTree tree)
		{
			MemoryStream buffer = new MemoryStream();
			FileHandle output = FileHandle.Wrap(buffer);
			output.Order = ImageDataDescriptors.ByteOrder.BIG_ENDIAN;
			foreach (ImGearMetadataNode node in tree.Children)
			{
				ImGearMetadataTree resource = node as ImGearMetadataTree;
				if (resource == null)
				{
					continue;
				}
				ImGearMetadataLeaf dataLeaf = resource.Children.LookUp(DataLeafTag) as ImGearMetadataLeaf;
				byte[] data = dataLeaf != null ? dataLeaf.Data as byte[] : null;
				if (data == null)
				{
					data = new byte[0];
				}
				output.WriteBytes(PsdConstants.PSD_RESOUCE_SIGNATURE);
				output.WriteUInt16((ushort)resource.Tag);
				output.WriteUInt16((ushort)0);
				output.WriteInt32(data.Length);
				output.WriteBytes(data);
				if ((data.Length & 1) != 0)
				{
					output.WriteByte((byte)0);
				}
			}
			output.Flush();
			return buffer.ToArray();
		}
	}
}
