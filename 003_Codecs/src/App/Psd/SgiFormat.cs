using System.Collections;

using ImageGear.Formats;
using ImageGear.Core;
using EncodedStrings;
using FormatCapabilities;
using ImageDataDescriptors;
using ToolkitModules;
using CodecModel;
using PageWriting;
using CodecColorSpaces;
using TextBytes;
using Ccitt;

namespace App.Psd
{
  ///<summary>
  ///The SGI definitions.
  ///</summary>
  internal sealed class SgiConstants
  {
    ///<summary>
    ///The SGI magic number.
    ///</summary>
    public const int SGI_MAGIC = 474;
    ///<summary>
    ///The size (bytes) of the first dummy.
    ///</summary>
    public const int SGI_DUMMY1_SIZE = 4;
    ///<summary>
    ///The size (bytes) of the second dummy.
    ///</summary>
    public const int SGI_DUMMY2_SIZE = 404;
    ///<summary>
    ///The filed name size in the header.
    ///</summary>
    public const int SGI_NAME_SIZE = 80;
    ///<summary>
    ///The size (bytes) of the header.
    ///</summary>
    public const int SGI_HEADER_SIZE = 512;
    ///<summary>
    ///Normal colormap.
    ///</summary>
    public const int SGI_NORMAL = 0;
    ///<summary>
    ///Dithered colormap.
    ///</summary>
    public const int SGI_DITHERED = 1;
    ///<summary>
    ///Grayscale colormap.
    ///</summary>
    public const int SGI_SINGLE_CHANNEL = 2;
    ///<summary>
    ///Colormap.
    ///</summary>
    public const int SGI_COLORMAP = 3;
    ///<summary>
    ///Encoded image is SGI style RLE.
    ///</summary>
    public const int SGI_ENCODED = 1;
    ///<summary>
    ///Unencode image in that just a stream of bits.
    ///</summary>
    public const int SGI_UNENCODED = 0;
    // Number of Bytes for channel data

    ///<summary>
    ///Bytes per channel.
    ///</summary>
    public const int SGI_BPC_1 = 1;
    /// <summary>
    /// Two bytes per channel.
    /// </summary>
    public const int SGI_BPC_2 = 2;

    /// <summary>
    /// Writes at most length bytes from data, then seeks past the rest, so the block always takes
    /// exactly length bytes. A null data array writes nothing and skips the whole block. For
    /// example, with length 80 and 5 bytes of data, 5 bytes are written and the stream moves 75
    /// more.
    /// </summary>
    public static void WriteBytesPadded( FileHandle reader, byte[] data, int length )
    {
      // Get length in bytes
      int copyLen;
      if( data == null ) copyLen = 0;
      else if( data.Length < length ) copyLen = data.Length;
      else copyLen = length;

      //Write bytes
      for( int i = 0; i < copyLen; i++ )
      {
        reader.WriteByte( data[i] );
      }

      //Add fill style for rest of the block
      reader.Seek( length - copyLen, StreamPosition.CURRENT );
    }
  } //SgiConstants

  ///<summary>
  ///SGI File Format Class for ImageGear object model.
  ///</summary>
  internal sealed class SgiFormat : App.Imaging.Resampling.RasterCodec
  {
    /// <summary>
    /// Public constructor.
    /// </summary>
    public SgiFormat()
    {
      Init();
    }
    private void Init()
    {
      m_ID = ImGearFormats.SGI;
      m_Name = StringTableFirst.GetString( 1263514840 );
      m_FullName = EncodedStrings.StringTableFirst.GetString( 1263514840 );
      m_DefaultExtension = EncodedStrings.StringTableFirst.GetString( 1263514825 );
    }

    /////////////////////////////////////////////////////////////////////

    public override int GetPageCount(FileHandle reader, LoadOptions lOptions)
    {
      // The format holds one page only.
      return 1;
    }

    public override void FillPage(ImGearRasterPage lPage, FileHandle reader, CodecPage
        lFormatData)
    {
      PageInfo wrtData = ( PageInfo )lFormatData;
      // Skips from the stream position saved at the end of CreateReader to the pixel-data offset
      // read from the header, so ImgOffset is taken as an absolute position. This relies on the
      // stream still being where CreateReader left it; any read in between would shift the target.
      reader.Seek( wrtData.Header.ImgOffset - wrtData.Header.CurrOffset, StreamPosition.CURRENT );

      //Write data
      BitPackEncoder enc = new BitPackEncoder( false, false );
      // Decodes Height rows into the page DIB. The page is one channel of one bit, as built in
      // ReadPage.
      enc.DecodeCcittRle( reader, 0, ( ( ImGearPage )lPage ).DIB, wrtData.Header.Height, 0 );
    }

    public override CodecPage CreateReader(FileHandle reader, int readCurFile,
      bool lReadTextOnly, LoadOptions lLoadOptions )
    {
      //Read header
      byte[] data;

      // Integer fields in this header are big-endian, so the mode must be set before the first
      // ReadInt.
      reader.Order = ByteOrder.BIG_ENDIAN;

      PageInfo rData = new PageInfo();
      rData.Header.BitCount = 0;
      rData.Header.Res = new ImGearResolution();

      // Together with the next seek, this skips 28 bytes to reach the 8-byte characteristics
      // field. The field positions depend on the order of the skips and reads that follow.
      reader.Seek( 8, StreamPosition.CURRENT );
      reader.Seek( 20, StreamPosition.CURRENT );

      //Read characteristics
      data = reader.ReadBytes( 8 ); //[8]
      // Any value other than the expected string stops the load, so only RLE pages are accepted
      // here.
      if( ByteEncoding.GetString( 8, data, 0 ) != StringDecoderC.DecodeString( 1263514829 ) )
      {
        ImGearException.ThrowError(ImGearErrorCodes.INVALID_COMPRESSION,
          StringTableFirst.GetString( 1263514818 ), ( int )ImGearFormats.SGI, (int)rData.Header.Compression );
      }
      else
      {
        rData.Header.Compression = ImGearCompressions.RLE;
      }

      reader.Seek( 8, StreamPosition.CURRENT );
      rData.Header.Width = reader.ReadInt32();
      rData.Header.Height = reader.ReadInt32();
      // Zero or negative sizes are refused before any page is allocated.
      if( rData.Header.Width <= 0 || rData.Header.Height <= 0 )
      {
        ImGearException.ThrowError(ImGearErrorCodes.INVALID_HEADER_FOR_FORMAT,
          StringTableFirst.GetString( 1263514818 ), ( int )ImGearFormats.SGI, (int)rData.Header.Compression );
      }

      reader.Seek( 4, StreamPosition.CURRENT );

      // Resolution
      byte[] units = reader.ReadBytes( 4 );
      // Only the first two bytes are checked. Any other value leaves the resolution without
      // absolute units.
      if( units[0] == 'i' && units[1] == 'n' )
        // Inch
        rData.Header.Res.Units = ImGearResolutionUnits.INCHES;
      else
        rData.Header.Res.Units = ImGearResolutionUnits.NO_ABS;

      // Resolution values are whole numbers, so each denominator is 1. For example, a stored 300
      // gives 300/1.
      rData.Header.Res.XNumerator = reader.ReadInt32();
      rData.Header.Res.XDenominator = 1;
      rData.Header.Res.YNumerator = reader.ReadInt32();
      rData.Header.Res.YDenominator = 1;

      // Skip ID string
      reader.Seek( 4, StreamPosition.CURRENT );

      // CurrOffset is saved right after this read. It is what FillPage subtracts from ImgOffset
      // to get its relative seek.
      rData.Header.ImgOffset = reader.ReadInt32();
      rData.Header.CurrOffset = reader.Position;

      // Two-entry palette for the 1-bit page: index 0 is black and index 1 is white.
      rData.SetPalette( new ImGearRGBQuad[2] );
      ImGearRGBQuad[] rgb = rData.GetPalette();
      rgb[0].Red = rgb[0].Green = rgb[0].Blue = 0;
      rgb[1].Red = rgb[1].Green = rgb[1].Blue = 255;
      rgb[0].Reserved = rgb [1].Reserved = 0;

      return rData;
    }

    public override PageWriter CreateWriter( ImGearRasterPage lPage, LoadOptions lOptions,
      ImGearCompressions lCompression, ImGearSaveOptions lSaveOptions, bool lAllowConversion )
    {
      ArrayList arr = new ArrayList();
      // The only target allowed when saving is indexed at 1 bit. Pages in other formats are
      // converted only when lAllowConversion lets ColorSpaceBuilder do so.
      arr.Add( new ColorSpaceEntry( ImGearColorSpaceIDs.I,
        1, 0, null ) );
      PageWriter lWriter = ColorSpaceBuilder.Build( ( ImGearPage )lPage, arr,
            lSaveOptions, lAllowConversion );
      return lWriter;
    } // CreateWriter(...)

    public override bool IsSignatureValid( FileHandle reader )
    {
      // Returns false on short streams instead of reading past the end. The eight bytes read here
      // are consumed from the stream.
      if( !reader.CanReachPosition( 8 ) )
        return false;

      byte[] data = reader.ReadBytes( 8 );
      if( ByteEncoding.GetString( 8, data, 0 ) == StringTableThird.GetString( 1263514830 ) )
        return true;
      else
        return false;
    }

    public override LoadOptions CreateDefaultOptions()
    {
      LoadContext data = new LoadContext();
      return data;
    }

    public override ImGearRasterPage ReadPage(CodecPage
        lformatData)
    {
      PageInfo imD = ( PageInfo )lformatData;
      int[] spp = new int[ 1 ] { 1 };
      ImGearRasterPage lPage = new ImGearRasterPage( imD.Header.Width,
        imD.Header.Height, new ImGearColorSpace( ImGearColorSpaceIDs.I ),
        spp, false );
      lPage.DIB.ImageResolution = imD.Header.Res;

      return lPage;
    }

    public override void WritePage(ImGearRasterPage lPage, FileHandle writer,
      int lPageNumber, ImGearCompressions lCompression, ImGearSavingModes lSaveMode,
      ImGearSaveOptions lSaveOptions, LoadOptions lOptions)
    {
    }

    ///<summary>
    ///SGI load options.
    ///</summary>
    public class LoadContext : LoadOptions
    {
    }

    ///<summary>
    ///SGI Load class to pass the information between SgiFormat and
    ///reader functions.
    ///</summary>
    public class PageInfo : CodecPage
    {
      // SGIHEADER structure
      public SgiHeader Header;

      public override ImGearCompressions GetCompression()
      {
        // Always reports RLE, whatever Header.Compression holds.
        return ImGearCompressions.RLE;
      }
    }

    ///<summary>
    ///SGI header.
    ///</summary>
    public struct SgiHeader 
    {
      public int Width;
      public int Height;
      public ushort BitCount;
      public ImGearCompressions Compression;
      public ImGearResolution Res;
      public int ImgOffset;
      /// <summary>
      /// Stream position just after ImgOffset was read; see FillPage.
      /// </summary>
      public long CurrOffset;
    } //SgiHeader
  }
}
