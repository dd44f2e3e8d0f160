/*
 * Decodes one row at a time of a layered image file's channel data, which may be raw, run-length
 * (PackBits-style) or zlib-deflated with optional delta prediction, and builds layered pages from
 * the decoded layer records. ReadChannelRow keeps per-channel read state (buffer position, file
 * position, remaining size and inflater state) between calls, so each channel's rows must be
 * requested in order. Mask rows are decoded into the channel's mask data and then copied into the
 * layer row where the mask and layer overlap. InflateRead and FlateParseZlibHdr pull deflated
 * bytes straight from the stream, and RemoveWhiteMatte reverses colour that was blended over
 * white.
 */
using System;
using ImageGear.Core;
using ImageGear.Processing.Layers;
using EncodedStrings;
using App.Compression;
using TextBytes;
using FormatCapabilities;
using ImageDataDescriptors;
using ToolkitModules;

namespace App.Psd
{
    internal partial class LayerRecordWriter : App.Imaging.Resampling.RasterCodec
    {
        #region Reading

        /// <summary>
        /// A channel whose wChannelID equals this value is treated as the layer mask, and its rows
        /// are decoded into maskData[0] instead of the channel itself.
        /// </summary>
        private const int MaskChannelID = 65534;

        /// <summary>
        /// Fills lpImageBuff with one decoded row, refilling lpBuffer from the file when needed,
        /// and writes the updated state back through channel or its maskData[0]; row is relative to
        /// the layer's top edge.
        /// </summary>
        private static void ReadChannelRow(FileHandle stream, ref PsdChannel channel, PsdLayer layer, int row, int width, int bytesPerSample)
        {
            bool isMask = false;
            int rowLength = width;
            PsdChannel data = channel;

            if (layer != null && layer.Mask != null && data.wChannelID == MaskChannelID)
            {
                // Rows outside the mask's vertical extent are skipped with no state change; e.g.
                // layer top 10 and row 5 give absolute row 15, which is skipped when the mask top
                // is 20.
                if (row + (long)layer.dwTop < layer.Mask.dwTop || layer.dwTop + (long)row > layer.Mask.dwBottom)
                {
                    return;
                }

                isMask = true;
                data = channel.maskData[0];
                // Mask row length is the mask width in bytes, capped to the image buffer; e.g.
                // mask left 100, right 150 and 2 bytes per sample give 100.
                rowLength = (int)Math.Min((long)(layer.Mask.dwRight - layer.Mask.dwLeft) * bytesPerSample, data.lpImageBuff.Length);
            }

            // For compressed data, a refill is triggered when less than twice the row length
            // remains buffered.
            int toRead = data.wCompression == 0 ? rowLength : rowLength * 2;
            int inBuffer = data.lBuffContent - data.lCurBuffPos;

            // Only raw and run-length data use lpBuffer; deflated data is read directly from the
            // stream further down, and nothing is refilled once lSize reaches zero.
            if (data.wCompression < 2 && inBuffer < toRead && data.lSize != 0)
            {
                // The unconsumed tail moves to the start of lpBuffer so that new bytes are
                // appended right after it.
                Array.Copy(data.lpBuffer, data.lCurBuffPos, data.lpBuffer, 0, inBuffer);
                stream.Seek(data.lFilePos, StreamPosition.BEGIN);

                // The refill tops lpBuffer up to its capacity but never takes more than the lSize
                // bytes still owed by this channel.
                toRead = data.lBuffSize - inBuffer;
                if (toRead > data.lSize)
                {
                    toRead = data.lSize;
                }

                // If the bytes lie past the end of the stream, the gap is zero-filled and a
                // warning is reported, while the counters below still advance as if the bytes had
                // been read.
                if (stream.CanReachPosition(stream.Position + toRead))
                {
                    byte[] bytes = stream.ReadBytes(toRead);
                    Array.Copy(bytes, 0, data.lpBuffer, inBuffer, toRead);
                }
                else
                {
                    App.Imaging.ArrayHelper.Fill(data.lpBuffer, inBuffer, toRead, (byte)0);
                    ImGearWarning.Report(ImGearErrorCodes.CANT_READ_PIXELS, StringTableFirst.GetString(1263514832));
                }

                data.lFilePos += toRead;
                data.lSize -= toRead;
                data.lBuffContent = inBuffer + toRead;
                data.lCurBuffPos = 0;
            }

            if (data.wCompression == 0)
            {
                // The row is cleared first, so a short buffer yields zeros, yet the read position
                // still advances by a full row.
                Array.Clear(data.lpImageBuff, 0, rowLength);
                if (data.lBuffContent - data.lCurBuffPos >= rowLength)
                {
                    Array.Copy(data.lpBuffer, data.lCurBuffPos, data.lpImageBuff, 0, rowLength);
                }
                data.lCurBuffPos += rowLength;
            }
            else if (data.wCompression == 1)
            {
                // Header byte n below 128 copies n+1 literal bytes, n above 128 repeats the next
                // byte 257-n times, and 128 is passed over; counts are clipped so output never
                // runs past rowLength, and positions not reached keep their earlier contents.
                int pos = 0;
                while (pos < rowLength && data.lCurBuffPos < data.lBuffContent)
                {
                    int count = data.lpBuffer[data.lCurBuffPos++];
                    if (count < 128)
                    {
                        // copy
                        count++;
                        if (pos + count > rowLength)
                        {
                            count = rowLength - pos;
                        }
                        Array.Copy(data.lpBuffer, data.lCurBuffPos, data.lpImageBuff, pos, count);
                        pos += count;
                        data.lCurBuffPos += count;
                    }
                    else if (count > 128)
                    {
                        // run
                        byte value = data.lpBuffer[data.lCurBuffPos++];
                        // Equals 257 - count; e.g. 0xFE gives ~254 = 1, plus 2 = 3 copies.
                        count = (byte)~count + 2;
                        if (pos + count > rowLength)
                        {
                            count = rowLength - pos;
                        }
                        for (int i = 0; i < count; i++)
                        {
                            data.lpImageBuff[pos + i] = value;
                        }
                        pos += count;
                    }
                }
            }
            else if (data.wCompression > 1)
            {
                // The inflater state is created on the first row in Header mode, so the first
                // InflateRead parses the zlib header; later rows resume the same state.
                if (data.stateDeflate == null)
                {
                    data.stateDeflate = new Inflater.InflateState();
                    data.stateDeflate.Reset();
                    data.stateDeflate.nMode = Inflater.InflateMode.Header;
                }

                stream.Position = data.lFilePos;
                ByteOrder mode = stream.Order;
                // Header parsing and inflation run with big-endian order, and the caller's order
                // is restored afterwards.
                stream.Order = ByteOrder.BIG_ENDIAN;
                InflateRead(stream, ref data.stateDeflate, ref data.lpImageBuff, rowLength);
                stream.Order = mode;
                // Bytes consumed by inflation are subtracted from lSize, and lFilePos moves to
                // where the stream stopped.
                data.lSize -= (int)(stream.Position - data.lFilePos);
                data.lFilePos = (int)stream.Position;

                // Mode 3 stores each sample as its difference from the left neighbour across the
                // whole buffer, so a running sum restores the values; e.g. 8-bit 10, 5, 0xFE
                // becomes 10, 15, 13 (wrapping modulo 256).
                if (data.wCompression == 3)
                {
                    if (bytesPerSample == 1)
                    {
                        for (int i = 1; i < data.lpImageBuff.Length; i++)
                        {
                            data.lpImageBuff[i] = (byte)((sbyte)data.lpImageBuff[i] + (sbyte)data.lpImageBuff[i - 1]);
                        }
                    }
                    else if (bytesPerSample == 2)
                    {
                        // 16-bit samples are decoded with the stream order restored above, summed
                        // modulo 65536, then written back in that same order.
                        short[] samples = new short[data.lpImageBuff.Length / bytesPerSample];
                        for (int i = 0; i < samples.Length; i++)
                        {
                            samples[i] = EndianConverter.ToInt16(data.lpImageBuff, i * bytesPerSample, stream.Order);
                        }
                        for (int i = 1; i < samples.Length; i++)
                        {
                            samples[i] = (short)((ushort)samples[i] + (ushort)samples[i - 1]);
                        }
                        for (int i = 0; i < samples.Length; i++)
                        {
                            EndianConverter.WriteInt16(samples[i], data.lpImageBuff, i * bytesPerSample, stream.Order);
                        }
                    }
                }
            }

            // Ordinary channels are finished here, and the decoded row stays in the channel's own
            // buffer.
            if (!isMask)
            {
                channel = data;
                return;
            }

            // When the mask and layer share no columns, nothing is copied and the method returns
            // before the mask state is written back.
            if (layer.Mask.dwRight < layer.dwLeft || layer.Mask.dwLeft > layer.dwRight)
            {
                return;
            }

            // Aligns the mask row with the layer row; e.g. layer 10..60 and mask 0..40 give src
            // 10, dst 0, length 30, while mask 20..80 gives src 0, dst 10, length 40.
            int srcIndex, dstIndex, length;
            if (layer.Mask.dwLeft < layer.dwLeft)
            {
                srcIndex = (int)(layer.dwLeft - layer.Mask.dwLeft);
                dstIndex = 0;
                length = (int)(Math.Min(layer.Mask.dwRight, layer.dwRight) - layer.dwLeft);
            }
            else
            {
                srcIndex = 0;
                dstIndex = (int)(layer.Mask.dwLeft - layer.dwLeft);
                length = (int)(Math.Min(layer.Mask.dwRight, layer.dwRight) - layer.Mask.dwLeft);
            }

            if (srcIndex >= 0 && dstIndex >= 0)
            {
                // The length is clamped so that neither the mask buffer nor the layer buffer is
                // overrun.
                length = Math.Min(length, Math.Min(data.lpImageBuff.Length - srcIndex, channel.lpImageBuff.Length - dstIndex));
                if (length > 0)
                {
                    Array.Copy(data.lpImageBuff, srcIndex, channel.lpImageBuff, dstIndex, length);
                }
            }
            channel.maskData[0] = data;
        }

        /// <summary>
        /// Fills pDest with destLen inflated bytes and returns the summed error codes, with 0
        /// meaning success. When less output is available, it copies each available chunk, parses a
        /// fresh zlib header whenever the inflater has left Inflating mode, and inflates again
        /// until the remainder fits.
        /// </summary>
        internal static int InflateRead(FileHandle fs, ref Inflater.InflateState state, ref byte[] pDest, int destLen)
        {
            long lAvailable = 0L;
            int nResult = 0;

            if (state.nMode != Inflater.InflateMode.Inflating)
            {
                nResult += FlateParseZlibHdr(fs, ref state);
                if (nResult != 0)
                {
                    return nResult;
                }
            }

            nResult += Inflater.Inflate(ref state, destLen, ref lAvailable);
            if (nResult != 0)
            {
                return nResult;
            }

            if (lAvailable >= destLen)
            {
                nResult += Inflater.ReadOutput(ref state, pDest, 0L, destLen);
                return nResult;
            }

            int nCopied = 0;
            while (nCopied + lAvailable < destLen)
            {
                nResult += Inflater.ReadOutput(ref state, pDest, nCopied, lAvailable);
                nCopied += (int)lAvailable;

                if (state.nMode != Inflater.InflateMode.Inflating)
                {
                    nResult += FlateParseZlibHdr(fs, ref state);
                    if (nResult != 0)
                    {
                        return nResult;
                    }
                }

                nResult += Inflater.Inflate(ref state, destLen, ref lAvailable);
            }

            nResult += Inflater.ReadOutput(ref state, pDest, nCopied, destLen - nCopied);
            return nResult;
        }

        /// <summary>
        /// Serves as the inflater's read callback: it copies up to nReadBytes from the state's iob
        /// stream, clipped to what remains, so a request for 300 with 100 left returns 100.
        /// </summary>
        private static int iobRead(ref Inflater.InflateState pState, byte[] pInDstPtr, int nOffset, long nReadBytes)
        {
            int nStreamReadBytes = (int)Math.Min(nReadBytes, pState.iob.Length - pState.iob.Position);

            pState.iob.Read(pInDstPtr, nOffset, nStreamReadBytes);

            return nStreamReadBytes;
        }

        /// <summary>
        /// Reads the two zlib header bytes and returns nonzero if the preset-dictionary bit (0x20)
        /// is set, if b1*256+b2 is not a multiple of 31, or if the method nibble is not 8; e.g.
        /// 0x78 0x9C gives 30876 = 31*996, method 8 and window bits 7+8 = 15.
        /// </summary>
        private static int FlateParseZlibHdr(FileHandle fs, ref Inflater.InflateState pState)
        {
            int nResult = 0;
            Inflater.InflateCode nWindowBits = default(Inflater.InflateCode);

            byte b1 = fs.ReadByte();
            byte b2 = fs.ReadByte();

            if ((b2 & 32) != 0)                  //A preset dictionary is not supported
            {
                nResult++;
            }

            if (nResult == 0)
            {
                if ((b1 * 256 + b2) % 31 != 0)    //Can this be the start of a zLib stream?
                {
                    nResult++;
                }
                else
                {
                    if ((b1 & 0x0f) != 8)            //Is this encoded using the deflate algorithm?
                    {
                        nResult++;
                    }

                    nWindowBits = (Inflater.InflateCode)((b1 >> 4) + 8);   //CINFO, the binary encoded buffer size
                }
            }

            if (nResult != 0)
            {
                return nResult;
            }

            // Only a valid header resets and reinitialises the state, with a 32768-byte chunk size
            // and iobRead as the data source.
            pState.Reset();
            pState.dwChunkBufSize = 32768L;
            pState.pfnDflDataRead = new Inflater.DataReadCallback(iobRead);
            nResult += Inflater.Initialize(ref pState, fs, Inflater.InflateMode.Inflating, 0, nWindowBits, 16384, 0);
            pState.bIsEOD = false;

            return nResult;
        }

        /// <summary>
        /// Returns x cubed above about 0.2069 and the linear segment (x - 4/29)/7.787 otherwise;
        /// e.g. 0.5 gives 0.125 and 0.1 gives about -0.00487.
        /// </summary>
        private static float Invf(float x)
        {
            float res;
            if (!(x <= 0.206893034423))
            {
                res = (float)(x * x * x);
            }
            else
            {
                res = (float)((x - 4.0 / 29) / 7.787);
            }

            return res;
        }

        /// <summary>
        /// Scales X to 0..1023 and rounds it to a table index, so gTable needs 1024 entries; e.g.
        /// 0.5 gives 511.5, rounded to 512. Values at or above 1023 return (byte)1023, which is
        /// 255.
        /// </summary>
        private static byte fixed_byte(float X, byte[] gTable)
        {
            int max = 1023;
            float dConst = X * (max);
            if (dConst <= 0)
            {
                return 0;
            }
            else if (dConst >= max)
            {
                return (byte)max;
            }
            else
            {
                return gTable[(int)(dConst + 0.5)];
            }
        }

        /// <summary>
        /// Reads the merged image into page.DIB first with index -1, then reads one layer per
        /// record in file order, because each raster is read from wherever the stream currently
        /// stands.
        /// </summary>
        private static void ReadLayers(FileHandle stream, PsdDocument document, ImGearRasterPage page)
        {
            ReadLayerRaster(stream, document, page.DIB, -1);

            ImGearLayeredPage layeredPage = page as ImGearLayeredPage;
            if (layeredPage == null || document.lpLayers == null)
            {
                return;
            }

            for (int i = 0; i < document.lpLayers.Length; i++)
            {
                PsdLayer layer = document.lpLayers[i];
                ImGearImageLayer imageLayer = null;
                ImGearLayer newLayer;

                // Both extents are unsigned differences, so each is nonzero exactly when its two
                // edges differ; layers with zero width or height become plain layers that have no
                // raster.
                if (layer.dwRight - layer.dwLeft != 0u && layer.dwTop - layer.dwBottom != 0u)
                {
                    ExtraChannelInfo info = ResolveExtraChannelInfo(document, i);
                    ImGearColorSpace colorSpace = new ImGearColorSpace(info.ColorSpaceValue);
                    ImGearRasterPage layerPage = new ImGearRasterPage((int)(layer.dwRight - layer.dwLeft), (int)(layer.dwBottom - layer.dwTop), colorSpace, info.chDepth, true);
                    layerPage.DIB.ImageResolution = document.res;
                    imageLayer = new ImGearImageLayer(layerPage);
                    newLayer = imageLayer;
                }
                else
                {
                    newLayer = new ImGearLayer();
                }

                // The Unicode name takes priority over the byte-encoded name.
                if (layer.strUName != null)
                {
                    newLayer.Name = layer.strUName;
                }
                else if (layer.lpName != null)
                {
                    newLayer.Name = ByteEncoding.GetString(layer.lpName);
                }

                // Bit value 2 in bFlags marks the layer as hidden.
                newLayer.Visible = (layer.bFlags & 2) == 0;
                layeredPage.Layers.Add(newLayer);

                if (newLayer is ImGearImageLayer)
                {
                    imageLayer.Location = new ImGearPoint((int)layer.dwLeft, (int)layer.dwTop);
                    imageLayer.Opacity = layer.bOpacity;
                    // The layer's raster is read with its record index, so the channel data is
                    // matched to that record.
                    ReadLayerRaster(stream, document, imageLayer.Image.DIB, i);
                }
            }
        }

        /// <summary>
        /// For each pixel, the colour samples before alphaIndex are unblended from white as ((c + a
        /// - max) * max + a/2) / a, and samples with zero alpha are zeroed; e.g. 8-bit c=200, a=128
        /// gives 18679/128 = 145. Depths other than 8 and 16 are left unchanged.
        /// </summary>
        private static void RemoveWhiteMatte(ImGearArrayRef data, int pixelCount, int bitDepth, int stride, int alphaIndex)
        {
            // end and stride are counted in samples, not bytes, starting from data.Offset.
            int end = data.Offset + pixelCount * stride;
            int maxValue = (1 << bitDepth) - 1;

            switch (bitDepth)
            {
                case 8:
                    {
                        byte[] samples = (byte[])data.Content;
                        for (int pos = data.Offset; pos < end; pos += stride)
                        {
                            int alpha = samples[pos + alphaIndex];
                            if (alpha != 0)
                            {
                                for (int i = 0; i < alphaIndex; i++)
                                {
                                    samples[pos + i] = (byte)(((samples[pos + i] + alpha - maxValue) * maxValue + alpha / 2) / alpha);
                                }
                            }
                            else
                            {
                                for (int i = 0; i < alphaIndex; i++)
                                {
                                    samples[pos + i] = 0;
                                }
                            }
                        }
                    }
                    break;
                case 16:
                    {
                        ushort[] samples = (ushort[])data.Content;
                        for (int pos = data.Offset; pos < end; pos += stride)
                        {
                            int alpha = samples[pos + alphaIndex];
                            if (alpha != 0)
                            {
                                for (int i = 0; i < alphaIndex; i++)
                                {
                                    // The arithmetic is done in long because 65535 * 65535 would
                                    // overflow an int.
                                    samples[pos + i] = (ushort)((((long)samples[pos + i] + alpha - maxValue) * maxValue + alpha / 2) / alpha);
                                }
                            }
                            else
                            {
                                for (int i = 0; i < alphaIndex; i++)
                                {
                                    samples[pos + i] = 0;
                                }
                            }
                        }
                    }
                    break;
            }
        }

        #endregion
    }
}
