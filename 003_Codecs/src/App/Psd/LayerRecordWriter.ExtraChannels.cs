/*
 * Builds PSD layer metadata trees, an sRGB lookup table, the color space and channel layout for a
 * layer or the composite image, and channel save options that take their values from the
 * registered JPEG filter. ResolveExtraChannelInfo writes nExtraChannels, bFirstExtraChannelUnknown
 * and sometimes bMainPageAlphaPresent back onto the document, so code that reads those fields
 * depends on its running first. AppendLayerMetadata only reads the layer. The helpers share no
 * state.
 */
using ImageGear.Core;
using ImageGear.Formats;
using System;
#pragma warning disable 1591
namespace App.Psd
{
	internal partial class LayerRecordWriter : App.Imaging.Resampling.RasterCodec
	{
		/// <summary>
		/// Adds one subtree under parent for the layer. The subtree holds a bounds subtree, channel
		/// count and IDs, blend signature and key, opacity, clipping, flags, the optional name, the
		/// optional mask and the adjustment blocks. A null parent adds nothing.
		/// </summary>
		private static void AppendLayerMetadata(ImGearMetadataTree parent, PsdLayer layer)
		{
			if (parent == null)
			{
				return;
			}
			// The layer tree is created before any leaves and attached to parent at once, so every
			// later leaf lands in the same node.
			ImGearMetadataTree layerTree = new ImGearMetadataTree((ImGearMetadataFormats)1126, 1126);
			parent.Children.Add(layerTree);
			ImGearMetadataTree boundsTree = new ImGearMetadataTree((ImGearMetadataFormats)1150, 1150);
			layerTree.Children.Add(boundsTree);
			boundsTree.Children.Add(new ImGearMetadataLeaf((ImGearMetadataFormats)1150, 0, layer.dwLeft, ImGearNativeDataTypes.INT32, false));
			boundsTree.Children.Add(new ImGearMetadataLeaf((ImGearMetadataFormats)1150, 1, layer.dwTop, ImGearNativeDataTypes.INT32, false));
			boundsTree.Children.Add(new ImGearMetadataLeaf((ImGearMetadataFormats)1150, 2, layer.dwRight, ImGearNativeDataTypes.INT32, false));
			boundsTree.Children.Add(new ImGearMetadataLeaf((ImGearMetadataFormats)1150, 3, layer.dwBottom, ImGearNativeDataTypes.INT32, false));
			layerTree.Children.Add(new ImGearMetadataLeaf((ImGearMetadataFormats)1126, 1, layer.wChannels, ImGearNativeDataTypes.NDT_INT16, false));
			// The channel ID list is added only when lpChannels exists; the count leaf above is
			// written either way, taken from wChannels.
			if (layer.lpChannels != null)
			{
				ushort[] channelIds = new ushort[layer.lpChannels.Length];
				for (int i = 0; i < channelIds.Length; i++)
				{
					channelIds[i] = layer.lpChannels[i].wChannelID;
				}
				layerTree.Children.Add(new ImGearMetadataLeaf((ImGearMetadataFormats)1126, 2, channelIds, ImGearNativeDataTypes.NDT_INT16, false));
			}
			// Signature, key and name bytes are turned into strings with TextBytes.ByteEncoding
			// before being stored as ASCII-string leaves.
			string text = TextBytes.ByteEncoding.GetString(layer.BlendSign);
			layerTree.Children.Add(new ImGearMetadataLeaf((ImGearMetadataFormats)1126, 3, text, ImGearNativeDataTypes.NDT_AsciiString, false));
			text = TextBytes.ByteEncoding.GetString(layer.BlendKey);
			layerTree.Children.Add(new ImGearMetadataLeaf((ImGearMetadataFormats)1126, 4, text, ImGearNativeDataTypes.NDT_AsciiString, false));
			layerTree.Children.Add(new ImGearMetadataLeaf((ImGearMetadataFormats)1126, 5, layer.bOpacity, ImGearNativeDataTypes.BYTE, false));
			layerTree.Children.Add(new ImGearMetadataLeaf((ImGearMetadataFormats)1126, 6, layer.bClipping, ImGearNativeDataTypes.BYTE, false));
			layerTree.Children.Add(new ImGearMetadataLeaf((ImGearMetadataFormats)1126, 7, layer.bFlags, ImGearNativeDataTypes.BYTE, false));
			if (layer.lpName != null)
			{
				text = TextBytes.ByteEncoding.GetString(layer.lpName);
				layerTree.Children.Add(new ImGearMetadataLeaf((ImGearMetadataFormats)1126, 10, text, ImGearNativeDataTypes.NDT_AsciiString, false));
			}
			// A zero dwSize means the layer has no mask, so the mask subtree is left out entirely.
			if (layer.Mask.dwSize > 0u)
			{
				LayerMask mask = layer.Mask;
				ImGearMetadataTree maskTree = new ImGearMetadataTree((ImGearMetadataFormats)1127, 1127);
				layerTree.Children.Add(maskTree);
				ImGearMetadataTree maskBoundsTree = new ImGearMetadataTree((ImGearMetadataFormats)1150, 1150);
				maskTree.Children.Add(maskBoundsTree);
				maskBoundsTree.Children.Add(new ImGearMetadataLeaf((ImGearMetadataFormats)1150, 0, mask.dwLeft, ImGearNativeDataTypes.INT32, false));
				maskBoundsTree.Children.Add(new ImGearMetadataLeaf((ImGearMetadataFormats)1150, 1, mask.dwTop, ImGearNativeDataTypes.INT32, false));
				maskBoundsTree.Children.Add(new ImGearMetadataLeaf((ImGearMetadataFormats)1150, 2, mask.dwRight, ImGearNativeDataTypes.INT32, false));
				maskBoundsTree.Children.Add(new ImGearMetadataLeaf((ImGearMetadataFormats)1150, 3, mask.dwBottom, ImGearNativeDataTypes.INT32, false));
				maskTree.Children.Add(new ImGearMetadataLeaf((ImGearMetadataFormats)1127, 1, mask.bDefColor, ImGearNativeDataTypes.BYTE, false));
				maskTree.Children.Add(new ImGearMetadataLeaf((ImGearMetadataFormats)1127, 2, mask.bFlags, ImGearNativeDataTypes.BYTE, false));
				// The two extra flag bytes are recorded only when the mask record is longer than
				// 20 bytes.
				if (mask.dwSize > 20u)
				{
					maskTree.Children.Add(new ImGearMetadataLeaf((ImGearMetadataFormats)1127, 3, mask.b36RealFlags, ImGearNativeDataTypes.BYTE, false));
					maskTree.Children.Add(new ImGearMetadataLeaf((ImGearMetadataFormats)1127, 4, mask.b36RealUserBg, ImGearNativeDataTypes.BYTE, false));
				}
			}
			// Each adjustment block becomes its own child holding the block key as text and its
			// raw data.
			if (layer.lppAdjust != null)
			{
				ImGearMetadataTree adjustTree = new ImGearMetadataTree((ImGearMetadataFormats)1126, 11);
				layerTree.Children.Add(adjustTree);
				// The loop count comes from dwAdjustCount, not from the array length, so the two
				// must agree.
				for (int j = 0; j < (long)((ulong)layer.dwAdjustCount); j++)
				{
					PsdTaggedBlock entry = (PsdTaggedBlock)layer.lppAdjust[j];
					ImGearMetadataTree entryTree = new ImGearMetadataTree((ImGearMetadataFormats)1128, 1128);
					adjustTree.Children.Add(entryTree);
					string key = TextBytes.ByteEncoding.GetString(entry.Key.Length, entry.Key, 0);
					entryTree.Children.Add(new ImGearMetadataLeaf((ImGearMetadataFormats)1128, 0, key, ImGearNativeDataTypes.INT32, false));
					entryTree.Children.Add(new ImGearMetadataLeaf((ImGearMetadataFormats)1128, 1, entry.lpData, ImGearNativeDataTypes.BYTE, false));
				}
			}
		}
		/// <summary>
		/// Returns a 1024-entry table that maps an evenly spaced linear input from 0 to 1 onto an
		/// sRGB-encoded byte. The size argument does not change the table length.
		/// </summary>
		private static byte[] BuildSrgbTable(int size)
		{
			float value = 0f;
			byte[] table = new byte[1024];
			for (int index = 0; index < table.Length; index++)
			{
				// Index 0 maps to 0 and index 1023 maps to exactly 1.0, which gives 0 and 255 at
				// the ends.
				value = (float)index / (table.Length - 1);
				if (value <= 0f)
				{
					value = 0f;
				}
				else if (value > 0.00304f)
				{
					// This is the power segment of the sRGB curve: 1.055·v^(1/2.4) − 0.055.
					value = (float)(1.055 * Math.Pow(value, 0.4166666666666667) - 0.055);
				}
				else
				{
					// Small inputs use the linear segment. For example, index 1 gives v ≈
					// 0.000978, then 12.92·v ≈ 0.01263, then ×255 ≈ 3.22, which is stored as 3.
					value = 12.92f * value;
				}
				// The cast truncates and does not round.
				table[index] = (byte)(value * 255.0);
			}
			return table;
		}
		/// <summary>
		/// Picks the layer at layerIndex, or the document's single layer when layerIndex is
		/// negative. It then derives the color space, the count of non-color channels and the
		/// per-channel depths.
		/// </summary>
		private static ExtraChannelInfo ResolveExtraChannelInfo(PsdDocument document, int layerIndex)
		{
			int colorChannels = 0;
			bool skipExtraChannels = true;
			ExtraChannelInfo info = new ExtraChannelInfo();
			PsdLayer layer = null;
			if (layerIndex >= 0)
			{
				layer = document.lpLayers[layerIndex];
			}
			else
			{
				layer = document.lpLayer;
			}
			// With no layer, the channel count from the file header is used.
			if (layer == null)
			{
				document.nExtraChannels = document.psdFileHdr.wChannels;
			}
			else
			{
				document.nExtraChannels = layer.wChannels;
			}
			switch (document.psdFileHdr.wMode)
			{
			// For these modes, skipExtraChannels stays true, so the result has a single intensity
			// channel and nExtraChannels is not added to it.
			case 0:
			case 2:
			{
				document.nExtraChannels--;
				info.ColorSpaceValue = ImGearColorSpaceIDs.I;
				colorChannels = 1;
				break;
			}
			case 1:
			case 7:
			case 8:
			{
				document.nExtraChannels--;
				info.ColorSpaceValue = ImGearColorSpaceIDs.Gy;
				colorChannels = 1;
				skipExtraChannels = false;
				break;
			}
			// In CMYK, four channels are color and the rest are extra. For example, a 5-channel
			// layer leaves nExtraChannels = 1.
			case 4:
			{
				info.ColorSpaceValue = ImGearColorSpaceIDs.CMYK;
				colorChannels = 4;
				if (layer != null)
				{
					document.nExtraChannels = layer.wChannels;
				}
				document.nExtraChannels -= 4;
				skipExtraChannels = false;
				break;
			}
			default:
			{
				info.ColorSpaceValue = ImGearColorSpaceIDs.RGB;
				colorChannels = 3;
				if (layer != null)
				{
					document.nExtraChannels = layer.wChannels;
				}
				document.nExtraChannels -= 3;
				skipExtraChannels = false;
				break;
			}
			}
			// The extra-channel analysis below runs only when at least one non-color channel
			// remains and the mode keeps extra channels.
			document.bFirstExtraChannelUnknown = false;
			if (document.nExtraChannels > 0 && !skipExtraChannels)
			{
				bool hasAlpha = false;
				if (layer != null)
				{
					// A channel ID of 65535 (−1 as a signed 16-bit value) marks that layer as
					// having alpha.
					for (int channel = 0; channel < layer.wChannels; channel++)
					{
						if (layer.lpChannels[channel].wChannelID == 65535)
						{
							hasAlpha = true;
							break;
						}
					}
					// Without that ID, the first extra channel can still be promoted to alpha when
					// bLoadFirstExtraChannelAsAlpha is set.
					if (!hasAlpha && document.bLoadFirstExtraChannelAsAlpha && layer.wChannels > colorChannels)
					{
						hasAlpha = true;
					}
				}
				else
				{
					// For the composite image, the flag also forces bMainPageAlphaPresent to true
					// on the document.
					hasAlpha = document.bMainPageAlphaPresent;
					if (document.bLoadFirstExtraChannelAsAlpha)
					{
						hasAlpha = (document.bMainPageAlphaPresent = true);
					}
				}
				if (hasAlpha)
				{
					// Only RGB and gray take the A flag. For other color spaces, the first extra
					// channel is marked unknown instead.
					if (info.ColorSpaceValue == ImGearColorSpaceIDs.RGB || info.ColorSpaceValue == ImGearColorSpaceIDs.Gy)
					{
						info.ColorSpaceValue |= ImGearColorSpaceIDs.A;
					}
					else
					{
						document.bFirstExtraChannelUnknown = true;
					}
				}
				// Ex is added when more than one extra channel exists or when bit 256 of the color
				// space value is clear. For example, RGB with one channel that became alpha does
				// not get Ex unless that bit is clear.
				if (document.nExtraChannels > 1 || ((int)info.ColorSpaceValue & 256) == 0)
				{
					info.ColorSpaceValue |= ImGearColorSpaceIDs.Ex;
				}
			}
			// Every DIB channel gets the header's bit depth. For example, RGB plus 2 extras at
			// depth 8 gives nDibChannels = 5, each with depth 8.
			if (colorChannels > 0)
			{
				info.nDibChannels = colorChannels + (skipExtraChannels ? 0 : document.nExtraChannels);
				info.chDepth = new int[info.nDibChannels];
				for (int i = 0; i < info.chDepth.Length; i++)
				{
					info.chDepth[i] = document.psdFileHdr.wDepth;
				}
			}
			return info;
		}
		/// <summary>
		/// Copies quality, decimation and predictor from the current settings of the filter
		/// registered for format 46, sets the save type from kind and turns Exif off.
		/// </summary>
		private static ImageEncoders.PsdEncoder.PsdChannelMode CreateSaveOptions(ImageEncoders.PsdEncoder.PsdChannelKind kind)
		{
			// The filter is cast directly to JpegFilter.FormatFilter, so a filter of another type
			// registered for that format would throw.
			JpegFilter.FormatFilter filter = (JpegFilter.FormatFilter)ImGearFileFormats.Filters.Get((ImGearFormats)46);
			JpegFilter.FormatFilter.FilterSettings settings = (JpegFilter.FormatFilter.FilterSettings)((CodecModel.ISettingsSource)filter).GetSettings();
			return new ImageEncoders.PsdEncoder.PsdChannelMode
			{
				SaveType = (int)kind,
				SaveQuality = settings.Quality,
				DecimationType = settings.DecimationType,
				SaveExif = false,
				Predictor = settings.Predictor,
			};
		}
	}
}
