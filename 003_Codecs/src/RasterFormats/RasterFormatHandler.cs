using System.Collections;
using ImageGear.Core;
using ImageGear.Formats;
using EncodedStrings;
using ToolkitModules;
using PageLoading;
using FormatCapabilities;
using CodecColorSpaces;
using PageWriting;
using CodecModel;
using ImageDataDescriptors;

namespace RasterFormats
{

   /// <summary>
   /// Codec for a one-bit format with two variants chosen by the two leading key words. Version 1
   /// stores fixed-width lines. Version 2 stores a table of line lengths followed by run-encoded
   /// lines.
   /// </summary>
   internal sealed class RasterFormatHandler : App.Imaging.Resampling.RasterCodec
   {
      private const int Version1Key1 = 24900;
      private const int Version1Key2 = 19822;
      private const int Version2Key1 = 26956;
      private const int Version2Key2 = 21358;

      #region constructors

      public RasterFormatHandler()
      {
         Initialize();
      }

      #endregion

      /// <summary>
      /// Prepares a page for saving with a single 8-bit color space entry.
      /// </summary>
      public override PageWriter CreateWriter( ImGearRasterPage page, LoadOptions loadOpts, ImGearCompressions compr, ImGearSaveOptions saveOpts, bool bWriteDefaultEOL )
      {
         ArrayList   savingParameters = new ArrayList();

         savingParameters.Add( new ColorSpaceEntry( ImGearColorSpaceIDs.I, 8, 0, null ) );
         return ColorSpaceBuilder.Build( page, savingParameters, saveOpts, bWriteDefaultEOL );
      }

      /// <summary>
      /// Creates a one-bit page at 300 dpi from a loaded page header.
      /// </summary>
      public override ImGearRasterPage ReadPage( CodecPage codecPage )
      {
         // Throws InvalidCastException unless the page came from CreateReader.
         PageState          state = (PageState)codecPage;
         ImGearRasterPage   page;
         int[]              channelDepths;
         ImGearResolution   resolution;

         // The page is always one channel at 1 bit and 300 dpi; the header's aspect and printer
         // fields are not used here.
         resolution = default( ImGearResolution );
         resolution.Units = ImGearResolutionUnits.INCHES;
         resolution.XNumerator = resolution.YNumerator = 300;
         resolution.XDenominator = resolution.YDenominator = 1;

         channelDepths = new int[ 1 ];
         channelDepths[0] = 1;

         page = new ImGearRasterPage( state.Header.Width, state.Header.Height, new ImGearColorSpace( ImGearColorSpaceIDs.I ), channelDepths, false );
         page.DIB.ImageResolution = resolution;
         page.Metadata.Child = state.GetMetadata();
         return page;
      }

      /// <summary>
      /// Determines if a stream starts with one of the two known key pairs.
      /// </summary>
      /// <param name="stream">
      /// The stream that the function should look at to determine if the
      /// data if of that file format.
      /// </param>
      /// <returns>True if the stream holds data of this format.</returns>
      public override bool IsSignatureValid( FileHandle stream )
      {
         int tag1,
             tag2;

         // The header is sixteen 16-bit words; only the first two are needed to tell the format,
         // so four bytes suffice.
         if( !stream.CanReachPosition( 4L ) )
            return false;

         // Both keys are stored low byte first. All four key constants are below 32768, so the
         // sign-extended 16-bit reads compare correctly with them.
         stream.Order = ByteOrder.LITTLE_ENDIAN;

         // read the two keys
         tag1 = stream.ReadInt16();
         tag2 = stream.ReadInt16();

         // return results
         return ( tag1 == Version1Key1 && tag2 == Version1Key2 ) ||
                ( tag1 == Version2Key1 && tag2 == Version2Key2 );
      }

      /// <summary>
      /// Reads the file header and, on request, its metadata.
      /// </summary>
      /// 
      /// <param name="stream">
      /// Stream that contains the file to load.
      /// </param> 
      /// 
      /// <param name="pageNumber">
      /// Sets the page number to read.
      /// </param>
      /// 
      /// <param name="readMetadata">
      /// Setting to <b>true</b> adds the header fields as metadata.
      /// </param>
      /// 
      /// <param name="loadOpts">
      /// Defines options to be used when loading an image.
      /// </param>
      /// 
      /// <returns>
      /// Description of the page that has just been loaded.
      /// </returns> 
      public override CodecPage CreateReader( FileHandle stream, int pageNumber, bool readMetadata, LoadOptions loadOpts )
      {
         int            dataSum;
         short[]        padding;
         PageState      state;
         ImGearMetadataTree mTree;

         padding = new short[ 3 ];

         // make a local header instance
         state = new PageState();

         // seek to the start and save data to the structure
         stream.Seek( 0L, StreamPosition.BEGIN );

         state.Header.Key1 = stream.ReadInt16();
         // All thirteen words up to and including Checksum are XORed together. The total is zero
         // only when Checksum equals the XOR of the other twelve.
         dataSum = state.Header.Key1;

         state.Header.Key2 = stream.ReadInt16();
         dataSum ^= state.Header.Key2;

         state.Header.Width = stream.ReadInt16();
         dataSum ^= state.Header.Width;

         state.Header.Height = stream.ReadInt16();
         dataSum ^= state.Header.Height;

         state.Header.XARBitmap = stream.ReadInt16();
         dataSum ^= state.Header.XARBitmap;

         state.Header.YARBitmap = stream.ReadInt16();
         dataSum ^= state.Header.YARBitmap;

         state.Header.XARPrinter = stream.ReadInt16();
         dataSum ^= state.Header.XARPrinter;

         state.Header.YARPrinter = stream.ReadInt16();
         dataSum ^= state.Header.YARPrinter;

         state.Header.PrinterWidth = stream.ReadInt16();
         dataSum ^= state.Header.PrinterWidth;

         state.Header.PrinterHeight = stream.ReadInt16();
         dataSum ^= state.Header.PrinterHeight;

         state.Header.XAspectCorr = stream.ReadInt16();
         dataSum ^= state.Header.XAspectCorr;

         state.Header.YAspectCorr = stream.ReadInt16();
         dataSum ^= state.Header.YAspectCorr;

         state.Header.Checksum = stream.ReadInt16();
         dataSum ^= state.Header.Checksum;

         padding[0] = stream.ReadInt16();
         padding[1] = stream.ReadInt16();
         padding[2] = stream.ReadInt16();
         state.Header.Padding = padding;

         // a header whose checksum fails is returned as it is
         if( dataSum != 0 )
            return state;

         // Any valid header that does not carry the first key pair is treated as version 2.
         if( state.Header.Key1 == Version1Key1 &&
             state.Header.Key2 == Version1Key2 )
            state.Header.Version = 1;
         else
            state.Header.Version = 2;

         if( !readMetadata )
            return state;

         // Leaves 1800 to 1813 follow the header fields in the order they were read. Padding is
         // the only array leaf.
         mTree = new ImGearMetadataTree( ImGearMetadataFormats.MSP, 9 );
         state.SetMetadata( mTree );

         state.GetMetadata().Children.Add( new ImGearMetadataLeaf( ImGearMetadataFormats.MSP, 1800, state.Header.Key1, ImGearNativeDataTypes.INT32, false ) );
         state.GetMetadata().Children.Add( new ImGearMetadataLeaf( ImGearMetadataFormats.MSP, 1801, state.Header.Key2, ImGearNativeDataTypes.INT32, false ) );
         state.GetMetadata().Children.Add( new ImGearMetadataLeaf( ImGearMetadataFormats.MSP, 1802, state.Header.Width, ImGearNativeDataTypes.INT32, false ) );
         state.GetMetadata().Children.Add( new ImGearMetadataLeaf( ImGearMetadataFormats.MSP, 1803, state.Header.Height, ImGearNativeDataTypes.INT32, false ) );
         state.GetMetadata().Children.Add( new ImGearMetadataLeaf( ImGearMetadataFormats.MSP, 1804, state.Header.XARBitmap, ImGearNativeDataTypes.INT32, false ) );
         state.GetMetadata().Children.Add( new ImGearMetadataLeaf( ImGearMetadataFormats.MSP, 1805, state.Header.YARBitmap, ImGearNativeDataTypes.INT32, false ) );
         state.GetMetadata().Children.Add( new ImGearMetadataLeaf( ImGearMetadataFormats.MSP, 1806, state.Header.XARPrinter, ImGearNativeDataTypes.INT32, false ) );
         state.GetMetadata().Children.Add( new ImGearMetadataLeaf( ImGearMetadataFormats.MSP, 1807, state.Header.YARPrinter, ImGearNativeDataTypes.INT32, false ) );
         state.GetMetadata().Children.Add( new ImGearMetadataLeaf( ImGearMetadataFormats.MSP, 1808, state.Header.PrinterWidth, ImGearNativeDataTypes.INT32, false ) );
         state.GetMetadata().Children.Add( new ImGearMetadataLeaf( ImGearMetadataFormats.MSP, 1809, state.Header.PrinterHeight, ImGearNativeDataTypes.INT32, false ) );
         state.GetMetadata().Children.Add( new ImGearMetadataLeaf( ImGearMetadataFormats.MSP, 1810, state.Header.XAspectCorr, ImGearNativeDataTypes.INT32, false ) );
         state.GetMetadata().Children.Add( new ImGearMetadataLeaf( ImGearMetadataFormats.MSP, 1811, state.Header.YAspectCorr, ImGearNativeDataTypes.INT32, false ) );
         state.GetMetadata().Children.Add( new ImGearMetadataLeaf( ImGearMetadataFormats.MSP, 1812, state.Header.Checksum, ImGearNativeDataTypes.INT32, false ) );
         state.GetMetadata().Children.Add( new ImGearMetadataLeaf( ImGearMetadataFormats.MSP, 1813, state.Header.Padding, ImGearNativeDataTypes.WORD, false ) );

         return state;
      }

      public override LoadOptions CreateDefaultOptions()
      {
         // No format-specific load options exist, so callers receive null.
         return null;
      }

      /// <summary>
      /// Gets the number of the pages of the opened file. 
      /// </summary>
      /// <param name="stream">
      /// Stream that contains the file to count the pages.
      /// </param>
      /// <param name="loadOptions">
      /// Load options.
      /// </param>
      /// <returns>
      /// The number of pages in the opened file.
      /// </returns>
      public override int GetPageCount( FileHandle stream, LoadOptions loadOptions )
      {
         // The format holds a single image per file.
         return 1; 
      }

      #region SaveFormat overrides
    
      public override void WritePage( ImGearRasterPage page, FileHandle stream, int pageNumber, ImGearCompressions compr, ImGearSavingModes savingMode, ImGearSaveOptions saveOpts, LoadOptions loadOpts )
      {
      }

      #endregion
    
      #region private helper functions

      private void Initialize()
      {
         m_ID = ImGearFormats.MSP;
         m_Name = StringTableFirst.GetString( 1263514787 );
         m_FullName = StringDecoderB.DecodeString( 1263514845 );
         m_DefaultExtension = StringDecoderA.DecodeString( 1263514843 );
      }

      /// <summary>
      /// Decodes one line into a buffer of exactly `remaining` bytes. A zero byte starts a
      /// three-byte run record: zero, count, value. Any other byte is a literal count, followed by
      /// that many bytes. Decoding stops when the line is full or the input is used up. A record
      /// that would overrun either side ends decoding, and the rest of the line stays zero.
      /// Example: {0,5,0xFF, 2,0xAA,0xBB} with remaining 7 gives five 0xFF, then 0xAA, 0xBB.
      /// </summary>
      private byte[] Decompress( byte[] source, int remaining )
      {
         byte[] result = new byte[ remaining ];
         int    srcIndex = 0;
         int    dstIndex = 0;
         int    available = source.Length;
         byte   count;
         byte   value;
         int    i;

         while( remaining > 0 && available != 0 )
         {
            if( source[srcIndex] == 0 )
            {
               // a zero byte starts a run: count, then the repeated value
               if( available < 3 )
                  break;

               available -= 3;
               count = source[++srcIndex];
               value = source[++srcIndex];
               if( count > remaining )
                  break;

               for( i=0; i<count; i++ )
                  result[dstIndex++] = value;

               remaining -= count;
               srcIndex++;
            }
            else
            {
               // any other byte is the count of literal bytes that follow
               count = source[srcIndex++];
               if( count > remaining || count + 1 > available )
                  break;

               for( i=0; i<count; i++ )
                  result[dstIndex++] = source[srcIndex++];

               remaining -= count;
               available -= count + 1;
            }
         }

         return result;
      }

      #endregion

      #region interface methods

      /// <summary>
      /// Reads the lines of the page described by <paramref name="codecPage"/>
      /// into <paramref name="image"/>.
      /// </summary>
      /// 
      /// <param name="image">
      /// The image to be loaded into.
      /// </param> 
      /// 
      /// <param name="stream">
      /// The stream to be read from.
      /// </param> 
      /// 
      /// <param name="codecPage">
      /// Description of the page to load, filled by CreateReader. 
      /// </param>
      public override void FillPage( ImGearRasterPage image, FileHandle stream, CodecPage codecPage )
      {
         int            i;
         byte[]         buffer;
         byte[]         encoded;
         int[]          lineBuffer;
         ImageScaling.BinaryDib       dib;
         PageState      state;

         state = (PageState)codecPage;

         short[] runLengths = new short[state.Header.Height];
         // This is the row size rounded up to whole bytes. + binds tighter than &, so the mask
         // applies to the sum. Example: width 100 at depth 1 gives (107 & -8) >> 3 = 13.
         int bytesPerLine = ( image.DIB.Width * image.DIB.BitDepth + 7 & -8 ) >> 3;

         // the version two format has line lengths in front
         // of the lines, we need to read those...
         if( state.Header.Version == 2 )
         {
            // The length table holds one 16-bit count per row and precedes all line data, so it
            // must be read before the first line.
            for( i=0; i<state.Header.Height; i++ )
               runLengths[i] = stream.ReadInt16();
         }

         dib = (ImageScaling.BinaryDib)image.DIB;
         // One line buffer is reused for every row. CopyRaster gives each row its own copy, so
         // later rows do not overwrite earlier ones.
         lineBuffer = ImageTransforms.RasterHelper.AllocateRaster( dib.Width );
         for( i=0; i<state.Header.Height; i++ )
         {
            // if it is version 2 of the file format, the run lengths
            // determine the number of bytes to read and the line
            // is uncompressed
            if( state.Header.Version == 2 )
            {
               encoded = new byte[ runLengths[i] ];
               stream.ReadFully( encoded, 0, runLengths[i] );
               // The encoded length varies per row, but the decoded line is always bytesPerLine
               // long.
               buffer = Decompress( encoded, bytesPerLine );
            }

            // else we treat it as a standard fixed width file
            else
            {
               buffer = new byte[ bytesPerLine ];

               // read the line into the buffer
               stream.ReadFully( buffer, 0, bytesPerLine );
            }

            ImageTransforms.RasterHelper.EncodeRuns( buffer, 0, lineBuffer, dib.Width );
            dib.Rasters[i] = ImageTransforms.RasterHelper.CopyRaster( lineBuffer );
         }
      }

      #endregion

      private class PageState : CodecPage
      {
         public PageHeader Header;

         public override ImGearCompressions GetCompression()
         {
               // Versions 1 and 2 come from CreateReader. 0 means the header checksum failed.
               switch( Header.Version )
               {
                  case 1:
                     return ImGearCompressions.NONE;
                  case 2:
                     return ImGearCompressions.RLE;
               }
               return ImGearCompressions.AUTO;
         }
      }

      private struct PageHeader
      {
         public int    Key1;
         public int    Key2;
         public int    Width;
         public int    Height;
         public int    XARBitmap;
         public int    YARBitmap;
         public int    XARPrinter;
         public int    YARPrinter;
         public int    PrinterWidth;
         public int    PrinterHeight;
         public int    XAspectCorr;
         public int    YAspectCorr;
         public int    Checksum;
         public short[]   Padding;
         public int    Version;
      }
   }

}
