/*
 * Writes one raster page as a layered image file whose header starts with a fixed signature. The
 * bytes go out in this order: header, optional 768-byte colour map, a length-prefixed resource
 * block, layer records, then a 16-bit compression marker. The colour space comes from the page
 * writer, or from the page's DIB when the writer has none, and it sets the mode code. The resource
 * block holds any metadata and an optional thumbnail, which is encoded by a second writer into a
 * memory stream. The finished header is stored in the shared save context before the layer records
 * are written.
 */
using System;
using EncodedStrings;
using ImageGear.Core;
using ImageGear.Formats;
using ImageGear.Processing;
using ImageEncoders;
using Ccitt;
using ToolkitModules;
using PageLoading;
using FormatCapabilities;
using PageWriting;
using TextBytes;
using CodecModel;
using ႳႳႳ;
using ImageDataDescriptors;
using MetadataSupport;

namespace App.Psd
{
	internal partial class LayerRecordWriter : App.Imaging.Resampling.RasterCodec
	{
		private void WritePsd(ImGearRasterPage page, FileHandle stream, int pageIndex, PsdSaveContext context, LoadOptions loadOptions, ImGearSaveOptions saveOptions, PageWriter pageWriter, ImGearCompressions compression, int version)
		{
			int index;
			uint colorMapLength;
			PsdDocument document;
			byte[] colorMap;
			ImGearRGBQuad[] palette;
			int paletteCount;
			int lengthPosition;
			int resourcesStart;
			int resourcesEnd;
			byte[] metadata;
			ImGearRasterPage thumbnail;
			FileHandle thumbnailStream;
			ImGearColorSpace colorSpace;
			ImGearColorSpaceIDs color;

			// Every later integer write on this stream depends on this setting, so it must come
			// before the header fields.
			stream.Order = ByteOrder.BIG_ENDIAN;
			colorMapLength = 0u;
			document = new PsdDocument();
			document.psdFileHdr.aSignature = MetadataWriter.PsdConstants.PSD_FILE_SIGNATURE;
			document.psdFileHdr.wVersion = (ushort)version;
			if (pageWriter.ColorSpace.Value == ImGearColorSpaceIDs.NONE)
			{
				colorSpace = ((ImGearPage)page).DIB.ColorSpace;
			}
			else
			{
				colorSpace = pageWriter.ColorSpace;
			}
			color = colorSpace.Color;
			switch (color)
			{
			case ImGearColorSpaceIDs.RGB:
				document.psdFileHdr.wMode = 3;
				break;
			case ImGearColorSpaceIDs.Gy:
				document.psdFileHdr.wMode = 1;
				break;
			case ImGearColorSpaceIDs.I:
				// Indexed pages with a binary DIB become 1-bit mode 0. Other indexed pages use
				// mode 2 and need a colour map of 768 bytes, which is 3 planes of 256 entries.
				if (((ImGearPage)page).DIB is ImageScaling.BinaryDib)
				{
					document.psdFileHdr.wMode = 0;
				}
				else
				{
					document.psdFileHdr.wMode = 2;
					colorMapLength = 768u;
				}
				break;
			default:
				// Colour spaces other than RGB, Gy, I and CMYK leave wMode at its default
				// value.
				if (color == ImGearColorSpaceIDs.CMYK)
				{
					document.psdFileHdr.wMode = 4;
				}
				break;
			}
			// The channel count comes from the writer's channel depths, not from the DIB, so both
			// must agree on the layout.
			document.psdFileHdr.wChannels = (ushort)pageWriter.ChannelDepths.Length;
			document.psdFileHdr.dwRows = (uint)((ImGearPage)page).DIB.Height;
			document.psdFileHdr.dwColumns = (uint)((ImGearPage)page).DIB.Width;
			// Mode 0 gets depth 1 and every other mode gets 8. For example, an RGB page is written
			// as 8 bits per channel.
			document.psdFileHdr.wDepth = (ushort)((document.psdFileHdr.wMode == 0) ? 1 : 8);
			stream.WriteBytes(document.psdFileHdr.aSignature);
			stream.WriteInt16((short)document.psdFileHdr.wVersion);
			stream.WriteBytes(document.psdFileHdr.aReserved);
			stream.WriteInt16((short)document.psdFileHdr.wChannels);
			stream.WriteInt32((int)document.psdFileHdr.dwRows);
			stream.WriteInt32((int)document.psdFileHdr.dwColumns);
			stream.WriteInt16((short)document.psdFileHdr.wDepth);
			stream.WriteInt16((short)document.psdFileHdr.wMode);
			stream.WriteInt32((int)colorMapLength);
			if (document.psdFileHdr.wMode == 2)
			{
				colorMap = new byte[768];
				// The DIB palette is used when present; otherwise a 256-entry ramp with Red =
				// Green = Blue = index is built.
				palette = ((ImGearPage)page).DIB.Palette;
				if (palette == null)
				{
					palette = new ImGearRGBQuad[256];
					for (index = 0; index < 256; index++)
					{
						byte blue = (byte)(palette[index].Green = (palette[index].Red = (byte)index));
						palette[index].Blue = blue;
					}
				}
				// If the palette has fewer than 256 entries, the rest of the map stays zero. The
				// map is planar: all reds at 0–255, then greens at 256–511, then blues at 512–767.
				paletteCount = Math.Min(256, palette.Length);
				for (index = 0; index < paletteCount; index++)
				{
					colorMap[index] = palette[index].Red;
					colorMap[index + 256] = palette[index].Green;
					colorMap[index + 512] = palette[index].Blue;
				}
				stream.WriteBytes(colorMap);
			}
			// The resource block length is not known yet, so a zero is written here and
			// overwritten once the block is complete.
			uint placeholder = 0u;
			lengthPosition = (int)stream.Position;
			stream.WriteInt32((int)placeholder);
			resourcesStart = (int)stream.Position;
			// Only the child of the page's metadata tree is passed on. When the page has no
			// metadata, null is passed, and nothing is written if BuildMetadata returns null.
			metadata = BuildMetadata((((ImGearPage)page).Metadata != null) ? ((ImGearMetadataTree)((ImGearPage)page).Metadata.Child) : null, page);
			if (metadata != null)
			{
				stream.WriteBytes(metadata);
			}
			thumbnail = null;
			if (saveOptions != null)
			{
				thumbnail = App.Imaging.Resampling.RasterCodec.CreateThumbnail((ImGearPage)page, saveOptions.Thumbnail);
			}
			if (thumbnail != null)
			{
				// The thumbnail is forced to RGB at 8 bits per channel to match the 24 bpp
				// declared below.
				ImGearRasterProcessing.ConvertColorSpace(thumbnail, new ImGearColorSpace(ImGearColorSpaceIDs.RGB));
				int[] array = new int[3] { 8, 8, 8 };
				ImGearRasterProcessing.ChangeChannelDepths(thumbnail, array);
				document.psdThumbnail.dwFormat = 1u;
				document.psdThumbnail.dwWidth = (uint)((ImGearPage)thumbnail).DIB.Width;
				document.psdThumbnail.dwHeight = (uint)((ImGearPage)thumbnail).DIB.Height;
				document.psdThumbnail.wBpp = 24;
				document.psdThumbnail.wPlans = 1;
				// Each row is padded up to a multiple of 4 bytes. For a width of 10,
				// (10·24+31)/32·4 = 32 bytes.
				document.psdThumbnail.dwWidthBytes = (document.psdThumbnail.dwWidth * document.psdThumbnail.wBpp + 31u) / 32u * 4u;
				document.psdThumbnail.dwSize = document.psdThumbnail.dwWidthBytes * document.psdThumbnail.dwHeight * document.psdThumbnail.wPlans;
				document.psdThumbnail.dwCompSize = 0u;
				thumbnailStream = FileHandle.CreateEmptyMemory();
				ImGearSaveOptions thumbnailOptions = new ImGearSaveOptions();
				PsdEncoder.PsdChannelMode channelMode = CreateSaveOptions(PsdEncoder.PsdChannelKind.Default);
				PageWriter thumbnailWriter = PsdEncoder.CreateWriter((ImGearPage)thumbnail, channelMode, true, thumbnailOptions);
				PsdEncoder.Write(thumbnail, thumbnailStream, thumbnailOptions, channelMode, thumbnailWriter);
				// An odd-length encoded thumbnail gets one pad byte. dwCompSize then includes that
				// byte.
				if (thumbnailStream.Length % 2L == 1L)
				{
					thumbnailStream.WriteByte((byte)0);
				}
				document.psdThumbnail.dwCompSize = (uint)thumbnailStream.Length;
				thumbnailStream.Position = 0L;
				byte[] aMemory = thumbnailStream.ReadBytes((int)thumbnailStream.Length);
				byte[] bytes = ByteEncoding.GetBytes(StringDecoderB.DecodeString(1263514831));
				stream.WriteBytes(bytes);
				stream.WriteUInt16((ushort)1036);
				stream.WriteUInt16((ushort)0);
				// The resource length covers the 28-byte thumbnail header, which is six 32-bit and
				// two 16-bit fields, plus the encoded thumbnail bytes.
				stream.WriteUInt32(28u + document.psdThumbnail.dwCompSize);
				stream.WriteUInt32(document.psdThumbnail.dwFormat);
				stream.WriteUInt32(document.psdThumbnail.dwWidth);
				stream.WriteUInt32(document.psdThumbnail.dwHeight);
				stream.WriteUInt32(document.psdThumbnail.dwWidthBytes);
				stream.WriteUInt32(document.psdThumbnail.dwSize);
				stream.WriteUInt32(document.psdThumbnail.dwCompSize);
				stream.WriteUInt16(document.psdThumbnail.wBpp);
				stream.WriteUInt16(document.psdThumbnail.wPlans);
				stream.WriteBytes(aMemory);
			}
			// WriteLayerRecords receives this context, so the header must be stored here before
			// that call.
			context.hdr = document;
			resourcesEnd = (int)stream.Position;
			// Writes the real block length into the placeholder and returns to the end of the
			// block. The length excludes the 4-byte length field itself.
			stream.Seek((long)lengthPosition, StreamPosition.BEGIN);
			stream.WriteInt32(resourcesEnd - resourcesStart);
			stream.Seek((long)resourcesEnd, StreamPosition.BEGIN);
			WriteLayerRecords(page, stream, context, loadOptions, saveOptions, compression, document);
			// Only the four known compression kinds are written as the trailing marker; any other
			// value raises PARAMETER_HAS_INVALID_VALUE.
			switch (context.nSaveCompressed)
			{
			case PsdCompression.NONE:
			case PsdCompression.RLE:
			case PsdCompression.DEFLATE_STD:
			case PsdCompression.DEFLATE_PRED:
				stream.WriteInt16((short)context.nSaveCompressed);
				return;
			default:
				ImGearException.ThrowError(ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE, StringDecoderB.DecodeString(1263514830), 16, (int)context.nSaveCompressed);
				return;
			}
		}
	}
}
