/*
 * Writes a raster page out as PSD data and parses PSD image-resource headers and layer records.
 * WritePage hands off to SaveDocument, which wraps alpha-bearing pages in a layered page, obtains
 * a PageWriter from BeginSave, and then calls WritePsd followed by WriteChannels. WriteChannels
 * stores each channel as planar rows, either raw, PackBits RLE or deflate. For RLE it writes a
 * row-length table of placeholders first and patches it once the real lengths are known.
 * ReadImageResource reads one resource header, and ReadLayerRecords reads one layer record and
 * always finishes at the end of that layer's extra-data block.
 */
using System;
using System.Collections;
using System.Text;

using ImageGear.Core;
using ImageGear.Formats;
using ImageGear.Processing;
using ImageGear.Processing.Layers;
using EncodedStrings;
using FormatCapabilities;
using ToolkitModules;
using CodecModel;
using PageWriting;
using TextBytes;
using ImageDataDescriptors;
using MetadataSupport;

namespace App.Psd
{
    internal partial class LayerRecordWriter : App.Imaging.Resampling.RasterCodec
    {
		#region PSD File Writing.

		/// <summary>
		/// Channels are written in channel-major order: every row of channel 0, then every row of
		/// channel 1, and so on. Under RLE a table holding one length per row of every channel
		/// comes before the rows.
		/// </summary>
		private static void WriteChannels( ImGearRasterPage page, FileHandle writer, PsdSaveContext writePSDOptions, PageWriter saveOptions )
		{
            int i;
            byte[] scanline;
            uint[] RLEData = null;

            int oldPosition = 0, finalPosition = 0;

            int wPage = page.DIB.Width;
			int hPage = page.DIB.Height;
            int channeldepth = saveOptions.ChannelDepths[ 0 ];
			int rowLen = ( wPage * channeldepth + 0x07 & ~0x07 ) >> 3;
			bool blackwhite = false;

			ImGearRGBQuad[] map = page.DIB.Palette;

			// A binary DIB whose palette entry 0 is darker than entry 1 (lower R+G+B sum) is
			// flagged, and every byte of its rows is bit-inverted before writing.
			if ( ( page.DIB is ImageScaling.BinaryDib ) &&
					( ( page.DIB.Palette != null ) &&
					( ( map[ 0 ].Red + map[ 0 ].Green + map[ 0 ].Blue ) <
					( map[ 1 ].Red + map[ 1 ].Green + map[ 1 ].Blue ) ) ) ) blackwhite = true;

			// One channel row in whole bytes, rounded up: width 10 at depth 1 gives (10+7)/8 = 2
			// bytes, and at depth 8 it gives 10 bytes.
			scanline = new byte[(( wPage * channeldepth ) + 7 ) / 8 ];

			// The save options' color space is used unless it is NONE, in which case the DIB's own
			// color space applies.
			ImGearColorSpace colorSpace = ( saveOptions.ColorSpace.Value != ImGearColorSpaceIDs.NONE ) ? 
                                        saveOptions.ColorSpace : page.DIB.ColorSpace;

			int totalChannels = saveOptions.ChannelDepths.Length;
			
			int height;

            // RLEData starts as zeros, so this loop writes one zero placeholder per row of every
            // channel (channels × height entries). oldPosition records where the table starts so
            // it can be rewritten at the end.
            if ( writePSDOptions.nSaveCompressed == PsdCompression.RLE )
			{
				height = totalChannels * hPage;
				RLEData = new uint[ height ];
				oldPosition = (int)writer.Position;

				for ( i = 0; i < RLEData.Length; i++ )
				{
                    WriteRowLength( writer, writePSDOptions.hdr.psdFileHdr, RLEData[ i ] );
				}
			}

			for ( int nChan = 0; nChan < totalChannels; nChan++ )
			{
				// Deflate variants hand the whole channel to WriteImageData, with the predictor
				// flag set only for DEFLATE_PRED, and skip the per-row loop.
				if ( writePSDOptions.nSaveCompressed == PsdCompression.DEFLATE_STD ||
						writePSDOptions.nSaveCompressed == PsdCompression.DEFLATE_PRED )
				{
					WriteImageData( writer, writePSDOptions.hdr.psdFileHdr, page, saveOptions, nChan,
						writePSDOptions.nSaveCompressed == PsdCompression.DEFLATE_PRED );
					continue;
				}

				for ( int j = 0; j < hPage; j++ )
				{
					ImGearArrayRef imagearray = saveOptions.GetRaster( page.DIB, j, saveOptions );

					int raster;
					byte[] workRaster = null;
					if ( page.DIB is ImageScaling.BinaryDib )
					{
						raster = imagearray.Offset + nChan;
					}
					else
					{
						workRaster = (byte[])imagearray.Content;
						raster = imagearray.Offset + nChan;
					}

					if ( page.DIB is ImageScaling.BinaryDib )
					{
                        // Binary rows arrive as an int array and are unpacked into scanline,
                        // covering wPage pixels.
                        ImageTransforms.RasterHelper.UnpackRuns( (int[])imagearray.Content, scanline, 0, wPage );
                    }
					else
					{
						// Interleaved samples are de-interleaved by starting at the channel index
						// and stepping by the channel count. With 3 channels, channel 1 takes
						// offset+1, offset+4, offset+7, and so on. One byte is taken per pixel.
						for ( i = 0; i < wPage; i++ )
						{
							scanline[ i ] = workRaster[ raster ];
							raster += totalChannels;
						}
					}

					// ApplyPredictor runs only when the save color space has alpha, and only for
					// color channels, not for the alpha or extra channels.
					if ( saveOptions.ColorSpace.ContainsAlpha )
					{
						if ( nChan < colorSpace.ColorChannelCount )
						{
                            ApplyPredictor( scanline, imagearray, page.DIB.Width, saveOptions.ChannelDepths[ 0 ], saveOptions.ChannelDepths.Length, colorSpace.ColorChannelCount );
						}
					}
					
					if ( blackwhite )
					{
						for ( i = 0; i < scanline.Length; i++ )
							scanline[ i ] = (byte)(~scanline[i]);
					}

					// For CMYK, the first four channels are stored as 255 minus the value. The
					// loop works one byte per pixel, matching 8-bit channels.
					if ( colorSpace.Color == ImGearColorSpaceIDs.CMYK )
					{
						if ( nChan < 4 )
						{
							for ( i = 0; i < page.DIB.Width; i++ )
							{
								scanline[ i ] = (byte)(255 - scanline[ i ]);
							}
						}
					}
                    
                    // The packed size is the stream advance across WritePackBitsRow. It is stored
                    // at hPage*nChan + j, the same slot order as the placeholders. With hPage 100,
                    // channel 2 row 5 lands in slot 205.
                    if ( writePSDOptions.nSaveCompressed == PsdCompression.RLE )
                    {
                        int hold = (int)writer.Position;
						WritePackBitsRow( writer, scanline );
					    RLEData[ ( hPage * nChan ) + j ] = (uint)(writer.Position - hold);
					}
					else
					{
						writer.WriteBytes( scanline );
					}
				}
			}

			// The table is rewritten through WriteRowLength with the same header, so the entries
			// occupy the same bytes as the placeholders. The stream is then returned to the end of
			// the data so later writes append.
			if ( writePSDOptions.nSaveCompressed == PsdCompression.RLE )
			{
				finalPosition = (int)writer.Position;

				writer.Seek( (long)oldPosition, StreamPosition.BEGIN );

				for ( i = 0; i < RLEData.Length; i++ )
				{
                    WriteRowLength( writer, writePSDOptions.hdr.psdFileHdr, RLEData[ i ] );
				}

				writer.Seek( (long)finalPosition, StreamPosition.BEGIN );
			}
		}
    
        #endregion

        /// <summary>
        /// Delegates to SaveDocument with version 1.
        /// </summary>
        public override void WritePage( ImGearRasterPage page, FileHandle io, int pageno, ImGearCompressions compression, ImGearSavingModes mode, ImGearSaveOptions psdOptions, LoadOptions saveOptions )
        {
            SaveDocument( page, io, pageno, compression, mode, psdOptions, saveOptions, 1 );
        }

        internal void SaveDocument( ImGearRasterPage page, FileHandle io, int pageno, ImGearCompressions compression, ImGearSavingModes mode, ImGearSaveOptions psdOptions, LoadOptions saveOptions, int version )
        {
            ImGearRasterPage imagePage = page;

            // Wrap images with alpha channels into a layered page
            if (!(imagePage is ImGearLayeredPage))
            {
                var colorSpace = imagePage.DIB.ColorSpace;
                if (colorSpace.ContainsAlpha)
                {
                    // The layer is built from a clone of the page. Extra channels are removed from
                    // the clone one at a time at ExtraStartIndex until none remain. The color
                    // space is re-read on each pass because every removal changes it.
                    var layer = new ImGearImageLayer(page.Clone());
                    layer.Name = StringDecoderA.DecodeString(1263514829);
                    layer.Visible = true;

                    var rasterPage = layer.Image as ImGearRasterPage;
                    while (rasterPage.DIB.ColorSpace.ContainsExtra)
                    {
                        colorSpace = rasterPage.DIB.ColorSpace;
                        var idx = colorSpace.ExtraStartIndex;
                        ImGearRasterProcessing.RemoveChannel(rasterPage, idx);
                    }
                    // The layered page takes the original page's size, color space and depths, and
                    // it keeps the original DIB (alpha included) as its own image. Metadata is
                    // cloned when present.
                    var layeredPage = new ImGearLayeredPage(
                        page.DIB.Width,
                        page.DIB.Height,
                        page.DIB.ColorSpace,
                        page.DIB.ChannelDepths,
                        false
                    );
                    layeredPage.AddDIB(page.DIB);
                    layeredPage.Metadata.Child = imagePage.Metadata.Child != null ? imagePage.Metadata.Child.Clone() : null;
                    layeredPage.Layers.Add(layer);
                    imagePage = layeredPage;
                }
            }
                
            // saveOptions must actually be a PsdSaveContext; any other LoadOptions makes this cast
            // throw InvalidCastException.
            var psdsave = (PsdSaveContext)saveOptions;

            // AUTO compression is treated as no compression.
            if (compression == ImGearCompressions.AUTO)
				compression = ImGearCompressions.NONE;

            PageWriter imageIO = BeginSave( imagePage, saveOptions, compression, psdOptions );

            try
            {
                // A null writer from BeginSave raises CANT_SAVE_FORMAT. The finally block disposes
                // the writer only when one was created.
                if ( imageIO == null )
                    ImGearException.ThrowError(
                        ImGearErrorCodes.CANT_SAVE_FORMAT,
                        StringTableFirst.GetString(1263514858), 16,
                        (int)compression
                    );
                // WritePsd runs first; WriteChannels then appends channel data at the current
                // stream position.
                WritePsd( imagePage, io, pageno, psdsave, saveOptions, psdOptions, imageIO, compression, version );
                WriteChannels( imagePage, io, psdsave, imageIO );
            }
            finally
            {
                if ( imageIO != null )
                    ((IDisposable)imageIO).Dispose();
            }
		}

		/// <summary>
		/// Returns true when thestr1 is a prefix of thestr2, so thestr2 may be longer: [1,2]
		/// against [1,2,3] is true. Either argument being null gives false, and an empty thestr1
		/// with a non-null thestr2 gives true.
		/// </summary>
		internal static bool BytesEqual(byte[] thestr1, byte[] thestr2)
		{
			if (thestr1 == null)
				return false;

			if ( thestr2 == null )
				return false;

			if ( thestr2.Length < thestr1.Length )
				return false;

			for ( int i = 0; i < thestr1.Length; i++ )
			{
				if ( thestr1[i] != thestr2[i] )
					return false;
			}
			return true;
		}

		/// <summary>
		/// Reads only the resource header, not its data. A signature mismatch returns false with
		/// the stream already advanced four bytes.
		/// </summary>
		private static bool ReadImageResource( FileHandle fileStream, ref PsdImageResource thepsdres )
		{
			byte theLen;

			bool rc = false;
			int startPos = (int)fileStream.Position;

			// Image Resource Format
			//	OSType	 ImageResource Signature 	8BIM
			//	int16	 ResourceID
			//	ShortString	 Resource Name	Pascal string, padded to make size even
			//	Int32	 Actual Size of Resource
			//	 	Resource data, described by the above fields	Actual size of data
			// Short string description
			//	Unsigned byte length
			//	String data	length bytes.
			//	 	Pad byte (only if length is even) always 0

			thepsdres.Signature = fileStream.ReadBytes( 4 );
			if (!BytesEqual(MetadataWriter.PsdConstants.PSD_RESOUCE_SIGNATURE, thepsdres.Signature))
			{
				return false;
			}

			thepsdres.wID = (ushort)fileStream.ReadInt16();
			theLen = fileStream.ReadByte();

			// An even name length is bumped by one so that the length byte plus the name bytes
			// total an even count. Length 4 reads 5 bytes (dwNameLen 6), and length 3 reads 3
			// (dwNameLen 4). Since 255 is odd, the byte cannot overflow.
			if ( ( theLen & 0x01 ) == 0 )
			{
				theLen++;
			}
			thepsdres.dwNameLen = (uint)theLen + 1;
			thepsdres.aName = fileStream.ReadBytes( theLen );

			thepsdres.dwDataLen = (uint)fileStream.ReadInt32();
			// The data length is rounded up to even, for example 7 becomes 8.
			if ( ( thepsdres.dwDataLen & 0x01 ) != 0 )
			{
				thepsdres.dwDataLen += 1;
			}

			// The header must have consumed exactly 4+2+1+theLen+4 = 11+theLen bytes; otherwise
			// INVALID_HEADER_FOR_FORMAT is thrown.
			if ( fileStream.Position - startPos == 11 + theLen )
			{
				rc = true;
			}
			else
			{
				ImGearException.ThrowError( ImGearErrorCodes.INVALID_HEADER_FOR_FORMAT, StringTableFirst.GetString(1263514843), (int)(fileStream.Position - startPos) );
			}

			return rc;
		}

		/// <summary>
		/// Fills adjust from one layer record. Channel lengths are read through ReadLength with the
		/// file header, and the method ends positioned at the end of the layer's extra-data block.
		/// </summary>
		private static void ReadLayerRecords( FileHandle fileStream, PsdDocument document, PsdLayer adjust )
		{
			byte bLen;
			int dataSkip;

			adjust.dwTop = (uint)fileStream.ReadInt32();
			adjust.dwLeft = (uint)fileStream.ReadInt32();

            adjust.dwBottom = (uint)fileStream.ReadInt32();
			adjust.dwRight = (uint)fileStream.ReadInt32();

			adjust.wChannels = (ushort)fileStream.ReadInt16();

			adjust.lpChannels = new PsdChannelInfo[ (int)adjust.wChannels ];

			for ( int i = 0; i < adjust.wChannels; i++ )
			{
				adjust.lpChannels[ i ] = new PsdChannelInfo();
				adjust.lpChannels[ i ].wChannelID = (ushort)fileStream.ReadInt16();
				adjust.lpChannels[ i ].dwLength64 = (ulong)ReadLength( fileStream, document.psdFileHdr );
			}

			adjust.BlendSign = fileStream.ReadBytes( 4 );
			adjust.BlendKey = fileStream.ReadBytes( 4 );
			adjust.bOpacity = fileStream.ReadByte();
			adjust.bClipping = fileStream.ReadByte();
            adjust.bFlags = fileStream.ReadByte();
            adjust.bPadding = fileStream.ReadByte();

			adjust.dwExtDataSize = (uint)fileStream.ReadInt32();
			int extraStart = (int)fileStream.Position;
			adjust.Mask.dwSize = (uint)fileStream.ReadInt32();

			// A mask size of 20 is followed by two padding bytes. Any other non-zero size reads
			// the real flags, the user background and a second rectangle, which overwrites the one
			// just read.
			if ( adjust.Mask.dwSize > 0 )
			{
                adjust.Mask.dwTop = (uint)fileStream.ReadInt32();
                adjust.Mask.dwLeft = (uint)fileStream.ReadInt32();
                adjust.Mask.dwBottom = (uint)fileStream.ReadInt32();
                adjust.Mask.dwRight = (uint)fileStream.ReadInt32();
                adjust.Mask.bDefColor = fileStream.ReadByte();
                adjust.Mask.bFlags = fileStream.ReadByte();

				if ( adjust.Mask.dwSize == 20 )
				{
					adjust.Mask.wPadding = (ushort)fileStream.ReadInt16();
				}
				else
				{
					adjust.Mask.b36Data = true;
					adjust.Mask.b36RealFlags = fileStream.ReadByte();
					adjust.Mask.b36RealUserBg = fileStream.ReadByte();

					adjust.Mask.dwTop = (uint)fileStream.ReadInt32();
					adjust.Mask.dwLeft = (uint)fileStream.ReadInt32();
					adjust.Mask.dwBottom = (uint)fileStream.ReadInt32();
					adjust.Mask.dwRight = (uint)fileStream.ReadInt32();
				}
			}

			adjust.Blending.dwLength = (uint)fileStream.ReadInt32();

			if ( adjust.Blending.dwLength > 0 )
			{
				adjust.Blending.dwCompSrc = (uint)fileStream.ReadInt32();
				adjust.Blending.dwCompDist = (uint)fileStream.ReadInt32();

                // The first 8 bytes hold the composite source and destination ranges, and each
                // further 8 bytes is one channel range pair. A length of 40 gives (40-8)/8 = 4
                // ranges.
                if ( adjust.Blending.dwLength > 8 )
				{
                    int x = (int)((adjust.Blending.dwLength - 8) / 8);
					adjust.Blending.lpRanges = new PsdBlendRange[ x ];

					for ( int j = 0; j < x; j++ )
					{
						adjust.Blending.lpRanges[ j ] = new PsdBlendRange();
						adjust.Blending.lpRanges[ j ].dwSrc = (uint)fileStream.ReadInt32();
						adjust.Blending.lpRanges[ j ].dwDist = (uint)fileStream.ReadInt32();
					}
				}
			}

			// Layer name, padded to a multiple of 4 bytes.
			bLen = fileStream.ReadByte();
			if ( bLen != 0 )
			{
				adjust.lpName = fileStream.ReadBytes( bLen );
			}

			// The length byte plus the name are padded to a multiple of 4. bLen 5 gives 6 % 4 = 2
			// and so skips 2 bytes; bLen 3 skips none.
			int dwalign = ( bLen + 1 ) % 4;
			int dwResidual = ( 4 - dwalign ) % 4;
			fileStream.Seek( dwResidual, StreamPosition.CURRENT );

			// Tagged blocks are parsed only while at least 12 bytes remain; a shorter remainder
			// ends the loop. dwAdjustCount tracks how many blocks were kept.
			dataSkip = extraStart + (int)adjust.dwExtDataSize - (int)fileStream.Position;
			if ( dataSkip >= 12 )
			{
				ArrayList alAdjust = new ArrayList();
				adjust.dwAdjustCount = 1;

				while ( dataSkip > 0 )
				{
					PsdTaggedBlock adjustment = new PsdTaggedBlock();
					adjustment.Read( fileStream, document.psdFileHdr );

					string theStr = ByteEncoding.GetString( adjustment.Key );
					// For the matching key, the block holds a 4-byte character count followed by
					// 16-bit code units in the stream's byte order. The count is clamped to what
					// the data can hold, so 14 data bytes allow at most 5 characters.
					if ( theStr != null && theStr == StringTableFirst.GetString(1263514842) && adjustment.dwLen > 0 &&
							adjustment.lpData != null && adjustment.lpData.Length >= 4 )
					{
						int nameLen = EndianConverter.ToInt32( adjustment.lpData, 0, fileStream.Order );
						int maxNameLen = ( adjustment.lpData.Length - 4 ) / 2;
						nameLen = Math.Max( 0, Math.Min( nameLen, maxNameLen ) );
						char[] name = new char[ nameLen ];

						for ( int k = 0; k < nameLen; k++ )
						{
							name[ k ] = (char)EndianConverter.ToInt16( adjustment.lpData, 4 + k * 2, fileStream.Order );
						}
						adjust.strUName = new string( name );
					}

					dataSkip -= adjustment.GetSize();
					alAdjust.Add( adjustment );
					adjust.dwAdjustCount = (uint)alAdjust.Count;

					if ( dataSkip < 12 )
						dataSkip = 0;
				}
				adjust.lppAdjust = alAdjust;
			}

			// Discard any remaining data.
			dataSkip = extraStart + (int)adjust.dwExtDataSize - (int)fileStream.Position;
			if ( dataSkip != 0 )
			{
				fileStream.Seek( dataSkip, StreamPosition.CURRENT );
			}
		}
	}
}
