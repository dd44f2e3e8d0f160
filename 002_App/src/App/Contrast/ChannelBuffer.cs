using System;
using System.IO;
using ImageGear.Core;
using ImageGear.Processing;
using ImageResampling;

namespace App.Contrast
{
	/// <summary>
	/// Internal class containing utility functions used for working with Windows bitmaps (DIB)
	/// Implementation of bitmaps interaction with System.Drawing.Bitmap functions
	/// </summary>
	internal class ChannelBuffer
	{
		public byte[] Content = null;
		public int Carriage = 0;		// Index in the Content array where we should write to
		public int ChannelsQty = 0;		// number of color channels in the image

		/// <summary>
		/// Number of bits per channel
		/// </summary>
		public static readonly int ChannelDepth = 8;

		//-----
		static private readonly ImGearRGBQuad Zero = new ImGearRGBQuad();

		/// <summary>
		/// Bit depths below this value are written with a color palette.
		/// </summary>
		static private readonly int BitCount_32 = 24;

		static private readonly short Type = 0x4D42; 
		static private readonly int FileHeaderLength = 14;
		static private readonly int InfoHeaderLength = 40;
		static private readonly int RGBQUADlength = 4;	
		static private readonly short Planes = 1;
		protected int m_FileSize = 0;
		protected int m_DibBitsSize = 0;
		protected int m_RasterLength = 0;	
		//-----

		public bool IsEmpty() { return 0 == m_DibBitsSize; }
		public void SeekRow(int Index) 
		{
			// Rows are stored bottom-up, so row Index starts (Index + 1) row lengths before the
			// end, and the last row lands right after the header and palette.
			Carriage = m_FileSize - (Index + 1) * m_RasterLength;
		}
		
		/// <summary>
		/// Creates a System.Drawing.Bitmap from the content, or null when there are no pixels.
		/// </summary>
		/// <returns></returns>
		public System.Drawing.Bitmap ToBitmap()
		{
			if (m_DibBitsSize > 0)
				return new System.Drawing.Bitmap(new MemoryStream(Content));
			return null; // image cannot be created
		}

		/// <summary>
		/// Copy single raster to external buffer.
		/// </summary>
		/// <param name="buffer">Destination buffer</param>
		/// <param name="rasterIndex">0 - based index of raster</param>
		public void CopyRow(byte[] buffer, int rasterIndex)
		{
			int StreamLoc = m_FileSize - (rasterIndex + 1) * m_RasterLength;
			System.Array.Copy(Content, StreamLoc, buffer, 0, buffer.Length);
		}			

		/// <summary>
		/// Copies the pixel rows, top row first, to buffer from offset on, as far as the buffer
		/// holds them.
		/// </summary>
		public void CopyRowsTo(byte[] buffer, int offset)
		{
			int rowCount = m_RasterLength == 0 ? 0 : m_DibBitsSize / m_RasterLength;
			for (int row = 0; row < rowCount && offset < buffer.Length; row++)
			{
				int length = System.Math.Min(m_RasterLength, buffer.Length - offset);
				System.Array.Copy(Content, m_FileSize - (row + 1) * m_RasterLength, buffer, offset, length);
				offset += length;
			}
		}

		protected void WriteByte(byte v)
		{
			Content[Carriage++] = v;
		}

		/// <summary>
		/// Multi-byte values are written little-endian, as the bitmap headers require.
		/// </summary>
		protected void WriteInt16(short v)
		{
			Content[Carriage++] = (byte)v;
			Content[Carriage++] = (byte)(v >> 8);
		}

		protected void WriteInt32(int v)
		{
			Content[Carriage++] = (byte)v;
			Content[Carriage++] = (byte)(v >> 8);
			Content[Carriage++] = (byte)(v >> 16);
			Content[Carriage++] = (byte)(v >> 24);
		}

		protected void WriteQuad(ImGearRGBQuad v)
		{
			Content[Carriage++] = v.Blue; 
			Content[Carriage++] = v.Green; 
			Content[Carriage++] = v.Red;
			Content[Carriage++] = v.Reserved;
		}

		public static bool SupportsDirectEncoding(ImGearPage src)
		{
			switch (src.DIB.ColorSpace.Value)
			{
				case ImGearColorSpaceIDs.RGB:
				case ImGearColorSpaceIDs.Gy:
				case ImGearColorSpaceIDs.I:
					break;
				default:
					return false;
			}
			for (int i = 0; i < src.DIB.ChannelCount; i++)
			{
				if (8 != src.DIB.ChannelDepths[i]) { return false; }
			}
			return true;
		}

		
		// constructor that can be used when you need to create a buffer from ImGearRasterPage
		public ChannelBuffer(ImGearRasterPage page): 
			this(page.DIB.Width, page.DIB.Height, page.DIB.BitDepth, page.DIB.Palette, null, 0, 0)
		{
			// the pixel data is copied only if the colour space is Gy/RGB/I and every channel is 8 bits deep
			if (false == SupportsDirectEncoding(page))
			{
				// Only the header and palette are written here; the pixel area keeps what the
				// buffer held, which is zeros when newly allocated.
				return;
			} // end if

			// initialize the Content buffer with pixel data from the page
			ImGearArrayRef raster;
			if (1 == page.DIB.ChannelCount)
			{
				// With one channel the rows lie contiguously in file order, so seeking once to the
				// last row and advancing by m_RasterLength reaches every row.
				SeekRow(page.DIB.Height - 1);
				for (int k = page.DIB.Height - 1; k >= 0; k--)
				{
					raster = page.DIB.GetRaster(k);
					System.Array.Copy(raster.Content, raster.Offset, Content, Carriage, m_RasterLength);
					Carriage += m_RasterLength;
				}
				return;
			}

			for (int k = page.DIB.Height - 1; k >= 0; k--)
			{
				SeekRow(k); // Set index in the internal Content array - where bitmap file we should start to write from
				raster = page.DIB.GetRaster(k);
				var rasterBytes = (byte[])raster.Content;

				for (int i = 0; i < page.DIB.Width; i++)
				{
					// Source pixels come as R, G, B, while bitmap files hold B, G, R. Padding
					// bytes after the last pixel of a row are not written.
					Content[Carriage++] = rasterBytes[raster.Offset + 2];	// B
					Content[Carriage++] = rasterBytes[raster.Offset + 1];	// G
					Content[Carriage++] = rasterBytes[raster.Offset];		// R
					raster.Offset += 3;
				}
			} // end for krow
		} // end constructor


		// constructor
		/// <param name="width"></param>
		/// <param name="height"></param>
		/// <param name="bitDepth"></param>
		/// <param name="ColorPalette">can be null</param>
		public ChannelBuffer(int width, int height, int bitDepth, ImGearRGBQuad[] ColorPalette, 
			int X_PixelsPerMeter, int Y_PixelsPerMeter) : 
			this(width, height, bitDepth, ColorPalette, null, X_PixelsPerMeter, Y_PixelsPerMeter) 
		{
		}

		// constructor
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="bitDepth"></param>
        /// <param name="ColorPalette">can be null; a grayscale palette with one entry per pixel value is used then</param>
		/// <param name="buffer">if equels to null, new system memory buffer will be aalocated</param>
		public ChannelBuffer(int width, int height, int bitDepth, ImGearRGBQuad[] ColorPalette, 
			byte[] buffer, int X_PixelsPerMeter, int Y_PixelsPerMeter)
		{
			// Rows are padded to a multiple of 32 bits: width 10 at 24 bits gives 240 bits,
			// rounded up to 256, so 32 bytes per row.
			m_RasterLength = ( (width * bitDepth + 31) & ~31) >> 3;
			// 24 bits gives 3 channels, while 8 and 1 bits both give 1.
			ChannelsQty = System.Math.Max(bitDepth >> 3, 1);
			m_DibBitsSize = m_RasterLength * height;
			
			// BMP file size definition
			int palLength;
			if (bitDepth >= BitCount_32)
			{
				palLength = 0;
			}
			else
			{
				// Depths below 24 get 1 << bitDepth palette entries: 8 bits gives 256 entries and
				// 1024 bytes, so pixel data starts at 14 + 40 + 1024 = 1078.
				palLength = 1 << bitDepth;
			}
			int offset = FileHeaderLength + InfoHeaderLength + palLength * RGBQUADlength;
			m_FileSize = offset + m_DibBitsSize;

			// A supplied buffer is used as-is and must hold at least m_FileSize bytes;
			// ConvertRaster sizes one by the same rules.
			Content = buffer == null ? new byte[m_FileSize] : buffer;
			
			// ------ write header -------
			WriteInt16(Type);
			WriteInt32(m_FileSize);
			WriteInt32(0);
			WriteInt32(offset);
			// info header
			// size of current info header
			WriteInt32(InfoHeaderLength);
			WriteInt32(width);
			// A positive height marks the rows as bottom-up, matching SeekRow and CopyRow.
			WriteInt32(height);
			WriteInt16(Planes);
			WriteInt16((short)bitDepth); // ChannelDepth
			// compression type:
			WriteInt32(0); 
			// DIB bits size:
			WriteInt32(m_DibBitsSize);
			// pixels per meter
			WriteInt32(X_PixelsPerMeter);
			WriteInt32(Y_PixelsPerMeter);
			//rgb.USED
			WriteInt32(palLength);
			WriteInt32(0); 

			//------ Color palette ++++
			if (BitCount_32 > bitDepth)
			{
				if (ColorPalette == null)
				{
					ColorPalette = new ImGearRGBQuad[palLength];
					for (int i = 0; i < ColorPalette.Length; i++)
						ColorPalette[i].Red = ColorPalette[i].Green = ColorPalette[i].Blue = (byte)i;
				}
				int j = 0;
				while (j < ColorPalette.Length)
					WriteQuad(ColorPalette[j++]);
				// Entries beyond the supplied palette are filled with zero quads up to palLength.
				while (j++ < palLength)
					WriteQuad(Zero);
			}
		}

		public static int GetBitDepth(ImGearColorSpace colorSpace, int[] channelDepths, ImGearInterpolationOptions interpolationOptions, InterpolationMode mode)
		{
			// Every 24-bit case is tested before the NearestNeighbor and gray checks that allow 8
			// bits, so the order matters.
			if (1 < colorSpace.ColorChannelCount) { return BitCount_32; }
			if (colorSpace.ContainsAlpha) { return BitCount_32; }
			if (colorSpace.ContainsExtra) { return BitCount_32; }
			if (8 < channelDepths[0]) { return BitCount_32; }
			if (ScaleKind.INTERPOLATE == interpolationOptions.Kind && ImGearColorSpaceIDs.Gy != colorSpace.Value) { return BitCount_32; }
			if (InterpolationMode.NONE == mode) { return ChannelDepth; }
			if (ImGearColorSpaceIDs.Gy == colorSpace.Value) { return ChannelDepth; }
			if (1 < channelDepths[0]) { return BitCount_32; }
			return ChannelDepth;
		}

        /// <summary>
        /// Returns the given buffer when it is large enough to hold a Windows Dib ("bmp") of the given size,
        /// otherwise a new buffer with ten percent spare room.
        /// </summary>
        /// <param name="src"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="colorSpace"></param>
        /// <param name="channelDepths"></param>
        /// <param name="interpolationOptions"></param>
        /// <param name="mode"></param>
        /// <returns></returns>
		public static byte[] ConvertRaster(byte[] src, int width, int height, ImGearColorSpace colorSpace, 
			int[] channelDepths, ImGearInterpolationOptions interpolationOptions, InterpolationMode mode)
		{
			int srcLength = src != null ? src.Length : 0;
			int BitCount_ = GetBitDepth(colorSpace, channelDepths, interpolationOptions, mode);
			int cRSize = ((width * BitCount_ + 31) & ~31) >> 3;
			int dibSize = cRSize * height;
			// GetBitDepth returns only 8 or 24, so the palette here is always 256 entries, as the
			// constructor writes for 8 bits.
			int paletteLength = BitCount_ < BitCount_32 ? 256 : 0;
			int headerLength = FileHeaderLength + InfoHeaderLength + paletteLength * RGBQUADlength + dibSize;

			if (headerLength > srcLength)
			{
				// The length covers the whole file, and a new buffer adds ten percent: width 100
				// at 24 bits with 50 rows gives 15054 bytes, so 16559 are allocated.
				return new byte[headerLength + headerLength / 10];
			}
			return src;
		}
	} // end class
} // end namespace
