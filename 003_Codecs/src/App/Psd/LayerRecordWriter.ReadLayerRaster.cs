/*
 * Copies the pixel data of one PSD layer, or of the merged image when no layer is selected, from
 * the stream into a DIB row by row. ReadLayerRaster first finds which source channel carries
 * alpha. It then builds a table giving each channel's file position, byte size and compression,
 * taking these either from the layer's channel records or from row counts read off the stream.
 * Next it allocates read buffers and maps DIB channel slots to source channels. For each row it
 * calls ReadChannelRow on every channel, then interleaves or converts the samples according to the
 * document's color mode.
 */
using System;
using ImageGear.Core;
using ImageGear.Formats;
using ImageDataDescriptors;
using ToolkitModules;

namespace App.Psd {
    internal partial class LayerRecordWriter : App.Imaging.Resampling.RasterCodec {
        /// <summary>
        /// Reads a single layer when layerIndex is non-negative. Otherwise it reads
        /// document.lpLayer, and when that is null it reads the merged image that follows the
        /// current stream position; in that case the stream must be positioned at the merged
        /// image's row-count table or data. The DIB must already have its size, color space and
        /// channel count set, because every buffer is sized from it.
        /// </summary>
        private static void ReadLayerRaster(FileHandle stream, PsdDocument document, ImageGear.Core.ImGearDIB dib, int layerIndex) {
            int channelCount = 0;
            int colorMode = 0;
            int alphaChannel = -1;
            int[] rowBits = null;
            int[] rowCounts = null;
            PsdChannel[] channels = null;
            PsdLayer layer = null;
            bool hasAlpha = false;
            int bytesPerSample = 1;
            int width = 0;
            int height = 0;
            int depth = 0;
            int rowBytes = 0;
            int colorChannels = 0;
            int[] channelMap = null;
            ImageGear.Core.ImGearArrayRef raster = null;
            ImageGear.Core.ImGearColorSpace colorSpace = null;

            // Bilevel DIBs store rows as runs rather than bytes, so a run buffer sized from the
            // width is needed only for them.
            if (dib is ImageScaling.BinaryDib) {
                rowBits = ImageTransforms.RasterHelper.AllocateRaster(dib.Width);
            }
            colorSpace = dib.ColorSpace;
            colorChannels = colorSpace.ColorChannelCount;
            // Only a depth of 16 uses two-byte samples; depths 1 and 8 both keep one byte per
            // sample.
            if (document.psdFileHdr.wDepth == 16) {
                bytesPerSample = 2;
            }

            colorMode = document.psdFileHdr.wMode;
            layer = document.lpLayer;
            // A negative index keeps document.lpLayer, which may be null and so selects the
            // merged-image path below.
            if (layerIndex >= 0) {
                layer = document.lpLayers[layerIndex];
            }

            if (layer != null) {
                channelCount = layer.wChannels;
                // The first channel whose ID is 65535 is taken as alpha, and the loop stops as
                // soon as one is found.
                for (int i = 0; !hasAlpha && i < channelCount; i++) {
                    if (layer.lpChannels[i].wChannelID == 65535) {
                        hasAlpha = true;
                        alphaChannel = i;
                    }
                }
                // This fallback runs only when the document flag asks for it. It takes the first
                // channel whose ID falls outside 0..colorChannels as alpha.
                if (!hasAlpha && document.bLoadFirstExtraChannelAsAlpha) {
                    for (int i = 0; i < channelCount; i++) {
                        if (layer.lpChannels[i].wChannelID < 0 || layer.lpChannels[i].wChannelID > colorChannels) {
                            hasAlpha = true;
                            alphaChannel = i;
                            break;
                        }
                    }
                }
            } else {
                channelCount = document.psdFileHdr.wChannels;
                // For the merged image, alpha is the channel right after the color channels. It is
                // used only when there are more channels than colors and the document says alpha
                // is present.
                if (channelCount > colorChannels && document.bMainPageAlphaPresent) {
                    hasAlpha = true;
                    alphaChannel = colorChannels;
                }
            }

            width = dib.Width;
            height = dib.Height;
            depth = document.psdFileHdr.wDepth;
            // One-bit rows are packed and rounded up to whole bytes, so a width of 10 gives (10 +
            // 7) / 8 = 2 bytes. At 16 bits the same width gives 20 bytes.
            if (depth == 1) {
                rowBytes = (depth * width + 7) / 8;
            } else {
                rowBytes = width * bytesPerSample;
            }
            channels = new PsdChannel[channelCount];

            if (layer != null) {
                for (int i = 0; i < channelCount; i++) {
                    int rows = height;
                    channels[i].wChannelID = layer.lpChannels[i].wChannelID;
                    channels[i].wCompression = layer.lpChannels[i].wCompression;
                    // A channel with ID 65534 covers the mask rectangle, so its row count comes
                    // from the mask's top and bottom instead of from the image height.
                    if (channels[i].wChannelID == 65534) {
                        rows = (int) (layer.Mask.dwBottom - layer.Mask.dwTop);
                    }
                    // Compression 1 data begins with one row count per row. The position skips
                    // that table and the size excludes it. With 100 rows and 2-byte counts, the
                    // data starts 200 bytes past lOffset and is 200 bytes shorter than dwLength64.
                    if (channels[i].wCompression == 1) {
                        channels[i].lFilePos = layer.lpChannels[i].lOffset + rows * GetRowCountSize(document.psdFileHdr);
                        channels[i].lSize = (int) ((long) layer.lpChannels[i].dwLength64 - rows * GetRowCountSize(document.psdFileHdr));
                    } else {
                        channels[i].lFilePos = layer.lpChannels[i].lOffset;
                        channels[i].lSize = (int) layer.lpChannels[i].dwLength64;
                    }
                    // When the computed size is zero or negative and the layer has adjustment
                    // data, width * height is used as the size.
                    if (channels[i].lSize <= 0 && layer.lppAdjust != null) {
                        channels[i].lSize = width * height;
                    }
                }
            } else {
                // The merged image keeps the row counts of every channel together, channel by
                // channel, before any pixel data. All channelCount * height counts are read first.
                // Each channel's size is then the sum of its own block of height counts: with 3
                // channels and height 2, channel 1 sums counts 2 and 3.
                if (document.wCompression == 1) {
                    rowCounts = new int[channelCount * height];
                    for (int i = 0; i < rowCounts.Length; i++) {
                        rowCounts[i] = ReadRowCount(stream, document.psdFileHdr);
                    }
                    for (int i = 0; i < channelCount; i++) {
                        for (int j = height * i; j < height * (i + 1); j++) {
                            channels[i].lSize = channels[i].lSize + rowCounts[j];
                        }
                    }
                } else {
                    // Uncompressed merged channels are exactly one full plane each.
                    for (int i = 0; i < channelCount; i++) {
                        channels[i].lSize = rowBytes * height;
                    }
                }
                // Merged channels follow one another directly after the row-count table. Each
                // start is therefore the previous start plus the previous size, beginning at the
                // current stream position.
                channels[0].lFilePos = (int) stream.Position;
                channels[0].wCompression = document.wCompression;
                for (int i = 1; i < channelCount; i++) {
                    channels[i].wCompression = document.wCompression;
                    channels[i].lFilePos = channels[i - 1].lFilePos + channels[i - 1].lSize;
                }
            }

            for (int i = 0; i < channelCount; i++) {
                // The read buffer is capped at 65534 bytes, and a smaller channel gets a buffer of
                // exactly its size. lpImageBuff holds one decoded row of samples.
                channels[i].lBuffSize = 65534 < channels[i].lSize ? 65534 : channels[i].lSize;
                channels[i].lpBuffer = new byte[channels[i].lBuffSize];
                channels[i].lpImageBuff = new byte[width * bytesPerSample];
            }

            // channelMap[slot] is the source channel index for a DIB channel slot, and -1 marks a
            // slot with no source, which is later written as zero where the code checks for it.
            channelMap = new int[channelCount];
            for (int i = 0; i < channelCount; i++) {
                channelMap[i] = -1;
            }
            // Merged-image channels are already in file order, so the map is the identity.
            if (layer == null) {
                for (int i = 0; i < channelCount; i++) {
                    channelMap[i] = i;
                }
            } else {
                int mapped = 0;
                int nextId = 0;
                // Color slots take channel IDs 0, 1, 2… in order. For example, with layer channel
                // IDs [65535, 0, 1, 2], three color channels and alpha, the map becomes [1, 2, 3]
                // for color. The alpha slot then gets 0, which leaves no unused channels.
                for (int i = 0; i < colorChannels && mapped < channelCount; i++) {
                    channelMap[mapped++] = FindChannelIndex(channels, channelCount, nextId++);
                }
                // The alpha slot prefers the 65535 channel. If there is none, it takes the next
                // sequential ID, which matches the extra channel chosen by the fallback search
                // above.
                if (hasAlpha && mapped < channelCount) {
                    int alphaSlot = mapped;
                    channelMap[mapped++] = FindChannelIndex(channels, channelCount, 65535);
                    if (channelMap[alphaSlot] == -1) {
                        channelMap[alphaSlot] = FindChannelIndex(channels, channelCount, nextId++);
                    }
                }

                // Source channels not yet referenced fill the remaining slots in file order, so
                // each source channel is mapped at most once.
                int[] used = new int[channelCount];
                for (int i = 0; i < channelCount; i++) {
                    used[i] = -1;
                }
                for (int i = 0; i < mapped; i++) {
                    if (channelMap[i] >= 0 && channelMap[i] < channelCount) {
                        used[channelMap[i]] = 1;
                    }
                }
                for (int i = 0; i < channelCount && mapped < channelCount; i++) {
                    if (used[i] == -1) {
                        channelMap[mapped++] = i;
                    }
                }
            }

            // Each mask channel gets a parallel descriptor with the same file position, size and
            // compression. Its row buffer is sized from the mask's left and right edges plus one.
            if (layer != null && layer.Mask != null) {
                for (int i = 0; i < channelCount; i++) {
                    if (channels[i].wChannelID != 65534) {
                        continue;
                    }
                    channels[i].maskData = new PsdChannel[1];
                    channels[i].maskData[0].wChannelID = channels[i].wChannelID;
                    channels[i].maskData[0].wCompression = channels[i].wCompression;
                    channels[i].maskData[0].lFilePos = channels[i].lFilePos;
                    channels[i].maskData[0].lSize = channels[i].lSize;
                    channels[i].maskData[0].lBuffSize = 65534 < channels[i].maskData[0].lSize ? 65534 : channels[i].maskData[0].lSize;
                    channels[i].maskData[0].lpBuffer = new byte[channels[i].maskData[0].lBuffSize];
                    int maskWidth = (int) (layer.Mask.dwRight - layer.Mask.dwLeft) + 1;
                    channels[i].maskData[0].lpImageBuff = new byte[maskWidth * bytesPerSample];
                }
            }

            for (int row = 0; row < height; row++) {
                // Every channel's row is read before any pixel of that row is written, because
                // each pixel takes one sample from each mapped channel.
                for (int i = 0; i < channelCount; i++) {
                    ReadChannelRow(stream, ref channels[i], layer, row, rowBytes, bytesPerSample);
                }

                // For bilevel output, channel 0's row is encoded as runs, and a copy is stored as
                // the DIB row. This skips all color-mode handling.
                if (rowBits != null) {
                    ImageTransforms.RasterHelper.EncodeRuns(channels[0].lpImageBuff, 0, rowBits, width);
                    ((ImageScaling.BinaryDib) dib).Rasters[row] = ImageTransforms.RasterHelper.CopyRaster(rowBits);
                    continue;
                }

                raster = dib.GetRaster(row);
                switch (colorMode) {
                // Modes 0 and 2 interleave colorChannels samples per pixel, and a slot with no
                // source becomes 0. Sixteen-bit samples are decoded in the stream's byte order.
                // Afterwards channel 0's row bytes, or its big-endian 16-bit values, are written
                // over the start of the row.
                case 0:
                case 2:
                    for (int x = 0; x < width; x++) {
                        int offset = raster.Offset + colorChannels * x;
                        if (bytesPerSample == 1) {
                            byte[] bytes = (byte[]) raster.Content;
                            for (int c = 0; c < colorChannels; c++) {
                                bytes[offset + c] = channelMap[c] != -1 ? channels[channelMap[c]].lpImageBuff[x * bytesPerSample] : (byte) 0;
                            }
                        } else {
                            short[] shorts = (short[]) raster.Content;
                            for (int c = 0; c < colorChannels; c++) {
                                short value = EndianConverter.ToInt16(channels[channelMap[c]].lpImageBuff, x * bytesPerSample, stream.Order);
                                shorts[offset + c] = channelMap[c] != -1 ? value : (short) 0;
                            }
                        }
                    }
                    if (bytesPerSample == 1) {
                        Array.Copy(channels[0].lpImageBuff, 0, raster.Content, raster.Offset, rowBytes);
                    } else {
                        short[] shorts = (short[]) raster.Content;
                        for (int x = 0; x < width; x++) {
                            shorts[raster.Offset + x] = EndianConverter.ToInt16(channels[0].lpImageBuff, x * bytesPerSample, ByteOrder.BIG_ENDIAN);
                        }
                    }
                    break;
                // Mode 1 interleaves all channelCount slots, not just the color ones, writing 0
                // where a slot has no source.
                case 1:
                    for (int x = 0; x < width; x++) {
                        int offset = raster.Offset + channelCount * x;
                        if (bytesPerSample == 1) {
                            byte[] bytes = (byte[]) raster.Content;
                            for (int c = 0; c < channelCount; c++) {
                                if (channelMap[c] == -1) {
                                    bytes[offset + c] = 0;
                                } else {
                                    bytes[offset + c] = channels[channelMap[c]].lpImageBuff[x * bytesPerSample];
                                }
                            }
                        } else {
                            short[] shorts = (short[]) raster.Content;
                            for (int c = 0; c < channelCount; c++) {
                                short value = 0;
                                if (channelMap[c] != -1) {
                                    value = EndianConverter.ToInt16(channels[channelMap[c]].lpImageBuff, x * bytesPerSample, stream.Order);
                                }
                                shorts[offset + c] = value;
                            }
                        }
                    }
                    break;
                // Mode 4 inverts the color samples, so 200 becomes 55. Channels beyond the color
                // count, such as alpha, are copied unchanged. In the 16-bit branch only the color
                // channels are written, each as 65535 minus the sample.
                case 4:
                    for (int x = 0; x < width; x++) {
                        int offset = raster.Offset + channelCount * x;
                        if (bytesPerSample == 1) {
                            byte[] bytes = (byte[]) raster.Content;
                            for (int c = 0; c < channelCount; c++) {
                                colorSpace = dib.ColorSpace;
                                if (c >= colorSpace.ColorChannelCount) {
                                    bytes[offset + c] = channels[channelMap[c]].lpImageBuff[x];
                                } else {
                                    bytes[offset + c] = (byte) (255 - channels[channelMap[c]].lpImageBuff[x]);
                                }
                            }
                        } else {
                            ushort value = 0;
                            short[] shorts = (short[]) raster.Content;
                            for (int c = 0; c < dib.ColorSpace.ColorChannelCount; c++) {
                                if (channelMap[c] != -1) {
                                    value = (ushort) EndianConverter.ToInt16(channels[channelMap[c]].lpImageBuff, x * bytesPerSample, stream.Order);
                                }
                                shorts[offset + c] = (short) (65535 - value);
                            }
                        }
                    }
                    break;
                // Mode 9 treats the three mapped channels as L*a*b*, converts them to XYZ and then
                // to RGB. At 8 bits, L is scaled so that 255 * 0.39215686 ≈ 100, and a and b are
                // centered by subtracting 128. At 16 bits, L is scaled so that 65535 * 0.0015259 ≈
                // 100, and a and b are centered at 32768 and divided by 256.
                case 9:
                    for (int x = 0; x < width; x++) {
                        int offset = raster.Offset + channelCount * x;
                        float lightness;
                        float greenRed;
                        float blueYellow;
                        if (bytesPerSample == 1) {
                            lightness = channelMap[0] != -1 ? (float) (channels[channelMap[0]].lpImageBuff[x * bytesPerSample] * 0.39215686) : 0f;
                            greenRed = channelMap[1] != -1 ? (float) (channels[channelMap[1]].lpImageBuff[x * bytesPerSample] - 128d) : 0f;
                            blueYellow = channelMap[2] != -1 ? (float) (channels[channelMap[2]].lpImageBuff[x * bytesPerSample] - 128d) : 0f;
                        } else {
                            ushort lValue = (ushort) EndianConverter.ToInt16(channels[channelMap[0]].lpImageBuff, x * bytesPerSample, stream.Order);
                            ushort aValue = (ushort) EndianConverter.ToInt16(channels[channelMap[1]].lpImageBuff, x * bytesPerSample, stream.Order);
                            ushort bValue = (ushort) EndianConverter.ToInt16(channels[channelMap[2]].lpImageBuff, x * bytesPerSample, stream.Order);
                            lightness = channelMap[0] != -1 ? (float) (lValue * 0.0015259) : 0f;
                            greenRed = channelMap[1] != -1 ? (float) ((aValue - 32768d) / 256d) : 0f;
                            blueYellow = channelMap[2] != -1 ? (float) ((bValue - 32768d) / 256d) : 0f;
                        }

                        float cieX;
                        float cieY;
                        float cieZ;
                        // These are the standard CIE L*a*b* to XYZ steps, with fy = (L + 16) / 116
                        // and X and Z scaled by the D65 white point. A lightness of exactly 0
                        // skips the math and yields black.
                        if (lightness != 0d) {
                            float fy = (float) ((lightness + 16f) / 116d);
                            cieY = Invf(fy);
                            cieX = (float) (Invf((float) (greenRed * 0.002 + fy)) * 0.9505);
                            cieZ = (float) (Invf((float) (fy - blueYellow * 0.005)) * 1.0889);
                        } else {
                            cieX = 0f;
                            cieY = 0f;
                            cieZ = 0f;
                        }

                        // A fixed 3x3 matrix turns XYZ into linear RGB. With no lookup table, each
                        // component is scaled by 255 and clamped to 0..255; with a table,
                        // fixed_byte performs the mapping.
                        float red = (float) (3.5058 * cieX - 1.7397 * cieY - 0.544 * cieZ);
                        float green = (float) (-1.069 * cieX + 1.9778 * cieY + 0.0352 * cieZ);
                        float blue = (float) (0.0563 * cieX - 0.197 * cieY + 1.0511 * cieZ);
                        if (document.lpbRGBLUT != null) {
                            red = fixed_byte(red, document.lpbRGBLUT);
                            green = fixed_byte(green, document.lpbRGBLUT);
                            blue = fixed_byte(blue, document.lpbRGBLUT);
                        } else {
                            red = (float) (red * 255d);
                            green = (float) (green * 255d);
                            blue = (float) (blue * 255d);
                            red = red < 0f ? 0f : (red > 255d ? 255f : red);
                            green = green < 0f ? 0f : (green > 255d ? 255f : green);
                            blue = blue < 0f ? 0f : (blue > 255d ? 255f : blue);
                        }

                        // Sixteen-bit output multiplies the 0..255 values by 257, so 255 becomes
                        // 65535 and 0 stays 0.
                        if (bytesPerSample == 1) {
                            byte[] bytes = (byte[]) raster.Content;
                            bytes[offset] = (byte) red;
                            bytes[offset + 1] = (byte) green;
                            bytes[offset + 2] = (byte) blue;
                        } else {
                            short[] shorts = (short[]) raster.Content;
                            shorts[offset] = (short) (ushort) (red * 257f);
                            shorts[offset + 1] = (short) (ushort) (green * 257f);
                            shorts[offset + 2] = (short) (ushort) (blue * 257f);
                        }
                    }
                    break;
                // All other modes hand each pixel to StorePixel or StorePixel16, which receive the
                // channel map and the alpha choice.
                default:
                    for (int x = 0; x < width; x++) {
                        int offset = raster.Offset + channelCount * x;
                        if (bytesPerSample == 1) {
                            StorePixel(document, raster, offset, x, layer, channels, channelMap, dib.ChannelCount, hasAlpha, alphaChannel);
                        } else {
                            StorePixel16(document, raster, offset, x, layer, channels, channelMap, dib.ChannelCount, hasAlpha, alphaChannel, stream.Order);
                        }
                    }
                    break;
                }

                colorSpace = dib.ColorSpace;
                // RemoveWhiteMatte runs on the row only for the merged image whose color space has
                // alpha; layer rows skip it.
                if (colorSpace.ContainsAlpha && layer == null) {
                    RemoveWhiteMatte(raster, width, dib.BitsPerChannel, dib.ChannelCount, colorChannels);
                }
                // Layer rows are complete at this point. Only the merged image goes on to copy its
                // extra channels.
                if (layer != null) {
                    continue;
                }

                // Extra channels start after the color channels. When there are no more channels
                // than colors, firstExtra equals channelCount and the copy loop does nothing. The
                // pass is also skipped if the DIB has no slot at or beyond firstExtra. For
                // example, with 4 channels, 3 colors and a 4-channel DIB, slot 3 is filled from
                // channelMap[3].
                int firstExtra = channelCount;
                if (channelCount > colorChannels) {
                    firstExtra = colorChannels;
                }
                if (firstExtra <= 0 || firstExtra >= dib.ChannelCount) {
                    continue;
                }
                for (int x = 0; x < width; x++) {
                    int offset = raster.Offset + channelCount * x;
                    if (bytesPerSample == 1) {
                        byte[] bytes = (byte[]) raster.Content;
                        for (int c = firstExtra; c < channelCount; c++) {
                            bytes[offset + c] = channelMap[c] == -1 ? (byte) 0 : channels[channelMap[c]].lpImageBuff[x * bytesPerSample];
                        }
                    } else {
                        short[] shorts = (short[]) raster.Content;
                        for (int c = firstExtra; c < channelCount; c++) {
                            ushort value = (ushort) EndianConverter.ToInt16(channels[channelMap[c]].lpImageBuff, x * bytesPerSample, stream.Order);
                            shorts[offset + c] = channelMap[c] == -1 ? (short) 0 : (short) value;
                        }
                    }
                }
            }
        }
    }
}
