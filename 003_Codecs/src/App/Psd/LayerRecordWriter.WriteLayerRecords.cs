/*
 * Writes the layer section of a PSD stream for a layered page, using a reserve-then-patch scheme:
 * size fields are written as zero placeholders and later overwritten by seeking back once the
 * measured content is in place. It first copies tagged layer-info blocks from the page's PSD
 * metadata, then writes a signed layer count and one record per layer. It then writes channel data
 * for image layers and patches each record's channel-length entries with the sizes that
 * WriteChannels2 returns. Every size field uses PSDWritePacketNum, whose width depends on
 * document.psdFileHdr. Later offset arithmetic reads that width back through PSDGetPacketNumSize.
 * For a page that is not layered, or has no layers, only the initial zero size field is written.
 */
using System;
using EncodedStrings;
using ImageGear.Core;
using ImageGear.Formats;
using ImageGear.Processing.Layers;
using Ccitt;
using ToolkitModules;
using FormatCapabilities;
using MetadataSupport;
using PageWriting;
using TextBytes;
using CodecModel;

namespace App.Psd
{
    internal partial class LayerRecordWriter : App.Imaging.Resampling.RasterCodec
    {
        private void WriteLayerRecords(ImGearRasterPage page, FileHandle io, PsdSaveContext options, LoadOptions loadOptions, ImGearSaveOptions saveOptions, ImGearCompressions compression, PsdDocument document)
        {
            // Offset of the outer size field. It is overwritten at the end with the number of
            // bytes that follow it.
            long imageDataSizePos = io.Position;

            // Placeholder; the final value is written once the section is complete
            long totalImageSize = 0;
            // The field's width comes from the header, so the patch step subtracts
            // PSDGetPacketNumSize rather than a fixed 4 or 8.
            PSDWritePacketNum(io, document.psdFileHdr, (ulong)totalImageSize);

            long additionalInfoSizePos;
            long currentPos;
            // Takes the first child of the page metadata as the PSD tree. It stays null when the
            // page carries no metadata, and then no metadata blocks are copied.
            ImGearMetadataTree pagemeta = page.Metadata != null ? (ImGearMetadataTree)page.Metadata.Child : null;
            ImGearMetadataTree layerinfometa = null;

            bool hasAdditionalInfo = true;
            if (page is ImGearLayeredPage)
            {
                ImGearLayeredPage layeredPage = (ImGearLayeredPage)page;
                // Check whether the additional infos with layer additional info are available
                if (pagemeta != null && pagemeta.Format == ImGearMetadataFormats.PSD)
                {
                    // LookUp returns the LayerInfo subtree, or null when the tree has none. With
                    // null, the block-copy loop below is skipped but the trailer is still written.
                    layerinfometa = (ImGearMetadataTree)pagemeta.Children.LookUp((Enum)ImGearPSDTagIDs.LayerInfo);

                    if (layerinfometa != null)
                    {
                        hasAdditionalInfo = true;
                    }
                }

                // Additional info bcz we have layers
                if (layeredPage.Layers.Count > 0)
                {
                    long LayerInfoSize = 0;
                    long LayerInfoSizePos = 0;

                    if (hasAdditionalInfo)
                    {
                        // Both values written here are zero.
                        PSDWritePacketNum(io, document.psdFileHdr, (ulong)LayerInfoSize);
                        io.WriteInt32((int)LayerInfoSizePos);

                        if (layerinfometa != null)
                        {
                            foreach (ImGearMetadataTree node in layerinfometa.Children)
                            {
                                // Only child nodes with this tag are copied. Any other node in the
                                // subtree is passed over.
                                if (node.Tag == 1128)
                                {
                                    // Read the layer info key
                                    ImGearMetadataLeaf leaf = (ImGearMetadataLeaf)node.Children.LookUp((Enum)ImGearPhotoshopAdditionalLayerInfoTagIDs.Layer);
                                    // Each copied node is expected to hold a string key leaf and a
                                    // byte-array data leaf. The casts depend on both leaves being
                                    // present with those types.
                                    string layerKey = (string)leaf.Data;
                                    byte[] KeyArr = ByteEncoding.GetBytes(layerKey);
                                    // Read the layer info data
                                    leaf = (ImGearMetadataLeaf)node.Children.LookUp((Enum)ImGearPhotoshopAdditionalLayerInfoTagIDs.Data);
                                    byte[] buffer = (byte[])leaf.Data;

                                    // Each block is written as these signature bytes, then the key
                                    // bytes, then a length, then the data.
                                    byte[] sigBytes = ByteEncoding.GetBytes(StringDecoderC.DecodeString(1263514825));

                                    // Add the signature and Key .
                                    io.WriteBytes(sigBytes);
                                    io.WriteBytes(KeyArr);
                                    int size = buffer.Length;

                                    // Keys matching any of these encoded strings get their length
                                    // written with the header-dependent packet width. Every other
                                    // key gets a fixed 4-byte Int32 length.
                                    if (layerKey == EncodedStrings.StringTableFirst.GetString(1263514823))
                                        PSDWritePacketNum(io, document.psdFileHdr, (ulong)size);
                                    else if (layerKey == StringDecoderC.DecodeString(1263514824))
                                        PSDWritePacketNum(io, document.psdFileHdr, (ulong)size);
                                    else if (layerKey == StringTableSecond.GetString(1263514864) || layerKey == StringDecoderB.DecodeString(1263514829) || layerKey == StringTableFirst.GetString(1263514870) || layerKey == StringTableThird.GetString(1263514825) ||
                                        layerKey == StringTableFirst.GetString(1263514821))
                                        PSDWritePacketNum(io, document.psdFileHdr, (ulong)size);
                                    else
                                        io.WriteInt32(size);

                                    // Write the data.
                                    io.WriteBytes(buffer);

                                    // Padding - 4  byte alignment of the additional info data
                                    if ((size & 3) != 0)
                                        io.WriteBytes(new byte[4 - (size & 3)]);
                                }
                            }
                        }

                        // Write the tailer for the additional info
                        byte[] sig = ByteEncoding.GetBytes(StringTableSecond.GetString(1263514870));
                        // Two fixed byte strings follow the copied blocks, before the inner size
                        // placeholder.
                        io.WriteBytes(sig);
                        sig = ByteEncoding.GetBytes(StringTableSecond.GetString(1263514869));
                        io.WriteBytes(sig);

                        // Offset of the inner size field. It is patched after all layer records
                        // and channel data are written.
                        additionalInfoSizePos = io.Position;
                        totalImageSize = 0;

                        PSDWritePacketNum(io, document.psdFileHdr, (ulong)totalImageSize);
                    }
                    else
                    {
                        totalImageSize = 0;
                        LayerInfoSize = 0;
                        additionalInfoSizePos = io.Position;
                        PSDWritePacketNum(io, document.psdFileHdr, (ulong)totalImageSize);
                    }

                    // The layer count is truncated to short. It also sizes the position array and
                    // bounds both per-layer loops.
                    short nActMerged = (short)layeredPage.Layers.Count;
                    // When the page image has alpha, the count is stored as ~(n-1), which equals
                    // -n in two's complement. For example, 3 layers give ~2 = 0xFFFD, that is -3.
                    if (page.DIB.ColorSpace.AlphaChannelCount > 0 && page.DIB.ColorSpace.ContainsAlpha)
                        io.WriteUInt16((ushort)~(nActMerged - 1));
                    else
                        io.WriteInt16(nActMerged);

                    // Holds each record's start offset so its channel-length entries can be found
                    // again after the channel data is written. Entries for null layers stay 0.
                    long[] layerBeginChannelPos = new long[nActMerged];

                    for (int i = 0; i < nActMerged; i++)
                    {
                        ImGearLayer tmpLayer = layeredPage.Layers[i];
                        if (tmpLayer is ImGearImageLayer)
                        {
                            ImGearImageLayer tmpImgLayer = (ImGearImageLayer)tmpLayer;
                            ImGearDIB tmpDIB = tmpImgLayer.Image.DIB;

                            // The record start is recorded before the rectangle. The patch step
                            // adds 16 rectangle bytes plus 2 count bytes to reach the first
                            // channel entry.
                            layerBeginChannelPos[i] = io.Position; // Save off the channel position
                            ImGearRectangle rect = new ImGearRectangle(tmpImgLayer.Location.X, tmpImgLayer.Location.Y, tmpDIB.Width, tmpDIB.Height);
                            // The rectangle is written as top, left, then Bottom and Right each
                            // incremented by one.
                            io.WriteInt32(rect.Top); // org pnts
                            io.WriteInt32(rect.Left);
                            io.WriteInt32(rect.Bottom + 1);
                            io.WriteInt32(rect.Right + 1);

                            short writeChannels = (short)tmpDIB.ChannelCount;
                            io.WriteInt16(writeChannels);

                            // Color channels get IDs 0, 1, 2 and so on, and an alpha channel
                            // follows as 0xFFFF (-1). With a color space, extra channels are
                            // tagged 0xFFFE (-2). Without one, extra channels become -1, and when
                            // there are two or more, the last becomes -2. For example,
                            // ChannelCount 5 with ExtraStartIndex 2 gives -1, -1, -2 in slots 2 to
                            // 4.
                            short[] chnlIDs = new short[tmpDIB.ChannelCount];
                            {
                                int i2 = 0;
                                for (i2 = 0; i2 < tmpDIB.ColorSpace.ColorChannelCount; i2++)
                                    chnlIDs[i2] = (short)i2;
                                ushort alphaID = 0xffff;
                                short alphaID_s = (short)alphaID;
                                ushort userID = 0xfffe;
                                short userID_s = (short)userID;
                                if (tmpDIB.ColorSpace.ContainsAlpha)
                                    chnlIDs[i2++] = alphaID_s;
                                // Write the rest as extra (unused) channels
                                if (tmpDIB.ColorSpace.Color != ImGearColorSpaceIDs.NONE)
                                {
                                    if (tmpDIB.ColorSpace.ContainsExtra)
                                        for (i2 = tmpDIB.ColorSpace.ExtraStartIndex; i2 < tmpDIB.ChannelCount; i2++)
                                            chnlIDs[i2] = (short)userID;
                                }
                                else
                                {
                                    if (tmpDIB.ColorSpace.ContainsExtra)
                                    {
                                        int nNumExtra = tmpDIB.ChannelCount - tmpDIB.ColorSpace.ExtraStartIndex;
                                        for (i2 = tmpDIB.ColorSpace.ExtraStartIndex; i2 < tmpDIB.ChannelCount; i2++)
                                            chnlIDs[i2] = (short)alphaID;
                                        if (nNumExtra > 1)
                                            chnlIDs[tmpDIB.ChannelCount - 1] = userID_s;
                                    }
                                }
                                // Each channel entry is a 2-byte ID plus a zero length of packet
                                // width. The zero length is overwritten once the channel's
                                // compressed size is known.
                                for (i2 = 0; i2 < tmpDIB.ChannelCount; i2++) {
                                    io.WriteInt16(chnlIDs[i2]);
                                    PSDWritePacketNum(io, document.psdFileHdr, 0);
                                }
                            }

                            // Two fixed byte strings follow. Then come the opacity byte, a zero
                            // byte, the flags byte and a zero filler byte.
                            io.WriteBytes(ByteEncoding.GetBytes(EncodedStrings.StringTableFirst.GetString(1263514821)));
                            io.WriteBytes(ByteEncoding.GetBytes(EncodedStrings.StringTableFirst.GetString(1263514820)));
                            io.WriteByte((byte)tmpImgLayer.Opacity);
                            io.WriteByte(0);
                            byte flags = 0;
                            // Bit value 2 in the flags byte is set only for a layer that is not
                            // visible.
                            if (!tmpImgLayer.Visible)
                                flags |= 2;
                            io.WriteByte(flags);
                            io.WriteByte(0);

                            // We need to go back and fill in the size of the layer
                            long layerDataSizePos = io.Position;
                            {
                                int tmp = 0;
                                io.WriteInt32(tmp);
                                io.WriteInt32(tmp);
                                io.WriteInt32(tmp);
                            }

                            // layer name padded to 4-byte
                            byte[] pcLayerName = ByteEncoding.GetBytes(tmpImgLayer.Name);
                            int Size_LayerName = pcLayerName.Length;
                            int Max_Size_LayerName = 1 + System.Math.Max(Size_LayerName, 1);
                            Max_Size_LayerName = ((Max_Size_LayerName + 3) / 4 * 4);
                            io.WriteByte((byte)Size_LayerName);
                            io.WriteBytes(pcLayerName);
                            Max_Size_LayerName--;
                            while (Max_Size_LayerName-- > pcLayerName.Length)
                            {
                                io.WriteByte(0);
                            }

                            if (tmpImgLayer.Name != null)
                            {
                                string outName = tmpImgLayer.Name;
                                // Writes a UTF-16 copy of the name. The size counts the 4-byte
                                // character count plus 2 bytes per character, so "Layer 1" gives 4
                                // + 14 = 18 and then writes 7 and 14 name bytes in the stream's
                                // byte order.
                                io.WriteBytes(MetadataWriter.PsdConstants.PSD_RESOUCE_SIGNATURE);
                                io.WriteBytes(ByteEncoding.GetBytes(StringTableSecond.GetString(1263514868)));
                                int size = 2 * 2 + (2 * outName.Length);
                                io.WriteInt32(size);
                                size = outName.Length;
                                io.WriteInt32(size);
                                io.Write(ByteEncoding.GetUnicodeBytes(outName, io.Order), 0, outName.Length * 2);
                            }

                            // Remember current position and fill in the layer size
                            currentPos = io.Position;
                            // The 4 bytes of the length field itself are excluded. The stream
                            // seeks back to write the value and then returns to the end so later
                            // writes append.
                            int layerDataSize = (int)(currentPos - layerDataSizePos - 4);
                            io.Seek(layerDataSizePos, StreamPosition.BEGIN);
                            io.WriteInt32(layerDataSize);
                            io.Seek(currentPos, StreamPosition.BEGIN);
                        }
                        else if (tmpLayer != null)
                        {
                            // Layers that are not image layers get a zero rectangle and the
                            // header's channel count. Each of their channel entries has ID 0 and a
                            // declared length of 2.
                            layerBeginChannelPos[i] = io.Position;

                            io.WriteInt32(0);
                            io.WriteInt32(0);
                            io.WriteInt32(0);
                            io.WriteInt32(0);

                            short writeChannels = (short)document.psdFileHdr.wChannels;
                            io.WriteInt16(writeChannels);

                            for (int j = 0; j < writeChannels; j++)
                            {
                                io.WriteInt16((short)0); // RasterData
                                PSDWritePacketNum(io, document.psdFileHdr, 2);
                            }

                            // These records use different fixed strings and write opacity as 0.
                            io.WriteBytes(ByteEncoding.GetBytes(StringTableFirst.GetString(1263514868)));
                            io.WriteBytes(ByteEncoding.GetBytes(StringTableFirst.GetString(1263514827)));
                            io.WriteByte(0);
                            io.WriteByte(0);
                            byte flags = 0;
                            if (!tmpLayer.Visible)
                                flags |= 2;
                            io.WriteByte(flags);
                            io.WriteByte(0);

                            // We need to go back and fill in the size of the layer
                            long layerDataSizePos = io.Position;
                            {
                                int tmp = 0;
                                io.WriteInt32(tmp);
                                io.WriteInt32(tmp);
                                io.WriteInt32(tmp);
                            }

                            // layer name padded to 4-byte
                            byte[] pcLayerName = ByteEncoding.GetBytes(tmpLayer.Name);
                            int Size_LayerName = pcLayerName.Length;
                            int Max_Size_LayerName = 1 + System.Math.Max(Size_LayerName, 1);
                            Max_Size_LayerName = ((Max_Size_LayerName + 3) / 4 * 4);
                            io.WriteByte((byte)Size_LayerName);
                            io.WriteBytes(pcLayerName);
                            Max_Size_LayerName--;
                            while (Max_Size_LayerName-- > pcLayerName.Length)
                            {
                                io.WriteByte(0);
                            }

                            // Remember current position and fill in the layer size
                            currentPos = io.Position;
                            int layerDataSize = (int)(currentPos - layerDataSizePos - 4);
                            io.Seek(layerDataSizePos, StreamPosition.BEGIN);
                            io.WriteInt32(layerDataSize);
                            io.Seek(currentPos, StreamPosition.BEGIN);
                        }
                    }

                    // Write the Layer Channel Data
                    {
                        // The caller's compression is saved here. Layer channels are written with
                        // DEFLATE_PRED and the setting is restored after the loop, so later writes
                        // use the caller's choice.
                        PsdCompression nOldSaveComp = options.nSaveCompressed;
                        for (int i = 0; i < nActMerged; i++)
                        {
                            ImGearLayer tmpLayer = layeredPage.Layers[i];
                            if (tmpLayer != null && tmpLayer is ImGearImageLayer)
                            {
                                ImGearImageLayer tmpImgLayer = (ImGearImageLayer)layeredPage.Layers[i];
                                ImGearDIB tmpDIB = tmpImgLayer.Image.DIB;

                                // A PageWriter is prepared for the layer's own image.
                                // WriteChannels2 appends its channel data and returns one size per
                                // channel entry in the record.
                                PageWriter translator = BeginSave((ImGearRasterPage)tmpImgLayer.Image, loadOptions, compression, saveOptions);
                                options.nSaveCompressed = PsdCompression.DEFLATE_PRED;

                                long[] rowSizes = WriteChannels2((ImGearRasterPage)tmpImgLayer.Image, io, options, translator);

                                currentPos = io.Position;
                                // Seeks to the first channel entry of this layer's record. For
                                // each size, it skips the 2-byte ID and overwrites the placeholder
                                // length.
                                io.Seek(layerBeginChannelPos[i] + 16 + 2, StreamPosition.BEGIN); // 4 + 4 + 4 + 4 + 2
                                for (int row = 0; row < rowSizes.Length; row++)
                                {
                                    io.Seek(io.Position + 2, StreamPosition.BEGIN);
                                    PSDWritePacketNum(io, document.psdFileHdr, (ulong)rowSizes[row]);
                                }
                                // Returns to the end of the channel data so the next layer's data
                                // is appended after it.
                                io.Seek(currentPos, StreamPosition.BEGIN);
                            }
                            else if (tmpLayer != null)
                            {
                                // Writes 2 zero bytes per header channel, matching the length 2
                                // declared in that layer's record.
                                short writeChannels = (short)document.psdFileHdr.wChannels;
                                for (int j = 0; j < writeChannels; j++)
                                {
                                    io.WriteInt16((short)0); // RasterData
                                }
                            }
                        }
                        options.nSaveCompressed = nOldSaveComp;

                        // The inner size counts bytes after its own field. It is measured before
                        // the 4-byte padding is added, so the patched value excludes those padding
                        // bytes.
                        totalImageSize = io.Position - additionalInfoSizePos - PSDGetPacketNumSize(document.psdFileHdr);
                        if (hasAdditionalInfo && (totalImageSize & 3) != 0)
                            io.WriteBytes(new byte[4 - (totalImageSize & 3)]);

                        // The stream seeks back to patch the inner size and then returns to the
                        // end.
                        currentPos = io.Position;
                        io.Seek(additionalInfoSizePos, StreamPosition.BEGIN);
                        PSDWritePacketNum(io, document.psdFileHdr, (ulong)totalImageSize);
                        io.Seek(currentPos, StreamPosition.BEGIN);
                        if (!hasAdditionalInfo)
                            io.WriteInt32((int)LayerInfoSizePos);
                    }

                    // The outer size counts everything after its own field, including the inner
                    // section. For example, a total of 1234 gives 1234 & 3 = 2, so 2 zero bytes
                    // are added, and the patched value stays 1234.
                    totalImageSize = io.Position - imageDataSizePos - PSDGetPacketNumSize(document.psdFileHdr);
                    if ((totalImageSize & 3) != 0)
                        io.WriteBytes(new byte[4 - (totalImageSize & 3)]);

                    // The outer size is patched last, after every nested size is already in place,
                    // and the stream is left at the end of the section.
                    currentPos = io.Position;
                    io.Seek(imageDataSizePos, StreamPosition.BEGIN);
                    PSDWritePacketNum(io, document.psdFileHdr, (ulong)totalImageSize);
                    io.Seek(currentPos, StreamPosition.BEGIN);
                }
            }
        }
    }
}
