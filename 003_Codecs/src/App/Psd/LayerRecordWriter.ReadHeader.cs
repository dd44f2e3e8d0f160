/*
 * Parses a PSD stream's header, color mode data, image resources and layer records into a
 * PsdDocument that later drives pixel loading. CreateReader reads the sections strictly in file
 * order, filling the document's palette, resolution, thumbnail header, extra channel data, color
 * profile and layer table, and optionally mirroring each section into a metadata tree. It then
 * picks either one requested layer or the composite image and leaves lBitmapOffset and
 * wCompression pointing at that pixel data. FillPage later hands the same document to ReadLayers,
 * so everything it needs must already be set by CreateReader.
 */
using System;
using System.Collections;
using ImageGear.Core;
using ImageGear.Formats;
using JpegFilter;
using Ccitt;
using ToolkitModules;
using PageLoading;
using FormatCapabilities;
using TextBytes;
using CodecModel;
using ImageDataDescriptors;
using MetadataSupport;
using ExtraChannelSupport;

namespace App.Psd
{
	internal partial class LayerRecordWriter : App.Imaging.Resampling.RasterCodec
	{
		/// <summary>
		/// Local names for the enum values used throughout the reader; AdditionalInfoMetadataFormat
		/// is cast from a raw number rather than taken from a named member.
		/// </summary>
		private const ImGearFormats PsdFormatId = ImGearFormats.PSD;
		private const ImGearMetadataFormats PsdMetadataFormat = ImGearMetadataFormats.PSD;
		private const ImGearMetadataFormats AdditionalInfoMetadataFormat = (ImGearMetadataFormats)1128;
		private const ImGearNativeDataTypes ColorDataType = ImGearNativeDataTypes.INT8S;
		private const ImGearNativeDataTypes BinaryDataType = ImGearNativeDataTypes.BYTE;
		private const ImGearNativeDataTypes WordDataType = ImGearNativeDataTypes.NDT_INT16;
		private const ImGearNativeDataTypes DwordDataType = ImGearNativeDataTypes.INT32;
		private const ImGearNativeDataTypes SignatureDataType = ImGearNativeDataTypes.BYTE_ARRAY_INDIRECT;
		private const ImGearErrorCodes HeaderSizeErrorCode = ImGearErrorCodes.INVALID_HEADER_FOR_FORMAT;
		private const ImGearErrorCodes UnsupportedCompressionErrorCode = ImGearErrorCodes.INVALID_COMPRESSION;
		private const ImGearErrorCodes LayerIndexErrorCode = ImGearErrorCodes.PAGE_NOT_PRESENT;
		private const ImGearErrorCodes ColorProfileWarningCode = ImGearErrorCodes.CANT_READ_PROFILE;
		private const ImGearResolutionUnits InchUnits = ImGearResolutionUnits.INCHES;
		private const ImGearResolutionUnits CentimeterUnits = ImGearResolutionUnits.CENTIMETERS;

		/// <summary>
		/// Returns the document describing the chosen image; pixels are not decoded here, only
		/// located and sized.
		/// </summary>
		public override CodecPage CreateReader(FileHandle stream, int pageIndex, bool readMetadata, LoadOptions options)
		{
			// The options must be a PsdSaveContext; any other LoadOptions type makes this cast
			// throw InvalidCastException.
			PsdSaveContext loadOptions = (PsdSaveContext)options;
			int i, j;
			PsdDocument document = new PsdDocument();
			int startPosition;
			uint colorModeDataLength;
			MetadataWriter.ResolutionInfo resolutionInfo;
			bool resolutionFound = false;
			int colorChannelCount = 0;
			document.SetPalette((ImGearRGBQuad[])null);
			document.bLoadFirstExtraChannelAsAlpha = loadOptions.bLoadFirstExtraChannelAsAlpha;
			bool noLayerRequested = false;
			int layerIndex = -1;
			// A layer index of -1 selects the composite image; any other value is kept as the
			// layer to load and is checked against the layer count later.
			if (loadOptions.ReadLayerIndex == -1)
			{
				noLayerRequested = true;
			}
			else
			{
				layerIndex = loadOptions.ReadLayerIndex;
			}
			resolutionInfo.hRes = 0;
			resolutionInfo.vRes = 0;
			resolutionInfo.hResUnit = 0;
			resolutionInfo.vResUnit = 0;
			resolutionInfo.heightUnit = 0;
			resolutionInfo.widthUnit = 0;
			// Metadata root and header subtree are created even when readMetadata is false; only
			// the leaves and the other subtrees depend on that flag.
			document.SetMetadata(new ImGearMetadataTree(PsdMetadataFormat, 16));
			ImGearMetadataTree headerTree = new ImGearMetadataTree(PsdMetadataFormat, 2150);
			document.GetMetadata().Children.Add(headerTree);
			document.lpbRGBLUT = null;
			// Defaults used when no resolution resource is found: denominators of 1, inches, and
			// no selected layer.
			document.res.XDenominator = 1;
			document.res.YDenominator = 1;
			document.res.Units = InchUnits;
			document.lLayer2Read = -1;
			stream.Order = ByteOrder.BIG_ENDIAN;
			startPosition = (int)stream.Position;
			document.psdFileHdr.Read(stream);
			if (readMetadata)
			{
				headerTree.Children.Add(new ImGearMetadataLeaf(PsdMetadataFormat, 2100, document.psdFileHdr.aSignature, SignatureDataType, false));
				headerTree.Children.Add(new ImGearMetadataLeaf(PsdMetadataFormat, 2101, document.psdFileHdr.wVersion, WordDataType, false));
				headerTree.Children.Add(new ImGearMetadataLeaf(PsdMetadataFormat, 2151, document.psdFileHdr.aReserved, SignatureDataType, false));
				headerTree.Children.Add(new ImGearMetadataLeaf(PsdMetadataFormat, 2152, document.psdFileHdr.wChannels, WordDataType, false));
				headerTree.Children.Add(new ImGearMetadataLeaf(PsdMetadataFormat, 2102, document.psdFileHdr.dwRows, DwordDataType, false));
				headerTree.Children.Add(new ImGearMetadataLeaf(PsdMetadataFormat, 2103, document.psdFileHdr.dwColumns, DwordDataType, false));
				headerTree.Children.Add(new ImGearMetadataLeaf(PsdMetadataFormat, 2104, document.psdFileHdr.wDepth, WordDataType, false));
				headerTree.Children.Add(new ImGearMetadataLeaf(PsdMetadataFormat, 2105, document.psdFileHdr.wMode, WordDataType, false));
			}
			// The fixed header must occupy exactly 26 bytes; any other count read by
			// psdFileHdr.Read raises a header error carrying the count.
			if (stream.Position - startPosition != 26)
			{
				ImGearException.ThrowError(HeaderSizeErrorCode, EncodedStrings.StringTableFirst.GetString(1263514865), (int)(stream.Position - startPosition));
			}
			byte[] colorModeData;
			ImGearMetadataTree colorModeTree;
			PsdImageResource resource;
			uint resourcesLength;
			int resourcesStart, resourceSize;
			ImGearMetadataTree resourcesTree;
			byte[] channelNamesData, profileData;
			ImGearColorProfile profile;
			ushort layerCount;
			long layerMaskInfoLength, layerInfoLength;
			PsdTaggedBlock layerInfoBlock;
			ArrayList taggedBlocks;
			long remaining;
			PsdTaggedBlock block;
			long blockSize, paddedLength, nextPosition, otherBlockSize, otherPaddedLength, otherNextPosition;
			ImGearMetadataTree layersTree, additionalInfoTree;
			PsdLayer layer;
			int k;
			long skipLength;
			ushort colorMode = document.psdFileHdr.wMode;
			// Number of color channels implied by the mode; it is compared with the header channel
			// count near the end to decide whether an extra channel counts as main-page alpha.
			switch (colorMode)
			{
			case 0:
				colorChannelCount = 1;
				break;
			case 1:
			case 2:
			case 7:
			case 8:
				colorChannelCount = 1;
				break;
			case 3:
				colorChannelCount = 3;
				break;
			case 4:
				colorChannelCount = 4;
				break;
			case 9:
				// Mode 9 also gets a lookup table built by BuildSrgbTable(1024), stored in
				// lpbRGBLUT.
				document.lpbRGBLUT = BuildSrgbTable(1024);
				colorChannelCount = 3;
				break;
			case 5:
			case 6:
				colorChannelCount = 3;
				break;
			default:
				colorChannelCount = 1;
				break;
			}
			colorModeDataLength = (uint)stream.ReadInt32();
			startPosition = (int)stream.Position;
			// With a zero-length section nothing is read and the palette stays null unless mode 0
			// sets it below.
			if (colorModeDataLength != 0)
			{
				colorModeData = stream.ReadBytes((int)colorModeDataLength);
				if (document.psdFileHdr.wMode == 2)
				{
					document.SetPalette(new ImGearRGBQuad[256]);
					// Entries are copied only while the third plane offset i+512 stays inside the
					// data, capped at 256; a 768-byte section fills all 256 entries, while a
					// 600-byte one fills only entries 0 to 87.
					for (i = 0; i + 512 < (long)colorModeDataLength && i < 256; i++)
					{
						document.GetPalette()[i].Red = colorModeData[i];
						document.GetPalette()[i].Green = colorModeData[i + 256];
						document.GetPalette()[i].Blue = colorModeData[i + 512];
						document.GetPalette()[i].Reserved = 0;
					}
				}
				if (readMetadata)
				{
					colorModeTree = new ImGearMetadataTree(PsdMetadataFormat, 2109);
					document.GetMetadata().Children.Add(colorModeTree);
					colorModeTree.Children.Add(new ImGearMetadataLeaf(PsdMetadataFormat, 2109, colorModeData, ColorDataType, false));
				}
			}
			// Mode 0 always gets a two-entry palette, index 0 white and index 1 black, whatever
			// the color mode data held.
			if (document.psdFileHdr.wMode == 0)
			{
				document.SetPalette(new ImGearRGBQuad[2]);
				document.GetPalette()[0].Red = 255;
				document.GetPalette()[0].Green = 255;
				document.GetPalette()[0].Blue = 255;
				document.GetPalette()[0].Reserved = 0;
				document.GetPalette()[1].Red = 0;
				document.GetPalette()[1].Green = 0;
				document.GetPalette()[1].Blue = 0;
				document.GetPalette()[1].Reserved = 0;
			}
			resource = new PsdImageResource();
			resourcesLength = (uint)stream.ReadInt32();
			resourcesStart = (int)stream.Position;
			// The whole resources section is first parsed into a metadata tree, then the stream is
			// rewound to resourcesStart so the loop below can read the same blocks again for the
			// values the loader itself needs.
			resourcesTree = MetadataWriter.ReadResourceBlocks(stream, PsdMetadataFormat, 2110, (int)resourcesLength);
			if (readMetadata && resourcesTree != null)
			{
				document.GetMetadata().Children.Add(resourcesTree);
			}
			stream.Seek((long)resourcesStart, StreamPosition.BEGIN);
			while (stream.Position < resourcesStart + (long)resourcesLength)
			{
				startPosition = (int)stream.Position;
				// A false return stops parsing, leaving any remaining resources unread; the seek
				// after the loop still jumps to the section end.
				if (!ReadImageResource(stream, ref resource))
				{
					break;
				}
				switch (resource.wID)
				{
				case 1005:
					// Only a 16-byte payload is accepted: two groups of a 4-byte resolution
					// followed by two 2-byte unit fields, horizontal first.
					if (resource.dwDataLen == 16)
					{
						resolutionFound = true;
						resolutionInfo.hRes = (uint)stream.ReadInt32();
						resolutionInfo.hResUnit = (ushort)stream.ReadInt16();
						resolutionInfo.widthUnit = (ushort)stream.ReadInt16();
						resolutionInfo.vRes = (uint)stream.ReadInt32();
						resolutionInfo.vResUnit = (ushort)stream.ReadInt16();
						resolutionInfo.heightUnit = (ushort)stream.ReadInt16();
					}
					break;
				case 1033:
				case 1036:
					// The thumbnail header is six 4-byte and two 2-byte fields, 28 bytes, so a
					// larger payload is required; lOffset records where the thumbnail data starts
					// after that header.
					if (resource.dwDataLen > 28)
					{
						document.psdThumbnail.dwFormat = (uint)stream.ReadInt32();
						document.psdThumbnail.dwWidth = (uint)stream.ReadInt32();
						document.psdThumbnail.dwHeight = (uint)stream.ReadInt32();
						document.psdThumbnail.dwWidthBytes = (uint)stream.ReadInt32();
						document.psdThumbnail.dwSize = (uint)stream.ReadInt32();
						document.psdThumbnail.dwCompSize = (uint)stream.ReadInt32();
						document.psdThumbnail.wBpp = (ushort)stream.ReadInt16();
						document.psdThumbnail.wPlans = (ushort)stream.ReadInt16();
						document.psdThumbnail.lOffset = (int)stream.Position;
					}
					break;
				case 1006:
					if (resource.dwDataLen > 0)
					{
						channelNamesData = stream.ReadBytes((int)resource.dwDataLen);
						document.ExtraChannelsNames = ExtraChannelParser.ExtraChannelHelper.ParseChannelNames(channelNamesData);
					}
					break;
				case 1007:
					if (resource.dwDataLen > 0)
					{
						document.ExtraChannelsInfo = stream.ReadBytes((int)resource.dwDataLen);
					}
					break;
				case 1039:
					if (resource.dwDataLen > 0)
					{
						profileData = stream.ReadBytes((int)resource.dwDataLen);
						// A profile that fails to parse is reported as a warning and loading
						// continues without one.
						try
						{
							profile = new ImGearColorProfile(profileData);
							document.pProfile = profile;
						}
						catch (Exception ex)
						{
							ImGearWarning.Report(ColorProfileWarningCode, ex.Message);
						}
					}
					break;
				default:
					stream.ReadBytes((int)resource.dwDataLen);
					break;
				}
				// The next resource is found from the recorded start, 10 bytes of fixed fields
				// plus name and data lengths, not from where the case left the stream; for example
				// a name length of 4 and data length of 16 put the next block 30 bytes on.
				resourceSize = 10 + (int)resource.dwNameLen + (int)resource.dwDataLen;
				stream.Position = (long)(startPosition + resourceSize);
			}
			stream.Seek(resourcesStart + resourcesLength, StreamPosition.BEGIN);
			layerCount = 0;
			// ReadLength takes the header so the width of the length field can depend on it; the
			// composite image data begins right after this section, plus one pad byte when the
			// length is odd.
			layerMaskInfoLength = ReadLength(stream, document.psdFileHdr);
			document.lBitmapOffset = (int)(stream.Position + layerMaskInfoLength);
			if ((layerMaskInfoLength & 1) != 0)
			{
				document.lBitmapOffset++;
			}
			if (layerMaskInfoLength != 0)
			{
				layerInfoLength = ReadLength(stream, document.psdFileHdr);
				layerInfoBlock = null;
				taggedBlocks = null;
				bool layerInfoPresent = true;
				// A zero inner length means layer records are not stored inline, so the rest of
				// the section is walked as tagged blocks looking for the one that carries them.
				if (layerInfoLength == 0)
				{
					stream.ReadInt32();
					// Remaining bytes exclude the length field just read, sized by
					// PSDGetPacketNumSize, and the 4-byte value skipped above.
					remaining = layerMaskInfoLength - PSDGetPacketNumSize(document.psdFileHdr) - 4;
					taggedBlocks = new ArrayList();
					while (remaining > 4)
					{
						block = new PsdTaggedBlock();
						block.ReadHeader(stream, document.psdFileHdr);
						string blockKey = block.GetKeyText();
						// The block whose key matches this string-table entry is taken as the
						// layer block: only its leading 16-bit layer count is read and its data is
						// skipped, while every other block has its data loaded by ReadData.
						if (blockKey != null && blockKey == EncodedStrings.StringTableFirst.GetString(1263514864))
						{
							blockSize = block.GetUnpaddedSize();
							// Sizes are rounded up to a multiple of 4; a dwLen of 10 becomes 12,
							// and a dwLen of 8 stays 8.
							if ((block.dwLen & 3) != 0)
							{
								blockSize += 4u - (block.dwLen & 3u);
							}
							remaining -= blockSize;
							paddedLength = block.dwLen;
							if ((block.dwLen & 3) != 0)
							{
								paddedLength += 4u - (block.dwLen & 3u);
							}
							nextPosition = stream.Position + paddedLength;
							layerCount = (ushort)stream.ReadInt16();
							stream.Position = nextPosition;
							layerInfoBlock = block;
						}
						else
						{
							block.ReadData(stream);
							otherBlockSize = block.GetUnpaddedSize();
							if ((block.dwLen & 3) != 0)
							{
								otherBlockSize += 4u - (block.dwLen & 3u);
							}
							remaining -= otherBlockSize;
							otherPaddedLength = block.dwLen;
							if ((block.dwLen & 3) != 0)
							{
								otherPaddedLength += 4u - (block.dwLen & 3u);
							}
							otherNextPosition = stream.Position + otherPaddedLength;
							stream.Position = otherNextPosition;
						}
						taggedBlocks.Add(block);
					}
					if (layerInfoBlock == null)
					{
						layerInfoPresent = false;
					}
					else
					{
						// Returns into the layer block just past its 2-byte count so the layer
						// records can be read from there.
						stream.Position = layerInfoBlock.m_dataOffest + 2;
					}
				}
				else
				{
					layerCount = (ushort)stream.ReadInt16();
				}
				if (layerInfoPresent)
				{
					// A negative count flags alpha in the merged image; the two's-complement
					// negation turns 0xFFFD into 3.
					if ((layerCount & 0x8000) != 0)
					{
						document.bMainPageAlphaPresent = true;
						layerCount = (ushort)(~layerCount + 1);
					}
					// A requested index at or beyond the layer count raises an error instead of
					// loading anything.
					if (!noLayerRequested && layerIndex >= layerCount)
					{
						ImGearException.ThrowError(LayerIndexErrorCode, EncodedStrings.StringTableSecond.GetString(1263514865), layerIndex, (int)layerCount);
					}
					else
					{
						document.lLayersCount = layerCount;
						document.lNonEmptyLayersCount = layerCount;
						document.lpLayers = new PsdLayer[layerCount];
						layersTree = null;
						if (readMetadata)
						{
							layersTree = new ImGearMetadataTree(PsdMetadataFormat, 2111);
							document.GetMetadata().Children.Add(layersTree);
							layersTree.Children.Add(new ImGearMetadataLeaf(PsdMetadataFormat, 2154, layerCount, WordDataType, false));
						}
						additionalInfoTree = null;
						if (readMetadata && taggedBlocks != null)
						{
							additionalInfoTree = new ImGearMetadataTree(PsdMetadataFormat, 2112);
							document.GetMetadata().Children.Add(additionalInfoTree);
							AddAdditionalInfoMetadata(additionalInfoTree, taggedBlocks);
						}
						// Layers are numbered from 1, and each record is read sequentially, so the
						// stream ends up at the first channel's image data after the loop.
						for (i = 0; i < layerCount; i++)
						{
							layer = new PsdLayer();
							layer.dwLayerNum = (uint)(i + 1);
							document.lpLayers[i] = layer;
							startPosition = (int)stream.Position;
							ReadLayerRecords(stream, document, layer);
							// A layer with zero width or height is still stored but no longer
							// counted as non-empty.
							if (layer.dwRight - layer.dwLeft == 0 || layer.dwBottom - layer.dwTop == 0)
							{
								document.lNonEmptyLayersCount--;
							}
							if (layer.lpChannels != null)
							{
								for (k = 0; k < layer.lpChannels.Length; k++)
								{
									// A channel ID of 65535 marks layer alpha; finding one in any
									// layer sets the flag for the whole document.
									if (layer.lpChannels[k].wChannelID == 65535)
									{
										document.bLayersAlphaPresent = true;
										break;
									}
								}
							}
							if (readMetadata && layersTree != null)
							{
								AppendLayerMetadata(layersTree, layer);
							}
						}
						if (layerIndex >= 0 && layerIndex < document.lLayersCount)
						{
							i = layerIndex;
							// The requested layer must have nonzero width and height; otherwise
							// the selection is cleared and an error is raised.
							if (document.lpLayers[i].dwRight - document.lpLayers[i].dwLeft != 0 && document.lpLayers[i].dwBottom - document.lpLayers[i].dwTop != 0)
							{
								document.lLayer2Read = i;
								document.lpLayer = document.lpLayers[document.lLayer2Read];
							}
							else
							{
								document.lLayer2Read = 0;
								document.lpLayer = null;
								ImGearException.ThrowError(LayerIndexErrorCode, EncodedStrings.StringDecoderC.DecodeString(1263514827), layerIndex, 0);
							}
						}
						for (i = 0; i < document.lLayersCount; i++)
						{
							for (j = 0; j < document.lpLayers[i].wChannels; j++)
							{
								// Each channel's data starts with a 2-byte compression word; the
								// offset stored is just past it, and dwLength64 includes those 2
								// bytes, hence the minus 2 when skipping to the next channel.
								document.lpLayers[i].lpChannels[j].wCompression = (ushort)stream.ReadInt16();
								document.lpLayers[i].lpChannels[j].lOffset = (int)stream.Position;
								skipLength = (long)document.lpLayers[i].lpChannels[j].dwLength64 - 2;
								stream.Seek((long)(int)skipLength, StreamPosition.CURRENT);
							}
						}
						// Layer data that came from a tagged block with an odd length is followed
						// by one pad byte.
						if (layerInfoBlock != null && (layerInfoLength & 1) != 0)
						{
							stream.ReadByte();
						}
						// Compression codes above 3 are rejected for the selected layer, checked
						// on its first channel only.
						if (document.lpLayer != null && document.lpLayer.lpChannels[0].wCompression > 3)
						{
							ImGearException.ThrowError(UnsupportedCompressionErrorCode, EncodedStrings.StringTableFirst.GetString(1263514816), (int)document.lpLayer.lpChannels[0].wCompression, 0);
							return null;
						}
						if (document.lpLayer != null)
						{
							// For a selected layer, pixel reading starts at its first channel, and
							// the image size becomes the layer bounds instead of the header's.
							document.lBitmapOffset = document.lpLayer.lpChannels[0].lOffset;
							for (i = 0; i < document.lpLayer.wChannels; i++)
							{
								// Compression is taken from the first channel whose ID is 1 to 4;
								// if none matches, wCompression keeps its prior value.
								if (document.lpLayer.lpChannels[i].wChannelID == 1 || document.lpLayer.lpChannels[i].wChannelID == 2 || document.lpLayer.lpChannels[i].wChannelID == 3 || document.lpLayer.lpChannels[i].wChannelID == 4)
								{
									document.wCompression = document.lpLayer.lpChannels[i].wCompression;
									break;
								}
							}
							document.psdFileHdr.dwColumns = document.lpLayer.dwRight - document.lpLayer.dwLeft;
							document.psdFileHdr.dwRows = document.lpLayer.dwBottom - document.lpLayer.dwTop;
						}
						if (layerInfoBlock == null)
						{
							// With inline layer records, 4 more bytes are read and discarded after
							// the channel data.
							stream.ReadInt32();
						}
					}
				}
			}
			// With no layers, a channel beyond the color channels is treated as main-page alpha
			// only when the option asks for it.
			if (document.lLayersCount == 0 && colorChannelCount < document.psdFileHdr.wChannels && document.bLoadFirstExtraChannelAsAlpha)
			{
				document.bMainPageAlphaPresent = true;
			}
			// When no layer was requested the counts are zeroed so the document describes only the
			// composite image.
			if (noLayerRequested)
			{
				document.lLayersCount = 0;
				document.lNonEmptyLayersCount = 0;
			}
			stream.Seek((long)document.lBitmapOffset, StreamPosition.BEGIN);
			if (document.lpLayer == null)
			{
				// For the composite image, the compression word sits at lBitmapOffset itself and
				// is consumed here.
				document.wCompression = (ushort)stream.ReadInt16();
			}
			if (resolutionFound)
			{
				// Resolutions are 16.16 fixed-point, so the shift keeps the integer part;
				// 0x00480000 gives 72.
				resolutionInfo.hRes >>= 16;
				resolutionInfo.vRes >>= 16;
				// Unit 1 is treated as inches and any other value as centimeters when both axes
				// agree.
				if (resolutionInfo.hResUnit == resolutionInfo.vResUnit)
				{
					if (resolutionInfo.hResUnit == 1)
					{
						document.res.Units = InchUnits;
					}
					else
					{
						document.res.Units = CentimeterUnits;
					}
					document.res.XNumerator = (int)resolutionInfo.hRes;
					document.res.YNumerator = (int)resolutionInfo.vRes;
				}
				else
				{
					// When the axes disagree, the result is forced to inches and the non-inch axis
					// is scaled by 2.54 with rounding; 28 becomes 71.
					document.res.Units = InchUnits;
					if (resolutionInfo.hResUnit == 1)
					{
						document.res.XNumerator = (int)resolutionInfo.hRes;
						document.res.YNumerator = (int)(2.54 * resolutionInfo.vRes + 0.5);
					}
					else
					{
						document.res.XNumerator = (int)(2.54 * resolutionInfo.hRes + 0.5);
						document.res.YNumerator = (int)resolutionInfo.vRes;
					}
				}
			}
			return document;
		}

		/// <summary>
		/// Decodes pixels with ReadLayers, relying on the offsets, compression and selected layer
		/// set by CreateReader.
		/// </summary>
		public override void FillPage(ImGearRasterPage page, FileHandle stream, CodecPage codecPage)
		{
			PsdDocument document = (PsdDocument)codecPage;
			ReadLayers(stream, document, page);
		}

		/// <summary>
		/// Fills the format identity fields from the string table; m_ID is the only value not taken
		/// from it.
		/// </summary>
		internal virtual void InitializeFormatInfo()
		{
			m_ID = PsdFormatId;
			m_Name = EncodedStrings.StringTableFirst.GetString(1263514822);
			m_FullName = EncodedStrings.StringTableFirst.GetString(1263514817);
			m_DefaultExtension = EncodedStrings.StringTableFirst.GetString(1263514871);
			m_MIMEType = EncodedStrings.StringTableFirst.GetString(1263514829);
		}

		/// <summary>
		/// Registers two control parameters, with default values -1 and false.
		/// </summary>
		private void AddControlParameters()
		{
			m_Parameters.Add(new ImGearControlParameter(EncodedStrings.StringDecoderB.DecodeString(1263514825), -1));
			m_Parameters.Add(new ImGearControlParameter(EncodedStrings.StringDecoderC.DecodeString(1263514826), false));
		}

		/// <summary>
		/// Adds one subtree per loaded tagged block except the one whose key equals the
		/// string-table entry; each subtree holds the key text and the raw block data.
		/// </summary>
		private static void AddAdditionalInfoMetadata(ImGearMetadataTree tree, ArrayList blocks)
		{
			if (tree != null && blocks != null)
			{
				string key;
				ImGearMetadataTree blockTree;
				foreach (PsdTaggedBlock block in blocks)
				{
					if (block != null)
					{
						key = ByteEncoding.GetString(block.Key);
						if (key != EncodedStrings.StringDecoderB.DecodeString(1263514824))
						{
							blockTree = new ImGearMetadataTree(AdditionalInfoMetadataFormat, 1128);
							tree.Children.Add(blockTree);
							blockTree.Children.Add(new ImGearMetadataLeaf(AdditionalInfoMetadataFormat, 0, key, DwordDataType, false));
							// A block without loaded data is stored as an empty byte array rather
							// than null.
							blockTree.Children.Add(new ImGearMetadataLeaf(AdditionalInfoMetadataFormat, 1, block.lpData != null ? block.lpData : new byte[0], BinaryDataType, false));
						}
					}
				}
			}
		}
	}
}
