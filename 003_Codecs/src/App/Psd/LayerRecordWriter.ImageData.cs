/*
 * Produces the parts of a layered raster file that describe and hold a page's pixels: a serialized
 * block of Photoshop image resources built from the source metadata, and the pixel data of each
 * channel. Channel samples move from the page's DIB into a row buffer, may be inverted, and are
 * then stored raw, packed with the PackBits encoder below, or passed to ChannelWriter for the
 * deflate modes. In RLE mode a table of row byte counts is reserved ahead of the channels and
 * rewritten after every row is encoded. Both passes write the counts in the same channel-then-row
 * order.
 */
using System;
using System.Collections.Generic;
using EncodedStrings;
using JpegFilter;
using Ccitt;
using ToolkitModules;
using FormatCapabilities;
using XmpMetadata;
using PageWriting;
using ႳႳႳ;
using ImageGear.Formats;
using ImageGear.Core;
using MetadataSupport;
using ExtraChannelSupport;

#pragma warning disable
namespace App.Psd
{
  partial class LayerRecordWriter : App.Imaging.Resampling.RasterCodec
  {
    /// <summary>
    /// Returns null when no metadata is given. Otherwise it works on a clone of the Photoshop
    /// resource subtree found under a PSD, TIF or JPEG root, or on a new PSD tree when none is
    /// found. Each resource written below is removed first if it is already present, so no ID is
    /// added twice.
    /// </summary>
    private byte[] BuildMetadata(ImGearMetadataTree metadata, ImGearRasterPage page)
    {
      if (metadata == null)
        return (byte[]) null;

      ImGearMetadataTree resourceTree = (ImGearMetadataTree) null;
      if (metadata.Format == ImGearMetadataFormats.PSD)
        resourceTree = metadata.Children.LookUp((Enum) ImGearPSDTagIDs.IMAGE_RESOURCES) as ImGearMetadataTree;
      else if (metadata.Format == ImGearMetadataFormats.TIF)
        resourceTree = metadata.Children.LookUp((Enum) ImGearTIFTagIDs.PHOTOSHOP) as ImGearMetadataTree;
      else if (metadata.Format == ImGearMetadataFormats.JPEG)
        resourceTree = metadata.Children.LookUp((Enum) ImGearJPEGTagIDs.PHOTOSHOP) as ImGearMetadataTree;
      ImGearMetadataTree tree;
      if (resourceTree == null)
      {
        tree = new ImGearMetadataTree(ImGearMetadataFormats.PSD, 2110);
      }
      else
      {
        tree = (ImGearMetadataTree) resourceTree.Clone();
      }
      // XMP from the page replaces any existing XMP resource. If serialization yields null, the
      // old one is still removed and nothing takes its place.
      if (page.Metadata != null)
      {
        ImGearMetadataTree xmpSource = MetadataHelper.FindXmpTree(page.Metadata);
        if (xmpSource != null)
        {
          ImGearMetadataTree existing = (ImGearMetadataTree) tree.Children.LookUp((Enum) ImGearPHOTOSHOPTagIDs.XMP);
          if (existing != null)
            tree.Children.Remove((ImGearMetadataNode) existing);
          ImGearMetadataTree xmpTree = xmpSource.Clone() as ImGearMetadataTree;
          MetadataHelper.SetTargetFormat(xmpTree, ImGearFormats.PSD);
          byte[] xmpData = MetadataHelper.Serialize(xmpTree);
          if (xmpData != null)
          {
            // Leaf 2 holds the payload length as INT32 and leaf 4 holds the bytes themselves. The
            // display-info and channel-name resources below use the same pair.
            ImGearMetadataTree xmpResource = new ImGearMetadataTree(ImGearMetadataFormats.PHOTOSHOP, 1060, (string) null);
            xmpResource.Children.Add((ImGearMetadataNode) new ImGearMetadataLeaf(ImGearMetadataFormats.PHOTOSHOP, 2, (object) xmpData.Length, ImGearNativeDataTypes.INT32, false, StringTableFirst.GetString(1263514869)));
            xmpResource.Children.Add((ImGearMetadataNode) new ImGearMetadataLeaf(ImGearMetadataFormats.PHOTOSHOP, 4, (object) xmpData, ImGearNativeDataTypes.BYTE_ARRAY_INDIRECT, false));
            tree.Children.Add((ImGearMetadataNode) xmpResource);
          }
        }
      }
      // Resolution is written from the DIB on every call, whatever the source tree held.
      MetadataWriter.SetResolution(tree, page.DIB.ImageResolution);
      if (page.ColorProfile != null)
      {
        ImGearMetadataTree node = (ImGearMetadataTree) tree.Children.LookUp((Enum) ImGearPHOTOSHOPTagIDs.ICC_PROFILE);
        if (node != null)
        {
          tree.Children.Remove((ImGearMetadataNode) node);
          node.DetachFrom((ImGearMetadataNode) resourceTree);
        }
        ImGearMetadataTree profileResource = new ImGearMetadataTree(ImGearMetadataFormats.PHOTOSHOP, 1039, StringTableSecond.GetString(1263514871));
        tree.Children.Add((ImGearMetadataNode) profileResource);
      }
      // The display data depends on whether the color space carries alpha. The channel-name block
      // below depends instead on whether it is premultiplied.
      if (page.DIB.ExtraChannelInfo != null)
      {
        ImGearMetadataTree node = (ImGearMetadataTree) tree.Children.LookUp(1007);
        if (node != null)
        {
          tree.Children.Remove((ImGearMetadataNode) node);
          node.DetachFrom((ImGearMetadataNode) resourceTree);
        }
        ImGearMetadataTree displayInfo = new ImGearMetadataTree(ImGearMetadataFormats.PHOTOSHOP, 1007, EncodedStrings.StringTableFirst.GetString(1263514822));
        byte[] displayData = ExtraChannelParser.ExtraChannelHelper.BuildDisplayInfo(page.DIB.ExtraChannelInfo, page.DIB.ColorSpace.ContainsAlpha);
        displayInfo.Children.Add((ImGearMetadataNode) new ImGearMetadataLeaf(ImGearMetadataFormats.PHOTOSHOP, 2, (object) displayData.Length, ImGearNativeDataTypes.INT32, false, StringTableFirst.GetString(1263514820)));
        displayInfo.Children.Add((ImGearMetadataNode) new ImGearMetadataLeaf(ImGearMetadataFormats.PHOTOSHOP, 4, (object) displayData, ImGearNativeDataTypes.BYTE_ARRAY_INDIRECT, false));
        tree.Children.Add((ImGearMetadataNode) displayInfo);
      }
      if (page.DIB.ExtraChannelInfo != null)
      {
        ImGearMetadataTree node = (ImGearMetadataTree) tree.Children.LookUp(1006);
        if (node != null)
        {
          tree.Children.Remove((ImGearMetadataNode) node);
          node.DetachFrom((ImGearMetadataNode) resourceTree);
        }
        ImGearMetadataTree channelNames = new ImGearMetadataTree(ImGearMetadataFormats.PHOTOSHOP, 1006, StringDecoderB.DecodeString(1263514828));
        string[] names = ExtraChannelParser.ExtraChannelHelper.GetChannelNames(page.DIB.ExtraChannelInfo, page.DIB.ColorSpace.IsPremultiplied);
        byte[] namesData = ExtraChannelParser.ExtraChannelHelper.EncodeNames(names);
        channelNames.Children.Add((ImGearMetadataNode) new ImGearMetadataLeaf(ImGearMetadataFormats.PHOTOSHOP, 2, (object) namesData.Length, ImGearNativeDataTypes.INT32, false, StringTableThird.GetString(1263514824)));
        channelNames.Children.Add((ImGearMetadataNode) new ImGearMetadataLeaf(ImGearMetadataFormats.PHOTOSHOP, 4, (object) namesData, ImGearNativeDataTypes.BYTE_ARRAY_INDIRECT, false));
        tree.Children.Add((ImGearMetadataNode) channelNames);
      }
      // The finished tree, clone or new, is serialized as the returned bytes.
      return MetadataWriter.ToBytes(tree);
    }

    /// <summary>
    /// PackBits encoder. For [5,5,5,5,7,8] it writes FD 05 (a run of four 5s), then 01 07 08 (a
    /// literal of two bytes). literalCount counts pending literal bytes from start, and length
    /// counts the bytes still left from start.
    /// </summary>
    private static void WritePackBitsRow(FileHandle stream, byte[] row)
    {
      int length = row.Length;
      int start = 0;
      int literalCount = 0;
      while (literalCount < length)
      {
        int runEnd = literalCount;
        // Scans the run that begins after the pending literals. runEnd ends one past its last
        // byte, relative to start.
        while (runEnd < length - 1 && row[start + runEnd] == row[start + runEnd + 1])
          ++runEnd;
        ++runEnd;
        // A run of one or two bytes joins the literal, because encoding it as a run would not save
        // space.
        if (runEnd - literalCount <= 2)
        {
          ++literalCount;
          continue;
        }
        // Flushes pending literals in chunks of at most 127, each behind a header of count-1.
        for (int remaining = literalCount; remaining > 0; remaining -= 127)
        {
          byte count = (byte) Math.Min(127, remaining);
          stream.WriteByte((byte) (count - 1));
          for (int index = 0; index < count; ++index)
            stream.WriteByte(row[start++]);
        }
        for (int remaining = runEnd - literalCount; remaining > 0; remaining -= 127)
        {
          byte count = (byte) Math.Min(127, remaining);
          // ~(count-2) equals 1-count, so a count of 4 gives 0xFD. A leftover chunk of 1 from a
          // long run gives header 0, which reads back as a one-byte literal of the same value.
          stream.WriteByte((byte) ~(count - 2));
          stream.WriteByte(row[start]);
          start += count;
        }
        // Rebases to the new start: the bytes left shrink by everything just written.
        length -= runEnd;
        literalCount = 0;
      }
      // Literals still pending when the row ends are written here.
      for (int remaining = literalCount; remaining > 0; remaining -= 127)
      {
        byte count = (byte) Math.Min(127, remaining);
        stream.WriteByte((byte) (count - 1));
        for (int index = 0; index < count; ++index)
          stream.WriteByte(row[start++]);
      }
    }

    /// <summary>
    /// Writes every channel of the page in turn and returns the number of bytes each one took, in
    /// channel order.
    /// </summary>
    private static long[] WriteChannels2(ImGearRasterPage page, FileHandle stream, PsdSaveContext context, PageWriter writer)
    {
      int countsPosition = 0;
      int width = page.DIB.Width;
      int height = page.DIB.Height;
      int depth = writer.ChannelDepths[0];
      // Bytes per row: bits are rounded up to a whole byte. Width 10 at depth 1 gives (10+7)&-8 =
      // 16 bits, so 2 bytes. At depth 8 it gives 10 bytes.
      int length2 = (width * depth + 7 & -8) >> 3;
      bool flag = false;
      // For a bilevel DIB whose palette entry 0 has a smaller R+G+B sum than entry 1, every row
      // byte is inverted before it is written.
      if (page.DIB is ImageScaling.BinaryDib && page.DIB.Palette != null)
      {
        ImGearRGBQuad[] palette = page.DIB.Palette;
        int num2 = palette[0].Red + palette[0].Green + palette[0].Blue;
        int num3 = palette[1].Red + palette[1].Green + palette[1].Blue;
        if (num2 < num3)
          flag = true;
      }
      byte[] rowBuffer = new byte[length2];
      uint[] rowLengths = (uint[]) null;
      // The writer's color space applies unless it is NONE, in which case the DIB's is used.
      ImGearColorSpace colorSpace = writer.ColorSpace.Value == ImGearColorSpaceIDs.NONE ? page.DIB.ColorSpace : writer.ColorSpace;
      int length1 = writer.ChannelDepths.Length;
      // Reserves one count per row per channel, written with placeholder zeros. The position is
      // kept so the table can be rewritten once the real lengths are known.
      if (context.nSaveCompressed == PsdCompression.RLE)
      {
        rowLengths = new uint[length1 * height];
        countsPosition = (int) stream.Position;
        for (int index = 0; index < rowLengths.Length; ++index)
          WriteRowLength(stream, context.hdr.psdFileHdr, rowLengths[index]);
      }
      long[] numArray = new long[length1];
      for (int index = 0; index < length1; ++index)
      {
        long num1 = stream.Position;
        switch (context.nSaveCompressed)
        {
          case PsdCompression.NONE:
          case PsdCompression.RLE:
          case PsdCompression.DEFLATE_STD:
          case PsdCompression.DEFLATE_PRED:
            // Each channel starts with a 16-bit compression code. Any other mode raises
            // PARAMETER_HAS_INVALID_VALUE.
            stream.WriteInt16((short) context.nSaveCompressed);
            break;
          default:
            ImGearException.ThrowError(ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE, StringDecoderB.DecodeString(1263514830), 16, (int) context.nSaveCompressed);
            break;
        }
        if (context.nSaveCompressed == PsdCompression.DEFLATE_STD || context.nSaveCompressed == PsdCompression.DEFLATE_PRED)
        {
          WriteImageData(stream, context.hdr.psdFileHdr, page, writer, index, context.nSaveCompressed == PsdCompression.DEFLATE_PRED);
        }
        else
        {
          for (int y = 0; y < height; ++y)
          {
            ImGearArrayRef rasterPixels = writer.GetRaster(page.DIB, y, writer);
            // Samples are interleaved, so channel index starts at offset+index and steps by the
            // channel count. Each sample is copied as one byte.
            int offset = rasterPixels.Offset + index;
            if (page.DIB is ImageScaling.BinaryDib)
            {
              ImageTransforms.RasterHelper.UnpackRuns((int[]) rasterPixels.Content, rowBuffer, 0, width);
            }
            else
            {
              byte[] content = (byte[]) rasterPixels.Content;
              for (int x = 0; x < width; ++x)
              {
                rowBuffer[x] = content[offset];
                offset += length1;
              }
            }
            if (flag)
            {
              for (int index3 = 0; index3 < length2; ++index3)
                rowBuffer[index3] = (byte) ~rowBuffer[index3];
            }
            // The first four CMYK channels are stored as 255 minus the value.
            if (colorSpace.Color == ImGearColorSpaceIDs.CMYK && index < 4)
            {
              for (int x = 0; x < page.DIB.Width; ++x)
                rowBuffer[x] = (byte) (255 - rowBuffer[x]);
            }
            if (context.nSaveCompressed == PsdCompression.RLE)
            {
              int rowStart = (int) stream.Position;
              WritePackBitsRow(stream, rowBuffer);
              // Stored channel-major at height*index+y, which matches the order in which the table
              // is written.
              rowLengths[height * index + y] = (uint) (stream.Position - rowStart);
            }
            else
              stream.WriteBytes(rowBuffer);
          }
        }
        // This count includes the 2-byte compression code but not the RLE count table, which sits
        // before the first channel.
        numArray[index] = stream.Position - num1;
      }
      // Seeks back to rewrite the count table with real lengths, then returns to the end so later
      // writes append.
      if (context.nSaveCompressed == PsdCompression.RLE)
      {
        int endPosition = (int) stream.Position;
        stream.Seek((long) countsPosition, StreamPosition.BEGIN);
        for (int index = 0; index < rowLengths.Length; ++index)
          WriteRowLength(stream, context.hdr.psdFileHdr, rowLengths[index]);
        stream.Seek((long) endPosition, StreamPosition.BEGIN);
      }
      return numArray;
    }

    /// <summary>
    /// Uses the same rounded bytes-per-row formula as WriteChannels2.
    /// </summary>
    private static byte[] CreateRowBuffer(ImGearDIB dib, PageWriter writer)
    {
      int length = (dib.Width * writer.ChannelDepths[0] + 7 & -8) >> 3;
      return new byte[length];
    }

    /// <summary>
    /// Builds a new ChannelWriter for each call and writes only the given channel.
    /// </summary>
    private static void WriteImageData(FileHandle stream, PsdHeader header, ImGearRasterPage page, PageWriter writer, int channel, bool usePredictor)
    {
      ChannelWriter obj = new ChannelWriter(page.DIB, header, writer, usePredictor);
      obj.Write(stream, channel);
    }

    /// <summary>
    /// For 8-bit data, rewrites each byte of target as (value*alpha+128)/255 + 255-alpha, with
    /// alpha read at alphaOffset within each stride-sized pixel of source. Target is read and
    /// written from index 0, one byte per pixel, for count pixels.
    /// </summary>
    internal static void ApplyPredictor(
      Array target,
      ImGearArrayRef source,
      int count,
      int bitDepth,
      int stride,
      int alphaOffset)
    {
      // Other depths leave target unchanged.
      if (bitDepth != 8)
        return;
      byte[] content = (byte[]) source.Content;
      byte[] numArray = (byte[]) target;
      int end = source.Offset + count * stride;
      int num3 = 1 << bitDepth - 1;
      int num4 = (1 << bitDepth) - 1;
      int num2 = 0;
      for (int index1 = source.Offset; index1 < end; index1 += stride)
      {
        int index2 = (int) content[index1 + alphaOffset];
        // This blends the value toward 255 as alpha falls. Value 100 at alpha 128 gives 12928/255
        // = 50, plus 127 = 177. Alpha 255 keeps 100, and alpha 0 gives 255.
        numArray[num2] = (byte) (((int) numArray[num2] * index2 + num3) / num4 + num4 - index2);
        ++num2;
      }
    }
  }
}
#pragma warning restore
